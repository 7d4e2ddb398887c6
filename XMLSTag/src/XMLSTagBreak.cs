/*
 * Tag handler that does nothing but return XMLSReturn.BREAK. It accepts only the unnamed method,
 * code 0, which has no result type and takes no parameters.
 */
using System.Web;
using System.Web.SessionState;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	class XMLSTagBreak
	{
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node)
		{
			return XMLSReturn.BREAK;
		}
	
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "":
					return new int[]{0,(int)XMLSVarType.NONE};
			}
			return null;
		}
	
		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
				
				case 0:
					return null;
			}
			return null;
		}
	}
	
}
