/*
 * Holds the game's fixed UI texts as constants and composite format strings, the help-panel texts
 * as paired arrays, and the user's language choice kept in PlayerPrefs. The language code reported
 * by current comes from languageIdx, which only changes when currentLanguage is read or written.
 * Reading current before either of those gives index 0, "en". Callers should therefore read or set
 * currentLanguage first.
 */
using System;
using UnityEngine; //for PlayerPrefs

/// <summary>
/// Every member is static, so languageIdx is one shared value for the whole program.
/// </summary>
public static class Locale {

	//LIGHTVERSION
	public const string LiteVersionBannerText = "LITE VERSION\tGet Full Version…";


	//MENUSCREENS
	public const string WarningRestartGameHeader = "Caution !";
	public const string WarningRestartGameBody = "You are about to delete\nyour whole progress\nin the Game...";
	public const string WarningOnlineHeader = "Okay to send ?";
	/// <summary>
	/// The embedded \n breaks are the only line breaks, so each line must already fit the panel it
	/// is shown on.
	/// </summary>
	public const string WarningOnlineBody = "This will transmit your current\nScores and Game Statistics only.\nThis Message will reappear after\nyou restarted the Application\n";

	/// <summary>
	/// {0} takes the profile name on the second line of the header.
	/// </summary>
	public const string PlayerSelectHeader = "Selected Profile\n{0}";
	public const string PlayerSelectBody   = " Pick a Profile\n from the List\n";
	/// <summary>
	/// Each {n,8:...} right-aligns its value in 8 characters, so 1234 prints as four spaces then
	/// 1234, keeping the columns under the dash line aligned.
	/// </summary>
	public const string ScoreDataFormat = "-----------------------\n Total Score  {0,8:##0}\n Rank         {1,8:##0}\n Games Played {2,8:##0}\n Highest Level{3,8}\n-----------------------\n";
	public const string ScoreSelectBody   = " Pick an Entry\n from the List\n";
	public const string LocalScoreHeader  = "Local Scores\n{0}";
	public const string OnlineScoreHeader = "Online Scores\n{0}";
	public const string OnlineTopScoreHeader = "World's Top\n{0}";
	public const string ScoreDashLine = "--------------------------\n";
	public const string IntroDashLine = "-----------------------\n";
	
	//main menu help-panels
	//headers are placed in stack-order bottom-to-top, text is aligned TopLeft	
	public static string[] HelpTextHeaders = new string[] {
		"Your Goal (1/5)", 
		"Controls (2/5)", 
		"Traps (3/5)",
		"Hints (4/5)",
		"A Northwind Games production ©2010"
	};

	/// <summary>
	/// The five entries pair index by index with HelpTextHeaders, so both arrays must keep the same
	/// length and order.
	/// </summary>
	public static string[] HelpTextBodies   = new string[] {
		//goals
		"Guide Penguins to their home by\ntilting your device. Avoid obstacles,\ntraps and dangerous Mushrooms\nControl individual penguins or all\nat once as needed to solve your\nmission as fast as possible\nTry different strategies to rescue\nas many penguins as you can\n",

		//controls
		"Tilt your device to move penguins\nTap Penguins to stop/move\nTap Penguins in traps to release\nTap on buttons to stop/move all\nTap pause-button to pause game\nDrag map to enhance view\nDouble-Tap let penguins gravitate\ntowards tap-point\n",

		//traps
		"Mushrooms: Contact with\nmushrooms will confuse penguins\nMines: Stepping on mines will let\nthem explode.\nSwitches/Buttons: find out what\nthey do, some open doors, some\nclose doors - some toggle just\none, others many at once\n",

		//hints
		"- Speed is affected by ground\n- Penguins try to help each other\nwhen caught in traps\n- Buttons may not always affect\n the nearest door(s)\n- use the stop/move buttons a lot\n- keep all penguins on screen\n",
		
		//credits
		"Programming / 3D-Wizardry:\nAlex Example\n\n3D modelling / Animation / Artwork:\nSample Art Studio\n\nGame Idea / Design:\nJordan Sample - Northwind Games\n\nSoundFX: Casey Example / Music: Sample Audio"
	};


	//INGAMEHUDS
	public const string LevelSelectResultLabel = "Score:\nTime:";
	/// <summary>
	/// Same label as LevelSelectResultLabel except for the leading [#646464] tag.
	/// </summary>
	public const string LevelSelectResultLabelNotSolved = "[#646464]Score:\nTime:";
	public const string LevelSelectResultNotSolved = "[#646464]-----\n-----";
	/// <summary>
	/// {2,2:#0} pads the level total to two characters, so 5 prints as " 5".
	/// </summary>
	public const string LevelIntroHeader = "Up Next: {0} ({1}/{2,2:#0})";
	public const string LevelIntroDataFormat = 
		"--------------------------\n" + 
		" Start Penguins        {0,2:0}\n" + 
		" To Rescue             {1,2:0}\n" + 
		" Level Timeout        {2,3:0}\n" + 
		"--------------------------\n" +
		" Best Score         {3,5:0}\n" + 
		" Best Time (secs)   {4,5}\n" + 
		" Times Solved        {5,4:0}\n";

	public const string LevelLostHeader = "Ohhh Noohhh! You failed!";
	public const string LevelLostText = "You failed to beat this Level,\nbecause ";
	/// <summary>
	/// {0} is the number of penguins not rescued, {1} the total, and {2} the time limit.
	/// </summary>
	public const string LevelLostReasonTime = "You ran out of Time!\nYou failed to rescue {0} out of {1}\nPenguins in {2} seconds\n";
	/// <summary>
	/// Uses the same argument order as LevelLostReasonTime, with {2} now being the count of
	/// penguins lost.
	/// </summary>
	public const string LevelLostReasonPenguins = "You lost to many Penguins!\nYou lost {2} Penguins already\nand failed to rescue {0} out of {1}.\n";
	
	/// <summary>
	/// {1,5:0.0} rounds to one decimal and pads to width 5, so 12.345 prints as " 12.3".
	/// </summary>
	public const string LevelWonHeader = "Level \"{0}\" solved in {1,5:0.0} Secs!";
	public const string LevelWonBestHeader = "New Best for \"{0}\"!";
	public const string LevelResultFormat = 
		"--------------------------\n" + 
		" Timebonus  {0,5:0.0}x{1,2:0}={2,4:0}\n" + 
		" Survivors     {3,2:0}x{4,2:0}={5,4:0}\n" + 
		" Levelscore        {6,6:0}\n" +
		"--------------------------\n" +
		" Best Score         {7,5}\n" + 
		" Best Time (secs)   {8,5:0.0}\n" + 
		" Times Solved        {9,4:0}\n";

	/// <summary>
	/// The 000 and 00 formats pad with zeros rather than spaces, so 7 seconds prints as 007.
	/// </summary>
	public const string HUDStatsFormat = "Time left: {0,3:000}\tRescued: {1,2:00}/{2,2:00}\tAlive: {3,2:00}\tLost: {4,2:00}";
	
	public const string NetworkConnectHeader = "Connecting...";
	public const string NetworkErrorHeader   = "Connection\nfailed...";
	public const string NetworkServerError   = " Server Connection is\n currently unavailable.";
	public const string NetworkNotAvailableError   = " Internetconnection is\n currently unavailable.\n Please re-check your\n Device Settings.";

	//actual implementation
	private static int languageIdx = 0;
	
	//internal constants
	public static string[] languagePrefix = new String[] {
    "en",
    "de",
    "fr"
   };
   private static String PREFS_KEY = "UserLanguage";
   
   //Accessors
   public static string current {
      get {
         return languagePrefix[Locale.languageIdx];
      }
   }
	
	/// <value>
	/// Wrapper for PlayerPrefs Property.
	/// Gets the current users language preference from the
	/// Playerprefs or a standard if none was set.
	/// Sets the current users language in the Playerprefs,(doesn't influence anything else)
	/// </value>
	public static languageTag currentLanguage {
	  get {
	     // Falls back to "en" when no preference has been stored.
	     String lang = PlayerPrefs.GetString(PREFS_KEY, languagePrefix[0]);
	     // The search starts at the last prefix and walks down toward index 0.
	     Locale.languageIdx = languagePrefix.Length -1;

         // The loop stops at a match or at index 0, so any unknown string ends up as 0 ("en"). For
         // example, "de" is checked against "fr" at index 2, then matches at index 1; "xx" drops
         // through 2 and 1 to 0.
         while(Locale.languageIdx > 0 && lang != languagePrefix[Locale.languageIdx]) {
            Locale.languageIdx--;
         }
	     // Reading this property also updates languageIdx, which changes what current returns.
	     return (languageTag) Locale.languageIdx;
	  }
	  set {
         // The value is expected to fall in 0..2 so that it indexes languagePrefix.
         Locale.languageIdx = (int)value;
         // Stores the two-letter code rather than the number, which is the form the getter matches
         // against.
         PlayerPrefs.SetString(PREFS_KEY, languagePrefix[languageIdx]);
      
	  }
    }
}
