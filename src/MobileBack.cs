/*
 * On Escape (the Android back key), steps back from the About or mode-selection screens to the
 * start screen, or quits from the start screen, through the GameUI on the same GameObject.
 */
using UnityEngine;

public class MobileBack : MonoBehaviour
{
    private GameUI gameUI;

    private void Awake()
    {
        gameUI = GetComponent<GameUI>();
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if(gameUI.UI_About.activeSelf)
            {
                gameUI.BackAbout();
            }
            if (gameUI.UI_ChooseLevels.activeSelf)
            {
                gameUI.BackAnyMode();
            }
            // The start screen is reactivated only after a fade, so stepping back does not also
            // trigger Quit in the same frame.
            if (gameUI.UI_Start.activeSelf)
            {
                gameUI.Quit();
            }
        }
    }
}
