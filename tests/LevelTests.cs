/*
 * Checks level loading for the shipped pack LevelPack0 and for a single level file written into
 * Resources while the test runs. Logged swaps the engine's log writer for a StringWriter around an
 * action and returns what was written. This lets a test require a silent load or look for an error
 * text. Both tests call Engine.Reset first so that earlier tests leave no engine state behind.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class LevelTests
{
    /// <summary>
    /// The previous writer is restored in finally even when the action throws, so a failed
    /// assertion inside it does not leave later tests logging into this StringWriter.
    /// </summary>
    static string Logged(System.Action action)
    {
        var log = new StringWriter();
        TextWriter old = UnityEngineInternal.Engine.log;
        UnityEngineInternal.Engine.log = log;
        try { action(); } finally { UnityEngineInternal.Engine.log = old; }
        return log.ToString();
    }

    [Fact]
    public void LevelPack0_LoadsShippedPackAndItsLevels()
    {
        UnityEngineInternal.Engine.Reset();
        LevelPack pack = null;
        // The empty log shows that construction and BuildLevelList report nothing, and 3 is the
        // level count BuildLevelList returns for this pack.
        Assert.Equal("", Logged(() => { pack = new LevelPack("LevelPack0"); Assert.Equal(3, pack.BuildLevelList()); }));

        Assert.Equal("Penguapp1 Lite", pack.levelPackName);
        Assert.Equal(0, pack.levelPackIndex);
        Assert.Equal(new object[] { "Level01", "Level02", "Level03" }, pack.ToArray());
        // levelList holds untyped objects, so each is cast to PenguXLevel before its fields are
        // compared.
        var levels = System.Array.ConvertAll(pack.levelList.ToArray(), l => (PenguXLevel)l);
        Assert.Equal(new[] { "Icy Start", "Mine Field", "Long Walk" }, System.Array.ConvertAll(levels, l => l.levelName));
        Assert.Equal(new[] { 60f, 90f, 120f }, System.Array.ConvertAll(levels, l => l.levelInfo.levelTimeout));
        Assert.Equal(new[] { 2, 2, 3 }, System.Array.ConvertAll(levels, l => l.levelInfo.minimalRescued));
        Assert.Equal(new[] { 3, 3, 4 }, System.Array.ConvertAll(levels, l => l.penguinCount));
        // Penguins[3] is the fourth penguin of the third level, which exists because that level's
        // penguinCount is 4.
        Assert.Equal(new Vector3(40, 0, 33), levels[2].Penguins[3].pos);
    }

    [Fact]
    public void PenguXLevel_MinRescuedAbovePenguinCount_IsUnparsable()
    {
        UnityEngineInternal.Engine.Reset();
        string file = Path.Combine(Application.dataPath, "Resources", "_LevelXml", "TestTwoPenguins.xml");
        // Writes a two-penguin level with the given minrescued, loads it by name through Logged,
        // and deletes the file in finally so the next call starts without it.
        string Load(int minrescued)
        {
            File.WriteAllText(file, "<prefablevel name=\"Two\" timeout=\"30\" minrescued=\"" + minrescued + "\" prefab=\"level_01\"/>\n<penguins>\n"
                + "\t<penguin prefab=\"Penguin\" itemtag=\"0\" pos=\"1 0 1\" rot=\"0 0 0\" scale=\"1 1 1\"/>\n"
                + "\t<penguin prefab=\"Penguin\" itemtag=\"0\" pos=\"2 0 1\" rot=\"0 0 0\" scale=\"1 1 1\"/>\n</penguins>\n");
            try { return Logged(() => new PenguXLevel("TestTwoPenguins")); } finally { File.Delete(file); }
        }

        // A minrescued of 2 equals the penguin count and loads silently, while 3 exceeds it and
        // logs an error that names the resource path without the .xml extension.
        Assert.Equal("", Load(2));
        string log = Load(3);
        Assert.Contains("LevelXML: Error loading \"_LevelXml/TestTwoPenguins\"", log);
        Assert.Contains("minimal rescued", log);
    }
}
