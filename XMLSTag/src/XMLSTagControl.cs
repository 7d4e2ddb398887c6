/*
 * Routes a control tag's named method to its handler in XMLSTagControlMethod. GetMethodCode turns
 * a method name into a two-element array; its first element uses the same numbering that Parse
 * reads from node.MethodCode and that GetParameters takes to list the attribute names a method
 * accepts. The three switches share one numbering from 1 to 18, so adding or renumbering a method
 * means changing all three together. The second element of each array is returned as written and
 * is not read here.
 */
using System.Web;

using WELVINIA;
using XMLSCore;
using XMLSDb;

namespace XMLSTag
{
	class XMLSTagControl
	{
		/// <summary>
		/// Calls the handler for the node's code and passes its result straight back. A code
		/// outside 1 to 18, including 0, matches no case and falls through to XMLSReturn.Normal.
		/// </summary>
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
		{
			switch (node.MethodCode)
			{
				case 1:
					//pager
					return XMLSTagControlMethod.Pager(shell, node);
				case 2:
					//dataPager
					return XMLSTagControlMethod.DataPager(shell, node);
				case 3:
					//rand
					return XMLSTagControlMethod.Rand(shell, node);
				case 4:
					//md5
					return XMLSTagControlMethod.Md5(shell, node);
				case 5:
					//htmlEncode
					return XMLSTagControlMethod.HtmlEncode(shell, node);
				case 6:
					//htmlDecode
					return XMLSTagControlMethod.HtmlDecode(shell, node);
				case 7:
					//urlEncode
					return XMLSTagControlMethod.UrlEncode(shell, node);
				case 8:
					//urlDecode
					return XMLSTagControlMethod.UrlDecode(shell, node);
				case 9:
					//sendMail
					return XMLSTagControlMethod.SendMail(shell, node);
				// Code 10 is named reduceImage in GetMethodCode but is handled by SizeImage.
				case 10:
					//reduceImage
					return XMLSTagControlMethod.SizeImage(shell, node);
				case 11:
					//thumbnail
					return XMLSTagControlMethod.Thumbnail(shell, node);
				case 12:
					//datalist
					return XMLSTagControlMethod.DataList(shell, node);
				case 13:
					//convertImage
					return XMLSTagControlMethod.ConvertImage(shell, node);
				case 14:
					//stripHtml
					return XMLSTagControlMethod.StripHtml(shell, node);
				case 15:
					//waterImage
					return XMLSTagControlMethod.WaterImage(shell, node);
				case 16:
					//getFileUrl
					return XMLSTagControlMethod.GetFileUrl(shell, node);
				case 17:
					//getImageSize
					return XMLSTagControlMethod.GetImageSize(shell, node);
				case 18:
					// GetUrlPart
					return XMLSTagControlMethod.GetUrlPart(shell, node);
				default:
					break;
			}
			
			return XMLSReturn.Normal;
		}
		
		/// <summary>
		/// Names are matched exactly and case-sensitively, so "dataList" finds code 12 while
		/// "datalist" returns null. Any unknown name returns null, so a caller must check for null
		/// before indexing the result. Each call builds a new array, so changing a result does not
		/// affect later lookups.
		/// </summary>
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "pager":
					return new int[] {1, 270};
				case "dataPager":
					return new int[] {2, 310};
				case "rand":
					return new int[] {3, 270};
				case "md5":
					return new int[] {4, 270};
				case "htmlEncode":
					return new int[] {5, 270};
				case "htmlDecode":
					return new int[] {6, 270};
				case "urlEncode":
					return new int[] {7, 270};
				case "urlDecode":
					return new int[] {8, 270};
				case "sendMail":
					return new int[] {9, 280};
				case "reduceImage":
					return new int[] {10, 280};
				case "thumbnail":
					return new int[] {11, -1};
				case "dataList":
					return new int[] {12, 270};
				case "convertImage":
					return new int[] {13, 280};
				case "stripHtml":
					return new int[] {14, 270};
				case "waterImage":
					return new int[] {15, 270};
				case "getFileUrl":
					return new int[] {16, 270};
				case "getImageSize":
					return new int[] {17, 310};
				case "getUrlPart":
					return new int[] {18, 270};
				default:
					break;
			}
			
			return null;
		}

		/// <summary>
		/// Returns a new array of attribute names for a method code, in the order written here; for
		/// example, code 3 gives length and then type. A code with no case returns null.
		/// </summary>
		public static string[] GetParameters(int methodCode)
		{
			switch (methodCode)
			{
				case 1:
					// pager
					return new string[]
					{
						"count",
						"size",
						"page",
						"query",
						"format",
						"listPage",
						"startPage"
					};
				// Shares size, page, query, format and listPage with pager. In place of pager's
				// count and startPage it takes table, columns, where, order, varRow, varId and
				// connect.
				case 2:
					// dataPager
					return new string[]
					{
						"table",
						"columns",
						"where",
						"order",
						"size",
						"page",
						"query",
						"format",
						"listPage",
						"varRow",
						"varId",
						"connect"
					};
				case 3:
					// random
					return new string[]
					{
						"length",
						"type"
					};
				case 4:
					// md5
					return new string[]
					{
						"value"
					};
				case 5:
					// htmlEncode
					return new string[]
					{
						"value",
						"encodding"
					};
				case 6:
					// htmlDecode
					return new string[]
					{
						"value",
						"encodding"
					};
				case 7:
					// urlEncode
					return new string[]
					{
						"value",
						"encodding"
					};
				case 8:
					// urlDecode
					return new string[]
					{
						"value",
						"encodding"
					};
				case 9:
					// sendMail
					return new string[]
					{
						"host",
						"username",
						"password",
						"ssl",
						"port",
						"from",
						"to",
						"html",
						"encoding",
						"subject",
						"body"
					};
				case 10:
					// reduceImage
					return new string[]
					{
						"src",
						"target",
						"size",
						"quality"
					};
				case 11:
					// thumbnail
					return new string[]
					{
						"src",
						"target",
						"width",
						"height",
						"mode",
						"quality"
					};
				case 12:
					// datalist
					return new string[]
					{
						"sql",
						"format",
						"varRow",
						"varId",
						"varCount",
						"connect"
					};
				case 13:
					// convertImage
					return new string[]
					{
						"src",
						"target",
						"quality"
					};
				case 14:
					// stripHtml
					return new string[]
					{
						"html"
					};
				case 15:
					// waterImage
					return new string[]
					{
						"src",
						"target",
						"type",
						"value",
						"alpha",
						"position",
						"quality"
					};
				case 16:
					// getFileUrl
					return new string[]
					{
						"baseUrl",
						"url"
					};
				case 17:
					// getImageSize
					return new string[]
					{
						"path"
					};
				case 18:
					// getUrlPart
					return new string[]
					{
						"method",
						"url"
					};
				default:
					break;
			}

			return null;
		}
	}
}
