/*
 * Routes the regex tag's four methods by code to XMLSTagRegexMethod and holds their name and
 * parameter tables.
 */
using System;
using System.Text.RegularExpressions;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	/// <summary>
	/// regex タグ処理を行います
	/// </summary>
	class XMLSTagRegex
	{
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
		{
			switch(node.MethodCode)
			{
			case 0: return XMLSTagRegexMethod.IsMatch(shell, node);
			case 1: return XMLSTagRegexMethod.Match(shell, node);
			case 2: return XMLSTagRegexMethod.Matches(shell, node);
			case 3: return XMLSTagRegexMethod.Replace(shell, node);
			}
			return XMLSReturn.Success;
		}

		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
			case "": return new int[]{240, -1};
			// The second values for match, matches and replace are 241, 320 and 270, which are the
			// codes of the match, array and string tags.
			case "isMatch": return new int[]{0, 10};
			case "match": return new int[]{1, 241};
			case "matches": return new int[]{2, 320};
			case "replace": return new int[]{3, 270};
			}
			return null;
		}

		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
			// Options always comes last. The method classes read it only when the node contains
			// that attribute, so it may be left out.
			case 0: return new string[]{ "string", "pattern", "options" };
			case 1: return new string[]{ "string", "pattern", "options" };
			case 2: return new string[]{ "string", "pattern", "options" };
			case 3: return new string[]{ "string", "pattern", "replacement", "options" };
			}
			return null;
		}
	}
}
