/*
 * Handles a tag that has only a default method. The empty name maps to code 0 with -1 as its
 * second element, code 0 lists the single attribute value, and Parse returns XMLSReturn.Normal
 * without reading the node.
 */
using System.Web;

using WELVINIA;
using XMLSCore;
using XMLSDb;

namespace XMLSTag
{
	class XMLSTagDefault
	{
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
		{
			return XMLSReturn.Normal;			
		}

		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "":
					return new int[] {0, -1};					
				default:
					break;
			}
			
			return null;
		}

		public static string[] GetParameters(int methodCode)
		{
			switch (methodCode)
			{
				case 0:
					// default
					return new string[]
					{
						"value",
					};
				default:
					break;
			}

			return null;
		}		
	}
}
