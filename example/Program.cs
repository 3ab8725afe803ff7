// The host: does the engine's part through the engine stand-in. It builds the MainMenu and level scenes as
// placeholders with no art, loads the one a script asks for, and runs the game from typed commands, one a
// line, printing what a player would see and hear.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// State shared by Load, Run, Execute and the two builders. The adjustholes and mapholes flags are
/// only read when a level is built, so they take effect from the next level loaded. They are never
/// reset.
/// </summary>
public static class Host
{
    /// <summary>Build index 0 is MainMenu, N is easy_N; the hard levels follow.</summary>
    static readonly string[] scenes = Enumerable.Range(1, 32).Select(n => "easy_" + n)
        .Concat(Enumerable.Range(1, 19).Select(n => "hard_" + n)).Prepend("MainMenu").ToArray();

    /// <summary>
    /// Name of the scene Load built last. State branches on it to choose between the menu report
    /// and the board report.
    /// </summary>
    public static string scene;
    /// <summary>
    /// Load sets this and Run clears it before each frame, so Run can tell that a frame's end
    /// handed a scene load to the loader.
    /// </summary>
    static bool loaded;
    public static bool adjustHoles, makeMapHoles;
    public static string mapHolesName = "";

    /// <summary>
    /// The loop ends on end of input or once a script has set Engine.quit. A failing command prints
    /// its innermost exception's message and the loop goes on, so the scene may be left part-way
    /// changed.
    /// </summary>
    public static void Main()
    {
        // Relative to the working directory, so the saved prefs file and the Masks_png folder live
        // under ./data.
        Start(Path.GetFullPath("data"));
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null)
        {
            try { Execute(line); }
            catch (Exception e) { Console.WriteLine("error: " + e.GetBaseException().Message); }
        }
    }

    /// <summary>
    /// The order matters. dataPath comes first because PlayerPrefs and the mask folder are under
    /// it. The loader is registered before any frame, so a script's Application.LoadLevel reaches
    /// Load. Run(0) plays the menu's first frame, so its Start methods have run before the first
    /// command.
    /// </summary>
    public static void Start(string dataPath)
    {
        Application.dataPath = dataPath;
        Directory.CreateDirectory(Path.Combine(dataPath, "Masks_png"));
        Engine.quit = false;
        Engine.loader = Load;
        Load(0);
        Run(0);
    }

    public static void Load(object level)
    {
        // An int is a build index: 0 gives MainMenu, 32 gives easy_32 and 33 gives hard_1.
        // Anything else must be a string equal to a scene name. An index of -1 or 52, or an
        // unknown name, gives null.
        string name = level is int index ? scenes.ElementAtOrDefault(index) : scenes.FirstOrDefault(s => s.Equals(level));
        if (name == null)
        {
            Console.WriteLine("no scene " + level);
            // The current scene stays as it is.
            return;
        }
        // The old objects get OnDisable and leave Engine.objects first, and the timers are
        // dropped. Each object built next then joins a fresh list through the GameObject
        // constructor.
        Engine.Unload();
        scene = name;
        loaded = true;
        Console.WriteLine("scene: " + name);
        // Every scene other than MainMenu gets the same board.
        if (name == "MainMenu") BuildMenu();
        else BuildLevel();
    }

    public static void Execute(string line)
    {
        // Empty entries are dropped, so a blank line gives no words and hits the null case. A
        // missing argument throws IndexOutOfRangeException, which Main reports.
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The invariant culture makes "0.5" parse the same whatever the machine's locale.
        float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
        switch (a.FirstOrDefault())
        {
            case null: break;
            // Parsed as float and then truncated, so "screen 768.9 1024" sets a width of 768.
            case "screen": Screen.width = (int)F(1); Screen.height = (int)F(2); break;
            case "run": Run(F(1)); break;
            // The message goes to every behaviour on the first active object of that name. One
            // frame then runs so its effect shows.
            case "press": Active(a[1]).SendMessage(a[2]); Run(0); break;
            // The number is 1-based among the first active grid's children in the order they were
            // added: "level 3" clicks GetChild(2).
            case "level": Active("grid").transform.GetChild((int)F(1) - 1).gameObject.SendMessage("OnPlayClicked"); Run(0); break;
            // The key is held for the given time and then released. For example, "key left 0.5"
            // gives 30 frames with "left" in Input.keys.
            case "key": Input.keys.Add(a[1]); Run(F(2)); Input.keys.Remove(a[1]); break;
            // The tilt stays until the next tilt command. No frame runs here.
            case "tilt": Input.acceleration = new Vector3(F(1), F(2), 0); break;
            // Engine.Frame clears mouseUp at its end, so the tap is seen by exactly the one frame
            // Run(0) plays.
            case "tap": Input.mouseUp = true; Run(0); break;
            case "touch":
            case "hit":
                var ball = Active("ball");
                // An optional third word picks the n-th active object of that name, counting from
                // 1. "touch tube 4" gives the fourth tube built, which is the right hole at (5, 0,
                // -5).
                var other = Active(a[1], a.Length > 2 ? (int)F(2) : 1);
                // Both sides get the message, the ball first. A trigger passes the other object's
                // collider, and a collision passes a Collision naming the other object.
                if (a[0] == "touch")
                {
                    ball.SendMessage("OnTriggerEnter", other.collider);
                    other.SendMessage("OnTriggerEnter", ball.collider);
                }
                else
                {
                    ball.SendMessage("OnCollisionEnter", new Collision(other));
                    other.SendMessage("OnCollisionEnter", new Collision(ball));
                }
                Run(0);
                break;
            case "pause":
            case "resume":
                // The list is copied because a handler may add or remove objects. Every object
                // gets the message, inactive ones too, with true for pause. No frame runs.
                foreach (var g in Engine.objects.ToList()) g.SendMessage("OnApplicationPause", a[0] == "pause");
                break;
            case "adjustholes": adjustHoles = true; break;
            case "mapholes": makeMapHoles = true; mapHolesName = a[1]; break;
            case "state": State(); break;
            // Any also finds inactive objects, unlike the Active lookup used by press.
            case "show": Show(Any(a[1])); break;
            default: Console.WriteLine("unknown command " + a[0]); break;
        }
    }

    /// <summary>Frames of 1/60 s for that many seconds; at least one, and a newly loaded scene plays its first.</summary>
    static void Run(float seconds)
    {
        // The number of frames is the seconds times 60, rounded, and at least 1. So 0.5 gives 30,
        // and both 0 and 0.001 give 1. The loop stops early once quit is set.
        for (int i = Math.Max(1, (int)Math.Round(seconds * 60)); i > 0 && !Engine.quit; i--)
        {
            loaded = false;
            Engine.Frame(1 / 60f);
            // When this frame's end loaded a scene, at least one more frame runs, so the new
            // scene's Start methods have run before the command returns.
            if (loaded) i = Math.Max(i, 2);
        }
    }

    /// <summary>
    /// The n-th active object of that name, counting from 1, in Engine.objects order. Too few
    /// matches throw, and Main prints "error: no active ...".
    /// </summary>
    static GameObject Active(string name, int n = 1) =>
        Engine.objects.Where(g => g.name == name && g.activeInHierarchy).ElementAtOrDefault(n - 1) ?? throw new ArgumentException("no active " + name);

    /// <summary>
    /// The first object of that name, active or not.
    /// </summary>
    static GameObject Any(string name) => Engine.objects.FirstOrDefault(g => g.name == name) ?? throw new ArgumentException("no " + name);

    static void State()
    {
        Console.WriteLine($"scene {scene}, mode {MainMenu.gameMode}, level {MainMenu.CurrentLevel}, opened easy {MainMenu.countOpenedEasy} hard {MainMenu.countOpenedHard}");
        if (scene == "MainMenu")
        {
            // The first active page built by BuildMenu. First throws if no page is active.
            var page = Engine.objects.First(g => g.name.EndsWith("Page") && g.activeSelf);
            var bar = page.GetComponentInChildren<UIScrollBar>();
            Console.WriteLine($"page {page.name}" + (bar == null ? "" : $", scroll bar {bar.value:0.000}"));
            var grid = page.GetComponentInChildren<UIGrid>()?.transform;
            for (int i = 0; grid != null && i < grid.childCount; i++)
            {
                var item = grid.GetChild(i);
                var labels = Enumerable.Range(0, item.childCount).Select(c => item.GetChild(c).GetComponent<UILabel>()?.text);
                // An item's non-null label texts, joined. An item with no UILabel child, such as a
                // coming-soon copy, is shown by its object name.
                Console.Write($"{string.Join(" ", labels.Where(t => t != null).DefaultIfEmpty(item.gameObject.name))} at {item.localPosition.y}; ");
            }
            Console.WriteLine();
            return;
        }
        // The UI and music prefabs are out of Engine.objects, so names such as levelLabel and
        // upperPanel resolve to the instantiated copy. Only the copy's root gets "(Clone)" added.
        var ball = Any("ball").rigidbody;
        var rolling = Any("GameController").GetComponent<AudioSource>();
        var camera = Camera.main;
        Console.WriteLine($"upper panel {Any("upperPanel").activeInHierarchy}, next level menu {Any("NextLevelMenu").activeInHierarchy}, label \"{Any("levelLabel").GetComponent<UILabel>().text}\"");
        Console.WriteLine($"ball {ball.transform.position} velocity {ball.velocity}, rolling sound {rolling.isPlaying} volume {rolling.volume:0.00}");
        Console.WriteLine($"camera {camera.transform.position} field of view {camera.fieldOfView:0.0}");
    }

    static void Show(GameObject g)
    {
        Console.Write($"{g.name}: active {g.activeInHierarchy}, position {g.transform.position}, rotation {g.transform.rotation}");
        // sharedMaterial is read so that showing an object never gives it the private copy that
        // the material property would make.
        var material = g.renderer?.sharedMaterial;
        if (material != null)
            Console.Write($", material {material.name} offset {material.mainTextureOffset} scale {material.mainTextureScale}");
        var sound = g.GetComponent<AudioSource>();
        if (sound != null)
            Console.Write(", sound playing " + sound.isPlaying);
        Console.WriteLine();
    }

    /// <summary>
    /// GameObject's constructor has already put the object in the scene list. SetActive runs before
    /// any behaviour is added, so no message is sent for it here.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var g = new GameObject(name);
        g.transform.parent = parent;
        g.SetActive(active);
        return g;
    }

    /// <summary>
    /// Each component gets its own new object.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component, new() => Make(name, parent).AddComponent<T>();

    /// <summary>Sets a serialized field by name, as the engine does from the scene file.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// The Set calls use private field names; a name that does not match makes GetField return null
    /// and SetValue throw. The item and coming-soon templates are taken out of the scene once
    /// built, so they get no Start and no lookup finds them.
    /// </summary>
    static void BuildMenu()
    {
        var item = Add<itemlevel>("itemlevel");
        Set(item, "_levelLabel", Add<UILabel>("levelLabel", item.transform));
        Set(item, "_background", Add<UISprite>("background", item.transform));
        var action = Add<UILabel>("actionLabel", item.transform);
        action.text = "Play";
        Set(item, "_actionLabel", action);
        var comingSoon = Add<UISprite>("comingSoon");
        Engine.Prefab(item.gameObject);
        Engine.Prefab(comingSoon.gameObject);

        // All pages start active, so that MainMenu.Start finds each grid.
        var pages = new[] { "mainPage", "modePage", "easyPage", "hardPage" }.Select(n => Make(n)).ToArray();
        // The mode page gets a scroll bar but no grid. The easy and hard pages get both.
        Add<UIScrollBar>("scrollBar", pages[1].transform);
        foreach (var page in pages.Skip(2))
        {
            Add<UIGrid>("grid", page.transform);
            Add<UIScrollBar>("scrollBar", page.transform);
        }
        var menu = Add<MainMenu>("MainMenu");
        Set(menu, "_levelPrefab", item.gameObject);
        // The wait message starts inactive.
        Set(menu, "_messageWait", Make("waitMessage", null, false));
        Set(menu, "_pages", pages);
        Set(menu, "_chooseModeItems", new[] { Add<UISprite>("easyItem", pages[1].transform), Add<UISprite>("hardItem", pages[1].transform) });
        Set(menu, "_qualityLabel", Add<UILabel>("qualityLabel", pages[0].transform));
        Set(menu, "_comingSoonPrefab", comingSoon.gameObject);

        var levelItem = Add<LevelItem>("levelItem", pages[0].transform);
        Set(levelItem, "_button", Make("button", levelItem.transform));
        Set(levelItem, "_label", Add<UILabel>("label", levelItem.transform));
        // Called once the button and label fields are set.
        levelItem.SetLevelValue(1);
    }

    /// <summary>One board for every level: three wrong holes (tube 1 to 3) and the right one (tube 4).</summary>
    static void BuildLevel()
    {
        // The MainCamera tag lets Camera.main find it. It sits 40 above the board.
        var camera = Add<Camera>("Main Camera");
        camera.gameObject.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 40, 0);
        var box = Add<BoxCollider>("gameBox");
        box.size = new Vector3(20, 1, 20);
        // The ball gets a body and a collider here. Its ball behaviour is added at the end, when
        // GameController is wired.
        var ball = Make("ball");
        var body = ball.AddComponent<Rigidbody>();
        ball.AddComponent<Collider>();
        var plane = Make("planeBall");
        var view = Add<Renderer>("ballView", plane.transform);

        var mask = new Material("holes");
        // The four holes sit at the corners (±5, 0, ±5). Only the last, at (5, 0, -5), is the
        // right one and has a winLight child. All four planes share one mask material.
        foreach (var (x, z, right) in new[] { (5, 5, false), (-5, 5, false), (-5, -5, false), (5, -5, true) })
        {
            var tube = Make("tube");
            // The tag lets FindGameObjectsWithTag("tube") return all four.
            tube.tag = "tube";
            tube.transform.position = new Vector3(x, 0, z);
            tube.AddComponent<Collider>().isTrigger = true;
            Add<Renderer>("plane", tube.transform).sharedMaterial = mask;
            if (right) Make("winLight", tube.transform);
        }
        foreach (var name in new[] { "wall_north", "wall_south", "wall_east", "wall_west" })
            Make(name).AddComponent<Collider>();

        var spark = Add<SparkManager>("Spark");
        spark.gameObject.AddComponent<Collider>();
        spark.startDelay = 1;
        Set(spark, "_spark", Make("sparkBolt", spark.transform));
        var bolt = Add<Renderer>("lightning");
        bolt.sharedMaterial = new Material("lightning");
        bolt.gameObject.AddComponent<LightningBolt>();
        var ambient = Add<AudioSource>("ambient");
        ambient.clip = new AudioClip("ambient");
        ambient.gameObject.AddComponent<PlaySound>();
        var mover = Add<tweenPosition>("mover");
        mover.To = new Vector3(4, 0, 0);
        mover.duration = 2;
        Add<tweenRotate>("spinner").speed = new Vector3(0, 4, 0);
        Add<LookAt>("sign").dir = new Vector3(0, 0, 1);
        var floor = Add<Renderer>("floor");
        floor.sharedMaterial = new Material("wood");
        var scroll = floor.gameObject.AddComponent<ExampleClass>();
        scroll.offsetX = 0.25f;
        scroll.scaleY = 2;
        Add<Collider>("winZone").gameObject.AddComponent<WinChecker>();

        // The UI is built and then made a prefab, so its UpperPanel and NextLevelMenu get no Start
        // until GameController is handed the template and a copy exists. The loading message
        // starts inactive.
        var ui = Make("UI");
        var upper = Add<UpperPanel>("upperPanel", ui.transform);
        foreach (var field in new[] { "_prevLevel", "_nextLevel", "_topBackground" })
            Set(upper, field, Make(field.Substring(1), upper.transform));
        Set(upper, "_levelLabel", Add<UILabel>("levelLabel", upper.transform));
        var next = Add<NextLevelMenu>("NextLevelMenu", ui.transform);
        Set(next, "LoadingMessage", Make("loadingMessage", next.transform, false));
        Engine.Prefab(ui);
        var music = Add<MusicManager>("MusicManager");
        music.gameObject.AddComponent<AudioSource>();
        // Field names as MusicManager declares them, spelled the way it spells them.
        foreach (var (field, clip) in new[] { ("_sounwFall", "fall"), ("_soundWin", "win"), ("_soundHit", "hit"), ("_soundSparkHit", "sparkHit") })
            Set(music, field, new AudioClip(clip));
        Engine.Prefab(music.gameObject);

        // Built last, so in the first frame GameController's Start runs after the Start of every
        // behaviour built before it. Frame calls Start in scene-list order.
        var game = Add<GameController>("GameController");
        game.gameObject.AddComponent<AudioSource>();
        game.ballMat_duringGame = new Material("ballGame");
        game.ballMat_duringFalling = new Material("ballFalling");
        game.visiablePlaneBall = view.gameObject;
        game.planeBall = plane;
        game.gameBox = box;
        game.playerBall = body;
        game.sphere = ball.AddComponent<ball>();
        game.camera = camera.transform;
        game.wood_metal = new AudioClip("wood_metal");
        game.UIprefab = ui;
        game.MusicManagerPrefab = music.gameObject;
        game.angle = 2;
        game.maxAngle = 0.5f;
        game.relaxTime = 0.1f;
        game.attenuation = 0.05f;
        game.up = new Vector3(0, 0, 1);
        game.up2 = new Vector3(0, 0, 1);
        // The host flags are copied when the level is built. Setting them later affects only the
        // next level loaded.
        game.AdjustHoles = adjustHoles;
        game.MakeMapHoles = makeMapHoles;
        game.MapHolesName = mapHolesName;
    }
}
