/*
 * Runs the in-game pause menu: the PauseMenu button toggles a canvas, and the button handlers swap
 * the pause panel with the confirm, options, how-to-play and credits panels. Opening freezes time,
 * shows the cursor, halves the Music bus fader, pauses the Sound bus and zeroes gamepad rumble,
 * saving the old fader and rumble values; closing restores them. Each panel switch moves the
 * EventSystem selection to a named child button so gamepad navigation has a focus. Those names
 * must exist under each panel, or FindChild returns null and reading .gameObject throws.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PauseManager : MonoBehaviour {
	private Canvas pauseMenuCanvas;
	public GameObject confirmPanel;
	public GameObject pausePanel;
	public GameObject eventSystem;
	public GameObject optionsMenu;
	public GameObject howToPlayMenu;
	public GameObject creditsMenu;

	float savedRumbleTime;
	float savedRumbleAmount;
	float savedMusicLevel;

	// Use this for initialization
	void Start () {
		// Uses the first Canvas found on this object or its children; because it starts hidden,
		// the first toggle opens the menu.
		pauseMenuCanvas = GetComponentInChildren<Canvas>();
		pauseMenuCanvas.enabled = false;
	}

	public void TogglePauseMenu () {
		// The canvas's enabled state is the only record of whether the menu is open.
		if (pauseMenuCanvas.enabled)
		{
			pauseMenuCanvas.enabled = false;
			Time.timeScale = 1.0f;
			eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(null);
			Cursor.visible = false;

            FMOD.Studio.Bus parentBus;
            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Music",  out parentBus);
            parentBus.setFaderLevel(savedMusicLevel);

            FMOD.Studio.Bus parentBus2;
            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Sound",  out parentBus2);
            parentBus2.setPaused(false);

			GamepadVibrate.rumbleTime = savedRumbleTime;
			GamepadVibrate.rumbleAmount = savedRumbleAmount;
        }
		else
		{
			pauseMenuCanvas.enabled = true;
			Time.timeScale = 0;
			eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(pausePanel.transform.FindChild("ResumeButton").gameObject);
			Cursor.visible = true;

            FMOD.Studio.Bus parentBus;
            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Music", out parentBus);

            // For example, a fader level of 0.8 is saved and set to 0.4, then restored to 0.8 on
            // close.
            parentBus.getFaderLevel(out savedMusicLevel);
            parentBus.setFaderLevel(savedMusicLevel * 0.5f);

            FMOD.Studio.Bus parentBus2;
            FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Sound", out parentBus2);
            parentBus2.setPaused(true);

			// Rumble values are saved before being zeroed, so resuming restores whatever
			// GamepadVibrate held when the game paused.
			savedRumbleTime = GamepadVibrate.rumbleTime;
			savedRumbleAmount = GamepadVibrate.rumbleAmount;

			GamepadVibrate.rumbleTime = 0;
			GamepadVibrate.rumbleAmount = 0;
        }
	}

	/// <summary>
	/// This method and each Open/Close pair below swap one panel with pausePanel; closing focuses
	/// the pause-panel button that led there, for example CloseOptions selects OptionsButton.
	/// </summary>
	public void QuitGame () {
		confirmPanel.SetActive(true);
		pausePanel.SetActive(false);
		eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(confirmPanel.transform.FindChild("NoButton").gameObject);
	}

	public void QuitGameNo()
	{
		pausePanel.SetActive(true);
		confirmPanel.SetActive(false);
		eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(pausePanel.transform.FindChild("QuitButton").gameObject);
	}

	public void QuitGameYes()
	{
		Application.Quit();
	}

	public void OpenOptions()
	{
		optionsMenu.SetActive(true);
		pausePanel.SetActive(false);
		eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(optionsMenu.transform.FindChild("MusicToggle").gameObject);
	}

	public void CloseOptions()
	{
		pausePanel.SetActive(true);
		optionsMenu.SetActive(false);
		eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(pausePanel.transform.FindChild("OptionsButton").gameObject);
	}

	public void OpenHowToPlay()
	{
		howToPlayMenu.SetActive(true);
		pausePanel.SetActive(false);
		eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(howToPlayMenu.transform.FindChild("DoneButton").gameObject);
	}
	
	public void CloseHowToPlay()
	{
		pausePanel.SetActive(true);
		howToPlayMenu.SetActive(false);
		eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(pausePanel.transform.FindChild("HowToPlayButton").gameObject);
	}

	public void OpenCredits()
	{
		creditsMenu.SetActive(true);
		pausePanel.SetActive(false);
		eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(creditsMenu.transform.FindChild("DoneButton").gameObject);
	}
	
	public void CloseCredits()
	{
		pausePanel.SetActive(true);
		creditsMenu.SetActive(false);
		eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(pausePanel.transform.FindChild("CreditsButton").gameObject);
	}

	public void RestartLevel()
	{
		Player.lastCheckpoint = new Vector2(0.0f, 0.0f); //Restarting the level should bypass Checkpoints.
		// The restart coroutine starts first; then, if the menu is open, the toggle closes it and
		// sets timeScale back to 1.
		StartCoroutine(Global.RestartLevel());
		TogglePauseMenu();
	}

	public void ToggleFullscreen()
	{
		Screen.fullScreen = !Screen.fullScreen;
	}

	void Update() {
		// There is no active flag here, so the button always toggles the menu.
		if(Input.GetButtonDown("PauseMenu")) {
			TogglePauseMenu();
		}
	}
}
