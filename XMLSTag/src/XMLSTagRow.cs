/*
 * Dispatches methods called on a row value. get, getNumber and getDatetime (codes 1, 4 and 5)
 * share one Get call and differ here only in result type: STRING, BOOL and DATETIME. count, list,
 * the get and to forms of map and array each have their own handler.
 */
using System;
using System.Web;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	class XMLSTagRow
	{
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node)
		{
			// Unknown codes, including 0 since there is no unnamed method, return success without
			// doing anything.
			switch(node.MethodCode)
			{
			
				case 1:
				case 4:
				case 5:
					return XMLSTagRowMethod.Get(shell,node);
				case 2:
					return XMLSTagRowMethod.Count(shell,node);
				case 3:
					return XMLSTagRowMethod.List(shell,node);
				case 6:
					return XMLSTagRowMethod.GetMap(shell,node);
				case 7:
					return XMLSTagRowMethod.GetArray(shell,node);
				case 8:
					return XMLSTagRowMethod.ToMap(shell,node);
				case 9:
					return XMLSTagRowMethod.ToArray(shell,node);
			}
			return XMLSReturn.SUCCESS;
		}
	
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "get":
					return new int[]{1,(int)XMLSVarType.STRING};
				case "count":
					return new int[]{2,(int)XMLSVarType.BOOL};
				case "list":
					return new int[]{3,(int)XMLSVarType.STRING};
				case "getNumber":
					return new int[]{4,(int)XMLSVarType.BOOL};
				case "getDatetime":
					return new int[]{5,(int)XMLSVarType.DATETIME};
				case "getMap":
					return new int[]{6,(int)XMLSVarType.MAP};
				case "getArray":
					return new int[]{7,(int)XMLSVarType.ARRAY};
				case "toMap":
					return new int[]{8,(int)XMLSVarType.MAP};
				case "toArray":
					return new int[]{9,(int)XMLSVarType.ARRAY};
			}
			return null;
		}
	
		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
				
				case 1:
					return new string[]{"id"};
				case 2:
					return null;
				case 3:
					// list takes format, range, varValue and varId in that order. count, toMap and
					// toArray take no attributes.
					return new string[]{"format","range","varValue","varId"};
				case 4:
					return new string[]{"id"};
				case 5:
					return new string[]{"id"};
				case 6:
					return new string[]{"id"};
				case 7:
					return new string[]{"id"};
				case 8:
					return null;
				case 9:
					return null;
			}
			return null;
		}
	}
	
}
