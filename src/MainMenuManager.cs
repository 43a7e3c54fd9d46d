/*
 * Toggles a menu canvas from the PauseMenu button while the static active flag is set. Opening
 * freezes time, shows the cursor, focuses the confirm panel's NoButton, halves the Music bus
 * fader, pauses the Sound bus and zeroes gamepad rumble. Closing restores each of these from the
 * values saved when the menu opened.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MainMenuManager : MonoBehaviour {
    private Canvas pauseMenuCanvas;
	public GameObject confirmPanel;
	public GameObject eventSystem;
    /// <summary>
    /// Because the flag is static, every instance shares it; while it is false, the PauseMenu
    /// button is ignored.
    /// </summary>
    public static bool active = true;

	float savedRumbleTime;
	float savedRumbleAmount;
	float savedMusicLevel;
	
	// Use this for initialization
	void Start () {
        pauseMenuCanvas = GetComponentInChildren<Canvas>();
        // The canvas starts hidden, so the first toggle always opens the menu.
        pauseMenuCanvas.enabled = false;
	}
	
	public void TogglePauseMenu () {
		if (pauseMenuCanvas.enabled)
		{
			pauseMenuCanvas.enabled = false;
			Time.timeScale = 1.0f;
			eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(null);
			Cursor.visible = false;

            FMOD.Studio.Bus parentBus;
            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Music", out parentBus);
            parentBus.setFaderLevel(savedMusicLevel);

            FMOD.Studio.Bus parentBus2;
            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Sound", out parentBus2);
            parentBus2.setPaused(false);

			GamepadVibrate.rumbleTime = savedRumbleTime;
			GamepadVibrate.rumbleAmount = savedRumbleAmount;
        }
		else
		{
			pauseMenuCanvas.enabled = true;
			Time.timeScale = 0;
			eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(confirmPanel.transform.FindChild("NoButton").gameObject);
			Cursor.visible = true;

            FMOD.Studio.Bus parentBus;

            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Music", out parentBus);
            // The level is saved before it is halved so that closing can put it back exactly; for
            // example, 0.8 becomes 0.4 and later returns to 0.8.
            parentBus.getFaderLevel(out savedMusicLevel);
            parentBus.setFaderLevel(savedMusicLevel * 0.5f);

            FMOD.Studio.Bus parentBus2;
            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Sound", out parentBus2);
            parentBus2.setPaused(true);

			savedRumbleTime = GamepadVibrate.rumbleTime;
			savedRumbleAmount = GamepadVibrate.rumbleAmount;

			GamepadVibrate.rumbleTime = 0;
			GamepadVibrate.rumbleAmount = 0;
        }
	}

    public void QuitGameYes()
    {
        Application.Quit();
    }

	/// <summary>
	/// Call this only while the menu is open, because TogglePauseMenu opens the menu otherwise.
	/// </summary>
	public void QuitGameNo()
	{
		TogglePauseMenu ();	
		StartGame.dont = true;
	}

    void Update() {
        if(Input.GetButtonDown("PauseMenu") && active) {
            TogglePauseMenu();
        }
    }
}
