/*
 * Dispatches the query-string tag. The unnamed method and "get" share code 0 and return a STRING,
 * while map, array and set (codes 1 to 3) go to XMLSTagGetMethod.
 */
using System;
using System.Web;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	class XMLSTagGet
	{
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node)
		{
			switch(node.MethodCode)
			{
			
				case 0:
					return XMLSTagGetMethod.Get(shell,node);
				case 1:
					return XMLSTagGetMethod.Map(shell,node);
				case 2:
					return XMLSTagGetMethod.Array(shell,node);
				case 3:
					return XMLSTagGetMethod.Set(shell,node);
			}
			return XMLSReturn.SUCCESS;
		}
	
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "":
				case "get":
					return new int[]{0,(int)XMLSVarType.STRING};
				case "map":
					return new int[]{1,(int)XMLSVarType.MAP};
				case "array":
					return new int[]{2,(int)XMLSVarType.ARRAY};
				case "set":
					return new int[]{3,(int)XMLSVarType.NONE};
			}
			return null;
		}
	
		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
				
				case 0:
					// get, map and array each take an id attribute and an optional test attribute.
					// set takes an id and the value to store.
					return new string[]{"id","test"};
				case 1:
					return new string[]{"id","test"};
				case 2:
					return new string[]{"id","test"};
				case 3:
					return new string[]{"id","value"};
			}
			return null;
		}
	}
	
}
