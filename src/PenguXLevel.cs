/*
 * Loads one level description from an XML text resource, parses it into level info plus arrays of
 * penguin, trigger, blocker and beautifier items, and then builds the level at runtime. The
 * constructor reads the resource, runs ParseLevel, and records its progress in levelState; every
 * error in loading or parsing is caught and logged, so a caller always gets an object, though its
 * arrays may be unset. ParseLevel picks the level type from the root element, ParseLevelInfo
 * checks the header attributes for that type, and CreateItemArray turns each item table into a
 * LevelItem through ParseLevelItem and ParseVector3String. Build acts on the parsed type and
 * names, so it must follow a successful parse.
 */
using System;
using System.Collections;

using UnityEngine;

public class PenguXLevel
{
    /// <summary>
    /// Only ParseLevel sets the type: Prebuilt for a prefablevel element and Procedural for a level
    /// element; Build treats Unknown and Mixed as failures.
    /// </summary>
    public 	enum levelTypeTag   { Unknown = 0, Prebuilt = 1, Procedural = 2, Mixed = 3 }
    /// <summary>
    /// The constructor moves levelState from Invalid through ReadyToParse to either ReadyToBuild or
    /// ParseFailed.
    /// </summary>
    public enum levelStateTag   { Invalid = 0, ReadyToParse = 1, ParseFailed = 2, ReadyToBuild = 3, BuildFailed = 4, BuildCompleted = 5 }
    public enum itemTypeTag     { Penguin = 0, Blocker = 1, Trigger = 2, Beautifier = 3 }

	/// <summary>
	/// Resource folder prefixes: icons are looked up as _LevelIcons/ plus the scene name, level XML
	/// as _LevelXml/ plus the constructor argument, and ground and speed maps under Ground/.
	/// </summary>
	const string iconsPath = "_LevelIcons/";
    const string levelXMLPath       = "_LevelXml/";
	const string GroundMapsPath 	= "Ground/";

    /// <summary>
    /// Element and attribute names looked up in the level XML; renaming one here breaks every level
    /// file that uses the old name.
    /// </summary>
    const string    xmlNameLevelList        = "gamelevels";
    const string    xmlNameLevel            = "level";
    const string    xmlNamePrefabLevel      = "prefablevel";

    const string    xmlNamePenguinList      = "penguins";
    const string    xmlNameItemList         = "levelitems";
    const string    xmlNameTriggerList      = "triggeritems";
    const string    xmlNameBlockerList      = "blockeritems";
    const string    xmlNameBeautifierList   = "beautifieritems";

    const string    xmlNamePenguin      = "penguin";
    const string    xmlNameTrigger      = "trigger";
    const string    xmlNameBlocker      = "blocker";
    const string    xmlNameBeautifier   = "beautifier";

    const string    xmlAttributeName        	= "name";
    const string    xmlAttributeTimeout     	= "timeout";
    const string    xmlAttributeMinRescued  	= "minrescued";
    const string    xmlAttributeWidth       	= "width";
    const string    xmlAttributeHeight      	= "height";
    const string    xmlAttributeGroundTex       = "groundtexture";
    const string    xmlAttributeSpeedMap        = "speedmap";
    const string    xmlAttributePrefab      = "prefab";
    const string    xmlAttributeItemTag     = "itemtag";
    const string    xmlAttributePosition    = "pos";
    const string    xmlAttributeRotation    = "rot";
    const string    xmlAttributeScale       = "scale";

    /// <summary>
    /// ParseLevel fills these arrays; Triggers, Blockers and Beautifiers are assigned only for
    /// Procedural levels and stay null otherwise.
    /// </summary>
    public  LevelInfo   levelInfo;
    public  LevelItem[] Penguins;
    public  LevelItem[] Triggers;
    public  LevelItem[] Blockers;
    public  LevelItem[] Beautifiers;
    /// <summary>
    /// Build fills these only for Prebuilt levels, and only when the named texture loads; otherwise
    /// they keep their previous value.
    /// </summary>
    private Texture2D   _groundTexture;
    private Texture2D   _speedMap;

    private bool    _buildingComplete;
    private levelTypeTag    levelType   = levelTypeTag.Unknown;
    private levelStateTag   levelState  = levelStateTag.Invalid;

    /// <summary>
    /// Loads _LevelXml/&lt;resourcename&gt; as a TextAsset and parses it. A missing resource and
    /// any parse error both end in the outer catch and are only logged, so construction does not
    /// throw them; levelState tells whether parsing succeeded.
    /// </summary>
    public PenguXLevel(string resourcename)
    {
        string  filename = levelXMLPath + resourcename;
        try
        {
            TextAsset ta = Resources.Load(filename, typeof(TextAsset)) as TextAsset;
            if (ta != null)
            {
                // Set before parsing so that a failure inside ParseLevel can be told apart from a
                // missing resource, which leaves the state Invalid.
                levelState = levelStateTag.ReadyToParse;
                try
                {
                    // Vector attributes are later split on single spaces, so the text goes through
                    // XMLParser.CollapseMultiSpaces first; an extra space would otherwise give an
                    // empty part that fails float parsing.
                    ParseLevel(XMLParser.CollapseMultiSpaces(ta.text));
                    levelState = levelStateTag.ReadyToBuild;
                }
                catch (Exception e)
                {
                    // Records the parse failure before rethrowing, so the outer catch only has to
                    // log.
                    levelState = levelStateTag.ParseFailed;
                    throw e;    // Forward to outer try catch
                }
            }
            else
            {
                throw new Exception("Error loading from resource folder: \"" + filename + "\"");
            }

        }
        catch (Exception e)
        {
            Debug.Log("LevelXML: Error loading \"" + filename + "\":   " + e);
        }
    }

    /// <summary>
    /// levelName, levelIcon and penguinCount read parsed data and give meaningful values only after
    /// the constructor reached ReadyToBuild.
    /// </summary>
    public string levelName
    {
        get { return levelInfo.levelName; }
    }

    public Texture2D levelIcon
    {
        // Loads from Resources on each access; externalIconName is set only for Prebuilt levels.
        get
        {
            return Resources.Load(levelInfo.externalIconName, typeof(Texture2D)) as Texture2D;
        }
    }

    public levelTypeTag type
    {
        get { return levelType; }
    }

    /// <summary>
    /// Build clears this flag on entry and sets it only for Procedural levels; the setter lets
    /// other code mark completion.
    /// </summary>
    public bool buildingComplete
    {
        set { _buildingComplete = value; }
        get { return _buildingComplete; }
    }

    public Texture2D groundTexture
    {
        get { return _groundTexture; }
    }
    public Texture2D speedMap
    {
        get { return _speedMap; }
    }

    public int penguinCount
    {
        get { return Penguins.Length; }
    }

    /// <summary>
    /// Builds the parsed level by its type; it returns false only for Unknown, Mixed or any other
    /// type, and true for Prebuilt and Procedural.
    /// </summary>
    public bool Build()
    {
        bool success = true;
        _buildingComplete = false;
        switch (levelType)
        {

            // Adds the scene named by the prefab attribute to the loaded scenes, then loads the
            // optional ground texture and speed map from the Ground/ folder.
            case levelTypeTag.Prebuilt:
            {
                // This should load the scene
                Application.LoadLevelAdditive(levelInfo.sceneName);
                Texture2D tex;

                // and load the ground texture if exists
                if (string.IsNullOrEmpty(levelInfo.externalGroundTextureName) == false)
                {
                    tex = (Resources.Load(GroundMapsPath + levelInfo.externalGroundTextureName,
						typeof(Texture2D)) as Texture2D);
                    // A texture that fails to load is skipped silently, leaving the previous value
                    // in place.
                    if (tex != null)
                    {
                        _groundTexture = tex;
                    }
                }

                // and load the speed map if exists
                if (string.IsNullOrEmpty(levelInfo.externalSpeedMapName) == false)
                {
                    tex = (Resources.Load(GroundMapsPath + levelInfo.externalSpeedMapName,
						typeof(Texture2D)) as Texture2D);
                    if (tex != null)
                    {
                        _speedMap = tex;
                    }
                }

                success = true;
            }
            break;

            // Procedural levels need no loading here and are reported complete at once.
            case levelTypeTag.Procedural:
            {
                _buildingComplete = true;
            }
            break;

            // Unknown and Mixed fall through to default and report failure.
            case levelTypeTag.Unknown:
            case levelTypeTag.Mixed:

            default:
                success = false;
            break;
        }

        return success;
    }


    /// <summary>
    /// Decides the level type from which root element has attributes, checking prefablevel before
    /// level, then checks the header and reads the item lists. Any invalid attribute is thrown as
    /// an Exception for the constructor to catch.
    /// </summary>
    private void ParseLevel(string levelString)
    {
        XMLParser   parser = new XMLParser();

        Hashtable levelInfoAttributes = parser.GetAttributes(levelString, xmlNamePrefabLevel);
        if (levelInfoAttributes != null)
        {
            levelType = levelTypeTag.Prebuilt;
        }
        else
        {
            levelInfoAttributes = parser.GetAttributes(levelString, xmlNameLevel);
            if (levelInfoAttributes != null)
            {
                levelType = levelTypeTag.Procedural;
            }
        }

        // levelType has to be set before this call, because the required attributes differ by
        // type.
        ParseLevelInfo(levelInfoAttributes);

        // Penguins are read for both types, and a level with fewer penguins than minrescued is
        // rejected: for example, 3 penguin entries with minrescued="5" throws.
        Penguins = CreateItemArray(parser.ParseString(levelString, xmlNamePenguinList, xmlNamePenguin));
        if(Penguins.Length < levelInfo.minimalRescued)
        {
            throw new Exception("parsing levelInfo->minimal rescued attribute");
        }


        if (levelType == levelTypeTag.Procedural)
        {
            Debug.Log("parsing procedural level....");

            Triggers    = CreateItemArray(parser.ParseString(levelString, xmlNameTriggerList, xmlNameTrigger));
            Blockers    = CreateItemArray(parser.ParseString(levelString, xmlNameBlockerList, xmlNameBlocker));
            Beautifiers = CreateItemArray(parser.ParseString(levelString, xmlNameBeautifierList, xmlNameBeautifier));
        }
    }

    /// <summary>
    /// Reads the attributes common to all levels, then the ones for the level's type; each required
    /// attribute that is missing or malformed throws with a message naming it.
    /// </summary>
    private void ParseLevelInfo(Hashtable li)
	{
        // parse general attributes: levelName, timeout, minimal rescued
        levelInfo.levelName = li[xmlAttributeName] as string;
        if(string.IsNullOrEmpty(levelInfo.levelName))
        {
            throw new Exception("parsing levelInfo->levelName attribute");
        }

        // TryParse fails on a missing attribute, which arrives as null, so timeout and minrescued
        // are both required.
        if(!float.TryParse(li[xmlAttributeTimeout] as string, out levelInfo.levelTimeout))
        {
            throw new Exception("parsing levelInfo->timeout attribute");
        }

        if (!int.TryParse(li[xmlAttributeMinRescued] as string, out levelInfo.minimalRescued))
        {
            throw new Exception("parsing levelInfo->minimal rescued attribute/onsolveable Level");
        }

        switch (levelType)
        {
            // For prebuilt levels the prefab attribute holds the scene name, which also gives the
            // icon path; the ground texture and speed map are optional and are only looked up in
            // Build.
            case levelTypeTag.Prebuilt:
			{
                levelInfo.sceneName = li[xmlAttributePrefab] as string; 
                if(string.IsNullOrEmpty(levelInfo.sceneName))
                {
                    throw new Exception( "parsing levelInfo->scenePrefab attribute");
                }

                levelInfo.externalIconName  = iconsPath + levelInfo.sceneName;
                levelInfo.externalGroundTextureName = li[xmlAttributeGroundTex] as string;
                levelInfo.externalSpeedMapName  = li[xmlAttributeSpeedMap] as string;
            }
            break;

            // Procedural levels must name both textures and give a width and a height, which are
            // stored as groundDimensions x and y.
            case levelTypeTag.Procedural:
			{
                levelInfo.externalGroundTextureName = li[xmlAttributeGroundTex] as string;
                levelInfo.externalSpeedMapName  = li[xmlAttributeSpeedMap] as string;
                
                if( string.IsNullOrEmpty(levelInfo.externalGroundTextureName) ||
                    string.IsNullOrEmpty(levelInfo.externalSpeedMapName) )
                {
                    throw new Exception("parsing levelInfo->groundTex/speedMap attribute");
                }

                // parse width/length of ground area (WIDTH x HEIGHT),
                if (!float.TryParse(li[xmlAttributeWidth] as string, out levelInfo.groundDimensions.x) ||
                    !float.TryParse(li[xmlAttributeHeight] as string, out levelInfo.groundDimensions.y))
                {
                    throw new Exception("parsing levelInfo->groundWidth/Height attribute");
                }
            }
            break;

            default:
                    throw new Exception("parsing levelInfo: unknown LevelType");
		}
	}

    // the levelItem entities list
    private static void ParseLevelItem(Hashtable li, ref LevelItem item)
    {
        // item->prefabName attribute
        item.prefabName = li[xmlAttributePrefab] as string;
        // Every item needs a prefab name, an integer itemtag, and pos, rot and scale as three
        // space-separated floats; the first missing or malformed value throws and aborts the whole
        // level parse.
        if (string.IsNullOrEmpty(item.prefabName))
        {
			throw new Exception("parsing levelItem->prefabName attribute");
        }

        // item->itemTag attribute
        if(!int.TryParse(li[xmlAttributeItemTag] as string, out item.type))
        {
           throw new Exception("parsing levelItem->itemTag attribute"); 
        }

            // item->pos attribute
        string posstring = li[xmlAttributePosition] as string;
        // An empty string is rejected up front; any other string must split into exactly three
        // numbers, e.g. "0 1.5 -2" gives (0, 1.5, -2).
        if ((posstring == string.Empty) || !ParseVector3String(posstring, ref item.pos))
        {
            throw new Exception("parsing levelItem->position attribute");
        }

            // item->rot attribute
        string rotstring = li[xmlAttributeRotation] as string;
        // Rotation is read as a Vector3 of three numbers, not as four quaternion components.
        if ((rotstring == string.Empty) || !ParseVector3String(rotstring, ref item.rot))
        {
            throw new Exception("parsing levelItem->rotation attribute");
        }

            // item->scale attribute
        string scalestring = li[xmlAttributeScale] as string;
        if ((scalestring == string.Empty) || !ParseVector3String(scalestring, ref item.scale))
        {
            throw new Exception("parsing levelItem->scale attribute");
        }
    }

    /// <summary>
    /// Splits on single spaces and needs exactly three parts that all parse as floats; "1 2" and "1
    /// 2 3" both fail the part count. Components are written through out as parsing goes on, so
    /// after a failure v3 may already hold some changed values.
    /// </summary>
    static bool ParseVector3String(string v3string, ref Vector3 v3)
    {
        string[] vector = v3string.Split(' ');
        if ( (vector.Length == 3) &&
             float.TryParse(vector[0], out v3.x) &&
             float.TryParse(vector[1], out v3.y) &&
             float.TryParse(vector[2], out v3.z) )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same scheme with four parts, read in x, y, z, w order.
    /// </summary>
    static bool ParseQuaternionString(string quatstring, ref Quaternion quat)
    {
        string[] quatstr = quatstring.Split(' ');
        if ( (quatstr.Length==4) &&
             float.TryParse(quatstr[0], out quat.x) &&
             float.TryParse(quatstr[1], out quat.y) &&
             float.TryParse(quatstr[2], out quat.z) &&
             float.TryParse(quatstr[3], out quat.w) )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Makes one LevelItem per table and fills each array slot in place through ref; an empty table
    /// array yields an empty item array.
    /// </summary>
    static LevelItem[] CreateItemArray(Hashtable[] itemtable)
    {
		LevelItem[] itemarray = new LevelItem[itemtable.Length];
        for (int i = 0; i < itemtable.Length; i++)
        {
            ParseLevelItem(itemtable[i], ref itemarray[i]);
        }
        return itemarray;
    }

    /// <summary>
    /// Formats a table as space-separated key=value pairs and trims the trailing space; a null
    /// table yields an empty string. Pairs come out in Hashtable enumeration order, which is
    /// unordered.
    /// </summary>
    static string HashtableToString(Hashtable ht)
    {
        string str = string.Empty;
        if (ht != null)
        {
            foreach (DictionaryEntry entry in ht)
            {
                str += entry.Key + "=" + entry.Value + " ";
            }
            return str.Trim();
        }
        return str;
    }

    /// <summary>
    /// Joins the formatted tables with a newline after each one, including the last.
    /// </summary>
    static string HashtableArrayToString(Hashtable[] hts)
    {
        string str = string.Empty;
        if (hts != null)
        {
            foreach (Hashtable ht in hts)
            {
                str += HashtableToString(ht) + "\n";
            }
        }
        return str;
    }
}
