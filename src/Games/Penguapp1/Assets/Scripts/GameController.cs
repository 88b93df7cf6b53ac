/*
 * Runs one play session of the penguin-crowd game: it builds the current level from the level
 * pack, spawns the crowd, drives camera and touch input each frame, and tracks time and rescue
 * counts until the level is won or lost. The usual flow is Start, then the loading panel, then
 * StartGame(true), then the level intro panel. The intro's start button calls OnStartGamePressed,
 * which runs RestartLevel and StartGame(false) to show the begin panel, and OnBeginGamePressed
 * then starts play. Two flags hold the shared state: _running keeps the GameCheckLoop and
 * GUIUpdater coroutines alive, and _unpaused gates input, the elapsed-time count and physics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngineInternal;

/// <summary>
/// Scene singleton reached through the static instance property. UI panels are made lazily from
/// prefabs, and their buttons call back into the public On...Pressed methods of this object.
/// </summary>
public class GameController : MonoBehaviour
{
	/// <summary>
	/// Name of the level pack that Awake loads, only when it has to create the persistent data
	/// holder itself.
	/// </summary>
	public const string        debugLevelPack = "LevelPack0";
	
	public string launchSceneName = "scene_Launch";
	/// <summary>
	/// When true, each penguin prefab is loaded from Resources by the level item's prefab name,
	/// falling back to the crowd's default member. When false, the default member is used for every
	/// penguin.
	/// </summary>
	public bool    usePenguResourceLoading = true;
	/// <summary>
	/// Cleared when a drag turns on camera drag mode. DelayedEndDragMode sets it again, so a new
	/// camera drag can only start after that delay.
	/// </summary>
	private bool   allowCamModeDrag        = true;
	
	public CrowdController penguMaster;
	public CameraHandler   camHandler;
	
	
    /// <summary>
    /// Scene References
    /// </summary>
	public GameObject eternalFlamePrefab;
	public GameObject loadingPanelPrefab;
	public GameObject gameWonPanelPrefab;
	public GameObject gameLostPanelPrefab;
	public GameObject pausePanelPrefab;
	public GameObject beginPanelPrefab;
	public GameObject levelIntroPanelPrefab;
	
	
	public GUIText   guiFPS;
	public SpriteText guiScore;
    private    GameScore gameScore;
    private    GameStats currentGameStats;
    private    LevelResult oldLevelResult;
	
	/// <summary>
	/// Per-item score rates. _startGame copies them into each new GameStats, and the extra-rescue
	/// rate equals the normal rescue rate (75).
	/// </summary>
	private static int scorePerSpecial      = 200;
	private static int scorePerRescued      = 75;
	private static int scorePerRescuedExtra = scorePerRescued;
	private static int scorePerBonusDuration= 10;
			
	public AudioClip levelWonBestSound;
	public AudioClip levelWonSound;
	public AudioClip levelLostSound;
	public AudioClip levelTimeTickSound;
	
	public LevelPack gameLevels;

    private GameObject                currentGround;
    /// <summary>
    /// Static so that the hudController property can hand it out without an instance. Awake assigns
    /// both of these statics.
    /// </summary>
    private static HUDController      hudMaster      = null;
    private static PersistentDataHandler eternalFlame = null;
        
    /// <summary>
    /// Awake marks each of these to be hidden at start, so the array must be assigned and have no
    /// null entries.
    /// </summary>
    public UIButton[] debugButtons; // References to the debugbuttons
    public GameObject inGameHUD;

    private UIManager ezGuiManager;
    private UIInteractivePanel loadingPanelHandler    = null;
    private UIInteractivePanel gameWonPanelHandler    = null;
    private UIInteractivePanel gameLostPanelHandler   = null;
    private UIInteractivePanel pausePanelHandler      = null;
    private UIInteractivePanel beginPanelHandler      = null;
    private UIInteractivePanel levelIntroPanelHandler = null;
    private UIStateToggleBtn   musicOnOffButton       = null;
    
	// Screen hits
	private Ray         screenRay;
    private RaycastHit  screenRayHit;
    /// <summary>
    /// Built in Awake as the bitwise OR of the penguin-tap and ground masks, so a single tap
    /// raycast can hit either one.
    /// </summary>
    private int         penguTapLayerMask;
	
	
		
	/// <summary>
	/// _running stays true from OnBeginGamePressed until StopGame, and the check loops exit once it
	/// is false. _unpaused is true only while the game is actually playing and not showing the
	/// pause panel.
	/// </summary>
	private bool _running        = false;
	private bool _unpaused       = false;
	/// <summary>
	/// Physics step captured in Awake, because PauseGame sets Time.fixedDeltaTime to zero and
	/// UnpauseGame must restore the real value.
	/// </summary>
	private float fixedDeltaDefault;
		
	// manually update guitexts per period,
	// because not every frame an update is necessary:
	// (these are relative - multipliers - changes to tickratio should be enough)
	private static float guiUpdateTick	  = 1.0f;
    private static float gameCheckLoopTick= 0.1f;
	private static float busyPollDelay    = 0.25f; // Delay between POLLS in SECONDS
	/// <summary>
	/// Also the wait in OnExitPressed before the launch scene loads.
	/// </summary>
	private static float guiDestroyDelay  = 2.5f;  // Delay until GUIPanels are destroyed after not beeing needed
	
	/// <summary>
	/// Method name used to find the music toggle among a panel's state buttons. It must match
	/// OnMusicOnOffButtonPressed below.
	/// </summary>
	private const string musicOnOffCallbackName = "OnMusicOnOffButtonPressed";
	
	
	
	
	// non multithreading compatible (!static)
	// GameController is a singleton, so this is ok here
	private static GameController _instance = null; 

	/// <summary>
	/// Saves stats on quit and drops the cached singleton, so a later lookup searches the scene
	/// again.
	/// </summary>
	void OnApplicationQuit()
	{
		Debug.Log("OnAppQuit recieved... autosave...");
        if (gameScore != null)
        {
            gameScore.PutStats();
        }
        _instance = null;
	}
	/// <summary>
	/// When the application is suspended, stats are saved and the pause panel is shown. Resuming
	/// does not unpause automatically: the player must use the pause button.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
		    Debug.Log("User initiated pause ... pausing");
            if (gameScore != null)
            {
                gameScore.PutStats();
            }
            PauseGame();
		}
	}
	/// <summary>
	/// Losing focus is treated like a suspend: stats are saved and the game pauses if it was
	/// running.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
        if (!hasFocus)
        {
            Debug.Log("Game lost Focus ... pausing");
            if (gameScore != null)
            {
                gameScore.PutStats();
            }
            PauseGame();
        }
	}
    // singleton property
    public static GameController instance
    {
        get
        {
            // Lazy lookup of the single GameController placed in the scene. If none is found, the
            // result stays null and a later call searches again.
            if (_instance == null)
            {
                // NOTE: this object must be manually placed in scene
                _instance = FindObjectOfType(typeof(GameController)) as GameController;
                if (_instance == null)
                {
                    Debug.Log("Could not locate an GameController object. You have to have exactly one GameController in the scene.");
                }
            }
            return _instance;
        }
    }
    public static HUDController hudController
    {
        get
        {
            return hudMaster;
        }
    }


	/// <summary>
	/// Write-only property that shows or hides the score text through its hideAtStart flag. Every
	/// panel show and hide method sets it.
	/// </summary>
	public bool guiTextsVisible
	{
		set 
        {
		    if (guiScore != null)
            {
                guiScore.hideAtStart = !value;
            }
		}
	}

	
    /// <summary>
    /// Awake checks that the singleton exists and throws outside the try block if it does not.
    /// Every required reference is then resolved or verified inside the try. Any failure there is
    /// logged and Application.Quit is called, after which the layer masks, physics step and camera
    /// are still set up.
    /// </summary>
    public void Awake()
    {
        // Searches the scene when no instance is cached yet.
        if (instance == null)
            throw new Exception("System-Exception: Could not create GameController");

		if (guiFPS != null)
        {
            guiFPS.gameObject.active = false;
        }
		foreach (UIButton b in debugButtons)
        {
            b.hideAtStart = true;
        }
		
		
		// must find miscellaneous script/object handlers, then initiate
		try
		{
			// controllers
			ezGuiManager = FindObjectOfType(typeof(UIManager)) as UIManager;
            if (ezGuiManager == null)
                throw new Exception("System-Exception: Could not find required GUIController");
            // Input type comes from the launch scene's settings, so mouse and touch are handled
            // the same way by the UI manager.
            ezGuiManager.pointerType = LaunchController.GetInputType();
			
			if (penguMaster == null)
            {
                penguMaster = FindObjectOfType(typeof(CrowdController)) as CrowdController;
            }
            if (penguMaster == null)
                throw new Exception("System-Exception: Could not find required Penguin-CrowdController");
			
			hudMaster = FindObjectOfType(typeof(HUDController)) as HUDController;
			if (hudMaster == null)
            {
                throw new Exception("System-Exception: Could not find required HUDController");
            }
			if (guiScore == null)
            {
                throw new Exception("GameController:  Score - SpriteText not set");
            }
			if (loadingPanelPrefab == null)
            {
                throw new Exception("GameController: Loadingpanel Prefab not set !!!");
            }
			if (gameWonPanelPrefab == null)
            {
                throw new Exception("GameController: GameWonPanel Prefab not set !!!");
            }
			if (gameLostPanelPrefab == null)
            {
                throw new Exception("GameController: GameLostPanel Prefab not set !!!");
            }
			if (pausePanelPrefab == null)
            {
                throw new Exception("GameController: PausePanel Prefab not set !!!");
            }
			if (beginPanelPrefab == null)
            {
                throw new Exception("GameController: BeginPanel Prefab not set !!!");
            }
			if (levelIntroPanelPrefab == null)
            {
                throw new Exception("GameController: LevelintroPanel Prefab not set !!!");
            }
			
			// The persistent data holder normally carries over from an earlier scene. Only when
			// none exists is one made from the prefab and given defaults here.
			eternalFlame = FindObjectOfType(typeof(PersistentDataHandler)) as PersistentDataHandler;
			if (eternalFlame == null)
	        {
	            GameObject eternalObject = Instantiate(eternalFlamePrefab, Vector3.zero, Quaternion.identity) as GameObject;
	            if (eternalObject != null)
	            {
		        	eternalFlame = eternalObject.GetComponent<PersistentDataHandler>();
	            }
		        if (eternalFlame == null)
                {
                    throw new Exception("LaunchController: Persistent DataHandler not found !!!");
                }
		
	
		        // Setup Default Options etc.
				// MUST set Defaults (eg. levelpack to load in Launchscene with PersistendDataHandler or here !!!
		        eternalFlame.musicEnabled = (PlayerPrefs.GetInt(Globals.prefsKeyMusicEnabled, 1) == 1);
		        eternalFlame.InitLevelPack(debugLevelPack);
	        }
		}
		catch (Exception e)
		{
			Debug.Log("GameController/Awake: " + e);
			Debug.Log("Exiting...");
			Application.Quit();
		}
		
		Globals.InitializeLayerMasks();
		penguTapLayerMask = Globals.PenguTapLayerMask | Globals.GroundLayerMask;
		
		// Must be read before any PauseGame call sets it to zero.
		fixedDeltaDefault = Time.fixedDeltaTime;
		
        if (camHandler == null)
        {
            // Falls back to the main camera's handler. If none is found, screenDragThreshold stays
            // 0 and any drag movement counts as a camera drag.
            camHandler = Camera.main.GetComponent<CameraHandler>();
        }
        if (camHandler != null)
        {
            screenDragThreshold = camHandler.dragThreshold;
        }
    }

		
    /// <summary>
    /// Runs after every Awake, so eternalFlame is set by now. Music starts only if it is enabled
    /// and an in-game track is set.
    /// </summary>
    void Start()
    {
        eternalFlame.enableAutoOrientation = false;
		
        if (eternalFlame.musicEnabled)
        {
            if (eternalFlame.musicInGameTrackToPlay != null)
            {
                eternalFlame.musicTrack = eternalFlame.musicInGameTrackToPlay;
                eternalFlame.MusicFadeIn();
            }
        }

        gameLevels = eternalFlame.gameLevels;
        // The score object wraps the same level pack that the persistent holder owns, so level
        // index changes are seen by both.
        gameScore = new GameScore(gameLevels);

        ShowLoadingPanel();

        // must tweak that game starts not instantly...
        StartGame(true);
    }

    public void StartGame(bool showIntro)
    {
        StartCoroutine(_startGame(showIntro));
    }

    /// <summary>
    /// Coroutine that waits for the level to build, then creates fresh GameStats for it. It ends at
    /// either the intro panel (first start) or the begin panel (restart), and both of these wait
    /// for a button.
    /// </summary>
    private IEnumerator _startGame(bool showIntro)
    {
        PenguXLevel currentPenguXLevel = gameLevels.currentLevel;

        yield return StartCoroutine(InstantiateLevel(currentPenguXLevel));

        // Seeded with the running total score, so level scores add on top of it.
        currentGameStats = new GameStats(gameScore.localCurrent.totalScore);
        currentGameStats.levelName = currentPenguXLevel.levelInfo.levelName;
        currentGameStats.durationMax = currentPenguXLevel.levelInfo.levelTimeout;
        currentGameStats.rescuedMin = currentPenguXLevel.levelInfo.minimalRescued;
        currentGameStats.ingameCount = currentPenguXLevel.penguinCount;
        currentGameStats.rescuedBonusPer = scorePerRescued;
        currentGameStats.rescuedBonusExtraPer = scorePerRescuedExtra;
        currentGameStats.durationBonusPer = scorePerBonusDuration;
        currentGameStats.specialsBonusPer = scorePerSpecial;

        // Centers the camera on the freshly spawned crowd before any panel appears.
        camHandler.MoveTo(penguMaster.RecalcCrowdCenter());

        if (showIntro)
        {
            ShowLevelIntroPanel();
        }
        else
        {
            // A restart leaves both flags false, so OnBeginGamePressed takes its full
            // unpause-and-start branch.
            _unpaused = _running = false;

            ShowBeginPanel();
        }
        yield return null;
    }

    /// <summary>
    /// Button callback on the intro panel. It goes through RestartLevel, so the level is unloaded
    /// and built again, which also picks up a level chosen with previous or next.
    /// </summary>
    private void OnStartGamePressed()
    {
        DismissLevelIntroPanel();

        RestartLevel();
    }

    /// <summary>
    /// Clearing _running ends GameCheckLoop and GUIUpdater on their next tick, and clearing
    /// _unpaused stops LateUpdate input handling.
    /// </summary>
    private void StopGame()
    {
        penguMaster.StopCrowd();
        _running = _unpaused = false;
    }

    /// <summary>
    /// Only acts while playing, so repeated pause events such as a suspend followed by a focus loss
    /// show the panel once. Setting timeScale to zero also stops scaled WaitForSeconds coroutines
    /// until the game is unpaused.
    /// </summary>
    private void PauseGame()
    {
        if (_unpaused)
        {
            _unpaused = false;

            ShowPausePanel();

            penguMaster.SetCrowdPhysicsSleep(true);

            Time.timeScale = Time.fixedDeltaTime = 0.0f;
        }
    }
    /// <summary>
    /// Mirror of PauseGame, and a no-op when already unpaused. Callers such as RestartLevel and
    /// OnExitPressed use it to make sure time flows again so their delayed coroutines can finish.
    /// </summary>
    private void UnpauseGame()
    {
        if (!_unpaused)
        {
            penguMaster.SetCrowdPhysicsSleep(false);

            Time.timeScale = 1.0f;
            Time.fixedDeltaTime = fixedDeltaDefault;

            DismissPausePanel();

            _unpaused = true;
        }
    }

    /// <summary>
    /// True while the player is dragging the camera. While false, the camera tilts with the device
    /// and follows the crowd center.
    /// </summary>
    private   bool camModeDrag = false; //if no dragging: Spieler is set otherwise cam is set as target
    private   float  screenDragThreshold;
    /// <summary>
    /// Handles input only while unpaused. The camera is updated first, then the last gesture is
    /// handled: a tap selects a penguin or, as a double tap on ground, gathers the crowd; a large
    /// drag enters camera drag mode; the end of a gesture leaves it.
    /// </summary>
    void LateUpdate()
    {
        if (_unpaused)
        {
            // update gesturemouse
            TouchMouse.Refresh();

            // Dragging :Camerarotation - otherwise target penguin.
            if (camModeDrag)
            {
                camHandler.Drag(TouchMouse.PosAbsolutDelta);
            }
            else
            {
                camHandler.Tilt(TouchMouse.TiltVector);
                camHandler.SmoothMoveTo(penguMaster.crowdCenter);
            }

            switch (TouchMouse.LastGesture)
            {
                case (TouchGesture.Tap):
                    {
                        // Casts from the touch point with the combined tap mask, so the hit is
                        // either a penguin collider or the level ground.
                        screenRay = Camera.main.ScreenPointToRay(TouchMouse._posAbsolut);

                        // cast 3d ray for tapping penguin under mouse cursor
                        if (Physics.Raycast(screenRay, out screenRayHit, Mathf.Infinity, penguTapLayerMask))
                        {
                            switch (screenRayHit.collider.gameObject.tag)
                            {
                                case (Globals.LevelGroundLayerTag):
                                    {
                                        // Only a double tap on the ground gathers the crowd at the
                                        // hit point. A single ground tap does nothing.
                                        if (TouchMouse.currentMouseTouch.tapCount == 2)
                                            penguMaster.GatherMembersAt(screenRayHit.point);
                                        break;
                                    }
                                default:
                                    {
                                        // A penguin's tap collider sits on a child object, so the
                                        // PenguHandler is read from its parent.
                                        penguMaster.TapMember(screenRayHit.collider.transform.parent.GetComponent(typeof(PenguHandler)) as PenguHandler);
                                        break;
                                    }
                            }
                        }
                        break;
                    }////////////////// TAP //////////////////
                case (TouchGesture.Drag):
                    {
                        if(allowCamModeDrag)
                        {
                            // Example: with a threshold of 10 pixels, a frame delta of 4 keeps the
                            // camera following the crowd, while a delta of 15 switches to drag
                            // mode once until DelayedEndDragMode runs.
                            if (TouchMouse.PosAbsolutDelta.magnitude > screenDragThreshold)
                            {
                                camModeDrag = true;
                                allowCamModeDrag = false;
                                penguMaster.loseOffscreen = false;
                                penguMaster.LockAllWalker(false);
                                
                                // reset tilt angle
                                camHandler.Tilt(Vector3.zero);
                            }
                        }
                        break;
                    }
                case (TouchGesture.None):
                case (TouchGesture.Ended):
                    {
                        // Camera following resumes right away, but allowCamModeDrag and
                        // loseOffscreen are only restored after the 2 second delay started here.
                        if (camModeDrag)
                        {
                            camModeDrag = false;

                            // Started by method name with 2 as the waitTime argument, so the name
                            // constant must match the method.
                            StartCoroutine(DelayedEndDragModeName, 2);
                        }

                        break;
                    }
                default:
                    break;
            }
        }
    }
    
    private const string DelayedEndDragModeName = "DelayedEndDragMode";
    /// <summary>
    /// Runs 2 seconds after a camera drag ends. It lets a new camera drag begin and turns offscreen
    /// loss back on for the crowd.
    /// </summary>
    public IEnumerator DelayedEndDragMode(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        allowCamModeDrag = true;
        penguMaster.loseOffscreen = true;
    }



    public IEnumerator InstantiateLevel(PenguXLevel level)
    {
		yield return StartCoroutine(_instantiateLevel(level));
    }
	
	/// <summary>
	/// Builds the level and waits for its ground to appear. The crowd is then spawned, either from
	/// penguin dummies placed in the scene or, when none exist, from the level's penguin list. An
	/// exception is thrown if the build fails or no ground with a GroundHandler is found.
	/// </summary>
	private IEnumerator _instantiateLevel(PenguXLevel level)
	{
	    bool success = false;

        // Cleared first so the polling loop below and the success check only see ground from this
        // build.
        currentGround = null;
        penguMaster.ground = null;
	    if (level != null)
	    {
            if (level.Build())
            {
                int idx = 0;
                // MUST find groundobject first, all else depends on that!
		        while (currentGround == null && idx < 100)
		        {
		    		currentGround = GameObject.FindWithTag(Globals.LevelGroundLayerTag);
					if (currentGround != null)
					{
		    			if (currentGround.GetComponent<GroundHandler>() )
		    			{
                            penguMaster.ground = currentGround.GetComponent<GroundHandler>();
                        }
                        break;
					}
	                // wait for levelbuild to complete and list of penguins to attach (list will not be available in current tick)
	                idx++;

                    yield return new WaitForSeconds(busyPollDelay);
                }
                if (penguMaster.ground == null)
	            {
	                success = false;
	            } 
	            else
	            {
	                // get penguins instantiated from artist's prefabs ... otherwise, get prefabs by resource loading
	                GameObject[] penguDummies = GameObject.FindGameObjectsWithTag(Globals.PenguLayerTag);
					// Each tagged dummy is replaced by a crowd member at its position and rotation
					// and then destroyed. A dummy without a CrowdMember spawns a default member at
					// its position.
					bool pengusGenerated = false;
					foreach (GameObject dummy in penguDummies)
					{
	                    CrowdMember newmember = dummy.GetComponent<CrowdMember>();
						if (newmember != null)
						{
		                    penguMaster.SpawnAt(newmember, dummy.transform.position, dummy.transform.eulerAngles, false);
						}
						else
						{
		                    penguMaster.SpawnAt(dummy.transform.position);
						}
						pengusGenerated = true;
						// remove dummy after spawning
		                Destroy(dummy);
					}
					
					// if no artistic penguin resources are placed in the level (no hardcoded objects in scene)
					// we will try to generate from PenguXLevel storage
					if (!pengusGenerated)
					{
						GameObject penguPrefab    = null;
						CrowdMember newmember = null;
                        // With resource loading off, the default member prefab is chosen once and
                        // reused for every level penguin.
                        if (!usePenguResourceLoading)  // quick hack for the prefab consolidation stuff...
                        {
                            penguPrefab = penguMaster.defaultMember.gameObject;
                            newmember   = penguPrefab.GetComponent<CrowdMember>();
                        }
					    foreach (LevelItem li in level.Penguins)
					    {
		                    if (usePenguResourceLoading)
                            {
                                penguPrefab = Resources.Load(li.prefabName) as GameObject;
		                        if (penguPrefab == null)
					            {
                                    penguPrefab = penguMaster.defaultMember.gameObject;
		                        }
		                        newmember = penguPrefab.GetComponent<CrowdMember>();
		                    }
						    if (newmember != null)
						    {
			                    penguMaster.SpawnAt(newmember, li.pos, li.rot, false);
						    }
						    else
						    {
			                    penguMaster.SpawnAt(li.pos);
						    }
					    }
					}

	                level.buildingComplete = true;
                
					// The loading panel hides only after a successful build. On failure it stays
					// up and the exception below ends the coroutine.
					DismissLoadingPanel();
                
	                success = true;
                }
            }
        }
            
        if (!success)
        {
            throw new Exception("Error instantiating Level....");            
        }
		yield return null;
	}

    /// <summary>
    /// Called with the new live penguin count. Stats are refreshed from the crowd's killed and
    /// rescued totals, and the failed check runs before the success check, so a level that meets
    /// both conditions is lost.
    /// </summary>
    public  void OnPenguinCountChanged(int newcount)
    {
        currentGameStats.ingameCount = newcount;
        currentGameStats.killedCount = penguMaster.killed;
        currentGameStats.rescuedCount = penguMaster.rescued;

        if (currentGameStats.rescuedFailed)
        {
            DoGameLost();
        }
        else if (currentGameStats.rescuedSucceeded)
        {
            DoGameWon();
        }
    }
    /// <summary>
    /// Refreshes the score text every second while running, and plays a tick each refresh once less
    /// than 10 seconds remain. The five format arguments are time left, rescued, minimum rescued,
    /// in game and killed.
    /// </summary>
    private IEnumerator GUIUpdater()
    {
        while (_running)
        {
            if (currentGameStats.durationLeft < 10)
            {
                audio.PlayOneShot(levelTimeTickSound);
            }
            guiScore.Text = string.Format(Locale.HUDStatsFormat,
                                                         currentGameStats.durationLeft, currentGameStats.rescuedCount, currentGameStats.rescuedMin, currentGameStats.ingameCount, currentGameStats.killedCount);
            yield return new WaitForSeconds(guiUpdateTick);
        }
    }
    /// <summary>
    /// Started by OnBeginGamePressed. It also starts the GUI updater, and every 0.1 s while
    /// unpaused it recomputes the elapsed time from scaled Time.time, so paused time is not
    /// counted, and loses the level on timeout.
    /// </summary>
    private IEnumerator GameCheckLoop()
    {
        StartCoroutine(GUIUpdater());

        while (_running)
        {
            if (_unpaused)
            {
                currentGameStats.duration = Time.time - currentGameStats.startTime;
                if (currentGameStats.durationFailed)
                {
                    DoGameLost();
                }
            }
            yield return new WaitForSeconds(gameCheckLoopTick);
        }
    }
	
	/// GUIStuff
	public void DismissAnyPanel()
	{
		DismissPausePanel();
		DismissGameWonPanel();
		DismissGameLostPanel();
		DismissBeginPanel();
	}
	public void ShowBeginPanel()
    {
        if (beginPanelHandler == null)
        {
            beginPanelHandler = InstantiatePanel(beginPanelPrefab);
        }

        beginPanelHandler.Reveal();

        guiTextsVisible = false;
    }
    /// <summary>
    /// Each dismiss method hides a panel but keeps its handler, so the next show reveals the same
    /// instance again.
    /// </summary>
    public void DismissBeginPanel()
    {
        if (beginPanelHandler != null)
        {
            HidePanel(beginPanelHandler);
        }
        guiTextsVisible = true;
    }


    /// <summary>
    /// PauseMenu
    /// </summary>
    public void ShowPausePanel()
    {
        if (pausePanelHandler == null)
        {
            pausePanelHandler = InstantiatePanel(pausePanelPrefab);
        }
        pausePanelHandler.Reveal();
        guiTextsVisible = false;
    }
    public void DismissPausePanel()
    {
        if (pausePanelHandler != null)
        {
            HidePanel(pausePanelHandler);
        }
        guiTextsVisible = true;

    }
    /// <summary>
    /// Game lost menu
    /// </summary>
    public void ShowGameLostPanel()
    {
        audio.PlayOneShot(levelLostSound);

        if (gameLostPanelHandler == null)
        {
            gameLostPanelHandler = InstantiatePanel(gameLostPanelPrefab);
        }

        PanelTextHandler pt = gameLostPanelHandler.gameObject.GetComponent<PanelTextHandler>();
        if (pt)
        {
            pt.headerText = Locale.LevelLostHeader;
            pt.bodyText = Locale.LevelLostText;
            if (currentGameStats.rescuedFailed)
            {
                pt.bodyText += string.Format(Locale.LevelLostReasonPenguins
                    , currentGameStats.rescuedMin, gameLevels.currentLevel.penguinCount, currentGameStats.killedCount);
            }
            else if (currentGameStats.durationFailed)
            {
                pt.bodyText += string.Format(Locale.LevelLostReasonTime
                    , currentGameStats.rescuedMin, gameLevels.currentLevel.penguinCount, currentGameStats.durationMax);
            }
        }

        gameLostPanelHandler.Reveal();
        guiTextsVisible = false;
    }
    public void DismissGameLostPanel()
    {
        if (gameLostPanelHandler != null)
        {
            HidePanel(gameLostPanelHandler);
        }
        guiTextsVisible = true;
    }
    /// <summary>
    /// Game Won Menu
    /// </summary>
    public void ShowGameWonPanel(bool hideNextLevel, LevelResult oldResult)
    {
        if (gameWonPanelHandler == null)
        {
            gameWonPanelHandler = InstantiatePanel(gameWonPanelPrefab);
        }

        ButtonDisabler bd = gameWonPanelHandler.gameObject.GetComponent<ButtonDisabler>();
        if (bd)
        {
            if (hideNextLevel)
            {
                bd.Disable(1);
            }
            else
            {
                bd.Enable(1);
            }
            if (gameLevels.currentLevelIndex == 0)
            {
                bd.Disable(0);
            }
            else
            {
                bd.Enable(0);
            }
        }

        PanelTextHandler pt = gameWonPanelHandler.gameObject.GetComponent<PanelTextHandler>();
        if (pt && oldResult != null)
        {
            // Unused seconds, for example a 120 s limit minus 45.5 s played gives 74.5.
            float timeBonus = currentGameStats.durationMax - currentGameStats.duration;
            LevelResult best;

            // Read after DoGameWon has already added this run, so it holds the updated times
            // solved. oldResult is the copy taken before that.
            LevelResult levelResult = gameScore.localCurrent.GetLevelResult(gameLevels.currentLevelIndex);

            // A score equal to the old best counts as a normal win, and the old result is shown as
            // best.
            if (oldResult.levelScore < currentGameStats.levelScore)
            {
                audio.PlayOneShot(levelWonBestSound);

                pt.headerText = string.Format(Locale.LevelWonBestHeader, currentGameStats.levelName);
                best = levelResult;
            }
            else
            {
                audio.PlayOneShot(levelWonSound);

                pt.headerText = string.Format(Locale.LevelWonHeader
                                                        , currentGameStats.levelName, currentGameStats.duration);

                best = oldResult;
            }


            pt.bodyText = string.Format(Locale.LevelResultFormat
                                                     , timeBonus, currentGameStats.durationBonusPer, currentGameStats.durationScore, currentGameStats.rescuedCount + currentGameStats.ingameCount, currentGameStats.rescuedBonusPer, currentGameStats.rescuedScore, currentGameStats.levelScore, best.levelScore, best.solveTime, levelResult.timesSolved);
        }

        IconHandler ih =  gameWonPanelHandler.gameObject.GetComponent<IconHandler>();
        if (ih)
        {
        	ih.Create(gameLevels.currentLevel.levelInfo.externalIconName);
        	ih.iconTitle = gameLevels.currentLevel.levelName;
        }
        
        gameWonPanelHandler.Reveal();

        guiTextsVisible = false;
    }
    public void DismissGameWonPanel()
    {
        if (gameWonPanelHandler != null)
        {
            HidePanel(gameWonPanelHandler);
        }
        guiTextsVisible = true;
    }
    /// <summary>
    /// Level Intro Menu
    /// </summary>
    public void ShowLevelIntroPanel()
    {
        if (levelIntroPanelHandler == null)
        {
            levelIntroPanelHandler = InstantiatePanel(levelIntroPanelPrefab);
        }

        PanelTextHandler pt = levelIntroPanelHandler.gameObject.GetComponent<PanelTextHandler>();
        if (pt)
        {
            oldLevelResult = new LevelResult(gameScore.localCurrent.GetLevelResult(gameLevels.currentLevelIndex));
            if (oldLevelResult != null)
            {            
                PenguXLevel pxl = gameLevels.currentLevel;
                // The level index is zero-based, so index 0 of 12 is shown as level 1 of 12.
                pt.headerText = string.Format(Locale.LevelIntroHeader, pxl.levelName, gameLevels.currentLevelIndex + 1, gameLevels.levelCount);
                pt.bodyText = string.Format(Locale.LevelIntroDataFormat,
                pxl.penguinCount, pxl.levelInfo.minimalRescued, pxl.levelInfo.levelTimeout, oldLevelResult.levelScore, oldLevelResult.solveTime == 0 ? "-" : oldLevelResult.solveTime.ToString("F1"), oldLevelResult.timesSolved);
            }
        }

        IconHandler ih = levelIntroPanelHandler.gameObject.GetComponent<IconHandler>();
        if (ih)
        {
        	ih.Create(gameLevels.currentLevel.levelInfo.externalIconName);
        	ih.iconTitle = gameLevels.currentLevel.levelName;
        }
        
        levelIntroPanelHandler.Reveal();

        guiTextsVisible = false;
    }
    public void DismissLevelIntroPanel()
    {
        if (levelIntroPanelHandler != null)
        {
            HidePanel(levelIntroPanelHandler);
        }
        guiTextsVisible = true;
    }
    /// <summary>
    /// Loadingpanel
    /// </summary>
    public void ShowLoadingPanel()
    {
        if (loadingPanelHandler == null)
        {
            GameObject loadingPanel = Instantiate(loadingPanelPrefab) as GameObject;
            loadingPanel.transform.parent = ezGuiManager.transform;
            loadingPanelHandler = loadingPanel.GetComponent<UIInteractivePanel>();
        }
        else
        {
            loadingPanelHandler.Reveal();
        }
        guiTextsVisible = false;
    }
    /// <summary>
    /// Hides with a one-time transition callback, so OnLoadingPanelDone can destroy the panel after
    /// its exit animation. Each later ShowLoadingPanel then makes a fresh one.
    /// </summary>
    public void DismissLoadingPanel()
    {
        if (loadingPanelHandler != null)
        {
            // delay destroying for so long so the exit ani has enough time to finish
            loadingPanelHandler.SetTempTransitionDelegate(OnLoadingPanelDone);
            loadingPanelHandler.Hide();
        }
    }

    /// <summary>
    /// Acts only for the current loading panel. It deletes its buttons, deactivates it, schedules
    /// destruction after 2.5 s, and clears the handler so the next show builds a new panel.
    /// </summary>
    public void OnLoadingPanelDone(UIPanelBase callingPanel, EZTransition transition)
    {
        if (callingPanel && callingPanel.gameObject == loadingPanelHandler.gameObject)
        {
            UIButton[] buttons = loadingPanelHandler.gameObject.GetComponentsInChildren<UIButton>();
            foreach (UIButton btn in buttons)
            {
                btn.Delete();
            }
            callingPanel.gameObject.SetActiveRecursively(false);
            Destroy(callingPanel.gameObject, guiDestroyDelay);
            loadingPanelHandler = null;
        }
    }
    /// <summary>
    /// Makes a panel under the UI manager and routes every button and toggle callback to this
    /// object. The music toggle is found by its callback name and shows state 0 for music on and 1
    /// for off. Returns null when the prefab is null.
    /// </summary>
    private UIInteractivePanel InstantiatePanel(GameObject _prefab)
    {
        if (_prefab != null)
        {
            guiTextsVisible = false;

            // create
            GameObject newObj = Instantiate(_prefab) as GameObject;
            // wrap up
            newObj.transform.parent = ezGuiManager.transform;

            // set button callbacks
            UIButton[] buttons = newObj.GetComponentsInChildren<UIButton>();
            foreach (UIButton btn in buttons)
            {
                btn.scriptWithMethodToInvoke = this;
            }
            // set statetogglebutton callbacks
            UIStateToggleBtn[] stateBtns = newObj.GetComponentsInChildren<UIStateToggleBtn>();
            foreach (UIStateToggleBtn sb in stateBtns)
            {
                if (sb.methodToInvoke == musicOnOffCallbackName)
                {
                    musicOnOffButton = sb;
                    if (eternalFlame != null)
                    {
                        musicOnOffButton.SetToggleState(eternalFlame.musicEnabled ? 0 : 1);
                    }
                }
                sb.scriptWithMethodToInvoke = this;
            }
            return newObj.GetComponent<UIInteractivePanel>();
        }
        return null;
    }

    /// <summary>
    /// Disables the panel's controls before hiding it, so no button fires during the exit
    /// transition.
    /// </summary>
    private void HidePanel(UIInteractivePanel panelHandler)
    {
        if (panelHandler != null)
        {
            guiTextsVisible = true;
            panelHandler.controlIsEnabled = false;
            panelHandler.Hide();
        }
    }
    /// <summary>
    /// Like HidePanel, but it also deletes the child buttons and destroys the panel object after
    /// 2.5 s.
    /// </summary>
    private void DestroyPanel(UIInteractivePanel panelHandler)
    {
        if (panelHandler != null)
        {
            guiTextsVisible = true;
            panelHandler.controlIsEnabled = false;
            panelHandler.Hide();
            UIButton[] buttons = panelHandler.gameObject.GetComponentsInChildren<UIButton>();
            foreach (UIButton btn in buttons)
            {
                btn.Delete();
            }
            panelHandler.gameObject.SetActiveRecursively(false);
            Destroy(panelHandler.gameObject, guiDestroyDelay);
        }
    }
    /// <summary>
    /// Clears the crowd and destroys the level root, then forces a collection and frees unused
    /// assets before the next build.
    /// </summary>
    private void UnloadLevel()
    {
        // this resets the crowd to logic objects 
        // ->stop actionlogic + clear crowd
        penguMaster.ResetCrowd(true);
        GameObject levelroot = GameObject.FindWithTag(Globals.LevelRootLayerTag);
        if (levelroot != null)
        {
            levelroot.SetActiveRecursively(false);
            Destroy(levelroot);
        }
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// Order matters: unpausing first restores timeScale so the build's polling waits can elapse,
    /// StopGame then clears both flags, and the old level is removed before StartGame builds the
    /// current one.
    /// </summary>
    private void RestartLevel()
    {
        UnpauseGame();
        StopGame();
        ShowLoadingPanel();
        UnloadLevel();
        StartGame(false);
    }

    /// <summary>
    /// Acts only while running, which stops both the count callback and the timeout check from
    /// recording the same run twice. The old result is copied before AddResult so the panel can
    /// compare against the previous best. Saved penguins are passed as in-game plus rescued.
    /// </summary>
    public void DoGameWon()
    {
        if (_running)
        {
            LevelResult oldResult = new LevelResult(gameScore.localCurrent.GetLevelResult(gameLevels.currentLevelIndex));
            gameScore.AddResult(gameLevels.currentLevelIndex,
                                currentGameStats.levelScore,
                                currentGameStats.duration,
                                currentGameStats.ingameCount + currentGameStats.rescuedCount,
                                currentGameStats.specialsFound,
                                true);
            gameScore.PutStats();

            // Example: with 10 levels, index 9 is the last level, so the next-level button is
            // disabled.
            bool hideNextLevel = (gameLevels.currentLevelIndex >= (gameLevels.levelCount - 1));
            ShowGameWonPanel(hideNextLevel, oldResult);
            StopGame();
        }
    }

    /// <summary>
    /// Stops first, so later count changes or timeout ticks see _running false. Only the in-game
    /// count is stored and the result is marked unsolved.
    /// </summary>
    public void DoGameLost()
    {
        if (_running)
        {
            StopGame();
            gameScore.AddResult(gameLevels.currentLevelIndex,
                                currentGameStats.levelScore,
                                currentGameStats.duration,
                                currentGameStats.ingameCount,
                                currentGameStats.specialsFound,
                                false);
            gameScore.PutStats();

            ShowGameLostPanel();
        }
    }
    
    /// <summary>
    /// Level Wrap up Stuff
    /// </summary>
    public void OnBackToLevelSelectPressed()
    {
        // Flag read by the menu scene, then the normal exit path runs.
        eternalFlame.gotoLevelSelect = true; // tell menuscene to skip menu building and show level selection
        OnExitPressed();
    }
    /// <summary>
    /// Shuts down the session and shows the loading panel over the unload. Input is blocked so no
    /// button fires during the wait, and the game is unpaused so the scaled 2.5 s wait in
    /// DelayedExit can elapse.
    /// </summary>
    public void OnExitPressed()
    {
        StopGame();
        // set up for nextscene
        if (eternalFlame != null)
        {
            eternalFlame.MusicFadeOut();
        }
        DismissAnyPanel();
        ShowLoadingPanel();
        UnloadLevel();
        ezGuiManager.blockInput = true;

        UnpauseGame();
		
		guiTextsVisible       = false;
		
        StartCoroutine(DelayedExit(guiDestroyDelay));
    }
    /// <summary>
    /// Saves stats before the wait, then loads the launch scene by name.
    /// </summary>
    private IEnumerator DelayedExit(float delaytime)
    {
        gameScore.PutStats();
        yield return new WaitForSeconds(delaytime);

        Application.LoadLevel (launchSceneName);
    }
    public void OnRestartLevelPressed()
    {
        DismissAnyPanel();
        RestartLevel();
    }

    /// <summary>
    /// Only moves the level pack's index and shows the intro for that level. The level is built
    /// when the intro's start button runs RestartLevel.
    /// </summary>
    public void OnPreviousLevelPressed()
    {
        gameLevels.previousLevel();
        DismissGameWonPanel();
        ShowLevelIntroPanel();
    }
    public void OnNextLevelPressed()
    {
        gameLevels.nextLevel();
        DismissGameWonPanel();
        ShowLevelIntroPanel();
    }

    /// <summary>
    /// Pause button toggle between PauseGame and UnpauseGame.
    /// </summary>
    public void OnPausePressed()
    {
        if (_unpaused)
            PauseGame();
        else
            UnpauseGame();
    }

    
    /// <summary>
    /// Begin button: starts the check loops and the crowd. From the begin panel, where both flags
    /// are false, it also unpauses, hides the loading and begin panels, starts the clock, releases
    /// the crowd, and initializes every trigger listener under the level root now that the crowd is
    /// placed.
    /// </summary>
    public void OnBeginGamePressed()
    {
        _running = true;
        StartCoroutine(GameCheckLoop());

		TouchMouse.Reset();

		penguMaster.StartCrowd();

        if (!_unpaused)
        {
            UnpauseGame();
            DismissLoadingPanel();
            DismissBeginPanel();

            currentGameStats.startTime = Time.time;
			
            penguMaster.WalkAllLockedAndIdle();
            
            // ok, we re placed in scene, so we can start triggerlisteners...
            GameObject levelroot = GameObject.FindWithTag(Globals.LevelRootLayerTag);
            if (levelroot != null)
            {
                TriggerListener[] listeners = levelroot.GetComponentsInChildren<TriggerListener>();
                if (listeners != null)
                {
                    foreach (TriggerListener listener in listeners)
                    {
                        listener.Initialize();
                    }
                }
            }
        }
    }
    public void OnReleaseAllPressed()
    {
        penguMaster.WalkAllLockedAndIdle();
    }
    public void OnLockAllPressed()
    {
        penguMaster.LockAllWalker();
    }

    /// <summary>
    /// Reads the toggle state after it has changed: 0 turns music on with the in-game track, any
    /// other state turns it off. The choice is stored in PlayerPrefs as 1 or 0.
    /// </summary>
    public void OnMusicOnOffButtonPressed()
    {
        if (eternalFlame != null && musicOnOffButton != null)
        {
            if (musicOnOffButton.StateNum == 0)
            {
                eternalFlame.musicEnabled = true;
                eternalFlame.musicTrack = eternalFlame.musicInGameTrackToPlay;
                eternalFlame.MusicFadeIn();
            }
            else
            {
                eternalFlame.musicEnabled = false;
                eternalFlame.MusicFadeOut();
            }
            PlayerPrefs.SetInt(Globals.prefsKeyMusicEnabled, eternalFlame.musicEnabled ? 1 : 0);
        }
    }
    #region DebugButtonHandlers
    public void OnFetchScorePressed()
    {
        ScoreList test = gameScore.scoresOnline;
    }
    /// <summary>
    /// Debug shortcut that rescues the whole crowd, which should drive OnPenguinCountChanged toward
    /// a win.
    /// </summary>
    public void OnDebugWinPressed()
    {
        penguMaster.RescueAll();
    }

    public void OnDebugLosePressed()
    {
        Debug.Log("Killing all....");
        penguMaster.KillAll();
    }
    
    public void OnDebugStatsGetPressed()
    {
        gameScore.FetchStats();
    }

    public void OnDebugStatsPutPressed()
    {
        gameScore.PutStats();
    }

    public void OnDebugStatsErasePressed()
    {
        // Static call that erases stored stats without using the current score object.
        GameScore.EraseStats();
    }

    /// <summary>
    /// Logs the local level results as XML.
    /// </summary>
    public void OnDumpPressed()
    {
        Debug.Log(gameScore.localCurrent.LevelResultsToXML());
    }
    #endregion

}
