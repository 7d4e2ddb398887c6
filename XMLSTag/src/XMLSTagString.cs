/*
 * Tables and dispatch for string methods. The unnamed method, code 0, calls ToString, and the
 * named methods, codes 1 to 17, go to XMLSTagStringMethod. GetMethodCode gives each name its code
 * and result type, GetParameters gives the attribute names in index order, and Parse picks the
 * handler from node.MethodCode. All three must agree on the numbering when a method is added.
 */
using System;
using System.Web;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	class XMLSTagString
	{
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node)
		{
			switch(node.MethodCode)
			{
			
				case 0:
					return XMLSTagStringMethod.ToString(shell,node);
				case 1:
					return XMLSTagStringMethod.IndexOf(shell,node);
				case 2:
					return XMLSTagStringMethod.LastIndexOf(shell,node);
				case 3:
					return XMLSTagStringMethod.Replace(shell,node);
				case 4:
					return XMLSTagStringMethod.Length(shell,node);
				case 5:
					return XMLSTagStringMethod.ToUpper(shell,node);
				case 6:
					return XMLSTagStringMethod.ToLower(shell,node);
				case 7:
					return XMLSTagStringMethod.Trim(shell,node);
				case 8:
					return XMLSTagStringMethod.TrimStart(shell,node);
				case 9:
					return XMLSTagStringMethod.TrimEnd(shell,node);
				case 10:
					return XMLSTagStringMethod.Substring(shell,node);
				case 11:
					return XMLSTagStringMethod.CompareTo(shell,node);
				case 12:
					return XMLSTagStringMethod.Split(shell,node);
				case 13:
					return XMLSTagStringMethod.Eval(shell,node);
				case 14:
					return XMLSTagStringMethod.Append(shell,node);
				case 15:
					return XMLSTagStringMethod.StartsWith(shell,node);
				case 16:
					return XMLSTagStringMethod.EndsWith(shell,node);
				case 17:
					return XMLSTagStringMethod.Like(shell,node);
			}
			// Codes above 17 reach here and succeed without doing anything.
			return XMLSReturn.SUCCESS;
		}
	
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "":
					return new int[]{0,(int)XMLSVarType.STRING};
				case "indexOf":
					// indexOf, lastIndexOf, length, compareTo, startsWith and endsWith are typed
					// BOOL, while like is typed STRING.
					return new int[]{1,(int)XMLSVarType.BOOL};
				case "lastIndexOf":
					return new int[]{2,(int)XMLSVarType.BOOL};
				case "replace":
					return new int[]{3,(int)XMLSVarType.STRING};
				case "length":
					return new int[]{4,(int)XMLSVarType.BOOL};
				case "toUpper":
					return new int[]{5,(int)XMLSVarType.STRING};
				case "toLower":
					return new int[]{6,(int)XMLSVarType.STRING};
				case "trim":
					return new int[]{7,(int)XMLSVarType.STRING};
				case "trimStart":
					return new int[]{8,(int)XMLSVarType.STRING};
				case "trimEnd":
					return new int[]{9,(int)XMLSVarType.STRING};
				case "substring":
					return new int[]{10,(int)XMLSVarType.STRING};
				case "compareTo":
					return new int[]{11,(int)XMLSVarType.BOOL};
				case "split":
					return new int[]{12,(int)XMLSVarType.ARRAY};
				case "eval":
					return new int[]{13,(int)XMLSVarType.STRING};
				case "append":
					// append is the only method here with no result type.
					return new int[]{14,(int)XMLSVarType.NONE};
				case "startsWith":
					return new int[]{15,(int)XMLSVarType.BOOL};
				case "endsWith":
					return new int[]{16,(int)XMLSVarType.BOOL};
				case "like":
					return new int[]{17,(int)XMLSVarType.STRING};
			}
			return null;
		}
	
		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
				
				// The unnamed method takes one value attribute. indexOf and lastIndexOf add an
				// index after it.
				case 0:
					return new string[]{"value"};
				case 1:
					return new string[]{"value","index"};
				case 2:
					return new string[]{"value","index"};
				case 3:
					// replace takes the value to find first and its replacement, newValue, second.
					return new string[]{"value","newValue"};
				case 4:
					// length and the case and trim methods (codes 4 to 9) take no attributes.
					return null;
				case 5:
					return null;
				case 6:
					return null;
				case 7:
					return null;
				case 8:
					return null;
				case 9:
					return null;
				case 10:
					// substring takes index and then length. split takes a separator and a
					// removeEmpty flag.
					return new string[]{"index","length"};
				case 11:
					return new string[]{"value"};
				case 12:
					return new string[]{"separator","removeEmpty"};
				case 13:
					return new string[]{"value"};
				case 14:
					return new string[]{"value"};
				case 15:
					return new string[]{"value"};
				case 16:
					return new string[]{"value"};
				case 17:
					return new string[]{"value"};
			}
			return null;
		}
	}
	
}
