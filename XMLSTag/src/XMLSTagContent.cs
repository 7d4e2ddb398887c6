/*
 * Routes one content-tag node to its handler. GetMethodCode turns a method name such as "get" into
 * a two-element pair whose first element is the method code, GetParameters lists the attribute
 * names that code accepts, and Parse switches on node.MethodCode to call the matching
 * XMLSTagContentMethod handler. The pairs have the shape XMLSTagRef unpacks into MethodCode and
 * ReturnTagCode.
 */
using System.IO;
using System.Web;
using WELVINIA;
using XMLSCore;

namespace XMLSTag {
	class XMLSTagContent {
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node) {
			// A code outside 1 to 12 matches no case and falls through to Ready, so the node is
			// skipped without any error being raised.
			switch( node.MethodCode ) {
				case 1:
					return XMLSTagContentMethod.Get(shell, node);
				case 2:
					return XMLSTagContentMethod.Set(shell, node);
				case 3:
					return XMLSTagContentMethod.Write(shell, node);
				case 4:
					return XMLSTagContentMethod.Eval(shell, node);
				case 5:
					return XMLSTagContentMethod.Redirect(shell, node);
				case 6:
					return XMLSTagContentMethod.File(shell, node);
				case 7:
					return XMLSTagContentMethod.GetLength(shell, node);
				case 8:
					return XMLSTagContentMethod.PutHtml(shell, node);
				case 9:
					return XMLSTagContentMethod.PutText(shell, node);
				case 10:
					return XMLSTagContentMethod.GetMode(shell, node);
				case 11:
					return XMLSTagContentMethod.Path(shell, node);
				case 12:
					return XMLSTagContentMethod.Root(shell, node);
			}
			return XMLSReturn.Ready;
		}
		/// <summary>
		/// Names are matched case-sensitively, so "getLength" resolves but "getlength" gets null;
		/// the second element is -1 for set, write, redirect, html and text.
		/// </summary>
		public static int[] GetMethodCode(string name) {
			switch( name ) {
				case "get":
					return new int[2] { 1, 270 };
				case "set":
					return new int[2] { 2, -1 };
				case "write":
					return new int[2] { 3, -1 };
				case "eval":
					return new int[2] { 4, 270 };
				case "redirect":
					return new int[2] { 5, -1 };
				case "file":
					return new int[2] { 6, 270 };
				case "getLength":
					return new int[2] { 7, 280 };
				case "html":
					return new int[2] { 8, -1 };
				case "text":
					return new int[2] { 9, -1 };
				case "getMode":
					return new int[2] { 10, 270 };
				case "path":
					return new int[2] { 11, 270 };
				case "root":
					return new int[2] { 12, 270 };
			}
			return null;
		}
		/// <summary>
		/// Null means no named attributes are listed, both for codes 6, 7 and 10 to 12 and for any
		/// unknown code.
		/// </summary>
		public static string[] GetParameters(int methodCode) {
			switch( methodCode ) {
				case 1:
					return new string[1] { "id" };
				case 2:
					return new string[2] { "id", "value" };
				case 3:
					return new string[1] { "value" };
				case 4:
					return new string[3] { "path", "value", "mode" };
				case 5:
					return new string[1] { "path" };
				case 6:
					return null;
				case 7:
					return null;
				case 8:
					return new string[1] { "path" };
				case 9:
					return new string[1] { "path" };
				case 10:
					return null;
				case 11:
					return null;
				case 12:
					return null;
			}
			return null;
		}
	}
}
