/*
 * Drives the game headlessly through Host and checks engine objects together with the lines the
 * game writes to the console. The constructor resets the static menu, input and screen state and
 * starts Host on a fresh temporary directory. Tests then load scenes with Host.Load and advance
 * them with text commands such as run, press, touch, key, tilt and tap. Console output is captured
 * only after Host.Start, so Count sees only what the test itself caused. Level bundles the static
 * setup a level scene needs before it loads.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// MainMenu, PlayerPrefs and the engine's scene are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test and calls Dispose after it, so every test gets its own
/// data directory and its own output buffer.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// Collects everything written to Console after the constructor; Count reads it line by line.
    /// </summary>
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// CreateTempSubdirectory makes a new, uniquely named directory each time; the mask test reads
    /// Masks_png/level1.png from it.
    /// </summary>
    readonly string data = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// The menu and input fields are static, so they are reset before Host.Start; otherwise they
    /// would keep the values the previous test left.
    /// </summary>
    public GameTests()
    {
        // 768x1024 is also the first row of the field-of-view table, where the expected value is
        // 20.8.
        Screen.width = 768;
        Screen.height = 1024;
        Input.acceleration = Vector3.zero;
        MainMenu.currentPage = 0;
        MainMenu.gameMode = GameMode.easy;
        MainMenu.CurrentLevel = 0;
        MainMenu.timeCB = 0;
        // Both flags are static and cleared here, so mask tools enabled in one test stay off in
        // the next.
        Host.adjustHoles = Host.makeMapHoles = false;
        Host.Start(data);
        // Redirecting the console after Host.Start keeps anything Start prints out of the counted
        // output.
        Console.SetOut(output);
    }

    /// <summary>
    /// The recursive delete also removes the files written under the directory, such as the hole
    /// mask PNG.
    /// </summary>
    public void Dispose() => Directory.Delete(data, true);

    /// <summary>
    /// Runs the commands in the given order, so Do("run 2", "run 597") advances 599 seconds in two
    /// steps.
    /// </summary>
    static void Do(params string[] commands) => Array.ForEach(commands, Host.Execute);
    /// <summary>
    /// First throws when no object has the name and returns the earliest one when several share it,
    /// as the "plane" objects do.
    /// </summary>
    static GameObject Obj(string name) => Engine.objects.First(g => g.name == name);
    static Transform Grid() => GameObject.Find("grid").transform;
    static string Text(Transform item, int child) => item.GetChild(child).GetComponent<UILabel>().text;
    static Rigidbody Ball => Obj("ball").rigidbody;
    /// <summary>
    /// Only whole lines equal to the text are counted, so "ad: interstitial" does not match longer
    /// lines; Trim also strips a trailing '\r'.
    /// </summary>
    int Count(string line) => output.ToString().Split('\n').Count(l => l.Trim() == line);

    /// <summary>Loads a level scene of the given mode and number and lets it start.</summary>
    static void Level(int level, GameMode mode = GameMode.easy, int openedEasy = 1)
    {
        // The statics are set before Load; the scene name is the mode's prefix plus the number, so
        // hard with 1 becomes "hard_1", as asserted when a level button is pressed.
        MainMenu.gameMode = mode;
        MainMenu.CurrentLevel = level;
        MainMenu.countOpenedEasy = openedEasy;
        Host.Load(MainMenu.LEVEL_PREFIX[(int)mode] + level);
        Do("run 0.05");
    }

    [Fact]
    public void MainMenuStartFillsBothListsFromPlayerPrefs()
    {
        Assert.Equal((1, 1), (MainMenu.countOpenedEasy, MainMenu.countOpenedHard));
        // The pref is written before the menu reloads, so the reloaded menu reads 5 open easy
        // levels; currentPage 2 reopens the easy page.
        PlayerPrefs.SetInt("labyrinth_count_easy_opened", 5);
        MainMenu.currentPage = 2;
        Host.Load(0);
        Do("run 0.1");

        Assert.Equal(5, MainMenu.countOpenedEasy);
        var easy = Grid();
        Assert.Equal(33, easy.childCount);
        Assert.Equal(0.125f, Obj("easyPage").GetComponentInChildren<UIScrollBar>().value, 4);
        // Item rows are 101 units apart: index 4 sits at 4 × -101 = -404 and index 32 at -3232.
        Assert.Equal(("Level 5", "Play", -404f), (Text(easy.GetChild(4), 0), Text(easy.GetChild(4), 2), easy.GetChild(4).localPosition.y));
        // The first closed item follows the last open one, and its label is greyed to a red
        // channel of 0.5.
        Assert.Equal(("Level 6", "Closed", 0.5f), (Text(easy.GetChild(5), 0), Text(easy.GetChild(5), 2), easy.GetChild(5).GetChild(0).GetComponent<UILabel>().color.r));
        Assert.Equal((0f, -3232f), (easy.GetChild(32).localPosition.x, easy.GetChild(32).localPosition.y));
        // Switching to hard rebuilds the grid with 20 items; only one hard level is open, so the
        // second item reads Closed.
        Do("press MainMenu OnPlayHardMode");
        Assert.Equal(20, Grid().childCount);
        Assert.Equal("Closed", Text(Grid().GetChild(1), 2));
    }

    [Fact]
    public void MenuPagesFollowTheButtonsAndKeepTheMode()
    {
        // Single also asserts that exactly one active object has a name ending in "Page".
        string Page() => Engine.objects.Single(g => g.name.EndsWith("Page") && g.activeSelf).name;
        Do("press MainMenu OnPlayClicked");
        Assert.Equal("modePage", Page());
        Do("press MainMenu OnPlayEasyMode");
        Assert.Equal(("easyPage", GameMode.easy, 2), (Page(), MainMenu.gameMode, MainMenu.currentPage));
        Do("press MainMenu OnBackToChoosePage");
        Assert.Equal("modePage", Page());
        // Returning to the main page keeps mode hard and currentPage 3, so the reloaded menu opens
        // hardPage.
        Do("press MainMenu OnPlayHardMode", "press MainMenu MainPage");
        Assert.Equal(("mainPage", GameMode.hard, 3), (Page(), MainMenu.gameMode, MainMenu.currentPage));
        Host.Load(0);
        Do("run 0.1");
        Assert.Equal("hardPage", Page());
    }

    [Fact]
    public void LevelButtonsLoadOnlyOpenLevels()
    {
        // Only hard level 1 is open, so "level 2" leaves the menu loaded and CurrentLevel at 0.
        Do("press MainMenu OnPlayHardMode", "level 2");
        Assert.Equal(("MainMenu", 0), (Host.scene, MainMenu.CurrentLevel));
        // Clicking shows waitMessage first; the hard_1 scene loads only after the next run step.
        GameObject.Find("grid").transform.GetChild(0).gameObject.SendMessage("OnPlayClicked");
        Assert.True(Obj("waitMessage").activeSelf);
        Do("run 0");
        Assert.Equal(("hard_1", 1), (Host.scene, MainMenu.CurrentLevel));

        Host.Load(0);
        Do("run 0", "press MainMenu MainPage");
        Assert.Equal("1", Obj("label").GetComponent<UILabel>().text);
        MainMenu.CurrentLevel = 7;
        // The press loads easy_1 and sets CurrentLevel to 1 even though 7 was just set.
        Do("press levelItem OnClicked");
        Assert.Equal(("easy_1", 1), (Host.scene, MainMenu.CurrentLevel));
    }

    [Fact]
    public void MenuExtrasQuitShowMoreAppsAndAds()
    {
        Do("press MainMenu OnDownLoadFreeGameClicked");
        Assert.Equal(1, Count("ad: more apps"));
        // With timeCB at 300, the first interstitial comes between 299 and 301 seconds and the
        // second between 898 and 901, about 600 seconds later.
        MainMenu.timeCB = 300;
        Do("run 299");
        Assert.Equal(0, Count("ad: interstitial"));
        Do("run 2", "run 597");
        Assert.Equal(1, Count("ad: interstitial"));
        Do("run 3");
        Assert.Equal(2, Count("ad: interstitial"));
        // This handler sets Engine.quit.
        Do("press MainMenu OnQualityChanged");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void LevelStartSetsTheViewAndHidesThePanels()
    {
        // Each row is a screen width, height and expected field of view; level 1 reloads for every
        // row, which is why six "ads: started" lines appear.
        foreach (var (w, h, fov) in new[] { (768, 1024, 20.8f), (720, 1280, 27.73f), (800, 1280, 24f), (600, 1280, 26f), (480, 854, 27f), (600, 800, 26f) })
        {
            (Screen.width, Screen.height) = (w, h);
            Level(1);
            Assert.Equal(fov, Camera.main.fieldOfView, 2);
        }
        Assert.NotNull(GameObject.Find("UI(Clone)"));
        Assert.Same(Obj("MusicManager(Clone)").GetComponent<MusicManager>(), MusicManager.Instance);
        Assert.False(Obj("upperPanel").activeInHierarchy || Obj("NextLevelMenu").activeInHierarchy);
        Assert.Equal(6, Count("ads: started"));
    }

    [Fact]
    public void RollingFollowsKeysAndTiltWithSoundAndCamera()
    {
        Level(1);
        var rolling = Obj("GameController").GetComponent<AudioSource>();
        // Right moves the ball toward +z and up moves it toward -x.
        Do("key right 0.2");
        Assert.True(Ball.velocity.z > 1 && Ball.transform.position.z > 0);
        Assert.True(rolling.isPlaying);
        Do("key up 0.2");
        Assert.True(Ball.velocity.x < -1);

        // The asserted speeds are 250 times the tilt: 0.0016 gives 0.4 and 2 gives 500. A tilt of
        // 0.0008 is low enough that the rolling sound stops.
        Do("tilt 0.0016 0", "run 2");
        Assert.Equal(0.4f, Ball.velocity.z, 2);
        Assert.Equal(0.8f, rolling.volume, 2);
        Assert.True(rolling.isPlaying);
        Do("tilt 0.0008 0", "run 2");
        Assert.False(rolling.isPlaying);

        // The second tilt value is negated onto x, so -2 gives +500 on x, while the first value
        // gives +500 on z.
        Do("tilt 2 -2", "run 10");
        Assert.InRange(Camera.main.transform.position.x, 0.9f, 1f);
        Assert.InRange(Camera.main.transform.position.z, 0.9f, 1f);
        Assert.Equal(500f, Ball.velocity.x, 2);
        Assert.Equal(500f, Ball.velocity.z, 2);
    }

    [Fact]
    public void WrongHoleGlidesDropsAndRestarts()
    {
        Level(1);
        var game = Obj("GameController").GetComponent<GameController>();
        var view = Obj("ballView").renderer;
        // Tube 1 is a wrong hole at (5, 5). The ball glides toward it, at 50/12 on x after 0.15 s,
        // reaches z 5 at 0.2 s, then falls at -40 through trigger colliders.
        Do("touch tube 1");
        Assert.Equal(1, Count("sound: fall volume 1"));
        Assert.Same(game.ballMat_duringFalling, view.material);
        Do("run 0.15");
        Assert.Equal(5 * 10 / 12f, Ball.transform.position.x, 3);
        Assert.Equal(0f, Ball.velocity.y);
        Assert.False(Ball.collider.isTrigger);
        Do("run 0.05");
        Assert.Equal(5f, Ball.transform.position.z, 3);
        Assert.Equal(-40f, Ball.velocity.y);
        Assert.True(Ball.collider.isTrigger && game.gameBox.isTrigger);
        Assert.False(Obj("tube").collider.isTrigger);

        // After the drop the ball is back at x 0 and the colliders are solid again; the game
        // material returns only 0.1 s later.
        Do("run 0.6");
        Assert.Equal((0f, 0f), (Ball.transform.position.x, Ball.velocity.y));
        Assert.False(Ball.collider.isTrigger || game.gameBox.isTrigger);
        Assert.True(Obj("tube").collider.isTrigger);
        Assert.Same(game.ballMat_duringFalling, view.material);
        Do("run 0.1");
        Assert.Same(game.ballMat_duringGame, view.material);
    }

    [Fact]
    public void SparkRestartsAndWallsSlowTheBall()
    {
        Level(1);
        var wall = Obj("wall_north");
        // One wall hit halves z speed from 1.2 to 0.6; a second hit right after it plays no new
        // hit sound.
        Ball.velocity = new Vector3(0, 0, 1.2f);
        Obj("ball").SendMessage("OnCollisionEnter", new Collision(wall));
        Assert.Equal(0.6f, Ball.velocity.z, 4);
        Assert.Equal(1, Count("sound: hit volume 1"));
        Obj("ball").SendMessage("OnCollisionEnter", new Collision(wall));
        Assert.Equal(1, Count("sound: hit volume 1"));

        // The spark freezes the ball as kinematic for at least 0.2 s; by 0.3 s it is released at
        // the start, z 0.
        Do("key left 0.5", "hit Spark");
        Assert.Equal(1, Count("sound: sparkHit volume 0.25"));
        Assert.True(Ball.isKinematic);
        var stopped = Ball.transform.position;
        Do("run 0.2");
        Assert.Equal(stopped.z, Ball.transform.position.z);
        Do("run 0.1");
        Assert.False(Ball.isKinematic);
        Assert.Equal(0f, Ball.transform.position.z);
    }

    [Fact]
    public void RightHoleWinsOpensTheNextLevelAndSavesIt()
    {
        Level(1);
        // At timeCB 449 the win opens and saves level 2 but logs no reward or interstitial; at 450
        // it logs one of each.
        MainMenu.timeCB = 449;
        Do("touch tube 4", "run 1.5");
        Assert.Equal(1, Count("sound: win volume 1"));
        Assert.True(Obj("NextLevelMenu").activeSelf);
        Assert.True(Ball.transform.position.y < -30);
        Assert.Equal((2, 2), (MainMenu.countOpenedEasy, PlayerPrefs.GetInt("labyrinth_count_easy_opened")));
        Assert.Equal(0, Count("ad: interstitial") + Count("reward: mission complete"));
        MainMenu.timeCB = 0;

        // Winning an already passed level keeps 3 open, and level 32, the last, leaves the count
        // at 32.
        Level(1, openedEasy: 3);
        Do("touch tube 4");
        Assert.Equal(3, MainMenu.countOpenedEasy);
        Level(32, openedEasy: 32);
        Do("touch tube 4");
        Assert.Equal(32, MainMenu.countOpenedEasy);
        Level(1, GameMode.hard);
        Do("touch tube 4");
        Assert.Equal(2, PlayerPrefs.GetInt("labyrinth_count_hard_opened"));

        Level(2, openedEasy: 2);
        MainMenu.timeCB = 450;
        Do("touch tube 4");
        Assert.Equal(1, Count("reward: mission complete"));
        Assert.Equal(1, Count("ad: interstitial"));
        MainMenu.timeCB = 900;
        Do("press NextLevelMenu OnRestartClicked");
        Assert.Equal(2, Count("ad: interstitial"));
        Assert.False(Obj("NextLevelMenu").activeSelf);
        Assert.Equal(0f, Ball.transform.position.y);
    }

    [Fact]
    public void NextLevelMenuGoesOnOrBack()
    {
        Level(2);
        Do("touch tube 4", "press NextLevelMenu OnNextLevelClicked");
        Assert.Equal(("easy_3", 3), (Host.scene, MainMenu.CurrentLevel));
        Assert.Equal(1, Count("ads: disabled"));
        // Next from level 32 reloads easy_32 rather than moving past it.
        Level(32, openedEasy: 32);
        Do("touch tube 4", "press NextLevelMenu OnNextLevelClicked");
        Assert.Equal(("easy_32", 32), (Host.scene, MainMenu.CurrentLevel));
        Do("press NextLevelMenu OnMainMenuClicked");
        Assert.Equal("MainMenu", Host.scene);
    }

    [Fact]
    public void UpperPanelShowsOnTapAndMovesBetweenLevels()
    {
        Level(1);
        // On 768x1024 a tap shows only the background, not the arrows or label; a second tap hides
        // it, and left alone it hides between 1.9 and 2.1 s.
        Do("tap");
        Assert.True(Obj("upperPanel").activeInHierarchy && Obj("topBackground").activeSelf);
        Assert.False(Obj("prevLevel").activeSelf || Obj("nextLevel").activeSelf || Obj("levelLabel").activeSelf);
        Do("tap");
        Assert.False(Obj("upperPanel").activeInHierarchy);
        Do("tap", "run 1.9");
        Assert.True(Obj("upperPanel").activeInHierarchy);
        Do("run 0.2");
        Assert.False(Obj("upperPanel").activeInHierarchy);
        // After a win, a tap no longer shows the panel.
        Do("touch tube 4", "tap");
        Assert.False(Obj("upperPanel").activeInHierarchy);

        (Screen.width, Screen.height) = (640, 1136);
        Level(2, openedEasy: 3);
        Assert.True(Obj("levelLabel").activeSelf);
        Assert.Equal("Level 2", Obj("levelLabel").GetComponent<UILabel>().text);
        Do("tap");
        Assert.True(Obj("prevLevel").activeSelf && Obj("nextLevel").activeSelf && Obj("topBackground").activeSelf);
        Assert.False(Obj("levelLabel").activeSelf);
        Do("press upperPanel NextLevel");
        Assert.Equal(("easy_3", 3), (Host.scene, MainMenu.CurrentLevel));
        Do("tap", "press upperPanel PrevLevel");
        Assert.Equal(("easy_2", 2), (Host.scene, MainMenu.CurrentLevel));
        Do("tap", "press upperPanel OnMainMenuClicked");
        Assert.Equal("MainMenu", Host.scene);
    }

    [Fact]
    public void MaskToolsWriteTheHoleMapAndAdjustTheTubePlanes()
    {
        Do("adjustholes", "mapholes level1");
        Level(1);
        var png = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(data, "Masks_png", "level1.png")), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
        // Image rows run top-down, so the y coordinate is flipped with 2047 - y before indexing
        // the RGBA bytes.
        int Alpha(int x, int y) => png.Data[((2047 - y) * 2048 + x) * 4 + 3];
        // Tube 1 stands at (5, 5): pixel (592, 512); tube 4 at (5, -5): pixel (592, 1536).
        Assert.Equal((0, 0, 0, 255, 255), (Alpha(592, 512), Alpha(592 + 85, 512), Alpha(592, 1536), Alpha(592 + 87, 512), Alpha(1000, 1000)));

        var planes = Engine.objects.Where(g => g.name == "plane").Select(g => g.renderer.sharedMaterial).ToList();
        Assert.Equal(4, planes.Distinct().Count());
        // Each plane's texture window is 0.1 × 2048 ≈ 205 pixels wide, starting 0.05 before its
        // hole pixel, so 592/2048 - 0.05 for tube 1.
        Assert.Equal((592 / 2048f - 0.05f, 512 / 2048f - 0.05f, 0.1f), (planes[0].mainTextureOffset.x, planes[0].mainTextureOffset.y, planes[0].mainTextureScale.x));
        Assert.Equal(1536 / 2048f - 0.05f, planes[3].mainTextureOffset.y);
    }

    [Fact]
    public void SceneBehavioursMoveTurnPlayAndToggle()
    {
        Host.Load("easy_1");
        var spark = Obj("Spark").GetComponent<SparkManager>();
        (spark.minTime, spark.maxTime) = (0.5f, 0.5f);
        (Obj("ambient").GetComponent<PlaySound>().min, Obj("ambient").GetComponent<PlaySound>().max) = (0.5f, 0.5f);
        var lightning = Obj("lightning").renderer.sharedMaterial;
        Do("run 0.45");
        Assert.False(Obj("sparkBolt").activeSelf || Obj("ambient").GetComponent<AudioSource>().isPlaying);
        Assert.Equal(0.9f, Obj("mover").transform.position.x, 3);
        // |q.y| = sin 27° means a 54° turn about y in 0.45 s, which is 120° per second.
        Assert.Equal(MathF.Sin(27 * MathF.PI / 180), MathF.Abs(Obj("spinner").transform.rotation.y), 3);
        var r = Obj("sign").transform.rotation;
        Assert.Equal(1f, System.Numerics.Vector3.Transform(System.Numerics.Vector3.UnitZ, new System.Numerics.Quaternion(r.x, r.y, r.z, r.w)).Y, 3);
        Assert.Equal((0.25f, 2f), (Obj("floor").renderer.material.mainTextureOffset.x, Obj("floor").renderer.material.mainTextureScale.y));
        // The shared material keeps seed 0 while the renderer's own material gets a nonzero seed.
        Assert.Equal(0f, lightning.GetFloat("_StartSeed"));
        Assert.InRange(Obj("lightning").renderer.material.GetFloat("_StartSeed"), 0.001f, 1000f);

        Do("run 0.1");
        Assert.True(Obj("ambient").GetComponent<AudioSource>().isPlaying);
        Do("run 1");
        Assert.True(Obj("sparkBolt").activeSelf);
        Do("run 0.5");
        Assert.False(Obj("sparkBolt").activeSelf);
        spark.alwaysActive = true;
        Do("run 0.5");
        Assert.False(Obj("sparkBolt").activeSelf);
        Assert.InRange(Obj("mover").transform.position.x, 2.85f, 2.95f);

        // Touching winZone logs "Win!" once, and pause logs "ads paused True" once.
        Do("touch winZone", "pause");
        Assert.Equal((1, 1), (Count("Win!"), Count("ads: paused True")));
    }
}
