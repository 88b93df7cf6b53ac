/*
 * Stores player scores: LevelResult holds one level's statistics, ScoreEntry one player's record
 * with a results list and a bitmask of unlocked levels, and ScoreList a capped ArrayList of
 * entries sorted by descending total score. ScoreList.Fill builds entries from attribute tables,
 * and ToXML writes out the attribute names that Fill reads. ScoreEntry recomputes its total from
 * its level results whenever results are set or reset. It can also serialize those results as
 * comma-separated lists inside XML.
 */
using System;
using System.Collections;

using UnityEngine;

public class LevelResult
{
    public int levelScore;
    public int timesSolved;
    public int penguinsSurvived;
    public int specialsCollected;
    public float solveTime;

	public LevelResult()
	{
	}


    /// <summary>
    /// Copies every field from src; a null src leaves all fields at zero, so a null slot copied by
    /// ScoreEntry's copy constructor becomes a zeroed result.
    /// </summary>
    public LevelResult(LevelResult src)
    {
        if (src != null)
        {
            levelScore          = src.levelScore;
            timesSolved         = src.timesSolved;
            penguinsSurvived    = src.penguinsSurvived;
            specialsCollected   = src.specialsCollected;
            solveTime           = src.solveTime;
        }
    }

    public void Reset()
    {
        levelScore          = 0;
        timesSolved         = 0;
        penguinsSurvived    = 0;
        specialsCollected   = 0;
        solveTime           = 0;
    }
}

public class ScoreEntry : IComparable
{
    /// <summary>
    /// Bit 0 set: only the first level is unlocked by default.
    /// </summary>
    public const ulong defaultLevelAccessMask = 1L;

    public string playerName;
    public int    gamesPlayed;
    public int    levelPackIndex;
    public string levelPackName;
    /// <summary>
    /// Bit n set means level n is accessible; highestLevelSolved reads the unbroken run of set bits
    /// starting at bit 0.
    /// </summary>
    public ulong  levelAccessMask;
    public ArrayList levelPackResults;
    public string playedWhen;
    private int   _totalScore;

	public ScoreEntry(string n)
	{
		playerName = n;
        levelPackIndex = LevelPack.emptyLevelPackIndex;
		levelPackName = LevelPack.emptyLevelPackName;
        levelAccessMask = defaultLevelAccessMask;
		levelPackResults = new ArrayList();
		playedWhen = System.DateTime.Now.ToString(Globals.DateTimeFormat);
		_totalScore = 0;
	}

	/// <summary>
	/// Deep copy: each LevelResult is duplicated, so changing the copy's results does not affect
	/// src.
	/// </summary>
	public ScoreEntry(ScoreEntry src)
	{
		playerName			= src.playerName;
		gamesPlayed			= src.gamesPlayed;
        levelPackIndex      = src.levelPackIndex;
        levelPackName       = src.levelPackName;
		levelAccessMask		= src.levelAccessMask;
		levelPackResults	= new ArrayList();
		foreach (LevelResult lr in src.levelPackResults) levelPackResults.Add(new LevelResult(lr));
		playedWhen			= src.playedWhen;
		_totalScore			= src._totalScore;
	}

	// IComparable for sorting by totalScore
	int IComparable.CompareTo(object obj)
    {	
   	 // The comparison is reversed, so ArrayList.Sort puts higher totals first; equal totals
   	 // compare as 0.
   	 ScoreEntry e = obj as ScoreEntry;
   	 if(_totalScore<e._totalScore)
   		 return 1;
   	 if(_totalScore>e._totalScore)
   		 return -1;
   	 else
   		 return 0;
   }

    /// <summary>
    /// Counts set bits from bit 0 up to the first clear bit and returns that count minus one. Mask
    /// 7 (bits 0-2) stops at 3 and returns 2; mask 11 (bits 0, 1, 3) stops at 2 and returns 1;
    /// masks 0 and 1 both return 0.
    /// </summary>
    public int highestLevelSolved
    {
        get
        {
            int highest = 0;
            for(; highest < 64; highest++)
            {
                ulong tstmask = (ulong)(1L << highest);
                if((tstmask & levelAccessMask) == 0)
                {
                    break;
                }
            }
            
            if(highest > 0)
			{
				return highest - 1;
			}
			return 0;
        }
    }

	public int totalScore
	{
		get { return _totalScore; }
		// Assignments take effect only while the entry has no level results; once results exist,
		// the total comes from RecalcTotalScore. Fill sets totals this way on fresh entries, whose
		// result lists are empty.
		set
		{
			if(levelPackResults.Count == 0)
			{
				_totalScore = value;
			}
		}
	}
	
	private void RecalcTotalScore()
	{
        int tempscore = 0;
        foreach(LevelResult lr in levelPackResults)
        {
        	tempscore += lr.levelScore;
        }
        _totalScore = tempscore;
	}
	
	public int levelCount
	{
		get { return levelPackResults.Count; }
	}
	

	/// <summary>
	/// Copies the scalar fields and the cached total but not levelPackResults, so tgt keeps its own
	/// results list, whose sum may then differ from the copied total.
	/// </summary>
	public static void CloneFromTo(ScoreEntry src, ScoreEntry tgt)
	{
		if((src!=null) && (tgt!=null))
		{
			tgt.playerName			= src.playerName;
			tgt.gamesPlayed			= src.gamesPlayed;
            tgt.levelPackIndex      = src.levelPackIndex;
			tgt.levelPackName		= src.levelPackName;
			tgt.levelAccessMask		= src.levelAccessMask;
			tgt.playedWhen		    = src.playedWhen;
			tgt._totalScore			= src._totalScore;
		}
	}

    /// <summary>
    /// Returns null for an index past the end or for an empty slot.
    /// </summary>
    public LevelResult GetLevelResult(int idx)
    {
        if ((idx < levelPackResults.Count) && (levelPackResults[idx] != null))
        {
            return levelPackResults[idx] as LevelResult;
        }
        return null;
    }

    /// <summary>
    /// Only replaces an existing slot and never grows the list, so an index at or past Count
    /// returns false. The total is recomputed after each replacement.
    /// </summary>
    public bool SetLevelResult(int idx, LevelResult result)
    {
        if (idx < levelPackResults.Count)
        {
            levelPackResults[idx] = result;
            RecalcTotalScore();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Zeroes each result in place, resets access to the first level and stamps the current time;
    /// playerName and the pack identity are kept. RecalcTotalScore then brings the total to 0.
    /// </summary>
    public void Reset()
    {
        gamesPlayed         = 0;
        levelAccessMask     = defaultLevelAccessMask;
		playedWhen = System.DateTime.Now.ToString(Globals.DateTimeFormat);
        
        foreach(LevelResult lr in levelPackResults)
        {
            lr.Reset();
        }
		RecalcTotalScore();
    }

    public string DumpString()
    {
        string result =
			"############ Begin ScoreEntry Dump ################\n" + 
			"---------------------------------------------------\n" +
			"PlayernName:  \t" + playerName  + "\n" +
			"#GamesPlayed: \t" + gamesPlayed + "\n" +
			"Score:\t\t \t" + totalScore + "\n" +
			"PlayedWhen:   \t" + playedWhen + "\n" +
			"Levelpack:    \t" + levelPackName + "\n" +
			"LevelCount:   \t" + levelCount + "\n" +
			"#LevelResults:\t" + levelPackResults.Count + "\n" +
			"AccessMask:   \t" + levelAccessMask;
        
        return result;
    }

    public void Dump()
    {
        Debug.Log(DumpString());
    }
	
	
	/// <summary>
	/// Joins level scores with commas: scores 10 and 25 give "10,25", and no results give an empty
	/// string.
	/// </summary>
	public string LevelResultScoresToCSV()
	{
		string result = string.Empty;
		if (levelPackResults.Count > 0)
        {
            foreach (LevelResult lr in levelPackResults)
            {
                result += lr.levelScore + ",";
            }
            result = result.TrimEnd(',');
            return result;
        }
        return result;
	}
	
	
	
	/// <summary>
	/// Same as the score list, but each solve time has one decimal: 12.34 becomes "12.3".
	/// </summary>
	public string LevelResultSolveTimesToCSV()
	{
		string result = string.Empty;
		if (levelPackResults.Count > 0)
        {
            foreach (LevelResult lr in levelPackResults)
            {
                result += lr.solveTime.ToString("F1") + ",";
            }
            result = result.TrimEnd(',');
            return result;
        }
        return result;
	}
	
	/// <summary>
	/// Builds one self-closing player element whose attributes hold comma-separated per-level
	/// values in list order; the player name is XML-escaped. Returns an empty string when there are
	/// no results.
	/// </summary>
	public string LevelResultsToXMLEntry()
	{
		string result = string.Empty;
		if (levelPackResults.Count > 0)
        {
			string scorestring			= string.Empty;
			string solvedcountstring	= string.Empty;
			string survivorstring		= string.Empty;
			string specialsstring		= string.Empty;
			string solvetimestring		= string.Empty;

            foreach (LevelResult lr in levelPackResults)
            {
                scorestring       	+= lr.levelScore + ",";
                solvedcountstring 	+= lr.timesSolved + ",";
                survivorstring    	+= lr.penguinsSurvived + ",";
                specialsstring    	+= lr.specialsCollected + ",";
                solvetimestring   	+= lr.solveTime.ToString("F1") + ",";
            }

            scorestring     	= scorestring.TrimEnd(',');
            solvedcountstring	= solvedcountstring.TrimEnd(',');
            survivorstring  	= survivorstring.TrimEnd(',');
            specialsstring  	= specialsstring.TrimEnd(',');
            solvetimestring 	= solvetimestring.TrimEnd(',');

            result = "<player name=\"" + System.Security.SecurityElement.Escape(playerName) +
                                "\" scores=\""      + scorestring +
                                "\" solvedcount=\"" + solvedcountstring +
                                "\" survivors=\""   + survivorstring +
                                "\" specials=\""    + specialsstring +
                                "\" solvetime=\""   + solvetimestring + "\" />\n";
        }
        return result;
	}
	
	/// <summary>
	/// Wraps the same player element in a full document with an XML declaration and a
	/// lists/resultlist pair that carries the pack index and name.
	/// </summary>
	public string LevelResultsToXML()
	{
		string result = string.Empty;
		if (levelPackResults.Count > 0)
        {
			string scorestring			= string.Empty;
			string solvedcountstring	= string.Empty;
			string survivorstring		= string.Empty;
			string specialsstring		= string.Empty;
			string solvetimestring		= string.Empty;

            foreach (LevelResult lr in levelPackResults)
            {
                scorestring       	+= lr.levelScore + ",";
                solvedcountstring 	+= lr.timesSolved + ",";
                survivorstring    	+= lr.penguinsSurvived + ",";
                specialsstring    	+= lr.specialsCollected + ",";
                solvetimestring   	+= lr.solveTime.ToString("F1") + ",";
            }

            scorestring     	= scorestring.TrimEnd(',');
            solvedcountstring	= solvedcountstring.TrimEnd(',');
            survivorstring  	= survivorstring.TrimEnd(',');
            specialsstring  	= specialsstring.TrimEnd(',');
            solvetimestring 	= solvetimestring.TrimEnd(',');

            result =	"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
						"<lists>\n" +
			            "\t<resultlist levelpackindex=\"" + levelPackIndex + 
							"\" levelpackname=\"" + levelPackName + "\">\n";
            result += "\t\t<player name=\"" 	+ System.Security.SecurityElement.Escape(playerName) +
                                "\" scores=\""      + scorestring +
                                "\" solvedcount=\"" + solvedcountstring +
                                "\" survivors=\""   + survivorstring +
                                "\" specials=\""    + specialsstring +
                                "\" solvetime=\""   + solvetimestring + "\" />\n" + 
						"\t</resultlist>\n" +
					"</lists>\n";
        }
        return result;
	}

    /// <summary>
    /// Writes one line per level under a header; the index is padded to 2 characters and the score
    /// to 8.
    /// </summary>
    public string DumpLevelResultsString()
    {
        string result = "Lvl##: <score>  | slv# | surv | sp | time\n";

        LevelResult lr;
        for(int i = 0; i < levelPackResults.Count; i++)
        {
        	lr = levelPackResults[i] as LevelResult;
            result += string.Format("Lvl{0,2}: {1,8} | {2,4} | {3,2} | {4,1} | {5,3}\n",
            	i, lr.levelScore, lr.timesSolved,
                lr.penguinsSurvived, lr.specialsCollected,
                lr.solveTime);
        }
        return result;
    }

    public void DumpLevelResults()
    {
        Debug.Log(DumpLevelResultsString());
    }
}

/// <summary>
/// Entries stay sorted highest total first through ScoreEntry's reversed CompareTo, and Fill and
/// the append methods cap them at maxCount; ToXML writes out baseRank.
/// </summary>
public class ScoreList : ArrayList
{
	public const int ScoreListLength = 50;
	public const int StatsListLengthMax = 50;

	public int  baseRank = 1;
	private int maxCount;
    
    public int levelPackIndex
    {
        get { return _levelPackIndex; }
    }

    public string levelPackName
    {
        get { return _levelPackName; }
    }

    private int     _levelPackIndex = LevelPack.emptyLevelPackIndex;
    private string  _levelPackName = LevelPack.emptyLevelPackName;

	/// <summary>
	/// A limit below 1 throws ArgumentException.
	/// </summary>
	public ScoreList(int limit, int packindex, string packname)
	{
		maxCount = limit;
		if (limit < 1)
		{
			throw new System.ArgumentException("ScoreList cannot be zero sized", "original");
		}
        _levelPackIndex = packindex;
        _levelPackName = packname;
	}
	
	public ScoreList(Hashtable[] src, int limit, int packindex, string packname)
	{
		maxCount = limit;
		if (limit < 1)
		{
			throw new System.ArgumentException("ScoreList cannot be zero sized", "original");
		}

        _levelPackIndex = packindex;
        _levelPackName = packname;
		Fill(src);
	}

	/// <summary>
	/// Appends one ScoreEntry per table, reading at most maxCount tables, then sorts. name and
	/// score are required; a bad score or any other error in a row throws ArgumentException, and
	/// rows added before it stay in the list unsorted. The cap counts tables read, not entries
	/// already in the list.
	/// </summary>
	public void Fill(Hashtable[] src)
	{
		if (src!=null)
		{
			for(int i=0; i<src.Length && i<maxCount; i++)
			{
				try
				{
					ScoreEntry se = new ScoreEntry(src[i]["name"] as string);
                    se.levelPackIndex = _levelPackIndex;
                    se.levelPackName = _levelPackName;
					// The setter accepts this total because the new entry has no level results
					// yet.
					se.totalScore = int.Parse(src[i]["score"] as string);
					if(!int.TryParse(src[i]["gamesplayed"] as string, out se.gamesPlayed))
					{
						se.gamesPlayed = 0;
					}
					// Without levelmask, highestsolved becomes a mask with that many extra low
					// bits. Each pass ORs in a copy shifted left by one, so highestsolved=2 gives
					// 1, then 3, then 7, and highestLevelSolved reads 2 back. With neither
					// attribute, only the first level is unlocked.
					if(!ulong.TryParse(src[i]["levelmask"] as string, out se.levelAccessMask))
					{
						se.levelAccessMask = ScoreEntry.defaultLevelAccessMask;
						int hls;						
						if(int.TryParse(src[i]["highestsolved"] as string, out hls))
						{
							for(; hls >= 1; hls--)
							{
								se.levelAccessMask |= se.levelAccessMask << 1;
							}
						}
						else
						{
							se.levelAccessMask = ScoreEntry.defaultLevelAccessMask;
						}
					}

                    // optional data
					try
					{
						// playedwhen is optional; without it the entry keeps the current time set
						// by its constructor.
						if (src[i].ContainsKey("playedwhen"))
						{
							se.playedWhen = src[i]["playedwhen"] as string;
						}
					}
					catch
					{
						// no op;
					}									
					this.Add(se);
				}
				catch
				{
					throw new System.ArgumentException("ScoreList Format Error", "original");
				}
			}
			this.Sort();
		}
	}

	/// <summary>
	/// Inserts a copy of srcentry while Count is at most maxCount, sorts, and drops the last entry
	/// if the list went over the cap. With maxCount 50 and 50 entries, the copy makes 51, sorting
	/// places it by score, and the lowest entry is removed, possibly the new one. The insert
	/// position only matters until Sort reorders the list.
	/// </summary>
	public void AppendCopyAndTrim(ScoreEntry srcentry)
	{
		int cl = this.Count - 1;
		if(cl<0) cl=0;
		if(cl<maxCount)
		{
			ScoreEntry se = new ScoreEntry(srcentry);
			this.Insert(cl, se);
			this.Sort();
			if(this.Count>maxCount)
			{
				this.RemoveAt(this.Count-1);
			}
		}
	}

    /// <summary>
    /// Adds a copy and re-sorts only while the list is below its cap; a full list is left
    /// unchanged.
    /// </summary>
    public void AppendCopy(ScoreEntry srcentry)
    {
        if (this.Count < maxCount)
        {
            ScoreEntry se = new ScoreEntry(srcentry);
            this.Add(se);
            this.Sort();
        }	
    }
	
	/// <summary>
	/// Overload for string arguments: returns the position of the first entry whose playerName
	/// matches exactly, checking at most maxCount entries, or -1 if none matches; position 0 is the
	/// highest score.
	/// </summary>
	public int IndexOf(string pname)
	{
		for(int i=0; i<this.Count && i<maxCount; i++)
		{	
			if(((ScoreEntry)this[i]).playerName==pname)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Searches from the end over all entries, so with duplicate names it finds the lowest-ranked
	/// one.
	/// </summary>
	public int LastIndexOf(string pname)
	{
		for(int i=Count-1; i>=0; i--)
		{	

			if(((ScoreEntry)this[i]).playerName==pname)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Writes a full document with one element named by groupname, which holds the pack attributes
	/// and one player element per entry in current order; the attribute names match those Fill
	/// reads.
	/// </summary>
	public string ToXML(string groupname)
	{
		string result = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                        "<lists>\n";
        result += "\t<" + groupname + " baserank=\"" + baseRank + "\" levelpackindex=\"" +
            _levelPackIndex + "\" levelpackname=\"" + _levelPackName + "\">\n";

		foreach(ScoreEntry se in this)
		{
			result += "\t\t<player name=\"" + System.Security.SecurityElement.Escape(se.playerName) + 
				            "\" score=\"" + se.totalScore + 
                            "\" levelmask=\"" + se.levelAccessMask + 
				            "\" gamesplayed=\"" + se.gamesPlayed +
                            "\" playedwhen=\"" + se.playedWhen + "\"/>\n";
		}
		result += "\t</" + groupname + ">\n</lists>\n";

		return result;
	}
}
