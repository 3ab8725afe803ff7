/*
 * One button in a level list. It shows its number; when clicked it shows the wait message, records
 * the level as current and loads the scene whose build index equals that number.
 */
using UnityEngine;

public class LevelItem : MonoBehaviour
{
    [SerializeField] private GameObject _button = null;
    [SerializeField] private UILabel _label = null;

    private int _levelNumber;
    
	public void SetOffset(int x, int y)
    {
        _button.transform.localPosition = new Vector3(x, y, 0);
    }

    public void SetLevelValue(int levelNumber)
    {
        _levelNumber = levelNumber;
        _label.text = levelNumber.ToString();
    }

    public void OnClicked()
    {
        MainMenu.Instance.ShowWaitMessage(true);
        MainMenu.CurrentLevel = _levelNumber;
        Application.LoadLevel(_levelNumber);
    }
}
