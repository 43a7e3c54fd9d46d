using UnityEngine;

/// <summary>
/// On the title screen, Submit starts the first level.
/// </summary>
public class StartGame : MonoBehaviour
{
    /// <summary>
    /// Set by the title menu when a Submit press closed it, so that press does not start the game.
    /// </summary>
    public static bool dont;

    public string firstLevel = "Level_01";

    void Update()
    {
        if (Input.GetButtonDown("Submit"))
        {
            if (dont)
                dont = false;
            else
                StartCoroutine(Global.OnLevelEnd(firstLevel));
        }
    }
}
