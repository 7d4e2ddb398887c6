/*
 * Tables and dispatch for methods called on a match value. There is no unnamed method, so codes
 * start at 1 and GetMethodCode returns null for a bare tag name. Parse hands codes 1 to 9 to
 * XMLSTagMatchMethod and treats any other code as success with no action. GetMethodCode and
 * GetParameters must keep the same numbering.
 */
using System.Web;
using System.Web.SessionState;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	class XMLSTagMatch
	{
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node)
		{
			switch(node.MethodCode)
			{
				
				case 1:
					return XMLSTagMatchMethod.GetValue(shell,node);
				case 2:
					return XMLSTagMatchMethod.GetLength(shell,node);
				case 3:
					return XMLSTagMatchMethod.IsSuccess(shell,node);
				case 4:
					return XMLSTagMatchMethod.NextMatch(shell,node);
				case 5:
					return XMLSTagMatchMethod.GetGroupIndexValue(shell,node);
				case 6:
					return XMLSTagMatchMethod.GetGroupNameValue(shell,node);
				case 7:
					return XMLSTagMatchMethod.GetCollectionCount(shell,node);
				case 8:
					return XMLSTagMatchMethod.GetCollectionValue(shell,node);
				case 9:
					return XMLSTagMatchMethod.ListCollection(shell,node);
			}
			return XMLSReturn.SUCCESS;
		}
	
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "getValue":
					return new int[]{1,(int)XMLSVarType.STRING};
				case "getLength":
					return new int[]{2,(int)XMLSVarType.BOOL};
				case "isSuccess":
					return new int[]{3,(int)XMLSVarType.BOOL};
				case "nextMatch":
					// nextMatch and getCollectionValue return MATCH-typed values, the same type
					// that the regex tag's match and matches produce.
					return new int[]{4,(int)XMLSVarType.MATCH};
				case "getGroupIndexValue":
					return new int[]{5,(int)XMLSVarType.STRING};
				case "getGroupNameValue":
					return new int[]{6,(int)XMLSVarType.STRING};
				case "getCollectionCount":
					return new int[]{7,(int)XMLSVarType.BOOL};
				case "getCollectionValue":
					return new int[]{8,(int)XMLSVarType.MATCH};
				case "listCollection":
					return new int[]{9,(int)XMLSVarType.STRING};
			}
			return null;
		}
	
		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
				
				case 1:
					return null;
				case 2:
					return null;
				case 3:
					return null;
				case 4:
					return null;
				// getGroupIndexValue and getCollectionValue take an index, getGroupNameValue takes
				// a group name, and listCollection takes a var attribute. The others take no
				// attributes.
				case 5:
					return new string[]{"index"};
				case 6:
					return new string[]{"name"};
				case 7:
					return null;
				case 8:
					return new string[]{"index"};
				case 9:
					return new string[]{"var"};
			}
			return null;
		}
	}
	
}
