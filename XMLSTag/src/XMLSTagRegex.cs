/*
 * Dispatches the regex tag methods isMatch, match, matches and replace (codes 1 to 4) to
 * XMLSTagRegexMethod. Like the match tag, it has no unnamed method, and an unknown code returns
 * success.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	class XMLSTagRegex
	{
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node)
		{
			switch(node.MethodCode)
			{
			
				case 1:
					return XMLSTagRegexMethod.IsMatch(shell,node);
				case 2:
					return XMLSTagRegexMethod.Match(shell,node);
				case 3:
					return XMLSTagRegexMethod.Matches(shell,node);
				case 4:
					return XMLSTagRegexMethod.Replace(shell,node);
			}
			return XMLSReturn.SUCCESS;
		}
	
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "isMatch":
					return new int[]{1,(int)XMLSVarType.BOOL};
				case "match":
					return new int[]{2,(int)XMLSVarType.MATCH};
				case "matches":
					return new int[]{3,(int)XMLSVarType.MATCH};
				case "replace":
					return new int[]{4,(int)XMLSVarType.STRING};
			}
			return null;
		}
	
		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
				
				case 1:
					// Every method takes input and pattern first and options last. replace inserts
					// replacement before options, so options is attribute 3 there and attribute 2
					// elsewhere.
					return new string[]{"input","pattern","options"};
				case 2:
					return new string[]{"input","pattern","options"};
				case 3:
					return new string[]{"input","pattern","options"};
				case 4:
					return new string[]{"input","pattern","replacement","options"};
			}
			return null;
		}
	}
	
}
