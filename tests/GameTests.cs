/*
 * Drives the game through Host as a player would: each test starts a scene, presses buttons by the
 * name of the method they invoke, and sends tilts, taps and drags while letting given seconds
 * pass. It then checks penguin states, crowd counts, the HUD and result text in Host.Screen, the
 * saved PlayerPrefs keys and the camera rig. The helpers share one order: Play starts the shell
 * scene, opens the level with the Start button and begins it with the Begin button. After that,
 * Pengus, Find and Rig read the running world.
 */
using System.IO;
using UnityEngine;
using UnityEngineInternal;
using Xunit;

public class GameTests
{
	/// <summary>
	/// Gives the first live object of type T, or null when the scene holds none.
	/// </summary>
	static T Find<T>() where T : Object { return Object.FindObjectOfType(typeof(T)) as T; }
	/// <summary>
	/// Tests index the result as p[0], p[1], p[2]. The restart test expects p[1] back at x 40, so
	/// the order is taken to follow the walkers' start positions at x 38, 40 and 42.
	/// </summary>
	static PenguHandler[] Pengus() { return System.Array.ConvertAll(GameObject.FindGameObjectsWithTag("Penguin"), go => go.GetComponent<PenguHandler>()); }
	/// <summary>
	/// The camera sits under a rig, and panning, following and rolling move the rig, so tests read
	/// the parent rather than the camera.
	/// </summary>
	static Transform Rig() { return Find<CameraHandler>().transform.parent; }

	// the debug pack's first level, begun: three walkers at x 38, 40, 42, z 30
	static GameController Play()
	{
		Host.Start(null, "scene_GameShell");
		Host.Wait(1);
		Host.Run("press OnStartGamePressed");
		Host.Wait(1);
		Host.Run("press OnBeginGamePressed");
		return Find<GameController>();
	}

	/// <summary>
	/// Passes when the points are under 0.05 units apart; the failure message shows both points.
	/// </summary>
	static void Near(Vector3 want, Vector3 got) { Assert.True(Vector3.Distance(want, got) < .05f, want + " != " + got); }
	/// <summary>
	/// Ground level is y 0, so only x and z are set.
	/// </summary>
	static void Place(PenguHandler p, float x, float z) { p.transform.position = new Vector3(x, 0, z); }

	// only p walks, from (x, z), tilted toward a trigger
	static void WalkInto(PenguHandler p, float x, float z, string tilt, float seconds)
	{
		// Locking every walker first means that setting p's state to Walking afterwards leaves p
		// as the only penguin that moves under the tilt.
		Find<CrowdController>().LockAllWalker();
		Place(p, x, z);
		p.state = stateTag.Walking;
		Host.Run("tilt " + tilt);
		Host.Wait(seconds);
	}

	static void Tap(PenguHandler p)
	{
		// The tap goes to the screen point where the main camera sees the penguin, and the half
		// second after it lets the tap's effect settle.
		Vector3 s = Camera.main.WorldToScreenPoint(p.transform.position);
		Host.Run("tap " + s.x + " " + s.y);
		Host.Wait(.5f);
	}

	[Fact]
	public void BeginStartsPlayWithTheHudTickingUntilTimeRunsOut()
	{
		Host.Start(null, "scene_GameShell");
		Host.Wait(1);
		Host.Run("press OnStartGamePressed");
		Host.Wait(1);
		string screen = Host.Screen();
		Assert.Contains("button: OnBeginGamePressed", screen);
		Assert.DoesNotContain("Up Next", screen);
		Assert.Equal(3, Find<CrowdController>().alive);
		Host.Run("press OnBeginGamePressed");
		Assert.All(Pengus(), p => Assert.Equal(stateTag.Walking, p.state));
		// At the start the HUD shows 60 seconds, 2 penguins to rescue and 3 alive. After 1.5
		// seconds it shows 059, and at about 60.5 seconds in total time has run out.
		Assert.Contains("text: Time left: 060\tRescued: 00/02\tAlive: 03\tLost: 00", Host.Screen());
		Host.Wait(1.5f);
		Assert.Contains("text: Time left: 059", Host.Screen());
		Host.Wait(59);
		screen = Host.Screen();
		Assert.Contains("You ran out of Time!", screen);
		Assert.Contains("button: OnRestartLevelPressed", screen);
		// Once time is up, no object tagged Penguin is found any more.
		Assert.Empty(Pengus());
	}

	[Fact]
	public void TiltTurnsAndMovesWalkersSlowerOnTheSlowStripAndTheCameraFollows()
	{
		Play();
		PenguHandler[] p = Pengus();
		// Both penguins start at x 42: p[0] at z 26 on normal ground, p[1] at z 37.5 on the slow
		// strip. Their x travel is measured over the half second after a 0.6 s start.
		Place(p[0], 42, 26);
		Place(p[1], 42, 37.5f);
		Host.Run("tilt -1 0");
		Host.Wait(.6f);
		float fast = p[0].transform.position.x, slow = p[1].transform.position.x;
		Host.Wait(.5f);
		fast -= p[0].transform.position.x;
		slow -= p[1].transform.position.x;
		// The fast walker must cover more than 2.5 units, and the slow walker must move but cover
		// less than half of that.
		Assert.True(fast > 2.5f && slow > 0 && slow < fast / 2, fast + " " + slow);
		Near(Vector3.left, p[0].transform.forward);
		// A left tilt rolls the rig to 345 degrees around z, which is 15 degrees the other way.
		Assert.Equal(345, Rig().eulerAngles.z, 1);
		Host.Wait(1);
		Assert.True(Rig().position.x < 36 && Vector3.Distance(Rig().position, Find<CrowdController>().crowdCenter) < 4);
	}

	[Fact]
	public void TapsLockWalkFreeAndDoubleTapsGatherTheWalkers()
	{
		Play();
		PenguHandler[] p = Pengus();
		Tap(p[1]);
		Assert.Equal(stateTag.Locked, p[1].state);
		Tap(p[1]);
		Assert.Equal(stateTag.Walking, p[1].state);

		// Two taps in a row at the same empty spot act as a double tap. It sends every walker
		// Searching and places a GatherPoint; a second double tap there undoes both.
		Host.Run("tap 400 100");
		Host.Run("tap 400 100");
		Assert.All(p, m => Assert.Equal(stateTag.Searching, m.state));
		Assert.NotNull(GameObject.FindWithTag("GatherPoint"));
		Host.Wait(.5f);
		Host.Run("tap 400 100");
		Host.Run("tap 400 100");
		Assert.All(p, m => Assert.Equal(stateTag.Walking, m.state));
		Host.Wait(.5f);
		Assert.Null(GameObject.FindWithTag("GatherPoint"));
		Host.Run("tap 60 300");
		Host.Run("tap 60 300");
		// A gather point at screen (60, 300) is still present 4.5 s later and gone by 5.5 s, and
		// no penguin is left Searching.
		Host.Wait(4.5f);
		Assert.NotNull(GameObject.FindWithTag("GatherPoint"));
		Host.Wait(1);
		Assert.Null(GameObject.FindWithTag("GatherPoint"));
		Assert.DoesNotContain(p, m => m.state == stateTag.Searching);

		Host.Run("press OnLockAllPressed");
		Assert.All(p, m => Assert.Equal(stateTag.Locked, m.state));
		Host.Run("press OnReleaseAllPressed");
		Assert.All(p, m => Assert.Equal(stateTag.Walking, m.state));
		// Setting Searching with no search target is expected to fall back to Walking at once.
		p[0].searchTarget = null;
		p[0].state = stateTag.Searching;
		Assert.Equal(stateTag.Walking, p[0].state);

		// Walking right from x 51 for one second ends in a trap, and a tap on the trapped penguin
		// frees it.
		WalkInto(p[2], 51, 30, "1 0", 1);
		Assert.Equal(stateTag.Trapped, p[2].state);
		Tap(p[2]);
		Assert.Equal(stateTag.Walking, p[2].state);
	}

	[Fact]
	public void DragPastTheThresholdPansLocksAndKeepsOffscreenPenguinsForTwoSeconds()
	{
		Play();
		CrowdController crowd = Find<CrowdController>();
		float x = Rig().position.x;
		// A 20 px drag stays under the threshold: nothing is locked and offscreen penguins can
		// still be lost. A 160 px drag pans the rig by more than 5 units and locks every walker.
		Host.Run("drag 240 160 260 160");
		Assert.All(Pengus(), m => Assert.Equal(stateTag.Walking, m.state));
		Assert.True(crowd.loseOffscreen);
		Host.Run("drag 240 160 400 160");
		Assert.True(Rig().position.x > x + 5);
		Assert.All(Pengus(), m => Assert.Equal(stateTag.Locked, m.state));
		Assert.False(crowd.loseOffscreen);
		// Losing offscreen penguins stays off for at least 1.8 s after the drag and is back on by
		// 2.2 s.
		Host.Wait(1.8f);
		Assert.False(crowd.loseOffscreen);
		Host.Wait(.4f);
		Assert.True(crowd.loseOffscreen);
	}

	[Fact]
	public void TriggersStopTrapBlowConfuseStumbleRescueAndSwitchDoors()
	{
		Play();
		CrowdController crowd = Find<CrowdController>();
		PenguHandler[] p = Pengus();

		// Walking left from x 29 ends Idle. One second later the penguin walks on by itself.
		WalkInto(p[0], 29, 30, "-1 0", 1);
		Assert.Equal(stateTag.Idle, p[0].state);
		Host.Wait(1);
		Assert.Equal(stateTag.Walking, p[0].state);

		// p[1], placed near the trapped p[0], turns to Searching. By two seconds after the trap,
		// p[0] is no longer Trapped.
		WalkInto(p[0], 51, 30, "1 0", 0);
		Place(p[1], 45, 26);
		p[1].state = stateTag.Walking;
		Host.Wait(.5f);
		Assert.Equal(stateTag.Trapped, p[0].state);
		Assert.Equal(stateTag.Searching, p[1].state);
		Host.Wait(1.5f);
		Assert.NotEqual(stateTag.Trapped, p[0].state);

		// Each walk into the switch at (33, 20) toggles the door: the first penguin closes it, the
		// second opens it again.
		GameObject door = Find<TriggerListener>().gameObject;
		WalkInto(p[0], 33, 20, "-1 0", 1);
		Assert.False(door.active);
		WalkInto(p[1], 33, 20, "-1 0", 1);
		Assert.True(door.active);

		// The confusion from the trigger reaches p[1], which stands about 3 units away. The zero
		// tilt and the wait after it let the effect pass before the next check.
		Place(p[1], 31, 37);
		WalkInto(p[0], 28, 38, "0 1", .5f);
		Assert.Equal(stateTag.Confused, p[0].state);
		Assert.Equal(stateTag.Confused, p[1].state);
		Host.Run("tilt 0 0");
		Host.Wait(1);

		WalkInto(p[0], 52, 38, "0 1", 1);
		Assert.Equal(stateTag.Stumbling, p[0].state);

		Place(p[1], 38, 21);
		// Walking down from (40, 21) makes p[2] explode and blows back p[1] at x 38. One second
		// later the crowd counts one killed and two alive.
		WalkInto(p[2], 40, 21, "0 -1", 1);
		Assert.Equal(stateTag.Exploding, p[2].state);
		Assert.Equal(stateTag.BlownBack, p[1].state);
		Host.Wait(1);
		Assert.Equal(1, crowd.killed);
		Assert.Equal(2, crowd.alive);

		// Reaching the finish counts one rescue and deactivates the penguin.
		WalkInto(p[0], 40, 46, "0 1", 1);
		Assert.Equal(1, crowd.rescued);
		Assert.False(p[0].gameObject.active);
	}

	[Fact]
	public void OffscreenPenguinsShowAnArrowGetHintsAndAreLostUnlessTheyComeBack()
	{
		Play();
		Host.Run("press OnLockAllPressed");
		PenguHandler[] p = Pengus();
		Host.Wait(.6f);
		// With everyone locked, p[2] is moved far right to x 80 and p[1] far left to x 0, and both
		// then show an offscreen arrow.
		Place(p[2], 80, 30);
		Place(p[1], 0, 30);
		Host.Wait(1);
		Assert.True(p[2].offscreenIcon.active);
		Assert.Equal(239.5f, p[2].offscreenIcon.transform.position.x, 1);
		Assert.True(p[1].offscreenIcon.active);
		Host.Wait(4);
		// Around five seconds offscreen, p[2]'s last one-shot sound is its offscreen hint.
		Assert.Same(p[2].soundOffScreen, p[2].audio.lastOneShot);
		Place(p[1], 40, 30);
		Host.Wait(1);
		Assert.False(p[1].offscreenIcon.active);
		// About 17 s offscreen in total loses p[2]: two are left alive, p[2] is deactivated and
		// the HUD counts one lost.
		Host.Wait(12);
		Assert.Equal(2, Find<CrowdController>().alive);
		Assert.False(p[2].gameObject.active);
		Assert.Contains("Lost: 01", Host.Screen());
	}

	[Fact]
	public void WinningShowsTheResultSavesItOpensTheNextLevelAndBrowsesLevels()
	{
		GameController gc = Play();
		Host.Run("tilt 0 1");
		// Five seconds of upward tilt bring all three walkers to the finish, which gives 3
		// survivors at 75 points each.
		Host.Wait(5);
		string screen = Host.Screen();
		Assert.Contains("text: New Best for \"Icy Start\"!", screen);
		Assert.Contains("Timebonus", screen);
		Assert.Contains("Survivors      3x75= 225", screen);
		Assert.Contains("Times Solved           1", screen);
		Assert.DoesNotContain("button: OnPreviousLevelPressed\n", screen);
		Assert.Contains("button: OnNextLevelPressed\n", screen);
		Assert.Contains("name=\"Penguin Friend\"", PlayerPrefs.GetString("LocalScores"));
		// After the first level is won, levelmask reads 3 and the solved counts of the three
		// levels read 1, 0, 0.
		Assert.Contains("levelmask=\"3\"", PlayerPrefs.GetString("LocalStats"));
		Assert.Contains("solvedcount=\"1,0,0\"", PlayerPrefs.GetString("LocalResults"));
		// Clearing ButtonDisabler.disabled brings back the Previous button, which the first
		// level's result screen hides.
		Find<ButtonDisabler>().disabled = false;
		Assert.Contains("button: OnPreviousLevelPressed\n", Host.Screen());

		Host.Run("press OnNextLevelPressed");
		Assert.Contains("text: Up Next: Mine Field (2/ 3)", Host.Screen());
		// The first pass plays level 2 and the second moves on to level 3. Each pass wins through
		// the debug handler, and each result screen offers Previous.
		for (int i = 0; i < 2; i++)
		{
			if (i == 1) Host.Run("press OnNextLevelPressed");
			Host.Run("press OnStartGamePressed");
			Host.Wait(1);
			Host.Run("press OnBeginGamePressed");
			gc.OnDebugWinPressed();
			Assert.Contains("button: OnPreviousLevelPressed\n", Host.Screen());
		}
		screen = Host.Screen();
		Assert.Contains("text: New Best for \"Long Walk\"!", screen);
		// "Long Walk" is the last level of the pack, so its result screen has no Next button.
		Assert.DoesNotContain("button: OnNextLevelPressed\n", screen);
		Host.Run("press OnPreviousLevelPressed");
		Assert.Contains("text: Up Next: Mine Field (2/ 3)", Host.Screen());
	}

	[Fact]
	public void LosingTooManyPenguinsEndsTheLevelLostAndCountsTheGame()
	{
		Play();
		PenguHandler[] p = Pengus();
		// Each walk downward from z 20.2 loses one penguin. One loss still leaves the level open;
		// the second ends it as failed and counts one game played.
		WalkInto(p[0], 40, 20.2f, "0 -1", 2);
		Assert.DoesNotContain("You failed", Host.Screen());
		WalkInto(p[1], 40, 20.2f, "0 -1", 2);
		string screen = Host.Screen();
		Assert.Contains("text: Ohhh Noohhh! You failed!", screen);
		Assert.Contains("You lost to many Penguins! | You lost 2 Penguins already", screen);
		Assert.Contains("gamesplayed=\"1\"", PlayerPrefs.GetString("LocalStats"));
	}

	[Fact]
	public void PauseStopsTimeAndPenguinsAndBackgroundingOrQuittingSavesStats()
	{
		Play();
		Host.Run("tilt 0 1");
		Host.Wait(.6f);
		Host.Run("press OnPausePressed");
		// Pause sets timeScale to 0 and shows the music button. For a second neither the penguin
		// nor Time.time moves; a second press restores timeScale 1.
		Assert.Equal(0, Time.timeScale);
		Assert.Contains("button: OnMusicOnOffButtonPressed", Host.Screen());
		Vector3 at = Pengus()[0].transform.position;
		float t = Time.time;
		Host.Wait(1);
		Assert.Equal(at, Pengus()[0].transform.position);
		Assert.Equal(t, Time.time);
		Host.Run("press OnPausePressed");
		Assert.Equal(1, Time.timeScale);
		Assert.DoesNotContain("button: OnMusicOnOffButtonPressed", Host.Screen());
		Host.Wait(.5f);
		Assert.NotEqual(at, Pengus()[0].transform.position);

		// The key is deleted first so the checks below prove that "pause" and "quit" each write
		// the stats again. Two "pause" commands in a row both leave time stopped.
		PlayerPrefs.DeleteKey("LocalStats");
		Host.Run("pause");
		Assert.Equal(0, Time.timeScale);
		Host.Run("pause");
		Assert.Equal(0, Time.timeScale);
		Assert.Contains("<statslist", PlayerPrefs.GetString("LocalStats"));
		PlayerPrefs.DeleteKey("LocalStats");
		Host.Run("quit");
		Assert.Contains("<statslist", PlayerPrefs.GetString("LocalStats"));
	}

	[Fact]
	public void RestartReloadsTheLevelAndExitsReturnToTheMenuOrTheLevelSelect()
	{
		Play();
		Host.Run("tilt 0 1");
		Host.Wait(1);
		Host.Run("press OnPausePressed");
		Host.Run("press OnRestartLevelPressed");
		Host.Run("tilt 0 0");
		Host.Wait(1);
		Assert.Contains("button: OnBeginGamePressed", Host.Screen());
		Host.Run("press OnBeginGamePressed");
		// After the restart, the middle walker is back at its start point (40, 0, 30).
		Near(new Vector3(40, 0, 30), Pengus()[1].transform.position);
		Host.Run("press OnPausePressed");
		Host.Run("press OnExitPressed");
		// Exit from the pause panel comes back to scene_Launch with its title panel within three
		// seconds.
		Host.Wait(3);
		string screen = Host.Screen();
		Assert.StartsWith("scenes: scene_Launch\n", screen);
		Assert.Contains("button: OnTitlePanelPressed", screen);

		Play();
		Host.Run("tilt 0 1");
		Host.Wait(5);
		// After a win, the way back to level select shows the Launch button and lists "Mine Field"
		// as item 1.
		Host.Run("press OnBackToLevelSelectPressed");
		Host.Wait(3);
		screen = Host.Screen();
		Assert.Contains("button: OnLaunchPressed", screen);
		Assert.Contains("text: Score: | Time:", screen);
		Assert.Contains("item 1: Mine Field\n", screen);
	}

	[Fact]
	public void DebugButtonsWinLoseAndGetPutEraseDumpAndFetchStats()
	{
		GameController gc = Play();
		// UIButton.Click refuses buttons that are hidden at start, so the debug buttons are
		// unhidden before they are pressed.
		foreach (UIButton b in gc.debugButtons) b.hideAtStart = false;
		StringWriter log = new StringWriter();
		TextWriter old = Engine.log;
		// The engine log is captured to check the dump and fetch output. It is restored in the
		// finally block so that later tests log as before.
		Engine.log = log;
		try
		{
			Host.Run("press OnDebugStatsPutPressed");
			string stats = PlayerPrefs.GetString("LocalStats");
			// The saved stats are edited to 7 games played, then Get loads them and Erase empties
			// both keys. Only the loaded copy can bring back the 7 that the second Put writes.
			PlayerPrefs.SetString("LocalStats", stats.Replace("gamesplayed=\"0\"", "gamesplayed=\"7\""));
			Host.Run("press OnDebugStatsGetPressed");
			Host.Run("press OnDebugStatsErasePressed");
			Assert.Equal("", PlayerPrefs.GetString("LocalStats"));
			Assert.Equal("", PlayerPrefs.GetString("LocalResults"));
			Host.Run("press OnDebugStatsPutPressed");
			Assert.Contains("gamesplayed=\"7\"", PlayerPrefs.GetString("LocalStats"));
			Host.Run("press OnDumpPressed");
			Host.Run("press OnFetchScorePressed");
			Assert.Contains("Penguin Friend", log.ToString());
			Assert.DoesNotContain("Exception", log.ToString());
		}
		finally { Engine.log = old; }

		Host.Run("press OnDebugLosePressed");
		Assert.Contains("You lost to many Penguins!", Host.Screen());
		Host.Run("press OnRestartLevelPressed");
		Host.Wait(1);
		Host.Run("press OnBeginGamePressed");
		Host.Run("press OnDebugWinPressed");
		Assert.Contains("text: New Best for \"Icy Start\"!", Host.Screen());
	}

	[Fact]
	public void CameraHandlerMovesFocusesAndSetsHeightWithinItsBounds()
	{
		Host.Start(null, "scene_GameShell");
		Host.Wait(1);
		CameraHandler cam = Find<CameraHandler>();
		Transform rig = cam.transform.parent;
		// The rig starts at (40, 0, 30). A move of (10, 5, 0) lands on (50, 0, 35), so screen y
		// maps to world z.
		Near(new Vector3(40, 0, 30), rig.position);
		cam.MoveDelta(new Vector3(10, 5, 0));
		Host.Wait(1);
		Near(new Vector3(50, 0, 35), rig.position);
		// Moves and focus targets past the bounds end on camPosMin or camPosMax.
		cam.MoveDelta(new Vector3(-100, -100, 0));
		Host.Wait(1);
		Near(cam.camPosMin, rig.position);
		cam.FocusTo(new Vector3(45, 0, 40), .2f, 0);
		Host.Wait(.5f);
		Near(new Vector3(45, 0, 40), rig.position);
		cam.FocusTo(new Vector3(100, 0, 100), .2f, 0);
		Host.Wait(.5f);
		Near(cam.camPosMax, rig.position);

		// Dragging height by 100 puts the rig at y 5, and large drags stop at yMaxLimit and
		// yMinLimit.
		cam.DragHeight(100);
		Assert.Equal(5, rig.position.y, 3);
		cam.DragHeight(1000);
		Assert.Equal(cam.yMaxLimit, rig.position.y, 3);
		cam.DragHeight(-1000);
		Assert.Equal(cam.yMinLimit, rig.position.y, 3);

		// After heights 30 and then 50 are set and the transform is recalculated, the camera's
		// local height is expected to read 30.
		cam.SetHeight(30);
		cam.SetHeight(50);
		cam.RecalcCamTransform();
		Assert.Equal(30, cam.transform.localPosition.y, 3);
	}
}
