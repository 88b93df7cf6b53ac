// The host's part of the scenes: what the Unity editor's scene files would hold for scene_Launch,
// scene_GameShell and each level scene, built from the game's own classes on the engine stand-in.
using System;
using UnityEngine;
using UnityEngineInternal;

/// <summary>
/// Builds each scene out of code: Register maps scene names to builder methods, and each builder
/// creates the scene's objects and wires the game's controllers to them.
/// </summary>
public static class Scenes
{
	public const string PackName = "LevelPack0";

	/// <summary>
	/// Registers the launch and shell scenes, plus one builder for each level the pack lists, under
	/// that level's scene name.
	/// </summary>
	public static void Register()
	{
		Engine.RegisterScene("scene_Launch", BuildLaunch);
		Engine.RegisterScene("scene_GameShell", BuildGameShell);
		LevelPack pack = new LevelPack(PackName);
		pack.BuildLevelList();
		foreach (PenguXLevel level in pack.levelList)
		{
			// Copied on each pass so that each builder keeps its own level.
			PenguXLevel l = level;
			// Only the scene named level_02 is built with penguin dummies.
			Engine.RegisterScene(l.levelInfo.sceneName, () => BuildLevel(l, l.levelInfo.sceneName == "level_02"));
		}
	}

	// helpers
	static GameObject Node(string name, Transform parent, Vector3 pos)
	{
		GameObject go = new GameObject(name);
		// The parent is set before the local position, so pos is relative to that parent; a null
		// parent leaves the object at the root.
		go.transform.parent = parent;
		go.transform.localPosition = pos;
		return go;
	}
	static GameObject Node(string name, Transform parent) { return Node(name, parent, Vector3.zero); }
	static T Add<T>(GameObject go) where T : Component, new() { return go.AddComponent<T>(); }
	static AudioClip Clip(string name) { return new AudioClip { name = name }; }

	static SpriteText Text(Transform parent, string name)
	{
		return Add<SpriteText>(Node(name, parent));
	}

	/// <summary>
	/// Names the button's object after its method; a click invokes that method by name on script,
	/// and this is the name the host's press command matches.
	/// </summary>
	static T Button<T>(Transform parent, MonoBehaviour script, string method) where T : UIButton, new()
	{
		T b = Add<T>(Node(method, parent));
		b.methodToInvoke = method;
		b.scriptWithMethodToInvoke = script;
		return b;
	}
	static UIButton[] Buttons(Transform parent, MonoBehaviour script, params string[] methods)
	{
		UIButton[] buttons = new UIButton[methods.Length];
		for (int i = 0; i < methods.Length; i++) buttons[i] = Button<UIButton>(parent, script, methods[i]);
		return buttons;
	}

	/// <summary>
	/// With text, the panel also gets a PanelTextHandler set to sprite text, whose Header and Body
	/// texts are new children of the panel.
	/// </summary>
	static T Panel<T>(Transform parent, string name, bool withText) where T : UIPanelBase, new()
	{
		T panel = Add<T>(Node(name, parent));
		if (withText)
		{
			PanelTextHandler h = Add<PanelTextHandler>(panel.gameObject);
			h.useSpriteText = true;
			h.headerSpriteText = Text(panel.transform, "Header");
			h.bodySpriteText = Text(panel.transform, "Body");
		}
		return panel;
	}

	/// <summary>
	/// Adds an icon sprite child with its own renderer and a title text beside it, and hands both
	/// to a new IconHandler.
	/// </summary>
	static IconHandler Icon(GameObject go)
	{
		IconHandler ih = Add<IconHandler>(go);
		ih.iconHolder = Add<SimpleSprite>(Node("Icon", go.transform));
		Add<MeshRenderer>(ih.iconHolder.gameObject);
		ih.iconTitleHolder = Text(go.transform, "IconTitle");
		return ih;
	}

	static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
	{
		BoxCollider c = Add<BoxCollider>(go);
		c.center = center; c.size = size; c.isTrigger = trigger;
		return c;
	}

	/// <summary>
	/// Builds the persistent object, with its two music clips and an audio source, as a prefab;
	/// Host.Screen reads the music track and playing state from whichever copy exists.
	/// </summary>
	static GameObject EternalFlame()
	{
		GameObject go = new GameObject("EternalFlame");
		PersistentDataHandler p = Add<PersistentDataHandler>(go);
		Add<UIInteractivePanel>(go);
		Add<AudioSource>(go);
		p.musicInMenuTrackToPlay = Clip("MenuMusic");
		p.musicInGameTrackToPlay = Clip("GameMusic");
		return Engine.Prefab(go);
	}

	// the assets both scenes load by name
	static void Resources()
	{
		GameObject busy = new GameObject("guiBusySymbol");
		Add<BusyCursorHandler>(busy);
		Engine.RegisterResource("guiBusySymbol", Engine.Prefab(busy));
	}

	static void BuildLaunch()
	{
		Resources();
		// The UI root carries the UIManager whose blockInput every UIButton.Click checks.
		Transform ui = Add<UIManager>(new GameObject("UI")).transform;
		LaunchController lc = Add<LaunchController>(new GameObject("LaunchController"));
		lc.levelPackName = lc.levelPackLightName = PackName;
		lc.eternalFlamePrefab = EternalFlame();

		// The manager's BringIn hides only the panels that are its direct children; the title
		// panel is the one it starts with.
		UIPanelManager pm = lc.panelManager = Add<UIPanelManager>(Node("PanelManager", ui));
		UIPanel title = Panel<UIPanel>(pm.transform, "TitlePanel", false);
		pm.initialPanel = title;
		Buttons(title.transform, lc, "OnTitlePanelPressed");

		UIPanel menu = lc.mainMenuPanel = Panel<UIPanel>(pm.transform, "MainMenuPanel", false);
		lc.playerTextField = Add<UITextField>(Node("PlayerName", menu.transform));
		Buttons(menu.transform, lc, "OnPlayerEditPressed", "OnContinueGamePressed", "OnNewGamePressed", "OnOpenProfileListPressed",
			"OnHighScoresPressed", "OnHelpPressed", "OnOpenGameWebsitePressed", "OnGetFullVersionPressed");
		// A toggle button: Host.Screen prints its state, which each accepted click flips between 0
		// and 1.
		lc.musicOnOffButton = Button<UIStateToggleBtn>(menu.transform, lc, "OnMusicOnOffButtonPressed");
		LightVersionHandler lite = Add<LightVersionHandler>(Node("LiteBanner", menu.transform));
		lite.bannerSpriteText = Text(lite.transform, "BannerText");

		UIPanel select = lc.levelSelectPanel = Panel<UIPanel>(pm.transform, "LevelSelectPanel", false);
		// Clicks on its items reach OnLevelSelect on the controller through the list's Select.
		lc.levelSelectList = Add<UIScrollList>(Node("LevelSelectList", select.transform));
		lc.levelSelectList.scriptWithMethodToInvoke = lc;
		lc.levelSelectList.methodToInvoke = "OnLevelSelect";
		Buttons(select.transform, lc, "OnLaunchPressed", "OnBackFromLevelSelectPressed");
		lc.accessAllButton = Button<UIButton>(select.transform, lc, "OnAccessAllPressed");
		GameObject levelItem = new GameObject("LevelSelectItem");
		Add<UIListItem>(levelItem);
		Icon(levelItem);
		Add<MultiSpriteTextHandler>(levelItem).spriteTexts = new[] { Text(levelItem.transform, "Labels"), Text(levelItem.transform, "Results") };
		lc.levelSelectButton = Engine.Prefab(levelItem);

		UIPanel scores = lc.scorePanel = Panel<UIPanel>(pm.transform, "ScorePanel", true);
		lc.scoreScrollList = Add<UIScrollList>(Node("ScoreList", scores.transform));
		lc.scoreScrollList.scriptWithMethodToInvoke = lc;
		lc.scoreScrollList.methodToInvoke = "OnScoreEntrySelect";
		lc.scoreEntry = Add<UIListItem>(Engine.Prefab(new GameObject("ScoreEntry")));
		// Both button panels sit under the score panel rather than the manager, so BringIn never
		// hides them; they follow the score panel's own visibility.
		lc.scoreBtnPanel = Panel<UIInteractivePanel>(scores.transform, "ScoreButtons", false);
		Buttons(lc.scoreBtnPanel.transform, lc, "OnLocalScoreButtonPressed", "OnBrowseScoreOnlinePressed", "OnBackFromScoreListPressed");
		lc.onlineScoreModeButton = Button<UIStateToggleBtn>(lc.scoreBtnPanel.transform, lc, "OnOnlineScoreModeButtonPressed");
		lc.profileButton = Button<UIButton>(lc.scoreBtnPanel.transform, lc, "OnOpenProfileListPressed");
		lc.profileBtnPanel = Panel<UIInteractivePanel>(scores.transform, "ProfileButtons", false);
		Buttons(lc.profileBtnPanel.transform, lc, "OnProfileChosenPressed", "OnBackFromScoreListPressed");

		UIPanel help = lc.helpPanel = Panel<UIPanel>(pm.transform, "HelpPanel", false);
		Buttons(help.transform, lc, "OnBackFromHelpPressed");
		lc.panelManagerHelp = Add<UIPanelManager>(Node("HelpPages", help.transform));
		// These buttons call MoveForward and MoveBack on the help pages' manager, which step
		// through its page panels in child order and stop at either end.
		Buttons(help.transform, lc.panelManagerHelp, "MoveForward", "MoveBack");
		// Makes one page per help header, each with header and body text; the first page is where
		// paging starts.
		for (int i = 0; i < Locale.HelpTextHeaders.Length; i++)
		{
			UIPanel page = Panel<UIPanel>(lc.panelManagerHelp.transform, "HelpPage" + (i + 1), true);
			if (i == 0) lc.panelManagerHelp.initialPanel = page;
		}

		// Placed under the UI root rather than the manager, so no BringIn hides it.
		lc.loadingPanel = Panel<UIInteractivePanel>(ui, "LoadingPanel", false);
		Text(lc.loadingPanel.transform, "Loading").Text = "Loading...";
		lc.warningPopup = Panel<UIBistateInteractivePanel>(pm.transform, "WarningPopup", true);	// in the manager: a BringIn dismisses it
		lc.warningOkButton = Button<UIButton>(lc.warningPopup.transform, lc, "OnNewGameOk");
		lc.warningCancelButton = Button<UIButton>(lc.warningPopup.transform, lc, "OnOnlineAcceptCancel");

		// Every panel starts hidden, the title included, so nothing can be seen or pressed until
		// the controller reveals a panel; help pages and button panels are hidden through their
		// parents.
		foreach (UIPanelBase panel in new UIPanelBase[] { title, menu, select, scores, help, lc.loadingPanel, lc.warningPopup }) panel.Hide();
	}

	/// <summary>
	/// Builds a panel at the root with its buttons; no script is set on them, so their clicks
	/// invoke nothing until one is assigned.
	/// </summary>
	static GameObject PanelPrefab(string name, bool withText, params string[] methods)
	{
		UIInteractivePanel panel = Panel<UIInteractivePanel>(null, name, withText);
		Buttons(panel.transform, null, methods);
		return panel.gameObject;
	}

	static void BuildGameShell()
	{
		Resources();
		Transform ui = Add<UIManager>(new GameObject("UI")).transform;
		GameController gc = Add<GameController>(new GameObject("GameController"));
		Add<AudioSource>(gc.gameObject);
		gc.eternalFlamePrefab = EternalFlame();
		gc.levelWonBestSound = Clip("WonBest"); gc.levelWonSound = Clip("Won");
		gc.levelLostSound = Clip("Lost"); gc.levelTimeTickSound = Clip("Tick");

		// penguin prefab: body collider, and a tap collider on its own layer
		GameObject pengu = new GameObject("Penguin");
		pengu.tag = "Penguin";
		pengu.layer = LayerMask.NameToLayer(Globals.PenguLayerTag);
		PenguHandler ph = Add<PenguHandler>(pengu);
		Add<Rigidbody>(pengu); Add<MeshRenderer>(pengu); Add<AudioSource>(pengu); Add<Animation>(pengu);
		Box(pengu, new Vector3(0, .5f, 0), Vector3.one, false);
		GameObject tap = Node("Tap", pengu.transform);
		tap.layer = LayerMask.NameToLayer(Globals.PenguTapLayerTag);
		// The tap box is 1.2 wide against the body's 1; both are lifted by half a unit, so each
		// spans y 0 to 1 from the object's origin.
		Box(tap, new Vector3(0, .5f, 0), new Vector3(1.2f, 1f, 1.2f), false);
		ph.soundOffScreen = Clip("Hint");
		Engine.RegisterResource("Penguin", Engine.Prefab(pengu));

		GameObject gather = new GameObject("GatherPoint");
		gather.tag = "GatherPoint";
		Box(gather, Vector3.zero, new Vector3(2, 2, 2), true);
		Add<TriggerHandler>(gather);

		CrowdController crowd = gc.penguMaster = Add<CrowdController>(new GameObject("Crowd"));
		Add<AudioSource>(crowd.gameObject);
		// The crowd's default member is the handler on the penguin prefab itself, not on a copy.
		crowd.defaultMember = ph;
		crowd.gatherPointPrefab = Engine.Prefab(gather);

		GameObject rig = new GameObject("CameraRig");
		GameObject cam = Node("Main Camera", rig.transform);
		cam.tag = "MainCamera";
		// Pitched 90 degrees about x, the camera looks straight down; its MainCamera tag makes it
		// Camera.main, which Host.Screen uses for penguin positions.
		cam.transform.localEulerAngles = new Vector3(90, 0, 0);
		Add<Camera>(cam);
		gc.camHandler = Add<CameraHandler>(cam);

		GameObject icon = new GameObject("OffscreenIcon");
		Add<OffscreenIconHandler>(icon);
		Add<MeshRenderer>(icon);
		GameObject hud = new GameObject("HUDCamera");
		Add<Camera>(hud);
		Add<HUDController>(hud).penguIconPrefab = Engine.Prefab(icon);

		gc.inGameHUD = Node("InGameHUD", ui);
		gc.guiScore = Text(gc.inGameHUD.transform, "Score");
		Buttons(gc.inGameHUD.transform, gc, "OnPausePressed", "OnLockAllPressed", "OnReleaseAllPressed");
		// Unlike the three buttons above, the debug buttons are kept as an array on the
		// controller.
		gc.debugButtons = Buttons(gc.inGameHUD.transform, gc, "OnDebugWinPressed", "OnDebugLosePressed", "OnDebugStatsGetPressed",
			"OnDebugStatsPutPressed", "OnDebugStatsErasePressed", "OnDumpPressed", "OnFetchScorePressed");

		GameObject loading = PanelPrefab("LoadingPanel", false);
		Text(loading.transform, "Loading").Text = "Loading...";
		gc.loadingPanelPrefab = Engine.Prefab(loading);
		GameObject won = PanelPrefab("GameWonPanel", true, "OnRestartLevelPressed", "OnBackToLevelSelectPressed", "OnExitPressed");
		// The disabler gets the previous-level and next-level buttons and is set to hide them when
		// they are disabled.
		ButtonDisabler bd = Add<ButtonDisabler>(won);
		bd.hideWhenDisabled = true;
		bd.buttons = Buttons(won.transform, null, "OnPreviousLevelPressed", "OnNextLevelPressed");
		Icon(won);
		gc.gameWonPanelPrefab = Engine.Prefab(won);
		gc.gameLostPanelPrefab = Engine.Prefab(PanelPrefab("GameLostPanel", true, "OnRestartLevelPressed", "OnBackToLevelSelectPressed", "OnExitPressed"));
		GameObject pause = PanelPrefab("PausePanel", false, "OnPausePressed", "OnRestartLevelPressed", "OnExitPressed");
		Button<UIStateToggleBtn>(pause.transform, null, "OnMusicOnOffButtonPressed");
		gc.pausePanelPrefab = Engine.Prefab(pause);
		gc.beginPanelPrefab = Engine.Prefab(PanelPrefab("BeginPanel", false, "OnBeginGamePressed"));
		GameObject intro = PanelPrefab("LevelIntroPanel", true, "OnStartGamePressed", "OnExitPressed");
		Icon(intro);
		gc.levelIntroPanelPrefab = Engine.Prefab(intro);
	}

	// a trigger of each type, placed around the penguins' start (x 36..44, z 28..33)
	static readonly object[][] Triggers = {
		new object[] { TriggerHandler.typeTag.FinishTrigger, new Vector3(40, 0, 50), new Vector3(30, 2, 4) },
		new object[] { TriggerHandler.typeTag.StopTrigger, new Vector3(26, 0, 30), new Vector3(2, 2, 2) },
		new object[] { TriggerHandler.typeTag.TrapTrigger, new Vector3(54, 0, 30), new Vector3(2, 2, 2) },
		new object[] { TriggerHandler.typeTag.ExplodeTrigger, new Vector3(40, 0, 18), new Vector3(2, 2, 2) },
		new object[] { TriggerHandler.typeTag.ConfuseTrigger, new Vector3(28, 0, 40), new Vector3(2, 2, 2) },
		new object[] { TriggerHandler.typeTag.StumbleTrigger, new Vector3(52, 0, 40), new Vector3(2, 2, 2) },
		new object[] { TriggerHandler.typeTag.DoNothingTrigger, new Vector3(30, 0, 20), new Vector3(2, 2, 2) },
	};

	static void BuildLevel(PenguXLevel level, bool dummies)
	{
		GameObject root = new GameObject("Levelroot");
		root.tag = "Levelroot";
		Add<PrefabLevelInit>(root);

		// The ground is centred at x and z 40 with a box from y -1 to 0, so it covers x and z 0 to
		// 80 with its top at y 0.
		GameObject ground = Node("Ground", root.transform, new Vector3(40, 0, 40));
		ground.tag = "Levelground";
		ground.layer = LayerMask.NameToLayer(Globals.LevelGroundLayerTag);
		Box(ground, new Vector3(0, -.5f, 0), new Vector3(80, 1, 80), false);
		Add<MeshRenderer>(ground);
		// Each speed map pixel covers 80 / 16 = 5 ground units, so row 7 spans z 35 to 40; all
		// other pixels stay white.
		Texture2D speed = new Texture2D(16, 16);
		for (int x = 0; x < 16; x++) speed.SetPixel(x, 7, new Color(1, 1, 1, .2f));	// a slow strip at z 35..40
		Add<GroundHandler>(ground).speedMap = speed;

		// After the loop, doorSwitch holds the last row's trigger, the DoNothingTrigger at (30, 0,
		// 20), four units from the door at z 24.
		TriggerHandler doorSwitch = null;
		foreach (object[] t in Triggers)
		{
			GameObject go = Node(t[0].ToString(), root.transform, (Vector3)t[1]);
			Box(go, Vector3.zero, (Vector3)t[2], true);
			TriggerHandler th = Add<TriggerHandler>(go);
			th.type = (TriggerHandler.typeTag)t[0];
			doorSwitch = th;
		}
		GameObject door = Node("Door", root.transform, new Vector3(30, 0, 24));
		Box(door, new Vector3(0, 1, 0), new Vector3(4, 2, 1), false);
		// The door only hears its switch once TriggerListener.Initialize registers it; after that,
		// each set-off flips the door's active state.
		Add<TriggerListener>(door).triggers = new[] { doorSwitch };

		GameObject wall = Node("Wall", root.transform, new Vector3(40, 0, 0));
		// An 80-wide wall along the ground's z 0 edge; with no rigidbody it is a static box, and
		// Physics.Step moves bodies back out of it.
		wall.tag = "InvisibleColliders";
		Box(wall, new Vector3(0, 1, 0), new Vector3(80, 2, 1), false);
		Add<MeshFilter>(wall); Add<MeshRenderer>(wall);
		Add<Camera>(Node("LevelCamera", root.transform));
		Add<Light>(Node("LevelLight", root.transform));

		// Places one empty object tagged Penguin for each penguin item of the level, at that
		// item's position.
		if (dummies)
			foreach (LevelItem li in level.Penguins) Node("PenguinDummy", root.transform, li.pos).tag = "Penguin";
	}
}
