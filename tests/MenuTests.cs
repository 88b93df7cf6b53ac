/*
 * Drives the launch scene through text commands given to Host.Run and asserts on the text dump
 * from Host.Screen, which has lines such as "field:", "item n:", "button:" and "music:". Menu
 * starts the scene with an optional prefs file and presses the title panel, and each test then
 * chains commands with Go. Launch finds the LaunchController so a test can call handlers that have
 * no button on screen. WithPrefsFile gives a test a fresh temporary prefs path, so state written
 * in one Host session can be read by the next after a quit, and it closes and deletes the file
 * afterwards.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// the main menu's jobs, run through the example's scenes and commands
public class MenuTests
{
	// runs the commands one by one and returns the screen after the last
	static string Go(params string[] commands)
	{
		foreach (string c in commands) Host.Run(c);
		return Host.Screen();
	}

	/// <summary>
	/// Returns the screen after the title panel is dismissed, which is where the name field, the
	/// music button and the main menu buttons appear.
	/// </summary>
	static string Menu(string prefsFile) { Host.Start(prefsFile, "scene_Launch"); return Go("press OnTitlePanelPressed"); }

	static LaunchController Launch() { return UnityEngine.Object.FindObjectOfType(typeof(LaunchController)) as LaunchController; }

	/// <summary>
	/// The Guid name keeps repeated runs from sharing one file, and PlayerPrefs.Open(null) runs
	/// before File.Delete so prefs are detached from the file before it goes.
	/// </summary>
	static void WithPrefsFile(Action<string> test)
	{
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");
		try { test(file); }
		finally { PlayerPrefs.Open(null); File.Delete(file); }
	}

	/// <summary>
	/// These are the grey score and time rows the level list shows for a level with no result; a
	/// level with a result shows numbers instead, as the Progress test matches.
	/// </summary>
	const string Unsolved = "text: [#646464]Score: | Time:\ntext: [#646464]----- | -----\n";

	[Fact]
	public void Continue_ShowsOpenedLevelsPlusNext_EmptyNameRestored_LongNameCutTo30()
	{
		Menu(null);
		// Continuing with an empty name puts the default name back in the field and shows no level
		// list.
		string screen = Go("type ", "press OnContinueGamePressed");
		Assert.Contains("field: Penguin Friend\n", screen);
		Assert.DoesNotContain("item 0", screen);

		string name = "Abcdefghijklmnopqrstuvwxyz0123456789";
		// The 36-character name is shown and stored as its first 30 characters, and a fresh
		// profile lists the first two levels open and the third disabled.
		screen = Go("type " + name, "press OnContinueGamePressed");
		Assert.Contains("item 0: Icy Start\n" + Unsolved + "item 1: Mine Field\n" + Unsolved + "item 2: Long Walk (disabled)\n" + Unsolved, screen);
		Assert.Contains("field: " + name.Substring(0, 30) + "\n", Go("press OnBackFromLevelSelectPressed"));
		Assert.Equal(name.Substring(0, 30), PlayerPrefs.GetString("Name"));
	}

	[Fact]
	public void NewGame_WarnsThenOkResetsProgressAndShowsLevels_CancelHides()
	{
		Menu(null);
		// New game first shows a warning, and cancelling it hides the warning without resetting
		// anything.
		Assert.Contains("text: Caution !", Go("press OnNewGamePressed"));
		Assert.DoesNotContain("Caution", Go("press OnOnlineAcceptCancel"));
		Go("press OnContinueGamePressed");
		// Opening every level first makes the reset visible: after OK the list again shows only
		// the first level opened plus the next one, and the stored stats carry levelmask 1.
		Launch().OnAccessAllPressed();
		Go("press OnBackFromLevelSelectPressed", "press OnNewGamePressed");
		string screen = Go("press OnNewGameOk");
		Assert.DoesNotContain("Caution", screen);
		Assert.Contains("item 1: Mine Field\n", screen);
		Assert.Contains("item 2: Long Walk (disabled)", screen);
		Assert.Contains("levelmask=\"1\"", PlayerPrefs.GetString("LocalStats"));
	}

	[Fact]
	public void ProfileList_PickShowsDetails_ChosenNameGoesToField()
	{
		Menu(null);
		// Creating Bob through a new game adds a second profile, and the list then puts Bob before
		// the default profile and preselects the name in the field.
		Go("type Bob", "press OnNewGamePressed", "press OnNewGameOk", "press OnBackFromLevelSelectPressed");
		string screen = Go("press OnOpenProfileListPressed");
		Assert.Contains("item 0: Bob\nitem 1: Penguin Friend\n", screen);
		Assert.Contains("text: Selected Profile | Bob\n", screen);
		screen = Go("pick 1");
		Assert.Contains("text: Selected Profile | Penguin Friend\n", screen);
		Assert.Contains("Rank                2", screen);
		// Choosing the profile copies its name into the menu field and returns to the main menu.
		screen = Go("press OnProfileChosenPressed");
		Assert.Contains("field: Penguin Friend\n", screen);
		Assert.Contains("button: OnContinueGamePressed", screen);
	}

	[Fact]
	public void HighScores_ListRanksAndSelectsPlayer_PickShowsDetails_BackReturns()
	{
		Menu(null);
		string screen = Go("type Tux", "press OnHighScoresPressed");
		// Local scores are listed by rank with the rank right-aligned, and the player typed into
		// the field is preselected, here at index 1.
		Assert.Contains("item 0:        1 Pingu\nitem 1:        2 Tux\nitem 2:        3 Chilly\nitem 3:        4 Skipper\n", screen);
		Assert.Equal(1, ((UIListItem)Launch().scoreScrollList.SelectedItem).Index);
		Assert.Contains("text: Local Scores | Tux\n", screen);
		screen = Go("pick 0");
		Assert.Contains("text: Local Scores | Pingu\n", screen);
		Assert.Contains(" Total Score      2400 |  Rank                1 |  Games Played       12 |  Highest Level       2 ", screen);
		Assert.Contains("field: Tux\n", Go("press OnBackFromScoreListPressed"));

		// With six entries and index 1 selected, BuildScoreList leaves ScrollPosition at 0.
		ScoreList six = new ScoreList(50, 0, Scenes.PackName);
		for (int i = 0; i < 6; i++) six.Add(new ScoreEntry("P" + i));
		Launch().BuildScoreList(six, 1);
		Assert.Equal(0f, Launch().scoreScrollList.ScrollPosition);
	}

	[Fact]
	public void Help_ShowsPagesFromLocale_TurnsForwardAndBack_BackReturns()
	{
		Menu(null);
		string[] headers = Locale.HelpTextHeaders;
		// MoveBack on the first page stays on page 0, which the loop's first pass checks.
		string screen = Go("press OnHelpPressed", "press MoveBack");
		for (int i = 0; i < headers.Length; i++)
		{
			if (i > 0) screen = Go("press MoveForward");
			Assert.Contains("text: " + headers[i] + "\ntext: " + Locale.HelpTextBodies[i].Replace("\n", " | "), screen);
			// Exactly one header is on screen at a time, so the pages are shown one by one and not
			// stacked.
			Assert.Equal(1, System.Array.FindAll(headers, h => screen.Contains("text: " + h + "\n")).Length);
		}
		// Forward on the last page keeps that page, and back then goes to the page before it.
		Assert.Contains("text: " + headers[headers.Length - 1] + "\n", Go("press MoveForward"));
		Assert.Contains("text: " + headers[headers.Length - 2] + "\n", Go("press MoveBack"));
		Assert.DoesNotContain("field:", screen);
		Assert.Contains("field: Penguin Friend", Go("press OnBackFromHelpPressed"));
		// Reopening help starts again at the first page.
		Assert.Contains("text: " + headers[0] + "\n", Go("press OnHelpPressed"));
	}

	[Fact]
	public void Music_ButtonStopsAndStartsTrack_ChoiceHoldsNextStart_AndOnPausePanel() => WithPrefsFile(file =>
	{
		// The music choice lives in the prefs file, so after a quit and restart the music stays
		// stopped and the button shows state [1].
		Assert.Contains("music: MenuMusic playing", Menu(file));
		Assert.Contains("music: - stopped", Go("press OnMusicOnOffButtonPressed"));
		Go("quit");

		string screen = Menu(file);
		Assert.Contains("music: - stopped", screen);
		Assert.Contains("button: OnMusicOnOffButtonPressed [1]", screen);
		Assert.Contains("music: MenuMusic playing", Go("press OnMusicOnOffButtonPressed"));
		// Music is switched off again before launching, so the game's pause panel must also show
		// it stopped and let it be switched from there.
		Go("press OnMusicOnOffButtonPressed", "press OnContinueGamePressed", "press OnLaunchPressed", "wait 1",
			"press OnStartGamePressed", "wait 1", "press OnBeginGamePressed");
		screen = Go("press OnPausePressed");
		Assert.Contains("music: - stopped", screen);
		Assert.Contains("button: OnMusicOnOffButtonPressed [1]", screen);
		Assert.Contains("music: GameMusic playing", Go("press OnMusicOnOffButtonPressed"));
		// Each GetInt default is the opposite of the expected value, so the assertion only passes
		// if the toggle actually wrote MusicEnabled.
		Assert.Equal(1, PlayerPrefs.GetInt("MusicEnabled", 0));
		Assert.Contains("music: - stopped", Go("press OnMusicOnOffButtonPressed"));
		Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled", 1));
	});

	[Fact]
	public void LevelSelect_PicksEnabledLevelsOnly_LaunchFadesMusicAndLoadsIt()
	{
		Menu(null);
		Go("press OnContinueGamePressed", "pick 1");
		LevelPack pack = (UnityEngine.Object.FindObjectOfType(typeof(PersistentDataHandler)) as PersistentDataHandler).gameLevels;
		Assert.Equal("Mine Field", pack.currentLevel.levelName);
		Go("press OnBackFromLevelSelectPressed", "press OnContinueGamePressed", "pick 2");
		// Picking the disabled third level leaves the current level unchanged.
		Assert.NotEqual("Long Walk", pack.currentLevel.levelName);
		// Launching stops the music and shows Loading, and one second later the game shell and the
		// scene for the level at index 1 are loaded.
		string screen = Go("pick 1", "press OnLaunchPressed");
		Assert.Contains("music: - stopped", screen);
		Assert.Contains("text: Loading...", screen);
		Assert.Contains("scenes: scene_GameShell, level_02", Go("wait 1"));
	}

	[Fact]
	public void AccessAll_HiddenButtonsHandlerOpensEveryLevel()
	{
		Menu(null);
		string screen = Go("press OnContinueGamePressed");
		// The access-all handler has no visible button, so the test calls it directly and the
		// disabled marks vanish.
		Assert.DoesNotContain("OnAccessAllPressed", screen);
		Assert.Contains("(disabled)", screen);
		Launch().OnAccessAllPressed();
		Assert.DoesNotContain("(disabled)", Host.Screen());
	}

	[Fact]
	public void Links_OpenTheirAddresses_NothingWhenUnreachable()
	{
		Menu(null);
		StringWriter log = new StringWriter();
		TextWriter old = UnityEngineInternal.Engine.log;
		UnityEngineInternal.Engine.log = log;
		try
		{
			Go("press OnOpenGameWebsitePressed", "press OnGetFullVersionPressed");
			// Both buttons open the same address, and once the network is off neither adds another
			// OpenURL line, so the count stays at 2.
			Assert.Equal("OpenURL: http://www.scoreboard.example\nOpenURL: http://www.scoreboard.example\n", log.ToString().Replace("\r", ""));
			Go("network off", "press OnOpenGameWebsitePressed", "press OnGetFullVersionPressed");
			Assert.Equal(2, log.ToString().Split("OpenURL").Length - 1);
		}
		finally { UnityEngineInternal.Engine.log = old; }
	}

	[Fact]
	public void MaintenanceNames_DeleteStatsOrLocalScores_LeavePenguinFriend()
	{
		Menu(null);
		Go("type Bob", "press OnNewGamePressed", "press OnNewGameOk", "press OnBackFromLevelSelectPressed",
			"type Tux", "press OnContinueGamePressed", "press OnBackFromLevelSelectPressed");

		// Typing DeleteMyStats is not kept as a name: the field reverts to the default, the
		// previous player Tux leaves the local high scores, and the Bob profile stays.
		Assert.Contains("field: Penguin Friend\n", Go("type DeleteMyStats", "press OnContinueGamePressed"));
		Assert.DoesNotContain("Tux", Go("press OnHighScoresPressed"));
		Assert.Contains(": Bob\n", Go("press OnBackFromScoreListPressed", "press OnOpenProfileListPressed"));

		Go("press OnBackFromScoreListPressed", "type Bob", "press OnContinueGamePressed");
		Launch().OnAccessAllPressed();
		// After DeleteAllStats the profile list keeps only Bob, and Bob's third level is disabled
		// again although every level had been opened.
		Assert.Contains("field: Penguin Friend\n", Go("press OnBackFromLevelSelectPressed", "type DeleteAllStats", "press OnContinueGamePressed"));
		string screen = Go("press OnOpenProfileListPressed");
		Assert.Contains("item 0: Bob\n", screen);
		Assert.DoesNotContain("item 1", screen);
		Assert.Contains("item 2: Long Walk (disabled)", Go("press OnBackFromScoreListPressed", "type Bob", "press OnContinueGamePressed"));
		Go("press OnBackFromLevelSelectPressed");

		// DeleteLocalScores brings back the seeded local list, so Tux, removed earlier, is again
		// at rank 2.
		Assert.Contains("field: Penguin Friend\n", Go("press OnBackFromScoreListPressed", "type DeleteLocalScores", "press OnContinueGamePressed"));
		Assert.Contains("item 1:        2 Tux\n", Go("press OnHighScoresPressed"));
	}

	[Fact]
	public void Language_KeptInPrefsAndReadBack_UnknownPrefixGivesFirst()
	{
		Host.Start(null, "scene_Launch");
		// Setting currentLanguage writes the two-letter code to UserLanguage, and reading it
		// parses that pref back, so a changed pref takes effect directly and an unknown code gives
		// English.
		Locale.currentLanguage = languageTag.French;
		Assert.Equal("fr", PlayerPrefs.GetString("UserLanguage"));
		PlayerPrefs.SetString("UserLanguage", "de");
		Assert.Equal(languageTag.German, Locale.currentLanguage);
		Assert.Equal("de", Locale.current);
		PlayerPrefs.SetString("UserLanguage", "xx");
		Assert.Equal(languageTag.English, Locale.currentLanguage);
	}

	[Fact]
	public void Progress_ResultsAndOpenedLevelsOutliveARun() => WithPrefsFile(file =>
	{
		Menu(file);
		// Tilting and waiting ten seconds plays the first level to a result. After exit and quit,
		// the restart with the same prefs file shows a nonzero score and a time for it, and shows
		// the third level without the disabled mark.
		Go("press OnContinueGamePressed", "press OnLaunchPressed", "wait 1", "press OnStartGamePressed", "wait 1",
			"press OnBeginGamePressed", "tilt 0 1", "wait 10", "press OnExitPressed", "wait 4", "quit");

		string screen = Menu(file);
		Assert.Contains("field: Penguin Friend", screen);
		screen = Go("press OnContinueGamePressed");
		Assert.Matches("item 0: Icy Start\ntext: Score: \\| Time:\ntext: [1-9][0-9]* \\| [0-9.]+\n", screen);
		Assert.Contains("item 1: Mine Field\n" + Unsolved + "item 2: Long Walk\n", screen);
	});
}
