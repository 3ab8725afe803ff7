/*
 * Runs the in-level top panel. It labels the current level, shows the previous and next buttons
 * only where such a level can be reached, and loads a neighbouring level scene on request. It
 * reads and writes MainMenu's static level state. It exposes itself through the static Instance,
 * which both OnEnable and Start set.
 */
using UnityEngine;

public class UpperPanel : MonoBehaviour {
	[SerializeField]
	private GameObject _prevLevel;
	
	[SerializeField]
	private GameObject _nextLevel;

	[SerializeField]
	private GameObject _topBackground;

	[SerializeField]
	private UILabel _levelLabel;

	public static UpperPanel Instance = null;

	void OnEnable () {
		Instance = this;
		SetActiveTopBackground(false);
		_levelLabel.text = "Level "+MainMenu.CurrentLevel;
	}

	/// <summary>
	/// Start runs after the first OnEnable, so on that first activation its settings (background
	/// on, label off) replace what OnEnable chose.
	/// </summary>
	void Start () {
		Instance = this;
		HideInActiveButtons ();
		_topBackground.SetActive (true);
		_levelLabel.gameObject.SetActive (false);
	}

	public void OnMainMenuClicked()
	{
		GameController.Instance.OnMainMenuClicked ();
	}

	public void HideInActiveButtons()
	{
		_prevLevel.SetActive (MainMenu.CurrentLevel > 1);
		bool nextLevelActive = false;
		// Next shows only below the number of opened levels for the mode; with 5 opened, it shows
		// at level 3 but not at level 5.
		if (MainMenu.gameMode == GameMode.easy && MainMenu.CurrentLevel < MainMenu.countOpenedEasy || 
		    MainMenu.gameMode == GameMode.hard && MainMenu.CurrentLevel < MainMenu.countOpenedHard) {
			nextLevelActive=true;
		}
		_nextLevel.SetActive (nextLevelActive);
	}

	public void NextLevel()
	{
		// Bounded by the mode's total level count; the opened-level limit is applied only through
		// button visibility in HideInActiveButtons.
		if (MainMenu.gameMode == GameMode.easy && MainMenu.CurrentLevel < MainMenu.countLevelEasy || MainMenu.gameMode == GameMode.hard && MainMenu.CurrentLevel < MainMenu.countLevelHard) {
			MainMenu.CurrentLevel ++;
			// Joins the mode's LEVEL_PREFIX entry to the new number, then hides this panel once
			// the load is requested.
			string level = MainMenu.LEVEL_PREFIX [(int)MainMenu.gameMode]+(MainMenu.CurrentLevel).ToString();
			Application.LoadLevel (level);
			this.gameObject.SetActive (false);
		}
	}

	public void PrevLevel()
	{
		if (MainMenu.CurrentLevel > 1) {
			MainMenu.CurrentLevel --;
			string level = MainMenu.LEVEL_PREFIX [(int)MainMenu.gameMode]+(MainMenu.CurrentLevel).ToString();
			Application.LoadLevel (level);
			this.gameObject.SetActive (false);
		}
	}

	public void SetActiveTopBackground(bool isMenuActive)
	{
		// Tall screens always show the background and show the label only while the menu is
		// closed; 1136/640 gives about 1.78, at least 1.65. On other screens the background
		// follows the menu and the label stays hidden.
		if ((float)Screen.height / Screen.width >= 1.65f || Screen.height==1136) {
			_levelLabel.gameObject.SetActive (!isMenuActive);
			_topBackground.SetActive (true);
		} else {
			_levelLabel.gameObject.SetActive (false);
			_topBackground.SetActive (isMenuActive);
		}
	}
}
