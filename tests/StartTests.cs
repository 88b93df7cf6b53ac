/*
 * Checks the first screens of the launch scene and the loading of a level from it. HelpPages finds
 * the LaunchController and returns the text handlers under its help panel manager. The first test
 * compares those handlers page by page with the Locale help texts. The second test launches the
 * level at index 1 and checks the intro text, the penguin objects and the loaded level root.
 */
using UnityEngine;
using UnityEngineInternal;
using Xunit;

public class StartTests
{
	static PanelTextHandler[] HelpPages()
	{
		LaunchController lc = Object.FindObjectOfType(typeof(LaunchController)) as LaunchController;
		return lc.panelManagerHelp.GetComponentsInChildren<PanelTextHandler>();
	}

	[Fact]
	public void MenuOpensWithNameBannerMusicPackScoresAndHelp()
	{
		Host.Start(null, "scene_Launch");
		Assert.Contains("button: OnTitlePanelPressed", Host.Screen());
		Host.Run("press OnTitlePanelPressed");
		string screen = Host.Screen();
		Assert.Contains("field: Penguin Friend", screen);
		Assert.Contains("text: LITE VERSION", screen);
		Assert.Contains("button: OnMusicOnOffButtonPressed", screen);
		Assert.Contains("music: MenuMusic playing", screen);
		// The persistent data handler holds the loaded pack with its 3 levels, and start-up has
		// already written the seeded local scores to prefs.
		PersistentDataHandler flame = Object.FindObjectOfType(typeof(PersistentDataHandler)) as PersistentDataHandler;
		Assert.Equal(3, flame.gameLevels.levelCount);
		Assert.Contains("Pingu", PlayerPrefs.GetString("LocalScores"));
		PanelTextHandler[] pages = HelpPages();
		Assert.Equal(5, pages.Length);
		for (int i = 0; i < pages.Length; i++)
		{
			Assert.Equal(Locale.HelpTextHeaders[i], pages[i].headerText);
			Assert.Equal(Locale.HelpTextBodies[i], pages[i].bodyText);
		}
	}

	static void AssertIntro(string screen, string name, int index)
	{
		// The index in the intro text counts from 1, and 3 is the pack's level count; the level
		// starts with 3 penguins and 2 to rescue, and its best score is 0.
		Assert.Contains("text: Up Next: " + name + " (" + index + "/ 3)", screen);
		Assert.Contains("Start Penguins         3 |  To Rescue              2 |  Level Timeout", screen);
		Assert.Contains("Best Score             0", screen);
	}

	[Fact]
	public void LaunchLoadsTheGameAndTheChosenLevelWithItsPenguins()
	{
		Host.Start(null, "scene_Launch");
		Host.Run("press OnTitlePanelPressed");
		Host.Run("press OnContinueGamePressed");
		Host.Run("pick 1");
		Host.Run("press OnLaunchPressed");
		Assert.Contains("text: Loading...", Host.Screen());
		Host.Wait(1);
		string screen = Host.Screen();
		Assert.Contains("scenes: scene_GameShell, level_02", screen);
		AssertIntro(screen, "Mine Field", 2);
		// Every Penguin-tagged object carries a PenguHandler, and the crowd counts the level's 3
		// penguins as alive.
		Assert.DoesNotContain(GameObject.FindGameObjectsWithTag("Penguin"), go => go.GetComponent<PenguHandler>() == null);
		Assert.Equal(3, (Object.FindObjectOfType(typeof(CrowdController)) as CrowdController).alive);
		GameObject root = GameObject.FindWithTag("Levelroot");
		// The loaded level root brings no cameras or lights of its own, and the invisible
		// colliders object has no MeshRenderer.
		Assert.Empty(root.GetComponentsInChildren<Camera>());
		Assert.Empty(root.GetComponentsInChildren<Light>());
		Assert.Null(GameObject.FindWithTag("InvisibleColliders").GetComponent<MeshRenderer>());
	}
}
