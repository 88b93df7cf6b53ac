/*
 * Runs the launch menu scene. Awake checks that every wired UI reference is set, finds the UI
 * manager, and finds or spawns the persistent handler that carries music state, online consent and
 * level data across scene loads. Start fills the help texts, builds the level list and chooses the
 * first panel. Button handlers then move between the main menu, level select, help and one shared
 * score panel, whose single scroll list shows local, online, online-top or profile lists. Online
 * lists come from coroutines started by name, with a watchdog coroutine that cancels a request
 * after a timeout. Launching reveals a loading panel, and the end of its transition loads the game
 * scene.
 */
using UnityEngine;
using System.Collections;
using system = System;
using str = System.String;

  public class LaunchController : MonoBehaviour 
  {
    public string levelPackName;                                                // Name of the Pack in the ezGui-List
    /// <summary>
    /// Passed to InitLevelPack in Start, which must run before the score object and level list are
    /// built.
    /// </summary>
    public string  levelPackLightName;                                          // Name of the PackLight in the ezGui-List
    /// <summary>
    /// Instantiated only when no PersistentDataHandler already exists in the scene, such as on the
    /// first start.
    /// </summary>
    public GameObject  eternalFlamePrefab;                                      // Prefab Link to the Dontdestruction Object
    /// <summary>
    /// Loaded by GameLevelLoader once the loading panel's reveal transition has finished.
    /// </summary>
    public string gameSceneName = "scene_GameShell";
    #region UserInterfaceItems
    public UITextField playerTextField;                                         // Playername input field
    public UIScrollList levelSelectList;                                        // Levelselection scrolllist
    public UIPanelManager panelManager;                                         // The Main Panelmanager
    public UIPanelManager panelManagerHelp;                                     // The Panelmanager for the helptexts
    public UIInteractivePanel loadingPanel;                                     // Loadingscreen(currently used)
    public UIPanel mainMenuPanel;                                               // Main Menu Panel - also the initial one
    public UIPanel levelSelectPanel;                                            // All buttons on this panel
    public UIPanel helpPanel;                                                   // Just a TitleText for some Buttons
    public UIBistateInteractivePanel warningPopup;                              // One for all Confirms
    public UIButton warningOkButton;                                            // The buttons are also there for easy change
    public UIButton warningCancelButton;                                        // Methods to call on click can be changed
    public UIPanel scorePanel;                                                  // Is mode neutral
    public UIScrollList scoreScrollList;                                        // One List for all Score- and Profilemodes
    public UIListItem scoreEntry;                                               // Template for scorelistentrys
    public UIInteractivePanel profileBtnPanel;                                  // More Button Lists
    public UIInteractivePanel scoreBtnPanel;                                    // More Button Lists
    public UIButton profileButton;                                              // Profile-Button in Scoremodes
    public UIStateToggleBtn onlineScoreModeButton;                              // Local/OnLine-Scoremode
    public UIStateToggleBtn musicOnOffButton;                                   // Music-On/Off-Button
    public UIButton accessAllButton;                                            // Accall-Button in Levelselect
    public GameObject levelSelectButton;                                        // Levelselection-item template
    #endregion UserInterfaceItems
    /// <summary>
    /// The rank is right-aligned in eight characters, then a space and the trimmed name: rank 3 and
    /// name "Ann" give seven spaces, "3 Ann".
    /// </summary>
    private const string      scoreScrollListEntryFormat  = "{0,8} {1}";        // Scorelist argt_2=Formating string
    private const int         highScoreDisplayNameLength  = 22;                 // Maximum Length for Playername displayed
    private const int         profileListDisplayNameLength  = 29;               // Maximum Length for Playername displayed
    private const int         PanelHeaderDisplayNameLength  = 19;               // Maximum Length for all in MenuList
    /// <summary>
    /// Uses only argument 1, so profile entries show the trimmed name without a rank.
    /// </summary>
    private const string      profileListEntryFormat      = "{1}";              // Profilelist argt_2=Formating string  
    /// <summary>
    /// The one score scroll list serves both profile and score modes, so these sizes and positions
    /// are written to it each time one of those modes opens.
    /// </summary>
    private const int         profileScrollListHeight     = 258;                // Fixed Listheight
    private const int         scoreScrollListHeight       = 230;                // Fixed Listheight
    private const int         profileScrollListVerticalPosition = 25;           // Vertical Listposition for displaying
    private const int         scoreScrollListVerticalPosition = 10;             // Vertical Listposition for displaying
    private UIManager         ezGuiManager;                                     // ezGui-Manager for Mouse or Touch input
    private PersistentDataHandler eternalFlame;                                 // Parent object to be maintained over sceneloads
    private GameScore         launchScore;                                      // Parent of persistent Score-class objects
    private PanelTextHandler  scorePanelText;                                   // TextHandler for the right side of ScorePanel
    private UIListItem        newProfileEntry;                                  // Mostly used to set the latest item
    public int                levelsPreUnlockCount = 2;                         // Number of levels pre unlocked during new game
    /// <summary>
    /// Set by SwitchScoreMode and used by OnScoreEntrySelect as the format string, with the
    /// selected player's name as argument 0.
    /// </summary>
    private string            currentListHeader = "{0}";                        // hangs between scoremodes to print right header
    /// <summary>
    /// Copied from the baseRank of the list last filled, so an item index plus this value gives the
    /// rank shown: index 0 in a list based at 41 shows 41.
    /// </summary>
    private int               scrollListBaseRank = 1;                           // to set the rank list for online-scores right
    /// <summary>
    /// The coroutines are started by these names so that StopCoroutine with the same string can
    /// stop them from other handlers.
    /// </summary>
    private const string      iPhoneKeyboardPollingCoroutineName = "iPhoneKeyboardPolling";
                                                                                // used for iPhone keyboard control coroutine
    private const string      KillOnlineRequestCoroutineName = "KillOnlineRequest";
                                                                                // to kill a long hanging user request
    private const string    FillOnlineScoreListCoroutineName = "FillOnlineScoreList";
    private const string        FetchOnlineScoresCoroutineName = "FetchOnlineScores";
    private const string     FetchOnlineTopScoresCoroutineName = "FetchOnlineTopScores";
    private delegate  void WarningOkDelegate();                                 // Needed by warning-buttons to change method
    /// <summary>
    /// Lets OnOnlineScoreModeButtonPressed skip refreshing the entry text when a fetch failed
    /// synchronously, so the error message stays visible.
    /// </summary>
    private bool              lastOnlineAttemptFailed = false;                  // set when the last online request failed
    /// <summary>
    /// When true, FillOnlineScoreList uploads and fetches on every request; when false it fetches
    /// only if an online list is invalid.
    /// </summary>
    private bool              enableOnlineScoreUpdates = true;                  // upload own scores while fetching online lists
    /// <summary>
    /// Argument 0 is the escaped device ID and argument 1 the escaped player name.
    /// </summary>
    private const string      ScoreOnlineBrowseURL = "http://www.scoreboard.example/scores?id={0}&name={1}";
    /// <summary>
    /// These names are written to the warning OK button's methodToInvoke, so they must match the
    /// method names in this class exactly.
    /// </summary>
    private const string      OnBrowseScoreOnlineAcceptOkCallback = "OnBrowseScoreOnlineAcceptOk";
    private const string      OnOnlineAcceptOkCallback = "OnOnlineAcceptOk";
    private const string      OnNewGameOkCallback = "OnNewGameOk";
    /// <summary>
    /// Seconds the KillOnlineRequest watchdog waits before cancelling a request that is still
    /// connecting.
    /// </summary>
    private float             onlineKillTimeOut = 25.0f;                        // Determines when the killTask should be given
    private const string      GameWebsiteURL = "http://www.scoreboard.example";
    private const string      FullVersionURL = "http://www.scoreboard.example";

    private void Awake() 
    {
      // The access-all button starts hidden.
      accessAllButton.hideAtStart = true;
      // Multi-touch is off, so the menu handles a single pointer.
      Input.multiTouchEnabled = false;
      iPhoneSettings.screenCanDarken = false;
      // 0. Get a Pointer to the ezGui-Manager for Mouse or Touch
      ezGuiManager = FindObjectOfType(typeof(UIManager)) as UIManager;
      if (ezGuiManager == null) 
      {
        throw new system.Exception("LaunchController: ezGui-UIManager not found !!!");
      }
      // Touch pointer on iPhone and Android, mouse everywhere else.
      ezGuiManager.pointerType = GetInputType();
      // 1. Test PanelManager and Text-Handler with empty Contents !
      if (panelManager == null || panelManagerHelp == null)
      {
        throw new system.Exception("LaunchController: ezGui-PanelManager(s) not found !!!");
      }
      // 2. Check for the Persistent DataHandler or create it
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
          throw new system.Exception("LaunchController: Persistent DataHandler not found !!!");
        }
        // do Init System Stuff if came from Startsplash
        eternalFlame.musicEnabled = PlayerPrefs.GetInt(Globals.prefsKeyMusicEnabled, 1) == 1;            
        if (eternalFlame.musicEnabled && eternalFlame.musicInMenuTrackToPlay != null)
        {
          eternalFlame.musicTrack = eternalFlame.musicInMenuTrackToPlay;
          eternalFlame.MusicFadeIn();
        }
      }
      // 3. Precheck Scene-Items Levelselect-Panel
      if ((levelSelectList == null) || (levelSelectButton == null))
      {
        throw new system.Exception("LaunchController: LevelSelect List/Items not set !!!");
      }
      // 4. Precheck Scnene-Items OtherPanels
      if (loadingPanel == null)
      {
        throw new system.Exception("LaunchController: Loadingpanel not set !!!");
      }
      if (mainMenuPanel == null)
      {
        throw new system.Exception("LaunchController: mainMenupanel not set !!!");
      }
      if (levelSelectPanel == null)
      {
        throw new system.Exception("LaunchController: LevelSelectpanel not set !!!");
      }
      if (warningPopup == null)
      {
        throw new system.Exception("LaunchController: Warningpopup not set !!!");
      }
      if (scorePanel == null)
      {
        throw new system.Exception("LaunchController: HighScorespanel not set !!!");
      }
      if (helpPanel == null)
      {
        throw new system.Exception("LaunchController: Helppanel not set !!!");
      }
      // 5. Check Scoresection
      if ((scoreScrollList == null) || (scoreEntry == null))
      {
        throw new system.Exception("LaunchController: Highlist/Items not set !!!");
      }
      // 6. Check Music-Button
      if (musicOnOffButton == null)
      {
        throw new system.Exception("LaunchController: MusicTogggleButton not set !!!");
      }
      // Every score handler writes the right side of the score panel through this component.
      scorePanelText = scorePanel.GetComponent<PanelTextHandler>();
      if (scorePanelText == null)
      {
        throw new system.Exception("LaunchController: ScorePanelText-handler not found !!!");
      }
    }

    public void Start() 
    {
      // Set Panel Text of Help Panels from Locale
      PanelTextHandler[] panelTextHandlArray = panelManagerHelp.GetComponentsInChildren<PanelTextHandler>();
      int  i = 0;
      foreach (PanelTextHandler panTxtHandler in panelTextHandlArray)
      {
        if (i < Locale.HelpTextHeaders.Length)
        {
          panTxtHandler.headerText = Locale.HelpTextHeaders[i];
        }
        else
        {
          throw new system.Exception("LaunchController: HelpText-Header count wrong ");
        }
        if (i < Locale.HelpTextBodies.Length)
        {
          panTxtHandler.bodyText = Locale.HelpTextBodies[i];
        }
        else
        {
          throw new system.Exception("LaunchController: HelpText-Body count wrong ");
        }        
        i++;
      }
      // music button should be properly set if eternalObject was there before or not
      musicOnOffButton.SetToggleState(eternalFlame.musicEnabled ? 0 : 1);
      if (eternalFlame.musicEnabled)
      {
        eternalFlame.musicTrack = eternalFlame.musicInMenuTrackToPlay;
        eternalFlame.MusicFadeIn();
      }
      // set the Orientation-Mode for the UI if started from there
      eternalFlame.enableAutoOrientation = true;
      // 1. Initialize the the whole project here
      eternalFlame.InitLevelPack(this.levelPackLightName);
      // 2. Create the Scorestuff but only with levelresults from project
      launchScore = new GameScore(eternalFlame.gameLevels);
      // 3. Set the Nameinput- change the max-length of 10 chars to 30 for Onliners
      playerTextField.maxLength = GameScore.NameLengthMax;
      playerTextField.Text = launchScore.playerName;
      // 4. Rebuild the Levelselect List inside panel with fresh levelitems from log
      BuildLevelSelect();
      // 5. All has been initialized -- time to jump in the right panel
      if (!eternalFlame.gotoLevelSelect)
      {
        // this is the non gamescene case - 1. time startup Init
        if (!eternalFlame.titleScreenShown)
        {
          eternalFlame.titleScreenShown = true;
          panelManager.BringIn(panelManager.initialPanel);
        }
        // Case for back-hops
        else
        {
          panelManager.BringIn(mainMenuPanel);
        }
      } 
      else 
      {
        eternalFlame.gotoLevelSelect = false;
        panelManager.BringIn(levelSelectPanel);
        // The level list was just rebuilt, so enabled states and result labels are applied from
        // the current profile's access mask.
        RefreshLevelSelect(launchScore.localCurrent.levelAccessMask);
      }
    }

    /// <summary>
    /// Static, so it can be called without a LaunchController instance.
    /// </summary>
    public static UIManager.POINTER_TYPE GetInputType()
    {
      switch (Application.platform)
      {
        case RuntimePlatform.IPhonePlayer:
        case RuntimePlatform.Android:
          return UIManager.POINTER_TYPE.TOUCHPAD;
        default:
          return UIManager.POINTER_TYPE.MOUSE;
      }
    }

    /// <summary>
    /// The score layout: rank plus name trimmed to 22 characters.
    /// </summary>
    public void BuildScoreList(ScoreList slist, int highlightRank)
    {
      FillScrollList(slist, scoreScrollListEntryFormat, highScoreDisplayNameLength, highlightRank);
    }

    /// <summary>
    /// The profile layout: name only, trimmed to 29 characters.
    /// </summary>
    public void BuildProfileList(ScoreList plist, int highlightRank)
    {
      FillScrollList(plist, profileListEntryFormat, profileListDisplayNameLength, highlightRank);
    }

    /// <summary>
    /// Fills the shared score scroll list from slist and selects the highlighted rank; a null slist
    /// leaves the list empty, since clearing comes first.
    /// </summary>
    public void FillScrollList(ScoreList slist, string entryformat, int namelen, int highlightRank)
    {
      scoreScrollList.ClearList(true);
      if (slist != null) 
      {
        UIListItem item;
        // Ranks start at the list's baseRank and rise by one per entry, so an online list starting
        // at 41 numbers its items 41, 42 and so on.
        int itemrank = slist.baseRank;
        scrollListBaseRank = itemrank;
        foreach (ScoreEntry entry in slist) 
        {
          item = scoreScrollList.CreateItem(scoreEntry.gameObject, str.Format(entryformat, itemrank, Globals.StringTrimWithElipses(entry.playerName, namelen))) as UIListItem;
          // The entry is stored on the item so OnScoreEntrySelect and OnProfileChosenPressed can
          // read its data later.
          item.data = entry;
          itemrank += 1;
        }
        // Reapplies the list's own active state to the new items, so they match it.
        scoreScrollList.gameObject.SetActiveRecursively(scoreScrollList.gameObject.active);
        // hitem is the 1-based position of highlightRank in this list: baseRank 41 and
        // highlightRank 45 give hitem 5, so index 4 is selected.
        int hitem = highlightRank - slist.baseRank + 1;
        if (hitem > 0 && scoreScrollList.Count > 0)
        {
          int selectindex = Mathf.Min(scoreScrollList.Count - 1, hitem - 1);
          // The scroll position is the index over Count minus 6, clamped to 0..1: with 20 items,
          // index 4 gives 4/14 ≈ 0.29, and index 14 or more gives 1.
          scoreScrollList.ScrollPosition = (selectindex > 0) ? Mathf.Clamp(selectindex / (scoreScrollList.Count - 6.0f), 0.0f, 1.0f) : 0.0f;
          scoreScrollList.SetSelectedItem(selectindex);
        } else if (highlightRank < 0) {
          scoreScrollList.ScrollPosition = 0.0f;
          scoreScrollList.SetSelectedItem(0);
        }
      }
    }

  /// <summary>
  /// Shows the selected entry's details on the right side of the score panel, using
  /// currentListHeader and scrollListBaseRank from the last fill and mode switch.
  /// </summary>
  public void OnScoreEntrySelect() 
  {
    UIListItem item = scoreScrollList.SelectedItem as UIListItem;
    if (item != null) 
    {
      // Profile mode disables this button in SwitchScoreMode; selecting an entry enables it again.
      profileButton.controlIsEnabled = true; // profile can be opened again (should be a seperate method)
      ScoreEntry entry = item.data as ScoreEntry;
      if (entry != null) 
      {
        // This adds HighscoreEntryInfos to the right side 
        scorePanelText.headerText = str.Format(currentListHeader, Globals.StringTrimWithElipses(entry.playerName, PanelHeaderDisplayNameLength));
        // Arguments are total score, displayed rank, games played, and highest level solved, which
        // shows "-" when it is 0.
        scorePanelText.bodyText = str.Format(Locale.ScoreDataFormat,
                                              entry.totalScore,
                                              item.Index + scrollListBaseRank,
                                              entry.gamesPlayed,
                                              entry.highestLevelSolved == 0 ? "-" : entry.highestLevelSolved.ToString());
      } 
      else
      {
        // This adds HighscoreEntryInfos to the right side 
        scorePanelText.headerText = str.Format(currentListHeader, Globals.StringTrimWithElipses(item.Text, PanelHeaderDisplayNameLength));
        // Items without ScoreEntry data show their text with zero scores and "-" for the level.
        scorePanelText.bodyText = str.Format(Locale.ScoreDataFormat,
                                              0,
                                              item.Index + scrollListBaseRank,
                                              0,
                                              "-");
      }
    }
  }

  /// <summary>
  /// Creates one list item per level, in levelList order, with the level as item data;
  /// RefreshLevelSelect relies on that order to map item i to access bit i.
  /// </summary>
  public void BuildLevelSelect() 
  {
    levelSelectList.ClearList(true);
    UIListItem litem;
    IconHandler iconHandler;
    foreach (PenguXLevel level in eternalFlame.gameLevels.levelList) 
    {
      litem = levelSelectList.CreateItem(levelSelectButton, level.levelName) as UIListItem;
      litem.data = level;
      iconHandler = litem.gameObject.GetComponent<IconHandler>();
      if (iconHandler != null) 
      {
        iconHandler.Create(level.levelInfo.externalIconName);
      }
    }
  }

  /// <summary>
  /// Enables item i when bit i of access is set, also enables the first locked level as the next
  /// playable one, and disables every later locked level. Example with five items and access 0b011:
  /// items 0 and 1 are unlocked, item 2 is enabled as the next one, items 3 and 4 are disabled,
  /// item 1 is selected, and the scroll goes to 1/4.
  /// </summary>
  public void RefreshLevelSelect(ulong access)
  {
    UIListItem item;
    int unlockedIndex = -1; // last unlocked item not found yet
    if (levelSelectList.Count > 0)
    {
      levelSelectList.SetSelectedItem(0);
      for (int i = 0; i < levelSelectList.Count; i++) 
      {
        item = levelSelectList.GetItem(i) as UIListItem;
        // Slot 0 of this component takes a label and slot 1 takes score and solve time on two
        // lines.
        MultiSpriteTextHandler multiHandler = item.gameObject.GetComponent<MultiSpriteTextHandler>();
        if ((access & (1UL << i)) != 0) 
        {
          item.controlIsEnabled = true;
        }
        else if (unlockedIndex < 0)  // first lost state before unlocked found 
        {
          item.controlIsEnabled = true;
          unlockedIndex = i;
        }
        else
        {
          item.controlIsEnabled = false;
        }
        // Update LevelSelect both for Onscores anf offscores
        LevelResult lResult = launchScore.localCurrent.GetLevelResult(i);
        if (lResult != null && lResult.timesSolved > 0)
        {
          multiHandler[0] = Locale.LevelSelectResultLabel;
          multiHandler[1] = lResult.levelScore+"\n"+lResult.solveTime;
        }
        else
        {
          multiHandler[0] = Locale.LevelSelectResultLabelNotSolved;
          multiHandler[1] = Locale.LevelSelectResultNotSolved;
        }
        lResult = null;  // free the LevelResult pointer
      }
      // No locked level was found, so every level is open; the last item is selected and the list
      // scrolls to the end.
      if (unlockedIndex < 0) {
        unlockedIndex = levelSelectList.Count;
      }
      levelSelectList.SetSelectedItem(Mathf.Max(unlockedIndex - 1, 0));
      levelSelectList.ScrollListTo(Mathf.Clamp((unlockedIndex - 1) / (levelSelectList.Count - 1.0f), 0.0f, 1.0f));
    }
  }

  /// <summary>
  /// Returns false for an empty name field and refills the field with the stored name, or the
  /// default if that is empty too; every caller here then skips the action, so the user sees the
  /// restored name and presses again.
  /// </summary>
  public bool ValidateName()  // this is called and used everywhere
  {
    bool valid = true;
    if (string.IsNullOrEmpty(playerTextField.Text))
    {
      valid = false;
      playerTextField.Text = launchScore.playerName;
      if (string.IsNullOrEmpty(playerTextField.Text))
      {
        playerTextField.Text = GameScore.DefaultName;
      }
    }
    return valid;
  }

  //////////////////////////
  // Panel transition events
  //////////////////////////
  IEnumerator GameLevelLoader()
  {
    // Waits for the asset unload to finish before the game scene load starts.
    yield return Resources.UnloadUnusedAssets();
    Application.LoadLevel(gameSceneName);  
  }

  /// <summary>
  /// Set as the loading panel's temporary transition delegate in OnLaunchPressed, so the scene load
  /// begins only after the loading screen is shown.
  /// </summary>
  public void OnLoadingPanelDone(UIPanelBase callingPanel, EZTransition transition) 
  {
    StartCoroutine(GameLevelLoader());
  }
    
  public void OnAccessAllPressed()
  {
    // Setting every bit unlocks all levels; RefreshLevelSelect then finds no locked level and
    // selects the last one.
    launchScore.localCurrent.levelAccessMask = ulong.MaxValue;
    RefreshLevelSelect(launchScore.localCurrent.levelAccessMask);
  }

  public void OnContinueGamePressed()
  {
		if(ValidateName()) 
    {
      // The name is read back after assignment; if the score object stored a different name, the
      // field shows it and the panel does not change until the next press.
      launchScore.playerName = playerTextField.Text;
      if (launchScore.playerName != playerTextField.Text)
      {
        playerTextField.Text = launchScore.playerName;
      }
      else
      {
        panelManager.BringIn(levelSelectPanel);
      }
      RefreshLevelSelect(launchScore.localCurrent.levelAccessMask);
    }
  }

  /// <summary>
  /// Same name check and read-back as continue, then asks for confirmation through the shared
  /// warning popup before anything is reset.
  /// </summary>
  public void OnNewGamePressed()
  {
  	if(ValidateName()) 
    {
      launchScore.playerName = playerTextField.Text;
      if (launchScore.playerName != playerTextField.Text)
      {
        playerTextField.Text = launchScore.playerName;
      }
      else
      {
        PanelTextHandler warningPopupText = warningPopup.GetComponent<PanelTextHandler>();
        if (warningPopupText != null)
        {
          warningPopupText.headerText = Locale.WarningRestartGameHeader;
          warningPopupText.bodyText = Locale.WarningRestartGameBody;
        }
        // Routes the popup's OK button by name to OnNewGameOk; the popup is reused, so every
        // caller sets its target again.
        warningOkButton.methodToInvoke = OnNewGameOkCallback;
        warningPopup.Reveal();
      }
      RefreshLevelSelect(launchScore.localCurrent.levelAccessMask);
    }
  }

  public void OnNewGameOk() 
  {
    // Resets to the default access mask, then resets, stores and reloads the stats in that order
    // before refreshing the level list.
    launchScore.localCurrent.levelAccessMask = ScoreEntry.defaultLevelAccessMask; // start with Level 1 only
    launchScore.ResetStats();
    launchScore.PutStats();
    launchScore.FetchStats();
    RefreshLevelSelect(launchScore.localCurrent.levelAccessMask);
    panelManager.BringIn(levelSelectPanel);
  }

  public void OnNewGameCancel()
  {
  }

  /// <summary>
  /// Keeps the persistent handler's current level in step with the list selection; items whose data
  /// is not a level are ignored.
  /// </summary>
  public void OnLevelSelect()
  {
    PenguXLevel level = levelSelectList.SelectedItem.Data as PenguXLevel;
    if (level != null) 
    {
      eternalFlame.gameLevels.currentLevel = level;
    }
  }

  public void OnBackFromLevelSelectPressed()
  {
    // Resets the level list to the top before leaving it.
    levelSelectList.ScrollListTo(0.0f);
    panelManager.BringIn(mainMenuPanel);
  }

  public void OnLaunchPressed()
  {
    eternalFlame.MusicFadeOut();
    loadingPanel.SetTempTransitionDelegate(OnLoadingPanelDone);
    loadingPanel.Reveal();
    // The chosen level is stored in the persistent handler, which outlives the scene load that the
    // loading panel triggers.
    PenguXLevel level = levelSelectList.SelectedItem.Data as PenguXLevel;
    if (level != null) 
    {
      eternalFlame.gameLevels.currentLevel = level;
    }
  }

  // 0=Local 1=Online mode 2=OnlineTop mode 3=Profilemode
  private enum ScoreModeTag { Local = 0, Online, OnlineTop, Profile };

  /// <summary>
  /// Shows the score buttons and the default body text, then sets the header, currentListHeader and
  /// toggle state for the mode. The online modes change nothing more unless online use was
  /// accepted. Profile mode swaps to the profile buttons and disables the profile button until an
  /// entry is selected.
  /// </summary>
  private void SwitchScoreMode(ScoreModeTag mode)  // My local one for mode changes
  {
    scoreBtnPanel.Reveal();
    profileBtnPanel.Hide();
    scorePanelText.bodyText = Locale.ScoreSelectBody;
    switch (mode)
    {
      case ScoreModeTag.Local:
        scorePanelText.headerText = str.Format(Locale.LocalScoreHeader, str.Empty);
        currentListHeader = Locale.LocalScoreHeader;
        onlineScoreModeButton.SetToggleState(0);
        break;
      case ScoreModeTag.Online:
        if (eternalFlame.onlineAccepted)
        {
          scorePanelText.headerText = str.Format(Locale.OnlineScoreHeader, str.Empty);
          currentListHeader = Locale.OnlineScoreHeader;
          onlineScoreModeButton.SetToggleState(1);
        }
        break;
      case ScoreModeTag.OnlineTop:
        if (eternalFlame.onlineAccepted)
        {
          scorePanelText.headerText = str.Format(Locale.OnlineTopScoreHeader, str.Empty);
          currentListHeader = Locale.OnlineTopScoreHeader;
          onlineScoreModeButton.SetToggleState(0);
        }
        break;
      case ScoreModeTag.Profile:
        scoreBtnPanel.Hide();
        profileBtnPanel.Reveal();
        scorePanelText.bodyText = Locale.PlayerSelectBody;
        currentListHeader = Locale.PlayerSelectHeader;
        scorePanelText.headerText = str.Format(Locale.PlayerSelectHeader, str.Empty);
        profileButton.controlIsEnabled = false;
        break;
    }
  }

  /// <summary>
  /// Puts keyboard focus on the player name field.
  /// </summary>
  public void OnPlayerEditPressed()
  {
    UIManager.instance.FocusObject = playerTextField;
  }

  /// <summary>
  /// Commits the name, then resizes and moves the shared list for the profile layout; the player's
  /// 1-based position becomes the highlight. With a null list, neither the list nor the panel
  /// changes.
  /// </summary>
  public void OnOpenProfileListPressed()
  {
    if (ValidateName()) 
    {
   		launchScore.playerName = playerTextField.Text;
      ScoreList modeScoreList = launchScore.GetLocalStatsList();
      scoreScrollList.viewableArea.y = profileScrollListHeight;
      Vector3 listpos = scoreScrollList.transform.position;
      listpos.y = profileScrollListVerticalPosition;
      scoreScrollList.transform.position = listpos;
      if (modeScoreList != null) 
      {
        BuildProfileList(modeScoreList, modeScoreList.IndexOf(launchScore.playerName) + 1);
        panelManager.BringIn(scorePanel);
        SwitchScoreMode(ScoreModeTag.Profile);
        OnScoreEntrySelect();
      }      
    }
  }

  /// <summary>
  /// Copies the chosen profile's name into the text field only; main menu handlers later commit it
  /// through ValidateName. Items without entry data set both the field and the stored name.
  /// </summary>
  public void OnProfileChosenPressed()
  {
    UIListItem item = scoreScrollList.SelectedItem as UIListItem;
    if (item != null)
    {
      ScoreEntry entry = item.data as ScoreEntry;
      if (entry != null)
      {
        playerTextField.Text = entry.playerName;
      }
      else
      {
        playerTextField.Text =  launchScore.playerName = scoreScrollList.SelectedItem.Text;
      }
    }
    profileBtnPanel.Hide();
    panelManager.BringIn(mainMenuPanel);
  }

  public void OnBackFromScoreListPressed()
  {
    // Re-enables the controls that a fetch disables, stops the watchdog and the fill coroutine by
    // name, and cancels a running request.
    scoreScrollList.controlIsEnabled = onlineScoreModeButton.controlIsEnabled = true;
    StopCoroutine(KillOnlineRequestCoroutineName);
    StopCoroutine(FillOnlineScoreListCoroutineName);
    if (launchScore.isConnecting)
    {
      launchScore.HardKillWWWRequest();
    }
    // Both online lists are marked invalid, so the next visit fetches them again.
    launchScore.scoresOnlineTopValid = launchScore.scoresOnlineValid = false;
    scoreBtnPanel.Hide();
    scoreScrollList.ClearList(true);
    panelManager.BringIn(mainMenuPanel);
  }

  /// <summary>
  /// Commits the name, applies the score layout to the shared list, and highlights the last entry
  /// matching the player's name.
  /// </summary>
  public void OnHighScoresPressed() 
  {
    if (ValidateName())
    {
      launchScore.playerName = playerTextField.Text;
      scoreScrollList.viewableArea.y = scoreScrollListHeight;
      Vector3 listpos = scoreScrollList.transform.position;
      listpos.y = scoreScrollListVerticalPosition;
      scoreScrollList.transform.position = listpos;
      BuildScoreList(launchScore.scoresLocal, launchScore.scoresLocal.LastIndexOf(launchScore.playerName) +1);
      panelManager.BringIn(scorePanel);
      SwitchScoreMode(ScoreModeTag.Local);
      // Overrides the toggle state 0 that SwitchScoreMode(Local) just set with state 1.
      onlineScoreModeButton.SetToggleState(1);
      OnScoreEntrySelect();
    }
  }

  // ONLINE FETCHING ///

  private void OnBrowseScoreOnlinePressed()
  {
    if (eternalFlame.onlineAccepted) 
    {
      string scoreOnlineURL = str.Format(ScoreOnlineBrowseURL, WWW.EscapeURL(Globals.DeviceID), WWW.EscapeURL(launchScore.playerName));
      if (iPhoneSettings.internetReachability != iPhoneNetworkReachability.NotReachable)
      {
        Application.OpenURL(scoreOnlineURL);
      }
    }
    else
    {
      ShowOnlineAcceptPopup(OnBrowseScoreOnlineAcceptOkCallback);
    }
  }

  private void OnBrowseScoreOnlineAcceptOk()
  {
    eternalFlame.onlineAccepted = true;
    warningPopup.Hide();
    // Calls the browse handler again now that consent is set, so the page opens right after
    // accepting.
    OnBrowseScoreOnlinePressed();
  }

  public void ShowOnlineAcceptPopup() { ShowOnlineAcceptPopup(OnOnlineAcceptOkCallback); }

  /// <summary>
  /// Fills the shared popup with the online consent text and routes its OK button by name to
  /// callbackMethodName.
  /// </summary>
  public void ShowOnlineAcceptPopup(str callbackMethodName)
  {
    PanelTextHandler warningPopupText = warningPopup.GetComponent<PanelTextHandler>();
    if (warningPopupText != null)
    {
      warningPopupText.headerText = Locale.WarningOnlineHeader;
      warningPopupText.bodyText = Locale.WarningOnlineBody;
    }
    warningOkButton.methodToInvoke = callbackMethodName;
    warningPopup.Reveal();    
  }

  public void OnOnlineAcceptOk()
  {
    eternalFlame.onlineAccepted = true;
    warningPopup.Hide();
    // Toggle state 0 selects the world top list, so the call below fetches or shows the top
    // scores.
    onlineScoreModeButton.SetToggleState(0);
    OnOnlineScoreModeButtonPressed();
  }

  public void OnOnlineAcceptCancel()
  {
    warningPopup.Hide();
  }

  public void OnLocalScoreButtonPressed()
  {
    SwitchScoreMode(ScoreModeTag.Local);
    BuildScoreList(launchScore.scoresLocal, launchScore.scoresLocal.LastIndexOf(launchScore.playerName) + 1);
    onlineScoreModeButton.controlIsEnabled = true;
    OnScoreEntrySelect();
  }

  /// <summary>
  /// State 1 shows the player's online list and state 0 the world top list. A valid cached list is
  /// shown at once; otherwise controls are disabled and a fetch coroutine starts. Without consent,
  /// the consent popup opens and the local list is shown.
  /// </summary>
  public void OnOnlineScoreModeButtonPressed()
  {
    switch (onlineScoreModeButton.StateNum)
    {
      case 1:   // Online scores
        if (eternalFlame.onlineAccepted) 
        {
          scorePanelText.headerText = Locale.NetworkConnectHeader;
          scorePanelText.bodyText = str.Empty;
          lastOnlineAttemptFailed = false;
          if (launchScore.scoresOnlineValid)
          {
            SwitchScoreMode(ScoreModeTag.Online);
            BuildScoreList(launchScore.scoresOnline, launchScore.scoresOnlinePlayerRank);
          }
          else
          {
            scoreScrollList.controlIsEnabled = onlineScoreModeButton.controlIsEnabled = false;
            StartCoroutine(FetchOnlineScoresCoroutineName, enableOnlineScoreUpdates);
          } 
        } 
        else
        {
          ShowOnlineAcceptPopup();
          OnLocalScoreButtonPressed();
        }
        break;
      case 0:   // World's top scores
        if (eternalFlame.onlineAccepted) 
        {
          scorePanelText.headerText = Locale.NetworkConnectHeader;
          scorePanelText.bodyText = str.Empty;
          lastOnlineAttemptFailed = false;
          if (launchScore.scoresOnlineTopValid)
          {
            SwitchScoreMode(ScoreModeTag.OnlineTop);
            BuildScoreList(launchScore.scoresOnlineTop, launchScore.scoresOnlineTopPlayerRank);
          }
          else
          {
            scoreScrollList.controlIsEnabled = onlineScoreModeButton.controlIsEnabled = false;
            StartCoroutine(FetchOnlineTopScoresCoroutineName, false);
          } 
        } 
        else
        {
          ShowOnlineAcceptPopup();
          OnLocalScoreButtonPressed();
        }
        break;
    }
    // A coroutine runs synchronously up to its first yield, so with no network the fetch sets
    // lastOnlineAttemptFailed before this check, and the error text is not overwritten.
    if (!lastOnlineAttemptFailed && !launchScore.isConnecting)
    {
      OnScoreEntrySelect();
    }    
  }

  /// <summary>
  /// Watchdog: after killdelay seconds, a request still connecting is cancelled, the fill coroutine
  /// is stopped, both lists are invalidated, an error is shown and the controls are enabled again.
  /// </summary>
  IEnumerator KillOnlineRequest (float killdelay)
  {
    yield return new WaitForSeconds(killdelay);
    if (launchScore.isConnecting)
    {
      Debug.Log("LaunchController: OnlineRequest killed after " + killdelay + " timeout seconds");
      lastOnlineAttemptFailed = true;
      StopCoroutine(FillOnlineScoreListCoroutineName);
      launchScore.HardKillWWWRequest();
      launchScore.scoresOnlineTopValid = launchScore.scoresOnlineValid = false;
      scorePanelText.headerText = Locale.NetworkErrorHeader;
      scorePanelText.bodyText = Locale.NetworkServerError;
      scoreScrollList.controlIsEnabled = onlineScoreModeButton.controlIsEnabled = true;
      // Resets the toggle to state 0 after a timeout.
      onlineScoreModeButton.SetToggleState(0);
    }
  }

  IEnumerator FetchOnlineScores()
  {
    if (iPhoneSettings.internetReachability != iPhoneNetworkReachability.NotReachable)   // test if any connection is available
    {
      // The watchdog starts before waiting on the fill and is stopped once the fill returns, so an
      // old timer cannot cancel a later request.
      StartCoroutine(KillOnlineRequestCoroutineName, onlineKillTimeOut);    // to kill long timeout possibility
      yield return StartCoroutine(FillOnlineScoreListCoroutineName, false); // in case startup (and not from Switchstate trigger)
      StopCoroutine(KillOnlineRequestCoroutineName);
    }
    else    //  noConnection() result - just message someting and fall back to Local scores
    {
      lastOnlineAttemptFailed = true;
      scorePanelText.headerText = Locale.NetworkErrorHeader;
      scorePanelText.bodyText = Locale.NetworkNotAvailableError;
      onlineScoreModeButton.SetToggleState(0);
    }
    // Runs on both the success and the no-network path, so controls never stay disabled after a
    // fetch.
    onlineScoreModeButton.controlIsEnabled = scoreScrollList.controlIsEnabled = true;
  }

  /// <summary>
  /// Same flow as FetchOnlineScores, but the fill is asked for the world top list.
  /// </summary>
  IEnumerator FetchOnlineTopScores()
  {
    if (iPhoneSettings.internetReachability != iPhoneNetworkReachability.NotReachable)   // test if any connection is available
    {
    StartCoroutine(KillOnlineRequestCoroutineName, onlineKillTimeOut);    // to kill long timeout possibility
    yield return StartCoroutine(FillOnlineScoreListCoroutineName, true);  // in case startup (and not from Switchstate trigger)
    StopCoroutine(KillOnlineRequestCoroutineName);
    }
    else    //  noConnection() result - just message someting and fall back to Local scores
    {
      lastOnlineAttemptFailed = true;
      scorePanelText.headerText = Locale.NetworkErrorHeader;
      scorePanelText.bodyText = Locale.NetworkNotAvailableError;
      onlineScoreModeButton.SetToggleState(0);
    }
    onlineScoreModeButton.controlIsEnabled = scoreScrollList.controlIsEnabled = true;
  }

  /// <summary>
  /// With updates enabled it uploads and fetches; otherwise it fetches only when either online list
  /// is invalid. It then shows the player's list when asked and valid, or else the top list if that
  /// is valid; if neither is valid, the panel keeps its connecting text.
  /// </summary>
  IEnumerator FillOnlineScoreList(bool showTop)
  {
    // Get the Data from the Webservice
    if (enableOnlineScoreUpdates)
    {
      yield return StartCoroutine(launchScore.PutAndFetchOnline());
    }
    else
    {
      if (!launchScore.scoresOnlineValid || !launchScore.scoresOnlineTopValid)
      {
        yield return StartCoroutine(launchScore.FetchOnline());
      }
    } 
    if (!showTop && launchScore.scoresOnlineValid)
    {
      SwitchScoreMode(ScoreModeTag.Online);
      BuildScoreList(launchScore.scoresOnline, launchScore.scoresOnlinePlayerRank);
      onlineScoreModeButton.controlIsEnabled = scoreScrollList.controlIsEnabled = true;
      OnScoreEntrySelect();
    }
    else if (launchScore.scoresOnlineTopValid)
    {
      SwitchScoreMode(ScoreModeTag.OnlineTop);
      BuildScoreList(launchScore.scoresOnlineTop, launchScore.scoresOnlineTopPlayerRank);
      onlineScoreModeButton.controlIsEnabled = scoreScrollList.controlIsEnabled = true;
      OnScoreEntrySelect();
    }
  }

  /////

  public void OnMusicOnOffButtonPressed()
  {
    // State 0 turns music on with the menu track and anything else turns it off; the choice is
    // stored for the next Awake.
    if (musicOnOffButton.StateNum == 0)
    {
      eternalFlame.musicEnabled = true;
      eternalFlame.musicTrack = eternalFlame.musicInMenuTrackToPlay;
      eternalFlame.MusicFadeIn();
    }
    else
    {
      eternalFlame.musicEnabled = false;
      eternalFlame.MusicFadeOut();
    }
    PlayerPrefs.SetInt(Globals.prefsKeyMusicEnabled, eternalFlame.musicEnabled ? 1 : 0);
  }
 
  public void OnTitlePanelPressed()
  {
    panelManager.BringIn(mainMenuPanel);
  }

  /// <summary>
  /// Writes the current profile's level results and their CSV form to the debug log.
  /// </summary>
  public void OnDumpPressed()
  {
    launchScore.localCurrent.DumpLevelResults();
    Debug.Log("\n\nLevelResult ScoresCSV:");
    Debug.Log(launchScore.localCurrent.LevelResultScoresToCSV());
  }

  public void OnHelpPressed()
  {
    // The help panel manager is reset to its first page before the help panel is shown, so help
    // always opens at the start.
    panelManagerHelp.BringIn(panelManagerHelp.initialPanel);
    panelManager.BringIn(helpPanel);

  }

  public void OnBackFromHelpPressed()
  {
    panelManager.BringIn(mainMenuPanel);
  }

  public void OnOpenGameWebsitePressed() 
  {
    // Opens the site only when a network is reachable; otherwise the press does nothing.
    if (iPhoneSettings.internetReachability != iPhoneNetworkReachability.NotReachable)
    {
      Application.OpenURL(GameWebsiteURL);
    }
  }

  public void OnGetFullVersionPressed() 
  {
    // Same reachability check as the website button.
    if (iPhoneSettings.internetReachability != iPhoneNetworkReachability.NotReachable)
    {
      Application.OpenURL(FullVersionURL);
    }
  }

  }
