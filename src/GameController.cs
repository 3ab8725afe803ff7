/*
 * Runs one level of a tilt maze. Each frame it steers the player ball from the arrow keys and the
 * accelerometer, eases the camera toward a tilt-offset rest pose and toggles a tap-shown upper
 * panel. When the ball's inHole event fires or LevelComplete is called, _TurnOffFloor slides the
 * ball over the tube for 0.2 s. Then _FallDown swaps collider trigger flags so the ball drops
 * through, and Restart sets those flags back and resets the ball. Optional tools map tube
 * positions onto a 2048 texture to bake a hole mask PNG or set each tube plane's texture window.
 * Static members of MainMenu carry the game mode, level number, unlock counts and ad timer between
 * scenes.
 */
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameController : MonoBehaviour
{
    public Material ballMat_duringGame;
    public Material ballMat_duringFalling;
    public GameObject visiablePlaneBall;
	public AudioClip wood_metal;
    public Texture2D wood;
    public BoxCollider gameBox;
    public Rigidbody playerBall;
    public Transform camera;
    public ball sphere;

    /// <summary>
    /// Set by the first hole event of an attempt. It stops input handling, starts the restart timer
    /// and blocks further hole events until Restart clears it.
    /// </summary>
    private bool isFail;
    /// <summary>
    /// True only during the 0.2 s slide between _TurnOffFloor and _FallDown.
    /// </summary>
    private bool moveToCenter;
    private Vector3 ballVelocity;
    private Vector3 ballInitPos;
    private GameObject[] tubes;
    /// <summary>
    /// Texel positions on the sizeTex map, built in the same loop and order as tubes, so index p
    /// means the same tube in both.
    /// </summary>
    private List<Vector2> localPosTubes;
    private int dx, dz;
    /// <summary>
    /// Up vectors passed to LookAt: up for the camera and up2 for planeBall.
    /// </summary>
    public Vector3 up;
    public Vector3 up2;

    private Vector3 cameraInitPos;
    /// <summary>
    /// Camera tilt tuning. angle scales the clamped tilt into a position offset, maxAngle caps each
    /// tilt axis, relaxTime is the number of seconds between camera updates, and attenuation is the
    /// fraction of the remaining gap covered per update.
    /// </summary>
    public float angle;
    public float maxAngle;
    public float relaxTime;
    public int discret;
    public float attenuation;
    private float timeToRelax;
    private float timeToRestart;
    
    public GameObject planeBall;
    
    private GameObject UI;
    private GameObject _nextLevelMenu;

    private bool _needShowUI;
    
    public GameObject UIprefab;
    
    
    private bool _isLevelComplete;

    public GameObject MusicManagerPrefab;
    
    /// <summary>
    /// Set in _Init; NextLevelMenu reaches this controller through it.
    /// </summary>
    public static GameController Instance = null;

    public Light light1;
    public Light light2;
    
    //****************************Masks tools
    public bool MakeMapHoles;
    public bool AdjustHoles;
    /// <summary>
    /// Side length of the hole map and hole radius, both in texels.
    /// </summary>
    private int sizeTex = 2048;
    private int sizeHole = 86;
    
    public string MapHolesName = string.Empty;
    
    private float ambient = 0.25f;
    private float intensity = 0.3f;
    
    /// <summary>
    /// Replaced with 250 in _InitLevel, so this starting value lasts only until Start.
    /// </summary>
    private float speed = 1f;
    public float sensitivity = 0.5f;

    void _Init()
    {
        Instance = this;
        
        visiablePlaneBall.renderer.material = ballMat_duringGame;
        
        // These are the rest positions: the camera drifts back toward cameraInitPos, and Restart
        // puts the ball back at ballInitPos.
        cameraInitPos = camera.transform.position;
        ballInitPos = playerBall.transform.localPosition;
        sphere.inHole += _TurnOffFloor;
        
        // Field of view scales with the aspect ratio: for a screen 1280 high and 720 wide, 26 ×
        // 1.778 × 0.6 ≈ 27.7. The cast avoids integer division. The exact-resolution checks below
        // override the result on four screen sizes.
        Camera.main.fieldOfView = 26 * ((float)Screen.height / Screen.width) * 0.6f;
        
        if (Screen.height == 1280 && Screen.width == 800)
        {
            Camera.main.fieldOfView = 24;
        }
        
        if (Screen.height == 1280 && Screen.width == 600)
        {
            Camera.main.fieldOfView = 26;
        }
        
        if (Screen.height == 854 && Screen.width == 480)
        {
            Camera.main.fieldOfView = 27;
        }
        
        if (Screen.height == 800 && Screen.width == 600)
        {
            Camera.main.fieldOfView = 26;
        }
        
        Instantiate(UIprefab, 1000*Vector3.one, Quaternion.identity);
        Instantiate(MusicManagerPrefab, Vector3.zero, Quaternion.identity);

        // GameObject.Find returns only active objects, so the panels are looked up right after the
        // prefabs are created and only then hidden.
        UI = GameObject.Find("upperPanel");
        _nextLevelMenu = GameObject.Find("NextLevelMenu");
        
        UI.SetActive(false);
        _nextLevelMenu.SetActive(false);
    }

    void _InitLevel()
    {
        // Collects every object tagged tube and converts its world x and z into texels of the
        // sizeTex map.
        tubes = GameObject.FindGameObjectsWithTag("tube");
        localPosTubes = new List<Vector2>();
        
        Vector3 size = gameBox.size;

        foreach (GameObject tube in tubes)
        {
            int xLocal, zLocal;
            Vector3 pos = tube.transform.position;
            // Scales the world position by sizeTex over the box size and shifts the box centre to
            // 1024. With box size 20 and x = 5: 5 × 2048 / 20 = 512, plus 1024 gives 1536.
            xLocal = (int)(pos.x * sizeTex/size.x) + sizeTex/2;
            zLocal = (int)(pos.z * sizeTex/size.z) + sizeTex/2;
            
            
            // Both axes are mirrored, and x also gets 80 extra texels: 1536 becomes −1536 + 2048 +
            // 80 = 592, while a z of 1536 becomes 512.
            xLocal = -xLocal + sizeTex +80;
            zLocal = -zLocal + sizeTex;
            
            localPosTubes.Add(new Vector2(xLocal, zLocal));
        }
        
        // These values override the Inspector values of speed and attenuation in every level.
        speed = 250f;
        attenuation = 0.05f;
        
        Camera.main.backgroundColor = Color.black;
        RenderSettings.ambientLight = new Color(0.35f, 0.35f, 0.35f, 1f);
    }

    void _CreateMaskHoleAndSaveToHDD()
    {
        // Draws a 512 texture centred on (256, 256) that is opaque white only on a ring with
        // radius 166 to 255. A pixel 200 texels from the centre stays white, and the centre is
        // transparent. The result is saved as one_hole_mask.png under Masks_png, and
        // FileMode.Create overwrites any existing file.
        Texture2D aTexture = new Texture2D(512, 512);
        for (int i = 0; i < 512; i++)
        {
            for (int j = 0; j < 512; j++)
            {
                int x = 256 - i;
                int y = 256 - j;

                float r = Mathf.Sqrt(x*x + y*y);
                Color color = Color.white;
                if (r < 166 || r> 255)
                {
                    color = new Color(1f, 1f, 1f, 0);
                }
                
                aTexture.SetPixel(i, j, color);
            }
        }
        
        aTexture.Apply();
        
        byte[] bytes = aTexture.EncodeToPNG();

        var file = File.Open(Application.dataPath + "/Masks_png/" + "one_hole_mask.png", FileMode.Create);
        var binary = new BinaryWriter(file);
        binary.Write(bytes);
        file.Close();
    }

    void _CreateMapHolesAndSaveToHDD()
    {
        // Every texel starts opaque white and becomes transparent when it lies within sizeHole
        // (86) texels of any tube position. That requires _InitLevel to have filled localPosTubes,
        // and every tube is checked for each of the 2048 × 2048 texels.
        Texture2D aTexture = new Texture2D(sizeTex, sizeTex);
        for (int i = 0; i < sizeTex; i++)
        {
            for (int j = 0; j < sizeTex; j++)
            {
                Color color = Color.white;
                for (int p = 0; p < localPosTubes.Count; p++)
                {
                    int x = (int) localPosTubes[p].x;
                    int y = (int) localPosTubes[p].y;
                    
                    float r2 = Mathf.Sqrt((x - i)*(x - i) + (y - j)*(y - j));
                    
                    if (r2 < sizeHole)
                    {
                        color = new Color(1f, 1f, 1f, 0);        
                    }
                }
                
                aTexture.SetPixel(i, j, color);
            }
        }
        
        aTexture.Apply();
        
        byte[] bytes = aTexture.EncodeToPNG();

        // The file name comes from MapHolesName. The Masks_png folder must already exist under the
        // data path.
        var file = File.Open(Application.dataPath + "/Masks_png/" + MapHolesName + ".png", FileMode.Create);
        var binary = new BinaryWriter(file);
        binary.Write(bytes);
        file.Close();
    }

    private void _AdjustTubesPlanes()
    {
        for (int p = 0; p < tubes.Length; p++)
        {
            // Each tube's first child plane gets a 0.1 × 0.1 window of its texture, offset so the
            // tube's texel sits in the middle. For x = 592: 592 / 2048 − 0.05 ≈ 0.239, so the
            // window spans about 0.239 to 0.339.
            GameObject aTubePlane = tubes[p].transform.GetChild(0).gameObject;

            int x = (int)localPosTubes[p].x;
            int y = (int)localPosTubes[p].y;
            
            float x1 = x*1.0f/sizeTex - 0.05f;
            float y1 = y*1.0f/sizeTex - 0.05f;
            
            aTubePlane.renderer.material.mainTextureOffset = new Vector2(x1, y1);
            aTubePlane.renderer.material.mainTextureScale = new Vector2(0.1f, 0.1f);
        }
    }

    /// <summary>
    /// Handles both a wrong hole and a win, since LevelComplete calls it too. isFail means only the
    /// first hole event of an attempt counts. The sound depends on _isLevelComplete, so that flag
    /// must already be set.
    /// </summary>
    private void _TurnOffFloor(Vector3 posTube)
    {
        if (!isFail)
        {
            if (!_isLevelComplete)
            {
                MusicManager.Instance.PlaySound(MusicManager.SoundID.fall);
            }
            else
            {
                MusicManager.Instance.PlaySound(MusicManager.SoundID.win);
            }
            
            visiablePlaneBall.renderer.material = ballMat_duringFalling;
            // Physics velocity is zeroed so that only the manual slide in _UpdateScene moves the
            // ball until _FallDown.
            playerBall.velocity = Vector3.zero;
            isFail = true;
            moveToCenter = true;
            // Horizontal offset from the ball to posTube, divided by 0.2 s. At this speed the ball
            // covers the gap exactly in the 0.2 s before _FallDown; an offset of 1 unit gives 5
            // units per second.
            ballVelocity = new Vector3(posTube.x - playerBall.transform.localPosition.x, 0, posTube.z - playerBall.transform.localPosition.z);
            ballVelocity /= 0.2f;
            Invoke("_FallDown", 0.2f);
        }
    }

    void _FallDown()
    {
        // Drops the ball straight down. The ball and box colliders become triggers and the tubes
        // become solid, so the ball passes through the box; Restart sets all three back.
        playerBall.velocity = new Vector3(0, -40, 0);
        playerBall.gameObject.GetComponent<Collider>().isTrigger = true;
        moveToCenter = false;

        gameBox.isTrigger = true;
        foreach(GameObject tube in tubes)
        {
           tube.collider.isTrigger = false;
        }
    }

    void _UpdateScene()
    {
		// Does nothing while the ball's rigidbody is kinematic; Restart clears that flag.
		if (playerBall.isKinematic)
			return;
		
        // The plane follows the ball and turns to face the camera.
        planeBall.transform.localPosition = playerBall.transform.localPosition;
        planeBall.transform.LookAt(camera.transform, up2);
        
        if (!isFail)
        {
            // Each arrow key adds 0.1 × speed × deltaTime along one axis. With speed 250 at 60
            // frames per second, that is about 0.42 units per second each frame. Left and right
            // act on z; up and down act on x.
            if (Input.GetKey("left"))
            {
                playerBall.velocity += 0.1f * Vector3.back * speed * Time.deltaTime;
            }
            if (Input.GetKey("right"))
            {
                playerBall.velocity += 0.1f * Vector3.forward * speed * Time.deltaTime;
            }
            if (Input.GetKey("up"))
            {
                playerBall.velocity += 0.1f * Vector3.left *speed * Time.deltaTime;
            }
            if (Input.GetKey("down"))
            {
                playerBall.velocity += 0.1f * Vector3.right * speed * Time.deltaTime;
            }

            // Pulls velocity toward a tilt target of (−acceleration.y, 0, acceleration.x) × speed
            // by sensitivity × 0.5 of the gap each frame; at sensitivity 0.5 that is a quarter of
            // the gap. The target has no y part, so vertical velocity is damped by the same
            // fraction.
            playerBall.velocity += sensitivity * 0.5f * ((Vector3.right * -Input.acceleration.y + Vector3.forward * Input.acceleration.x) *speed - playerBall.velocity);
		
		    if (!audio.isPlaying)
			{
				audio.clip = wood_metal;
        		audio.Play();
			}
		
			Vector3 velocity = playerBall.velocity;
			// Rolling-sound volume is twice the ball's speed. The clip stops while the stored
			// volume is under 0.5, which is roughly a speed below 0.25.
			float len = Mathf.Sqrt(velocity.x * velocity.x + velocity.y * velocity.y + velocity.z * velocity.z) * 2;
			audio.volume = len;
			
			if (audio.volume < 0.5f)
				audio.Stop();
        }
        else
        {
            if (moveToCenter)
            {
				if (audio.isPlaying)
        			audio.Stop();
				
                // Slides the ball toward the tube by hand while the physics velocity stays zero.
                playerBall.transform.localPosition += ballVelocity*Time.deltaTime;
            }
            
            // Counts up from the failed hole. Update calls Restart once this passes 0.75 s, unless
            // the level is complete.
            timeToRestart += Time.deltaTime;
        }
		
        timeToRelax +=Time.deltaTime;

        
        float ax;
        float ay;
        
        // The camera reacts only every relaxTime seconds. Each tilt axis is clamped to ±maxAngle
        // and keeps its sign; ax = −0.8 with maxAngle 0.5 becomes −0.5.
        if (timeToRelax >= relaxTime)
        {
            timeToRelax = 0;
            ax = Input.acceleration.x;
            ay = Input.acceleration.y;
            
            if (Mathf.Abs(ax) > maxAngle)
            {
                ax = ax / Mathf.Abs(ax) * maxAngle;
            }
            
            if (Mathf.Abs(ay) > maxAngle)
            {
                ay = ay / Mathf.Abs(ay) * maxAngle;
            }
            
            // Moves the camera attenuation (0.05) of the way to cameraInitPos plus (ax × angle, 0,
            // −ay × angle). With ax 0.2, angle 10 and the camera at rest, the target is 2 units
            // along x and this step moves 0.1.
            camera.transform.position = camera.transform.position +
            (cameraInitPos + new Vector3(ax * angle, 0 , -ay * angle) - camera.transform.position) * attenuation;
            
            camera.LookAt(gameBox.transform, up);
        }
    }

    public void Restart()
    {
        // Shows an ad once the shared timer reaches 900 s, then resets the timer.
        if (MainMenu.timeCB >= 900)
        {
            MainMenu.timeCB = 0;
            CBHelper.ShowAd();
        }
		
        playerBall.isKinematic = false;
        _isLevelComplete = false;
        _nextLevelMenu.SetActive(false);

        playerBall.gameObject.GetComponent<Collider>().isTrigger = false;
        
        timeToRestart = 0;
        isFail = false;
        moveToCenter = false;
        playerBall.transform.localPosition = ballInitPos;
        playerBall.velocity = Vector3.zero;

        // Sets back the trigger flags that _FallDown changed.
        gameBox.collider.isTrigger = false;
        foreach (GameObject tube in tubes)
        {
            tube.collider.isTrigger = true;
        }
        
        // The in-game ball material returns after 0.1 s rather than at once.
        StartCoroutine(ChangeMaterial());
    }

    IEnumerator ChangeMaterial()
    {
        yield return new WaitForSeconds(0.1f);
        visiablePlaneBall.renderer.material = ballMat_duringGame;
    }

    void Start ()
	{
	    _Init();
	    _InitLevel();

        // The mask tools read tubes and localPosTubes, so they must run after _InitLevel.
        if (AdjustHoles)
        {
            _AdjustTubesPlanes();
        }

        if (MakeMapHoles)
        {
            _CreateMapHolesAndSaveToHDD();
        }

        AdAdapter.StartShowAds();
    }

    private bool _showoptions = false;
    public float timeToHideMenu;
    void _UpdateUI()
    {
        // A released mouse button or tap toggles the upper panel, except after completion. Showing
        // the panel arms a 2 s timer that hides it again.
        if (Input.GetMouseButtonUp(0) && !_isLevelComplete)
        {
            _needShowUI = !_needShowUI;
            if (_needShowUI)
            {
                timeToHideMenu = 2f;
            }

            UI.SetActive(_needShowUI);

            if (UpperPanel.Instance != null)
            {
                UpperPanel.Instance.HideInActiveButtons();

                UpperPanel.Instance.SetActiveTopBackground(_needShowUI);
            }

        }

        if (_needShowUI)
        {
            // The countdown already starts in the frame the panel is shown.
            timeToHideMenu -= Time.deltaTime;

            if (timeToHideMenu <= 0)
            {
                _needShowUI = false;

                UI.SetActive(_needShowUI);

                if (UpperPanel.Instance != null)
                {
                    UpperPanel.Instance.SetActiveTopBackground(_needShowUI);
                }
            }
        }
    }
    
    void OnApplicationPause(bool paused) 
	{
		CBHelper.CBPause(paused);
	}
	
	void OnDisable()
	{
		CBHelper.CBDisable();
	}
	
	void _UpdateCB()
	{
		MainMenu.timeCB+=Time.deltaTime;
	}

    void Update()
    {
        // _UpdateScene runs first, so this frame's timeToRestart is counted before the restart
        // check.
        _UpdateScene();
        _UpdateUI();
        _UpdateCB();
		CBHelper.CBUpdate();

        if (timeToRestart > 0.75f && !_isLevelComplete)
        {
            Restart();
        }
    }
	
	void OnGUI()
	{
		try
		{
		
		}
		catch
		{
			
		}
	}

    //---------------------------Button Events------------------------
    public void OnMainMenuClicked()
    {
        Application.LoadLevel("MainMenu");
    }

    public void LevelComplete(Vector3 posTube)
    {
        // Only the first call per attempt counts; Restart clears the flag.
        if (!_isLevelComplete)
        {
            // On easy level 2 it reports a mission completion to an external binding.
            if (MainMenu.gameMode == GameMode.easy && MainMenu.CurrentLevel == 2)
            {
                GiftizBinding.missionComplete();
            }
			
			// Completion uses a lower threshold than Restart: an ad shows once the shared timer
			// reaches 450 s.
			if (MainMenu.timeCB >= 450)
            {
                MainMenu.timeCB = 0;
                CBHelper.ShowAd();
            }
			
            _isLevelComplete = true;
            _TurnOffFloor(posTube);
            
            _nextLevelMenu.SetActive(true);
            
            if (MainMenu.gameMode == GameMode.easy)
            {
                // Unlocks the next level only when this level is the highest opened. With 3
                // opened, finishing level 3 sets 4, while replaying level 1 changes nothing.
                if (MainMenu.countOpenedEasy < MainMenu.countLevelEasy && MainMenu.CurrentLevel >= MainMenu.countOpenedEasy)
                {
                    MainMenu.countOpenedEasy = MainMenu.CurrentLevel + 1;
                }
            }
            else if (MainMenu.gameMode == GameMode.hard)
            {
                if (MainMenu.countOpenedHard < MainMenu.countLevelHard && MainMenu.CurrentLevel >= MainMenu.countOpenedHard)
                {
                    MainMenu.countOpenedHard = MainMenu.CurrentLevel + 1;
                }
            }
            
            // Writes both unlock counts to PlayerPrefs.
            MainMenu.UpdateOpenedLevels();
        }
    }
}
