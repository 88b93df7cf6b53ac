using System;
using System.Collections;
using System.Net;
using System.Text.RegularExpressions;

/// <summary>
/// Small string based parser for the game's flat XML: reads the attributes of tags.
/// Not a real XML parser; it also reads score lists saved with a self-closed group tag
/// followed by their players and a closing group tag, which a real parser would refuse.
/// </summary>
public class XMLParser {

	/// <summary>
	/// Each run of spaces and tabs becomes one space, newlines stay
	/// </summary>
	public static string CollapseMultiSpaces(string text) {
		return text == null ? null : Regex.Replace(text, "[ \t]+", " ");
	}

	/// <summary>
	/// Value of an attribute of the first group tag, null if tag or attribute are missing
	/// </summary>
	public static string GetGroupAttribute(string xml, string group, string attribute) {
		int tag = FindTag(xml, group, 0);
		return tag < 0 ? null : ReadAttributes(xml, tag + group.Length + 1)[attribute] as string;
	}

	/// <summary>
	/// Attributes of every element tag between the group tag and its closing tag (or the end),
	/// null if there is no group tag
	/// </summary>
	public Hashtable[] ParseString(string xml, string group, string element) {
		int start = FindTag(xml, group, 0);
		if (start < 0) {
			return null;
		}
		int end = xml.IndexOf("</" + group + ">", start, StringComparison.Ordinal);
		if (end < 0) {
			end = xml.Length;
		}
		ArrayList list = new ArrayList();
		// Starting one past the group tag skips it even when element equals group; element tags
		// from end on are left out.
		for (int tag = FindTag(xml, element, start + 1); tag >= 0 && tag < end; tag = FindTag(xml, element, tag + 1)) {
			list.Add(ReadAttributes(xml, tag + element.Length + 1));
		}
		return (Hashtable[]) list.ToArray(typeof(Hashtable));
	}

	/// <summary>
	/// Attributes of the first element tag, null if there is none
	/// </summary>
	public Hashtable GetAttributes(string xml, string element) {
		int tag = FindTag(xml, element, 0);
		return tag < 0 ? null : ReadAttributes(xml, tag + element.Length + 1);
	}

	// index of the first "<name" tag from start on whose name matches whole, or -1
	private static int FindTag(string xml, string name, int start) {
		if (xml == null) {
			return -1;
		}
		string open = "<" + name;
		int tag = xml.IndexOf(open, start, StringComparison.Ordinal);
		while (tag >= 0) {
			int next = tag + open.Length;
			// Whole-name match: "<player" is not taken for "<players"; a name at the very end of
			// the text counts as no tag.
			if (next < xml.Length && (char.IsWhiteSpace(xml[next]) || xml[next] == '/' || xml[next] == '>')) {
				return tag;
			}
			tag = xml.IndexOf(open, next, StringComparison.Ordinal);
		}
		return -1;
	}

	// the name="value" pairs from i (just behind the tag name) up to the tag's closing '>'
	private static Hashtable ReadAttributes(string xml, int i) {
		Hashtable attributes = new Hashtable();
		string name = null;
		int nameStart = -1;
		for (; i < xml.Length && xml[i] != '>'; i++) {
			char c = xml[i];
			if (c == '"') {
				// The whole quoted value is skipped, so '>' or '=' inside quotes neither ends the
				// tag nor starts a name.
				int close = xml.IndexOf('"', i + 1);
				if (close < 0) {
					// An unclosed quote ends reading; pairs read so far are kept.
					break;
				}
				if (name != null) {
					// A repeated name keeps its last value; a value with no name before it is
					// dropped.
					attributes[name] = WebUtility.HtmlDecode(xml.Substring(i + 1, close - i - 1));
				}
				name = null;
				i = close;
			} else if (c == '=') {
				if (nameStart >= 0) {
					name = xml.Substring(nameStart, i - nameStart).Trim();
				}
				nameStart = -1;
			} else if (nameStart < 0 && c != '/' && !char.IsWhiteSpace(c)) {
				nameStart = i;
			}
		}
		return attributes;
	}
} //XMLParser
