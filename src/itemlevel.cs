/*
 * Shows one entry in the level list. Init stores the level number and whether it is open, sizes
 * the background and greys out closed entries. OnPlayClicked loads the matching scene, but only
 * for open levels.
 */
using UnityEngine;

public class itemlevel : MonoBehaviour {
	[SerializeField]
	private UILabel _levelLabel;

	[SerializeField]
	private UISprite _background;

	[SerializeField]
	private UILabel _actionLabel;
	private int _levelNum;
	private bool _isOpened;

	public void OnPlayClicked()
	{
		if (!_isOpened)
			return;
		MainMenu.Instance.ShowWaitMessage (true);
		// CurrentLevel is set before loading, so UpperPanel in the new scene reads this number.
		MainMenu.CurrentLevel = _levelNum;
		string levelName = MainMenu.LEVEL_PREFIX [(int)MainMenu.gameMode]+_levelNum.ToString ();
		Application.LoadLevel (levelName);
	}

	public void Init(int level, int itemWidth, int itemHeight, bool isOpened)
	{
		_levelNum = level;
		_levelLabel.text  = "Level "+level.ToString();
		_background.width = itemWidth;
		_background.height = itemHeight;
		_isOpened = isOpened;
		// Open entries keep their existing colours and action text; only closed ones are changed.
		if (!isOpened) {
			_levelLabel.color = new Color(0.5f,0.5f,0.5f);
			_actionLabel.color = new Color(0.5f,0.5f,0.5f);
			_actionLabel.text = "Closed";
		}
			
	}
}
