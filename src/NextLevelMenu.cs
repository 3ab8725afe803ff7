/*
 * Buttons on the level-complete menu: restart through GameController, load the next level by name,
 * or load scene 0.
 */
using UnityEngine;

public class NextLevelMenu : MonoBehaviour
{
    [SerializeField] private GameObject LoadingMessage = null;

    public void OnRestartClicked()
    {
        GameController.Instance.Restart();
    }
    
    public void OnNextLevelClicked()
    {
        // Advances only while the current level is below the mode's total. On easy level 4 it
        // loads easy_5.
        if (MainMenu.gameMode == GameMode.easy && MainMenu.CurrentLevel < MainMenu.countLevelEasy ||
            MainMenu.gameMode == GameMode.hard && MainMenu.CurrentLevel < MainMenu.countLevelHard)
        {
            LoadingMessage.SetActive(true);

            MainMenu.CurrentLevel++;
            string levelName = MainMenu.LEVEL_PREFIX[(int) MainMenu.gameMode] + MainMenu.CurrentLevel;

            Application.LoadLevel(levelName);
            gameObject.SetActive(false);
        }
    }

    public void OnMainMenuClicked()
    {
        Application.LoadLevel(0);
    }
}
