/*
 * Handles the else tag by passing the same shell and node back to shell.Script.Parse; it accepts
 * only the empty method name and lists no parameters.
 */
using WELVINIA;
using XMLSCore;
using XMLSTag;

namespace XMLSTag
{
	/// <summary>
	/// else タグ処理を行います
	/// </summary>
	class XMLSTagElse
	{
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
		{
			return shell.Script.Parse(shell, node);
		}

		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
			case "": return new int[]{0, -1};
			}
			return null;
		}

		public static string[] GetParameters(int methodCode)
		{
			return null;
		}
	}
}
