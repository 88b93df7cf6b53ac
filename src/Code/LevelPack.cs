using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// This class extends the ArrayList by loading the list of levels from an XML resource file
/// upon construction. Use this class to build a config-menu for level selection
/// </summary>
public class LevelPack : ArrayList {
	
	public const string emptyLevelPackName = "LevelPackNameNotSet";
	public const int emptyLevelPackIndex = -1;
	
	public const int defaultLevelCount = 10;
	
	private string _levelPackName = null;
	private int _levelPackIndex = emptyLevelPackIndex;
	
	private int _currentLevelIndex = 0; //index to the current Level
	/// <summary>
	/// Stays null until BuildLevelList runs, so members that read _levels need that call first.
	/// </summary>
	private ArrayList _levels=null; //Actual PenguXLevel objects

	private bool doneBuilding = false;
	
	/// <summary>
	/// Every load or parse error is caught and only logged, so a bad resource gives an empty list
	/// rather than an exception. If the index fails to parse, the name may already be set while no
	/// level names are added.
	/// </summary>
	public LevelPack(string resourcename) : base () {
		try {
			TextAsset xmlFile = Resources.Load(resourcename, typeof(TextAsset)) as TextAsset;
			if (xmlFile != null) {
				try {
					//read the XML-file: replace multiple spaces and tabs with single ones
					string txt = XMLParser.CollapseMultiSpaces(xmlFile.text);
			
					XMLParser parser = new XMLParser();
					//the Levelpack group
					_levelPackName = XMLParser.GetGroupAttribute(txt, "levellist", "levelpackname" );
					// TryParse writes 0 to the out field on failure, so the index has to be put
					// back to emptyLevelPackIndex before throwing.
					if( ! Int32.TryParse(XMLParser.GetGroupAttribute(txt, "levellist", "levelpackindex" ), out _levelPackIndex) ) {
						_levelPackIndex = emptyLevelPackIndex;
						throw (new Exception("Error parsing Levelpack Index from " + resourcename)) ;
					}
                    //extract the single values and build list of levelnames
                    Hashtable[] values = parser.ParseString(txt, "levellist", "levelasset");
	                foreach ( Hashtable val in values ) {
						// The pack holds only the "name" attribute of each levelasset entry.
						// Entries are added in file order and duplicates are kept.
						this.Add(val["name"]);
	                }
				} catch (Exception e) {
					Debug.Log(e);
				}
			} else {
				throw new Exception("Error loading Levellist-XML from resource folder ");
			}
		} catch (Exception e) {
			Debug.Log("LevelXML: Error loading \"" + resourcename + "\":   " + e);
		}
	}
	
	
	/// <summary>
	/// Simplified accessors, read-only
	/// </summary>
	public string levelPackName {
    	get {
			return _levelPackName;
		}
	}
    /// <value>
    /// <c>ArrayList</c> access to the internal Level List
    /// </value>
    public ArrayList levelList {
    	get {
			return _levels;
		}
	}
    /// <value>
    /// <c>int</c> access to number of levels in the levelpack
    /// </value>
	public int levelCount {
    	get {
			return _levels.Count;
		}
	}
	public int levelPackIndex {
    	get {
			return _levelPackIndex;
		}
	}

    /// <value>
    /// Same as levelIndex
    /// </value>
	public int currentLevelIndex {
    	get {
			return _currentLevelIndex;
		}
	}
    /// <summary>
    /// The PenguXLevel to return for the current level with which the game is working
    /// </summary>
	public PenguXLevel currentLevel {
    	get {
       		if(_currentLevelIndex >= 0 && _currentLevelIndex < this.Count)
	            return _levels[_currentLevelIndex] as PenguXLevel;
	        else
	            return null; 
		}
		set {
			// A level not in the list leaves the index unchanged. With duplicates, IndexOf picks
			// the first match.
			if (_levels.Contains(value)) {
				_currentLevelIndex = _levels.IndexOf(value);
			}
		}
	}
	
	/// <summary>
	/// Return next PenguXLevel in the current collection, null if at the end already
	/// Advances the internal playlist to the next level as well.
	/// </summary>
	public PenguXLevel nextLevel() {
		// With an empty pack Count-1 is -1, so the index is not moved and null is returned.
		if (_currentLevelIndex < this.Count-1) {
			_currentLevelIndex++;
			return _levels[_currentLevelIndex] as PenguXLevel;
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Return previous PenguXLevel in the current collection, null if at the beginning already
	/// Moves the internal playlist back to the previous level as well.
	/// </summary>
	public PenguXLevel previousLevel() {
		// At index 0 the index stays put and null is returned.
		if (_currentLevelIndex > 0) {
			_currentLevelIndex--;
			return _levels[_currentLevelIndex] as PenguXLevel;
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Once the config-menu is setup with the list of level-names (path to XML-level-files)
	/// call this method to create the actual level objects. Return the number of levels
	/// created.
	/// </summary>
   	public int BuildLevelList() {
		// Levels are built only once. Names added later do not get level objects, although the
		// returned Count includes them.
		if (!doneBuilding) {
	   		_levels = new ArrayList(this.Count);
   			foreach (object levelName in this) {
   				// A non-string entry is passed on as null.
   				_levels.Add(new PenguXLevel(levelName as string));
   			}
   			doneBuilding = true;
   		}
   		
   		return this.Count;
	}
} //LevelPack
