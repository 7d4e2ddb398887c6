/*
 * Carries out the regex tag's methods on the node's attributes, using the static .NET Regex
 * methods. Each method reads its attributes by position: the input string at 0, the pattern at 1
 * and, for Replace, the replacement at 2. If any read fails, it returns ErrorIgnore at once,
 * before any regex work and before a return value is set. The options attribute comes last and is
 * read only when present; GetRegexOptions turns its text into RegexOptions flags. The outcome goes
 * to SetReturnValue, and the method returns Success.
 */
using System;
using System.Text.RegularExpressions;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	/// <summary>
	/// regex サブメソッド処理を行います
	/// </summary>
	class XMLSTagRegexMethod
	{
		/// <summary>
		/// isMatch サブメソッド
		/// </summary>
		public static XMLSReturn IsMatch(XMLSShell shell, XMLSNode node)
		{
			string value;
			if(node.TryGetAttribute(shell, 0, out value) == false)
				return XMLSReturn.ErrorIgnore;
			string pattern;
			if(node.TryGetAttribute(shell, 1, out pattern) == false)
				return XMLSReturn.ErrorIgnore;
			// If the options attribute exists but cannot be read, the call fails with ErrorIgnore
			// instead of falling back to no options.
			if(node.ContainsAttribute(2))
			{
				string options;
				if(node.TryGetAttribute(shell, 2, out options) == false)
					return XMLSReturn.ErrorIgnore;
				// Convert.ToInt32 turns the boolean into 1 for a match and 0 for none, so the
				// stored result is a number.
				node.SetReturnValue(shell, Convert.ToInt32(Regex.IsMatch(value, pattern, GetRegexOptions(options))));
			}
			else
			{
				// An invalid pattern makes Regex throw ArgumentException, and nothing in this
				// class catches it.
				node.SetReturnValue(shell, Convert.ToInt32(Regex.IsMatch(value, pattern)));
			}
			return XMLSReturn.Success;
		}
		/// <summary>
		/// match サブメソッド
		/// </summary>
		public static XMLSReturn Match(XMLSShell shell, XMLSNode node)
		{
			string value;
			if(node.TryGetAttribute(shell, 0, out value) == false)
				return XMLSReturn.ErrorIgnore;
			string pattern;
			if(node.TryGetAttribute(shell, 1, out pattern) == false)
				return XMLSReturn.ErrorIgnore;
			if(node.ContainsAttribute(2))
			{
				string options;
				if(node.TryGetAttribute(shell, 2, out options) == false)
					return XMLSReturn.ErrorIgnore;
				// The Match object is handed to SetReturnValue even when nothing matched.
				// Regex.Match returns an unsuccessful Match in that case, not null.
				node.SetReturnValue(shell, Regex.Match(value, pattern, GetRegexOptions(options)));
			}
			else
			{
				node.SetReturnValue(shell, Regex.Match(value, pattern));
			}
			return XMLSReturn.Success;
		}
		/// <summary>
		/// matches サブメソッド
		/// </summary>
		public static XMLSReturn Matches(XMLSShell shell, XMLSNode node)
		{
			string value;
			if(node.TryGetAttribute(shell, 0, out value) == false)
				return XMLSReturn.ErrorIgnore;
			string pattern;
			if(node.TryGetAttribute(shell, 1, out pattern) == false)
				return XMLSReturn.ErrorIgnore;
			if(node.ContainsAttribute(2))
			{
				string options;
				if(node.TryGetAttribute(shell, 2, out options) == false)
					return XMLSReturn.ErrorIgnore;
				node.SetReturnValue(shell, Regex.Matches(value, pattern, GetRegexOptions(options)));
			}
			else
			{
				// Regex.Matches returns a MatchCollection, which is empty when nothing matches.
				node.SetReturnValue(shell, Regex.Matches(value, pattern));
			}
			return XMLSReturn.Success;
		}
		/// <summary>
		/// replace サブメソッド
		/// </summary>
		public static XMLSReturn Replace(XMLSShell shell, XMLSNode node)
		{
			string value;
			if(node.TryGetAttribute(shell, 0, out value) == false)
				return XMLSReturn.ErrorIgnore;
			string pattern, replacement;
			if(node.TryGetAttribute(shell, 1, out pattern) == false)
				return XMLSReturn.ErrorIgnore;
			if(node.TryGetAttribute(shell, 2, out replacement) == false)
				return XMLSReturn.ErrorIgnore;
			if(node.ContainsAttribute(3))
			{
				string options;
				if(node.TryGetAttribute(shell, 3, out options) == false)
					return XMLSReturn.ErrorIgnore;
				node.SetReturnValue(shell, Regex.Replace(value, pattern, replacement, GetRegexOptions(options)));
			}
			else
			{
				// In the replacement, .NET substitutions such as $1 or ${name} insert captured
				// groups, so a literal dollar sign has to be written as $$.
				node.SetReturnValue(shell, Regex.Replace(value, pattern, replacement));
			}
			return XMLSReturn.Success;
		}

		/// <summary>
		/// Splits the text on '|' and ORs in each token that exactly equals one of the listed
		/// RegexOptions names. Matching is case-sensitive and tokens are not trimmed, so unknown or
		/// padded tokens are skipped without error. For example, "IgnoreCase|Multiline" gives
		/// IgnoreCase | Multiline, while "IgnoreCase | Multiline" or an empty string gives None.
		/// </summary>
		private static RegexOptions GetRegexOptions(string optionsValue)
		{
			string[] values = optionsValue.Split('|');
			RegexOptions options = RegexOptions.None;
			for(int i = 0; i < values.Length; ++i)
			{
				switch(values[i])
				{
				case "IgnoreCase": options |= RegexOptions.IgnoreCase; continue;
				case "Multiline": options |= RegexOptions.Multiline; continue;
				case "ExplicitCapture": options |= RegexOptions.ExplicitCapture; continue;
				case "Compiled": options |= RegexOptions.Compiled; continue;
				case "Singleline": options |= RegexOptions.Singleline; continue;
				case "IgnorePatternWhitespace": options |= RegexOptions.IgnorePatternWhitespace; continue;
				case "RightToLeft": options |= RegexOptions.RightToLeft; continue;
				// ECMAScript can only be combined with IgnoreCase, Multiline and Compiled; any
				// other combination makes the Regex call throw ArgumentOutOfRangeException.
				case "ECMAScript": options |= RegexOptions.ECMAScript; continue;
				case "CultureInvariant": options |= RegexOptions.CultureInvariant; continue;
				}
			}
			return options;
		}
	}
}
