/*
 * Exercises XMLParser on small inline XML strings, checking how it finds group tags, reads child
 * elements and attributes, and collapses whitespace. The group tags here are written self-closed
 * yet still have children and a closing tag.
 */
using Xunit;

public class XMLParserTests
{
    [Fact]
    public void ParseString_ReadsElementsFromSelfClosedGroupTagUpToItsClosingTag_NullWithoutGroup()
    {
        // Each group tag ends in "/>" but is followed by player elements and a matching closing
        // tag, so players must be read from the self-closed tag up to that closing tag.
        string xml = "<lists>\n\t<topscore baserank=\"1\"/>\n\t\t<player name=\"A\" score=\"2\"/>\n\t\t<player name=\"B\" score=\"1\"/>\n"
                   + "\t</topscore>\n\t<statslist/>\n\t\t<player name=\"C\" score=\"0\"/>\n\t</statslist>\n</lists>\n";
        var parser = new XMLParser();

        var top = parser.ParseString(xml, "topscore", "player");
        // Names come back in document order, A before B.
        Assert.Equal(new[] { "A", "B" }, System.Array.ConvertAll(top, h => (string)h["name"]));
        Assert.Equal("2", top[0]["score"]);
        Assert.Equal("C", Assert.Single(parser.ParseString(xml, "statslist", "player"))["name"]);
        // A group name absent from the text yields null, not an empty array.
        Assert.Null(parser.ParseString(xml, "scorelist", "player"));
    }

    [Fact]
    public void TagNames_MatchWhole_LevelDoesNotMatchLevellistOrLevelasset()
    {
        string pack = "<levellist levelpackname=\"P\"><levelasset name=\"L1\"/></levellist>";
        var parser = new XMLParser();

        // "level" is a prefix of both levellist and levelasset, so null here shows prefix matches
        // are rejected.
        Assert.Null(parser.GetAttributes(pack, "level"));
        Assert.Null(XMLParser.GetGroupAttribute(pack, "level", "levelpackname"));
        Assert.Equal("X", parser.GetAttributes(pack + "<level name=\"X\" timeout=\"5\"/>", "level")["name"]);
    }

    [Fact]
    public void GetGroupAttribute_ReadsGroupTagAttribute_NullWhenAttributeOrGroupMissing()
    {
        string xml = "<lists><topscore baserank=\"3\" playerrank=\"7\"/><player name=\"A\"/></topscore></lists>";

        Assert.Equal("7", XMLParser.GetGroupAttribute(xml, "topscore", "playerrank"));
        Assert.Null(XMLParser.GetGroupAttribute(xml, "topscore", "levelpackname"));
        Assert.Null(XMLParser.GetGroupAttribute(xml, "scorelist", "baserank"));
    }

    [Fact]
    public void CollapseMultiSpaces_JoinsRunsOfSpacesAndTabs_KeepsNewlines()
    {
        // Two spaces become one, "\t \t" becomes one space, the newline stays, and the two tabs
        // after it become one space.
        Assert.Equal("<a x=\"1\" y=\"2\"/>\n <b/>", XMLParser.CollapseMultiSpaces("<a  x=\"1\"\t \ty=\"2\"/>\n\t\t<b/>"));
    }
}
