/*
 * Keeps a player's scores and per-level stats for one level pack, stored as XML strings in
 * PlayerPrefs, and exchanges scores with an online high-score service. The constructor loads the
 * player name and makes one LevelResult slot per level. It then reads the local top list and the
 * player's stats. AddResult updates the current entry, merges it into the local list and saves.
 * Stats use two keys: an XML stats list, and a results string with one line per player, matched by
 * name attribute. OnlineRequest is a coroutine that sends the current entry and fills two online
 * lists, whose getters return null until a reply parses.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.IO;

/// <summary>
/// This class may communicate with an online Database to store and retrieve scores
/// </summary>
public class GameScore
{
    /// <summary>
    /// These names, typed into the playerName setter, trigger deletion or reset instead of a
    /// rename. DefaultName is also the fallback when no name is stored.
    /// </summary>
    public const string DefaultName = "Penguin Friend";
    public const string DeleterName = "DeleteLocalScores";
    public const string ResetStatsName = "DeleteMyStats";
    public const string ResetAllStatsName = "DeleteAllStats";

    /// <summary>
    /// Player names are cut to this many characters in the constructor and in the playerName
    /// setter.
    /// </summary>
    public const int NameLengthMax = 30;
    #region constants, private
    /// <summary>
    /// PlayerPrefs keys for the player name, the local top list XML, the stats list XML and the
    /// per-player level result lines.
    /// </summary>
    private const string prefsKeyName = "Name";
    private const string prefsKeyLocalScores = "LocalScores";
    private const string prefsKeyLocalStats = "LocalStats";
    private const string prefsKeyLocalResults = "LocalResults";

    private const string DefaultScoreResource = "DefaultScore";
    private const string DefaultLiteScoreResource = "DefaultScore_Lite";
    /// <summary>
    /// Format strings with nine placeholders, filled by OnlineRequest in this order: device id,
    /// name, score, check code, games played, device name, level pack index, level scores CSV and
    /// solve times CSV.
    /// </summary>
    private const string ScoreBaseURL = "http://www.highscores.example/iphone/penguinxrunhighscore.php?id={0}&name={1}&score={2:d}&code={3:d}&gamesplayed={4:d}&device={5}&levelpack={6:d}&levelscores={7}&leveltimes={8}";
    private const string ScoreBaseURLLight = "http://www.highscores.example/iphone/penguinxrunhighscore_lite.php?id={0}&name={1}&score={2:d}&code={3:d}&gamesplayed={4:d}&device={5}&levelpack={6:d}&levelscores={7}&leveltimes={8}";

    /// <summary>
    /// Text resource that seeds the local top list when PlayerPrefs holds none; the constructor
    /// switches it to the lite resource.
    /// </summary>
    private string defaultScorePrefab = DefaultScoreResource;
    private const string busyCursorPrefab = "guiBusySymbol";
    private const string defaultResultsPrefab = "DefaultResults";
    #endregion

    #region variables, private
    /// <summary>
    /// Communicator from and to Online Score Database
    /// </summary>
    private XMLParser scoreParser = new XMLParser();

    /// <summary>
    /// Local ScoreContainers for current player and local stats.
    /// </summary>
    public ScoreEntry localCurrent;

    /// <summary>
    /// Prefab Object for Busy Indicator
    /// </summary>
    private static GameObject busyCursor = null;

    private int lastScore = 0;

    /// <summary>
    /// Local top list, filled by FetchLocal and saved by PutLocal under the "topscore" group.
    /// </summary>
    private ScoreList _scoresLocal;
    [NonSerialized]
    private ScoreList _scoresOnline = null;
    [NonSerialized]
    private ScoreList _scoresOnlineTop = null;

    /// <summary>
    /// Player ranks reported by the server; -1 means none was sent or the list was invalidated.
    /// </summary>
    private int _scoresOnlinePlayerRank = -1;
    private int _scoresOnlineTopPlayerRank = -1;

    /// <summary>
    /// Only a successful parse in OnlineRequest sets these true; the public setters can only clear
    /// them.
    /// </summary>
    private bool _scoresOnlineValid = false;
    private bool _scoresOnlineTopValid = false;

    private int relatedLevelPackIndex = LevelPack.emptyLevelPackIndex;
    private string relatedLevelPackName = LevelPack.emptyLevelPackName;
    private int relatedLevelCount = 0;

    /// <summary>
    /// Format used by OnlineRequest; the constructor also sets it to the lite format.
    /// </summary>
    private readonly string scoreURLFormat = ScoreBaseURLLight;
    /// <summary>
    /// Request in flight, kept so HardKillWWWRequest can dispose it; OnlineRequest sets it back to
    /// null when it ends.
    /// </summary>
    private WWW webRequest = null;

    /// <summary>
    /// True only while OnlineRequest is waiting on the web request.
    /// </summary>
    private bool _isConnecting = false;

    #endregion

    public GameScore(LevelPack lvlPack)
    {
        // Must be set before the FetchLocal call at the end, which loads this resource when no
        // local list is stored.
        defaultScorePrefab = DefaultLiteScoreResource;

        relatedLevelPackIndex = lvlPack.levelPackIndex;
        relatedLevelPackName = lvlPack.levelPackName;
        relatedLevelCount = lvlPack.levelCount;

        // The name comes from PlayerPrefs, or DefaultName when none is saved.
        localCurrent = new ScoreEntry(PlayerPrefs.GetString(prefsKeyName, DefaultName));

        localCurrent.levelPackIndex = relatedLevelPackIndex;
        localCurrent.levelPackName = relatedLevelPackName;

        scoreURLFormat = ScoreBaseURLLight;

        if (localCurrent.playerName.Length > NameLengthMax)
        {
            localCurrent.playerName = localCurrent.playerName.Substring(0, NameLengthMax);
        }

        _scoresLocal = new ScoreList(ScoreList.ScoreListLength, relatedLevelPackIndex, relatedLevelPackName);
        _scoresOnline = new ScoreList(ScoreList.ScoreListLength, relatedLevelPackIndex, relatedLevelPackName);
        _scoresOnlineTop = new ScoreList(ScoreList.ScoreListLength, relatedLevelPackIndex, relatedLevelPackName);

        // One empty slot per level. FetchLevelResults fills only slots that exist, so they must be
        // added before FetchStats runs.
        for (int LR = 0; LR < relatedLevelCount; LR++)
        {
            localCurrent.levelPackResults.Add(new LevelResult());
        }

        // Runs last because both calls fill the lists and slots created above.
        FetchLocal(_scoresLocal);
        FetchStats();
    }

    /// <summary>
    /// Shared by all instances. While it is true, AddResult and RemoveFromScores write the local
    /// list to PlayerPrefs right away.
    /// </summary>
    private static bool localAutoSave = true;
    /// <summary>
    /// Records one played level and returns the current entry's total score. Every call counts a
    /// game and stamps the time. Only a solved level updates its LevelResult, unlocks the next
    /// level and may replace the player's entry in the local top list.
    /// </summary>
    public int AddResult(
        int levelindex,
        int newlvlscore,
        float completiontime,
        int survivors,
        int specials,
        bool levelsolved
    )
    {

        localCurrent.gamesPlayed++;
        // Stored as yyMMddHHmmss digits, which PutStats parses as a number to find the oldest
        // stats entry.
        localCurrent.playedWhen = DateTime.Now.ToString(Globals.DateTimeFormat);

        if (levelsolved)
        {

            LevelResult logrs = localCurrent.GetLevelResult(levelindex);
            // The best run is kept: score, time, survivors and specials are replaced together only
            // when the new score is strictly higher, while timesSolved rises on every solve.
            if (logrs.levelScore < newlvlscore)
            {
                logrs.levelScore = newlvlscore;
                logrs.solveTime = completiontime;
                logrs.penguinsSurvived = survivors;
                logrs.specialsCollected = specials;
            }

            logrs.timesSolved++;

            localCurrent.SetLevelResult(levelindex, logrs);
            if (levelindex <= relatedLevelCount - 1)
            {
                // Unlocks the level after this one: solving index 3 sets bit 4 (value 16). The &
                // 0x3f keeps the shift within 0..63, so index 63 wraps to bit 0.
                localCurrent.levelAccessMask |= 1ul << ((levelindex + 1) & 0x3f);
            }

            // remove current player from personal list if exists

            bool cur_score_valid = true;
            // Names are matched exactly, with case. A listed entry with a lower total is removed
            // and replaced. One with an equal or higher total sets cur_score_valid to false and
            // the list stays as it is. Example: with 500 listed and a current 700, the 500 entry
            // goes and 700 is added; with 800 listed, nothing changes.
            int cur_score_index = -1;
            foreach (ScoreEntry ce in _scoresLocal)
            {
                if (ce.playerName == localCurrent.playerName)
                {
                    if (ce.totalScore < localCurrent.totalScore) cur_score_index = _scoresLocal.IndexOf(ce);
                    else cur_score_valid = false;
                }
            }

            // Removal waits until after the loop because the list must not change while foreach
            // walks it.
            if (cur_score_index >= 0) _scoresLocal.RemoveAt(cur_score_index);

            if (cur_score_valid)
            {
                // The entry is appended at the end, so the list is sorted again afterwards.
                _scoresLocal.AppendCopyAndTrim(localCurrent);

                _scoresLocal.Sort();
            }
        }

        if (localAutoSave) PutLocal();

        // Returned even when the level was not solved.
        return scoreBest;
    }

    /// <summary>
    /// Removes all username scores from the scorelist
    /// </summary>
    /// <param name="list">The list to work on.</param>
    /// <param name="pname">Only scores of this user will be removed.</param>
    public void RemoveFromScores(ScoreList list, string pname)
    {
        // The search stops at the first entry whose name matches with case, so one entry is
        // removed per call.
        ScoreEntry ce = null;

        foreach (ScoreEntry t in list)
        {
            if (pname == t.playerName)
            {
                ce = t;
                break;
            }
        }

        if (ce != null) list.Remove(ce);

        // PutLocal saves _scoresLocal, whichever list was passed in.
        if (localAutoSave) PutLocal();
    }

    #region clearance management

    // 1. Player name
    public static void ErasePlayerName()
    {
        // After this, the next construction reads DefaultName.
        PlayerPrefs.DeleteKey(prefsKeyName);
    }

    // 3. User Stats
    public static void EraseStats()
    {
        // Deletes both stats stores; GetLocalStatsList later recreates the stats list from the
        // current entry.
        PlayerPrefs.DeleteKey(prefsKeyLocalStats);
        PlayerPrefs.DeleteKey(prefsKeyLocalResults);
    }
    #endregion

    #region Accessor & Mutator-Functions
    public int scoreBest { get { return localCurrent.totalScore; } }

    public string playerName
    {
        get { return localCurrent.playerName; }
        // A special name runs a maintenance action and then becomes DefaultName. A rename applies
        // only if the new value differs ignoring case. The name is then cut to NameLengthMax and
        // saved, the entry is reset, and that player's stored stats are loaded. Example: "penguin
        // friend" when the name is "Penguin Friend" changes nothing.
        set
        {
            switch (value)
            {
                // Wipes local scores, stats and the saved name. FetchLocal then reloads the
                // default resource, because the key is gone.
                case DeleterName:
                    EraseLocal();
                    EraseStats();
                    ErasePlayerName();
                    ResetStats();
                    value = DefaultName;
                    FetchLocal();
                    Debug.Log("GameScore: Local scores deleted...");
                    break;
                // localCurrent still holds the old name here. So the reset entry is written over
                // that player's stats, and that player's local list entry is removed.
                case ResetStatsName:
                    ResetStats();
                    RemoveFromScores(_scoresLocal, localCurrent.playerName);
                    PutStats();
                    value = DefaultName;
                    Debug.Log("GameScore: Current users stats deleted...");
                    break;
                case ResetAllStatsName:
                    // After EraseStats the key is empty, so PutStats starts a new stats list that
                    // holds only the reset current entry.
                    EraseStats();
                    ResetStats();
                    PutStats();
                    RemoveFromScores(_scoresLocal, localCurrent.playerName);
                    value = DefaultName;
                    Debug.Log("GameScore: All Users stats deleted...");
                    break;
            }
            // When a special name ran and the current name is already DefaultName, this block is
            // skipped and stats are not fetched again.
            if (value.ToUpper() != localCurrent.playerName.ToUpper())
            {
                if (value.Length > NameLengthMax)
                {
                    localCurrent.playerName = value.Substring(0, NameLengthMax);
                }
                else
                {
                    localCurrent.playerName = value;
                }
                PlayerPrefs.SetString(prefsKeyName, localCurrent.playerName);
                // Reset comes before FetchStats, so a name with no stored stats starts from a
                // blank entry.
                localCurrent.Reset();
                FetchStats();
            }
        }
    }

    public int playedGames { get { return localCurrent.gamesPlayed; } }

    #region scoreslist-accessors
    public ScoreList scoresLocal { get { return _scoresLocal; } }
    public ScoreList scoresOnline
    {
        get
        {
            // Returns null rather than stale data until OnlineRequest parses a "scorelist" group.
            return (scoresOnlineValid)
                       ? _scoresOnline : null;
        }
    }

    public int scoresOnlinePlayerRank { get { return _scoresOnlinePlayerRank; } }
    public ScoreList scoresOnlineTop
    {
        get
        {
            // Returns null until OnlineRequest parses a "topscore" group.
            return (scoresOnlineTopValid)
                       ? _scoresOnlineTop : null;
        }
    }

    public int scoresOnlineTopPlayerRank { get { return _scoresOnlineTopPlayerRank; } }

    public bool scoresOnlineValid
    {
        get { return _scoresOnlineValid; }
        set
        {
            // Setting true has no effect. Clearing goes through the public getter, which returns
            // null once the list is invalid, so the list is emptied only when it was valid.
            if (!value)
            {
                if (scoresOnline != null) scoresOnline.Clear();
                _scoresOnlineValid = false;
                _scoresOnlinePlayerRank = -1;
            }
        }

    }
    public bool scoresOnlineTopValid
    {
        get { return _scoresOnlineTopValid; }
        set
        {
            if (!value)
            {
                if (scoresOnlineTop != null) scoresOnlineTop.Clear();
                _scoresOnlineTopValid = false;
                _scoresOnlineTopPlayerRank = -1;
            }
        }

    }
    #endregion

    #endregion

    #region methods

    #region online interaction
    /// <summary>
    /// Both return the coroutine without starting it; a caller must drive it, for example with
    /// StartCoroutine. A score of 0 is sent when only fetching.
    /// </summary>
    public IEnumerator PutAndFetchOnline()
    {
        return OnlineRequest(localCurrent.totalScore);
    }

    public IEnumerator FetchOnline()
    {
        return OnlineRequest(0);
    }

    public string DumpOnlineString()
    {
        return _scoresOnline.ToXML("topscore");
    }

    public void DumpOnline()
    {
        Debug.Log(DumpOnlineString());
    }

    #endregion

    #region Busy cursor (e.g. during webrequest)

    /// <summary>
    /// busyCursor is static, so at most one busy symbol exists across all instances.
    /// </summary>
    public static void ShowBusy()
    {
        if (busyCursor == null) busyCursor = UnityEngine.Object.Instantiate(Resources.Load(busyCursorPrefab)) as GameObject;
    }

    public static void HideBusy()
    {
        if (busyCursor != null) UnityEngine.Object.Destroy(busyCursor);
        busyCursor = null;
    }

    /// <summary>
    /// Disposes the request in flight, if any, and removes the busy symbol.
    /// </summary>
    public void HardKillWWWRequest()
    {
        if (webRequest != null)
        {
            webRequest.Dispose();
        }

        HideBusy();
    }

    public bool isConnecting { get { return _isConnecting; } }

    /// <summary>
    /// With no network reachability nothing is sent, and the online lists and flags keep their
    /// previous state. Otherwise the reply's two groups are parsed independently into the two
    /// online lists.
    /// </summary>
    private IEnumerator OnlineRequest(int score)
    {
        // Always the last DeviceName entry.
        int deviceIndex = Globals.NonAppleDeviceIndex;
        if (iPhoneSettings.internetReachability != iPhoneNetworkReachability.NotReachable)
        {
            // The check code is the name character at index score % length, taken as its char
            // code, times the score. Example: name "Ann" and score 700 give 700 % 3 = 1, 'n' is
            // 110, so the code is 77000. An empty name gives 0.
            int scorecode = (localCurrent.playerName.Length > 0) ? localCurrent.playerName[score % localCurrent.playerName.Length] * score : 0;
            string req = String.Format(
                scoreURLFormat,
                WWW.EscapeURL(Globals.DeviceID),
                WWW.EscapeURL(localCurrent.playerName), score, scorecode, localCurrent.gamesPlayed,
                WWW.EscapeURL(Globals.DeviceName[deviceIndex]),
                localCurrent.levelPackIndex, localCurrent.LevelResultScoresToCSV(), localCurrent.LevelResultSolveTimesToCSV()
            );

            webRequest = new WWW(req);

            ShowBusy();
            _isConnecting = true;

            // Yielding the WWW resumes the coroutine once the download finishes.
            yield return webRequest;

            _isConnecting = false;
            HideBusy();

            // Both lists are cleared before parsing, so an errored or unparsable reply leaves both
            // getters returning null.
            scoresOnlineTopValid = scoresOnlineValid = false;

            if (webRequest != null)
            {
                if (webRequest.error == null)
                {
                    string onlineXml = webRequest.text;
                    try
                    {
                        Hashtable[] sonline = scoreParser.ParseString(onlineXml, "scorelist", "player");

                        if (sonline != null)
                        {
                            _scoresOnline.Clear();
                            _scoresOnline.Fill(sonline);
                            string tmp = XMLParser.GetGroupAttribute(onlineXml, "scorelist", "baserank");
                            // baserank defaults to 1 and playerrank to -1 when the attribute is
                            // missing. int.Parse on a non-numeric value throws into the catch
                            // below.
                            _scoresOnline.baseRank = (!string.IsNullOrEmpty(tmp)) ? int.Parse(tmp) : 1;

                            tmp = XMLParser.GetGroupAttribute(onlineXml, "scorelist", "playerrank");
                            _scoresOnlinePlayerRank = (!string.IsNullOrEmpty(tmp)) ? int.Parse(tmp) : -1;

                            _scoresOnlineValid = true;
                        }

                        // The second group is parsed whether or not the first one was present.
                        sonline = scoreParser.ParseString(onlineXml, "topscore", "player");

                        if (sonline != null)
                        {
                            _scoresOnlineTop.Clear();
                            _scoresOnlineTop.Fill(sonline);
                            string tmp = XMLParser.GetGroupAttribute(onlineXml, "topscore", "baserank");
                            _scoresOnlineTop.baseRank = (!string.IsNullOrEmpty(tmp)) ? int.Parse(tmp) : 1;

                            tmp = XMLParser.GetGroupAttribute(onlineXml, "topscore", "playerrank");
                            _scoresOnlineTopPlayerRank = (!string.IsNullOrEmpty(tmp)) ? int.Parse(tmp) : -1;

                            _scoresOnlineTopValid = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log("GameScore/OnlineRequest: " + e);
                        // An exception in either group invalidates both, even a list already
                        // filled.
                        _scoresOnlineTopValid = _scoresOnlineValid = false;
                    }
                }
                else
                {
                    Debug.Log("GameScore/OnlineRequest: WebRequest completed with Error: " + webRequest.error);
                }
            }
            else
            {
                Debug.Log("GameScore/OnlineRequest: WebRequest returned NULL");
            }
        }

        webRequest = null;

        yield return null;
    }
    #endregion

    #region user stats handling
    public bool FetchStats()
    {
        return FetchStats(localCurrent);
    }

    /// <summary>
    /// Copies the first stats entry whose name matches exactly into entry and returns true, or
    /// returns false when none matches. Level results are loaded in either case.
    /// </summary>
    public bool FetchStats(ScoreEntry entry)
    {
        bool res = false;

        ScoreList statslist = GetLocalStatsList();

        if (statslist != null)
        {
            foreach (ScoreEntry ce in statslist)
            {
                if (ce.playerName == entry.playerName)
                {
                    ScoreEntry.CloneFromTo(ce, entry);
                    res = true;
                    break;
                }
            }

            statslist.Clear();
        }

        FetchLevelResults(entry);

        return res;
    }

    /// <summary>
    /// Parses the stored stats list. When none is stored, it builds one holding localCurrent and
    /// writes that to PlayerPrefs as a side effect.
    /// </summary>
    public ScoreList GetLocalStatsList()
    {
        string localSs = PlayerPrefs.GetString(prefsKeyLocalStats);
        if (!string.IsNullOrEmpty(localSs))
        {
            Hashtable[] slocal = scoreParser.ParseString(localSs, "statslist", "player");
            string levelpackname = XMLParser.GetGroupAttribute(localSs, "statslist", "levelpackname");
            string lpi = XMLParser.GetGroupAttribute(localSs, "statslist", "levelpackindex");
            int levelpackindex = 0;
            // A missing or non-numeric index falls back to the empty level pack index.
            if (!int.TryParse(lpi, out levelpackindex)) levelpackindex = LevelPack.emptyLevelPackIndex;

            return new ScoreList(slocal, ScoreList.StatsListLengthMax, levelpackindex, levelpackname);
        }

        ScoreList statslist = new ScoreList(ScoreList.StatsListLengthMax, localCurrent.levelPackIndex, localCurrent.levelPackName);
        statslist.Add(localCurrent);

        PlayerPrefs.SetString(prefsKeyLocalStats, statslist.ToXML("statslist"));

        return statslist;
    }

    public string DumpStatsString()
    {
        return localCurrent.DumpString();
    }

    public void DumpStats()
    {
        Debug.Log(DumpStatsString());
    }

    public void ResetStats()
    {
        localCurrent.Reset();
        localCurrent.levelPackIndex = relatedLevelPackIndex;
        localCurrent.levelPackName = relatedLevelPackName;
    }

    public void PutStats()
    {
        PutStats(localCurrent);
    }
    /// <summary>
    /// Updates the matching entry in the stored stats list, or inserts entry at the front and trims
    /// to StatsListLengthMax. It then saves the level results as well.
    /// </summary>
    private void PutStats(ScoreEntry entry)
    {
        string localSs = PlayerPrefs.GetString(prefsKeyLocalStats);
        if (localSs != string.Empty)
        {
            Hashtable[] slocal = scoreParser.ParseString(localSs, "statslist", "player");
            ScoreList statslist = new ScoreList(slocal, ScoreList.StatsListLengthMax, entry.levelPackIndex, entry.levelPackName);

            bool entryfound = false;
            foreach (ScoreEntry ce in statslist)
            {
                if (ce.playerName == entry.playerName)
                {
                    entryfound = true;
                    int sslindex = statslist.IndexOf(ce);
                    ScoreEntry.CloneFromTo(entry, statslist[sslindex] as ScoreEntry);
                    break;
                }
            }

            if (!entryfound)
            {
                statslist.Insert(0, entry);
                // Evicts the oldest entry by playedWhen. The scan starts from the new entry's own
                // time and uses a strict comparison, so the new entry is never chosen. An entry
                // whose playedWhen is not a number is removed at once. If no older entry is found,
                // indexMin stays -1 and the last element goes.
                if (statslist.Count > ScoreList.StatsListLengthMax)
                {
                    long minPlayedWhen = long.Parse(entry.playedWhen);
                    long entPlayedWhen = 0;
                    int indexMin = -1;
                    foreach (ScoreEntry ce in statslist)
                    {
                        if (!long.TryParse(ce.playedWhen, out entPlayedWhen))
                        {
                            indexMin = statslist.IndexOf(ce);
                            break;
                        }
                        if (entPlayedWhen < minPlayedWhen)
                        {
                            indexMin = statslist.IndexOf(ce);
                            minPlayedWhen = entPlayedWhen;
                        }
                    }
                    if (indexMin < 0 || indexMin >= statslist.Count) indexMin = statslist.Count - 1;
                    statslist.RemoveAt(indexMin);
                }
            }

            PlayerPrefs.SetString(prefsKeyLocalStats, statslist.ToXML("statslist"));

            statslist.Clear();
        }
        else
        {
            ScoreList statslist = new ScoreList(ScoreList.StatsListLengthMax, entry.levelPackIndex, entry.levelPackName);
            statslist.Add(entry);

            PlayerPrefs.SetString(prefsKeyLocalStats, statslist.ToXML("statslist"));

            statslist.Clear();
        }

        PutLevelResults(entry);
    }

    /// <summary>
    /// Results are stored one line per player, found by the escaped name attribute. A known
    /// player's line is replaced, and a new player's entry goes before the first stored line. With
    /// nothing stored, the entry becomes the whole string.
    /// </summary>
    public void PutLevelResults(ScoreEntry entry)
    {
        // Escape turns quotes, ampersands and angle brackets into XML entities, so the name is
        // searched in its attribute-escaped form.
        string findstr = "name=\"" + System.Security.SecurityElement.Escape(entry.playerName) + "\"";

        string localRs = PlayerPrefs.GetString(prefsKeyLocalResults);
        string savestr = string.Empty;

        if (!string.IsNullOrEmpty(localRs))
        {
            string line;
            StringReader reader = new StringReader(localRs);
            if (localRs.Contains(findstr))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Contains(findstr)) savestr += entry.LevelResultsToXMLEntry();
                    else savestr += line + "\n";
                }
            }
            else
            {
                bool added = false;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!added)
                    {
                        added = true;
                        savestr += entry.LevelResultsToXMLEntry();
                    }
                    savestr += line + "\n";
                }
            }
        }
        else
        {
            savestr = entry.LevelResultsToXMLEntry();
        }

        PlayerPrefs.SetString(prefsKeyLocalResults, savestr);

    }

    /// <summary>
    /// Reads the first line for this player and loads its comma-separated fields into the existing
    /// LevelResult slots. It loads as many as the smaller of the stored count and the slot count.
    /// Nothing changes when the player has no line.
    /// </summary>
    public void FetchLevelResults(ScoreEntry entry)
    {
        string findstr = "name=\"" + System.Security.SecurityElement.Escape(entry.playerName) + "\"";

        string localRs = PlayerPrefs.GetString(prefsKeyLocalResults);

        if (localRs.Contains(findstr))
        {
            string line;
            char splitter = ',';
            StringReader reader = new StringReader(localRs);

            while ((line = reader.ReadLine()) != null)
            {
                if (line.Contains(findstr))
                {
                    Hashtable attributes = scoreParser.GetAttributes(line, "player");

                    try
                    {
                        string[] readscores = (attributes["scores"] as string).Split(splitter);
                        string[] readsolved = (attributes["solvedcount"] as string).Split(splitter);
                        string[] readsurvivors = (attributes["survivors"] as string).Split(splitter);
                        string[] readspecials = (attributes["specials"] as string).Split(splitter);
                        string[] readtimes = (attributes["solvetime"] as string).Split(splitter);

                        LevelResult lr;
                        for (int LRi = 0; LRi < Mathf.Min(readscores.Length, entry.levelPackResults.Count); LRi++)
                        {
                            lr = entry.levelPackResults[LRi] as LevelResult;
                            if (lr != null)
                            {
                                // TryParse sets a field to 0 when it fails to parse.
                                int.TryParse(readscores[LRi], out lr.levelScore);
                                int.TryParse(readsolved[LRi], out lr.timesSolved);
                                int.TryParse(readsurvivors[LRi], out lr.penguinsSurvived);
                                int.TryParse(readspecials[LRi], out lr.specialsCollected);
                                float.TryParse(readtimes[LRi], out lr.solveTime);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A missing attribute (Split on null) or a field list shorter than scores
                        // throws before this point; slots filled before the failure keep their new
                        // values.
                        Debug.Log("GameScore: LevelResult parsing Error," + e);
                        Debug.Log(entry.DumpLevelResultsString());
                    }

                    break;
                }
            }
        }
    }
    #endregion
    #region local scores managing
    // 2. Local Scores
    public static void EraseLocal()
    {
        PlayerPrefs.DeleteKey(prefsKeyLocalScores);
    }

    /// <summary>
    /// Initially fetch local scores from PlayerPrefs
    /// </summary>
    public void FetchLocal()
    {
        FetchLocal(_scoresLocal);
    }
    private void FetchLocal(ScoreList listlocal)
    {
        // With nothing stored, the default score resource is loaded and saved, so later calls read
        // from PlayerPrefs.
        string ll = PlayerPrefs.GetString(prefsKeyLocalScores);
        if (ll == string.Empty)
        {
            TextAsset locTxt = UnityEngine.Object.Instantiate(Resources.Load(defaultScorePrefab)) as TextAsset;
            ll = locTxt.text;
            PlayerPrefs.SetString(prefsKeyLocalScores, ll);
        }

        // Reads the "topscore" group, the same group PutLocal writes.
        Hashtable[] local = scoreParser.ParseString(ll, "topscore", "player");
        listlocal.Clear();
        listlocal.Fill(local);
    }

    /// <summary>
    /// saves local scores to PlayerPrefs
    /// </summary>
    public void PutLocal()
    {
        PutLocal(_scoresLocal);
    }
    private void PutLocal(ScoreList listlocal)
    {
        PlayerPrefs.SetString(prefsKeyLocalScores, listlocal.ToXML("topscore"));
    }

    public string DumpLocalString()
    {
        return _scoresLocal.ToXML("topscore");
    }

    public void DumpLocal()
    {
        Debug.Log(DumpLocalString());
    }
    #endregion
    #endregion

}
