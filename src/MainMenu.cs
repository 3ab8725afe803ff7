/*
 * Drives the main menu, whose pages are switched by index; pages 2 and 3 hold the easy and hard
 * level lists, each with one item per level plus a coming-soon entry. Unlock counts are loaded
 * from PlayerPrefs at start and saved by UpdateOpenedLevels. Static members keep the game mode,
 * current page, current level and level totals across scene loads, and GameController and
 * NextLevelMenu read and update them. timeCB is an ad timer that both this menu and the game scene
 * advance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MainMenu : MonoBehaviour
{
    [SerializeField] private GameObject _levelPrefab = null;
    [SerializeField] private GameObject _messageWait = null;
    [SerializeField] private GameObject[] _pages = null;
    [SerializeField] private UISprite[] _chooseModeItems = null;
    [SerializeField] private UILabel _qualityLabel = null;

    [SerializeField] private GameObject _comingSoonPrefab;
    
    private bool _highQuality = true;
    
    /// <summary>
    /// Static, so the page chosen here reopens when the menu scene loads again.
    /// </summary>
    public static int currentPage { get; set; }
    public static int countOpenedEasy { get; set; }
    public static int countOpenedHard { get; set; }
    public static int countLevelEasy { get; set; }
    public static int countLevelHard { get; set; }
    public static GameMode gameMode { get; set; }
    
    public static MainMenu Instance = null;
    
    public static int CurrentLevel = 0;

    /// <summary>
    /// Indexed by the integer value of gameMode to build scene names such as easy_5.
    /// </summary>
    public static List<string> LEVEL_PREFIX = new List<string>()
    {
        "easy_",
        "hard_"
    };

    
    /// <summary>
    /// Starts at 300, so the first menu ad after launch comes 300 seconds later. The game scene
    /// also adds to it.
    /// </summary>
    public static float timeCB = 300;
    void Update()
    {
        timeCB+=Time.deltaTime;
        // Shows an ad every 600 s of accumulated time, then restarts the count.
        if (timeCB >= 600)
        {
            timeCB = 0;
            CBHelper.ShowAd();
        }
    } 

    void _Init()
    {
        // A missing key means a first run: one level is opened in each mode and saved at once.
        if (PlayerPrefs.HasKey("labyrinth_count_easy_opened"))
        {
            countOpenedEasy = PlayerPrefs.GetInt("labyrinth_count_easy_opened");
        }
        else
        {
            countOpenedEasy = 1;
            PlayerPrefs.SetInt("labyrinth_count_easy_opened", 1); 
        }
        
        if (PlayerPrefs.HasKey("labyrinth_count_hard_opened"))
        {
            countOpenedHard = PlayerPrefs.GetInt("labyrinth_count_hard_opened");
        }
        else
        {
            countOpenedHard = 1;
            PlayerPrefs.SetInt("labyrinth_count_hard_opened", 1);
        }

        // Level totals are fixed here rather than read from storage.
        countLevelEasy = 32;
        countLevelHard = 19;
    }

    public static void UpdateOpenedLevels()
    {
        PlayerPrefs.SetInt("labyrinth_count_easy_opened", countOpenedEasy);
        PlayerPrefs.SetInt("labyrinth_count_hard_opened", countOpenedHard);
    }

    void _SetQualityLevel()
    {
    }

    void Start()
    {
        _Init();
        _SetQualityLevel();
        Instance = this;

        // Pages 2 and 3 are the easy and hard lists; they are filled before the saved page is
        // shown.
        _FillLevelPage(_pages[2].GetComponentInChildren<UIGrid>(), countLevelEasy, countOpenedEasy);
        _FillLevelPage(_pages[3].GetComponentInChildren<UIGrid>(), countLevelHard, countOpenedHard);
        
        _ActivatePageWithNumber(currentPage);

        // Scrolls each list toward its first locked level; 5 opened of 32 gives 4 / 32 = 0.125.
        StartCoroutine(_SetScrollBarValue(_pages[2].GetComponentInChildren<UIScrollBar>(), (countOpenedEasy-1)/(float)countLevelEasy));
        StartCoroutine(_SetScrollBarValue(_pages[3].GetComponentInChildren<UIScrollBar>(), (countOpenedHard - 1) / (float)countLevelHard));

        for (int i = 0; i < _chooseModeItems.Length; i++)
        {
            // Uses integer arithmetic: a screen 720 wide and 1280 high gives 720 × 1024 / 1280 =
            // 576.
            _chooseModeItems[i].width = Screen.width*1024/Screen.height;
        }
    }

    IEnumerator _SetScrollBarValue(UIScrollBar scrollBar, float value)
    {
        // Waits 0.05 s before setting the value, and skips pages that have no scrollbar.
        yield return new WaitForSeconds(0.05f);

        if (scrollBar != null)
        {
            scrollBar.value = value;
        }
    }

    //-----------------------Button events-------------------------------

    public void ShowWaitMessage(bool isActive)
    {
        _messageWait.SetActive(isActive);
    }

    public void OnPlayClicked()
    {
        _ActivatePageWithNumber(1);
        StartCoroutine(_SetScrollBarValue(_pages[1].GetComponentInChildren<UIScrollBar>(), 0.1f));
    }

    public void OnBackToChoosePage()
    {
        _ActivatePageWithNumber(1);
        StartCoroutine(_SetScrollBarValue(_pages[1].GetComponentInChildren<UIScrollBar>(), 0.1f));
    }

    public void OnDownLoadFreeGameClicked()
    {
        CBHelper.ShowMoreApps();
    }
    
    public void MainPage()
    {
        _ActivatePageWithNumber(0);
    }
    
    public void OnPlayEasyMode()
    {
		gameMode = GameMode.easy;
		currentPage = 2;
        _ActivatePageWithNumber(2);

        StartCoroutine(_SetScrollBarValue(_pages[2].GetComponentInChildren<UIScrollBar>(), (countOpenedEasy-1f) / countLevelEasy));
    } 
    
    public void OnPlayHardMode()
    {
		gameMode = GameMode.hard;
		currentPage = 3;
        _ActivatePageWithNumber(3);

        StartCoroutine(_SetScrollBarValue(_pages[3].GetComponentInChildren<UIScrollBar>(), (countOpenedHard-1f) / countLevelHard));
    }

    public void OnQualityChanged()
    {
        Application.Quit();
    }
    
    //-----------------------------------------------------------------

    void _ActivatePageWithNumber(int number)
    {
        // Hides every page, then shows the one at number, which must be a valid index.
        for (int i = 0; i < _pages.Length; i++)
        {
            _pages[i].SetActive(false);
        }
        _pages[number].SetActive(true);
    }

    void _FillLevelPage(UIGrid grid, int countLevels, int countOpened)
    {
        // Items are numbered from 1, and an item is unlocked when its number is at most
        // countOpened. With 3 opened, levels 1 to 3 are open.
        for (int i = 0; i < countLevels; i++)
        {
            GameObject level = Instantiate(_levelPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            level.transform.parent = grid.transform;
            level.transform.localScale = Vector3.one;

            itemlevel item = level.GetComponent<itemlevel>();
            item.Init(i + 1, Screen.width*1024/Screen.height, 100, (i+1 <= countOpened));
        }

        // A coming-soon entry goes after the last level and is sized like the items.
        GameObject comingSoon = Instantiate(_comingSoonPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        comingSoon.transform.parent = grid.transform;
        comingSoon.transform.localScale = Vector3.one;
        comingSoon.GetComponent<UISprite>().width = Screen.width * 1024 / Screen.height;
        comingSoon.GetComponent<UISprite>().height = 100;

        //----Set position for all lvls
        grid.cellWidth = 768f;
        // Places one item per row in cells 768 by 101, then Reposition lays them out.
        grid.cellHeight = 101f;
        grid.arrangement = UIGrid.Arrangement.Horizontal;
        grid.maxPerLine = 1;
        grid.Reposition();
    }

}
