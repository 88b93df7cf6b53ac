/*
 * Unit tests for score lists, per-level game stats, and the GameScore that ties a player to a
 * level pack. Parse wraps player elements in a lists and topscore document with baserank 1, then
 * builds a ScoreList from the XMLParser output with 50, 0 and the pack name. Entry looks a player
 * up by name. Pack resets the engine and loads LevelPack0, so the GameScore tests start from the
 * seeded local scores.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

public class ScoreTests
{
    static ScoreList Parse(string players)
    {
        string xml = "<lists>\n\t<topscore baserank=\"1\"/>\n" + players + "\t</topscore>\n</lists>\n";
        return new ScoreList(new XMLParser().ParseString(xml, "topscore", "player"), 50, 0, "Penguapp1 Lite");
    }

    static ScoreEntry Entry(ScoreList list, string name) { return (ScoreEntry)list[list.IndexOf(name)]; }

    [Fact]
    public void ScoreList_Fill_AccessMaskFromLevelmask_ElseHighestsolvedExtraBits_ElseDefault()
    {
        ScoreList list = Parse("<player name=\"Mask\" score=\"3\" levelmask=\"5\"/>\n<player name=\"Solved\" score=\"2\" highestsolved=\"2\"/>\n"
                             + "<player name=\"None\" score=\"1\"/>\n");

        // A levelmask is taken as it is; without one, highestsolved 2 gives 7, bits 0 to 2; with
        // neither, the mask is 1, the first level only.
        Assert.Equal(5ul, Entry(list, "Mask").levelAccessMask);
        Assert.Equal(7ul, Entry(list, "Solved").levelAccessMask);
        Assert.Equal(1ul, Entry(list, "None").levelAccessMask);
    }

    [Fact]
    public void ScoreList_Fill_SortsByScoreDescending_AppendToFullListDropsLowest()
    {
        ScoreList list = Parse("<player name=\"B\" score=\"20\"/>\n<player name=\"C\" score=\"5\"/>\n<player name=\"A\" score=\"300\"/>\n");

        // Entries come out by descending score whatever the input order.
        Assert.Equal(new[] { "A", "B", "C" }, list.Cast<ScoreEntry>().Select(e => e.playerName));

        ScoreList full = Parse(string.Concat(Enumerable.Range(1, 50).Select(i => "<player name=\"P" + i + "\" score=\"" + i * 10 + "\"/>\n")));
        // The list is at its limit of 50, so appending a score of 5, lower than every entry, drops
        // the new entry and leaves P1 with 10 last.
        full.AppendCopyAndTrim(new ScoreEntry("Low") { totalScore = 5 });
        Assert.Equal(50, full.Count);
        Assert.Equal(-1, full.IndexOf("Low"));
        Assert.Equal("P1", ((ScoreEntry)full[49]).playerName);
    }

    [Fact]
    public void ScoreList_ToXML_ReadBackGivesSameEntries()
    {
        ScoreList list = Parse("<player name=\"Pingu\" score=\"2400\" levelmask=\"7\" gamesplayed=\"12\" playedwhen=\"100301120000\"/>\n"
                             + "<player name=\"Tux\" score=\"1800\" levelmask=\"3\" gamesplayed=\"8\" playedwhen=\"100228183000\"/>\n");
        // ToXML wraps the entries in the named element, which the parser is then told to read
        // back, and the five compared fields survive the round trip.
        string xml = list.ToXML("statslist");
        ScoreList back = new ScoreList(new XMLParser().ParseString(xml, "statslist", "player"), 50, 0, "Penguapp1 Lite");
        Assert.Equal(2, XDocument.Parse(xml).Root.Element("statslist").Elements("player").Count());

        Func<ScoreList, string[]> rows = l => l.Cast<ScoreEntry>()
            .Select(e => e.playerName + "|" + e.totalScore + "|" + e.levelAccessMask + "|" + e.gamesPlayed + "|" + e.playedWhen).ToArray();
        Assert.Equal(new[] { "Pingu|2400|7|12|100301120000", "Tux|1800|3|8|100228183000" }, rows(back));
    }

    [Fact]
    public void ScoreList_Fill_NonNumericScore_IsFormatError()
    {
        // A non-numeric score makes parsing throw an ArgumentException whose message starts with
        // the format-error text.
        var e = Assert.Throws<ArgumentException>(() => Parse("<player name=\"Bad\" score=\"lots\" levelmask=\"1\"/>\n"));
        Assert.StartsWith("ScoreList Format Error", e.Message);
    }

    [Fact]
    public void GameStats_LevelScore_SumsSpecialsRescuedAndDuration_ZeroWhenFailed()
    {
        var s = new GameStats(0) { durationMax = 60, duration = 20, durationBonusPer = 10, ingameCount = 1, rescuedCount = 3, rescuedMin = 2,
                                   rescuedBonusPer = 100, rescuedBonusExtraPer = 50, specialsFound = 2, specialsBonusPer = 25 };
        // Traced: specials 2×25 = 50; rescued 3 at 100 each = 300, plus 50 for the one above the
        // minimum of 2; the duration bonus is (60−20)×10 = 400. Running over the limit, or being
        // unable to reach the minimum with nobody left in game, scores 0.
        Assert.Equal(50 + (50 + 300) + 400, s.levelScore);
        s.duration = 61;
        Assert.Equal(0, s.levelScore);
        s.duration = 20; s.ingameCount = 0; s.rescuedCount = 1;
        Assert.Equal(0, s.levelScore);
    }

    [Fact]
    public void GameStats_FailRules_DurationOverMax_RescuableBelowMin_RescuedReachesMin()
    {
        // A duration equal to the maximum does not fail, and 1 rescued plus 1 still in game can
        // still reach 2, so the rescue neither fails nor succeeds.
        var s = new GameStats(0) { durationMax = 60, duration = 60, rescuedMin = 2, ingameCount = 1, rescuedCount = 1 };
        Assert.False(s.durationFailed);
        Assert.False(s.rescuedFailed);
        Assert.False(s.rescuedSucceeded);
        // 60.5 exceeds the maximum, and with nobody left in game 1 rescued can no longer reach 2;
        // raising rescuedCount to 2 meets the minimum.
        s.duration = 60.5f; s.ingameCount = 0;
        Assert.True(s.durationFailed);
        Assert.True(s.rescuedFailed);
        s.rescuedCount = 2;
        Assert.True(s.rescuedSucceeded);
    }

    static LevelPack Pack()
    {
        UnityEngineInternal.Engine.Reset();
        var pack = new LevelPack("LevelPack0");
        pack.BuildLevelList();
        return pack;
    }

    [Fact]
    public void GameScore_AddResult_KeepsBestResult_UnlocksNextLevel_UpdatesLocalList()
    {
        var score = new GameScore(Pack());
        Assert.Equal(1ul, score.localCurrent.levelAccessMask);

        // AddResult returns the player's total. A worse second result on level 0 keeps the best
        // score, time, survivors and specials but still counts the solve, so timesSolved becomes
        // 2.
        Assert.Equal(1000, score.AddResult(0, 1000, 30f, 3, 1, true));
        Assert.Equal(1000, score.AddResult(0, 400, 50f, 2, 0, true));
        LevelResult r = score.localCurrent.GetLevelResult(0);
        Assert.Equal(new object[] { 1000, 30f, 3, 1, 2 }, new object[] { r.levelScore, r.solveTime, r.penguinsSurvived, r.specialsCollected, r.timesSolved });
        // Solving level 0 opens level 1, giving mask 3, and the player enters the local list at
        // third place.
        Assert.Equal(3ul, score.localCurrent.levelAccessMask);
        Assert.Equal(new[] { "Pingu", "Tux", GameScore.DefaultName, "Chilly", "Skipper" },
                     score.scoresLocal.Cast<ScoreEntry>().Select(e => e.playerName));

        // The total becomes 1000+500, solving level 1 adds bit 2 for mask 7, and the results
        // string has one value per level, with 0 for the unsolved third.
        Assert.Equal(1500, score.AddResult(1, 500, 80f, 2, 0, true));
        Assert.Equal(7ul, score.localCurrent.levelAccessMask);
        Assert.Equal("1000,500,0", XDocument.Parse(score.localCurrent.LevelResultsToXML()).Root.Element("resultlist").Element("player").Attribute("scores").Value);
        Assert.Equal(new[] { "Pingu:2400", "Tux:1800", GameScore.DefaultName + ":1500", "Chilly:950", "Skipper:300" },
                     score.scoresLocal.Cast<ScoreEntry>().Select(e => e.playerName + ":" + e.totalScore));
    }

    [Fact]
    public void GameScore_PutStats_NewGameScoreReadsThemBack()
    {
        LevelPack pack = Pack();
        var score = new GameScore(pack);
        score.AddResult(0, 1000, 30f, 3, 1, true);
        score.AddResult(1, 500, 80.5f, 2, 0, true);
        // PutStats saves the player, and a new GameScore on the same pack loads it back, with
        // gamesPlayed 2 from the two results.
        score.PutStats();

        ScoreEntry back = new GameScore(pack).localCurrent;
        Assert.Equal(1500, back.totalScore);
        Assert.Equal(2, back.gamesPlayed);
        Assert.Equal(7ul, back.levelAccessMask);
        LevelResult r = back.GetLevelResult(1);
        Assert.Equal(new object[] { 500, 80.5f, 2, 0, 1 }, new object[] { r.levelScore, r.solveTime, r.penguinsSurvived, r.specialsCollected, r.timesSolved });
        Assert.Equal(1000, back.GetLevelResult(0).levelScore);

        // After a save under the name Pen, a new GameScore loads Pen's level 0 result, and
        // switching playerName back to the default name gives the default player's saved results
        // again.
        var pen = new GameScore(pack);
        pen.playerName = "Pen";
        pen.AddResult(0, 700, 40f, 2, 0, true);
        pen.PutStats();
        Assert.Equal(700, new GameScore(pack).localCurrent.GetLevelResult(0).levelScore);
        pen.playerName = GameScore.DefaultName;
        Assert.Equal(500, pen.localCurrent.GetLevelResult(1).levelScore);
    }
}
