/*
 * Maps the request tag's method names to numeric codes and attribute names, and dispatches each
 * code to its XMLSTagRequestMethod handler. GetMethodCode gives the code that Parse switches on,
 * and GetParameters gives the attribute names for that code. When a method is added, all three
 * switches must be kept in step.
 */
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	internal class XMLSTagRequest
	{
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node)
		{
			switch(node.MethodCode)
			{
				case 0	:	return XMLSTagRequestMethod.New(shell,node);
				case 1	:	return XMLSTagRequestMethod.SetPostQuery(shell,node);
				case 2	:	return XMLSTagRequestMethod.SetPostData(shell,node);
				case 3	:	return XMLSTagRequestMethod.GetData(shell,node);
				case 4	:	return XMLSTagRequestMethod.PostData(shell,node);
				case 5	:	return XMLSTagRequestMethod.Download(shell,node);
				case 6	:	return XMLSTagRequestMethod.GetDataEx(shell,node);
				case 7	:	return XMLSTagRequestMethod.GetCookie(shell,node);
				case 8	:	return XMLSTagRequestMethod.SetCookie(shell,node);
				case 9	:	return XMLSTagRequestMethod.Post(shell,node);
				case 10	:	return XMLSTagRequestMethod.AutoRedirect(shell,node);
				case 11	:	return XMLSTagRequestMethod.IsAvailable(shell,node);
			}
			// A code outside 0 to 11 falls through to the XMLSReturn value 0.
			return (XMLSReturn)0;
		}

		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				// The empty name selects code 0, which is New, and an unknown name gives null. The
				// second number is carried alongside the code and is -1 for five of the names.
				case ""				:	return new int[]{0	,390};
				case "setPostQuery"	:	return new int[]{1	,-1};
				case "setPostData"	:	return new int[]{2	,-1};
				case "getData"		:	return new int[]{3	,270};
				case "postData"		:	return new int[]{4	,270};
				case "download"		:	return new int[]{5	,-1};
				case "getDataEx"	:	return new int[]{6	,270};
				case "getCookie"	:	return new int[]{7	,260};
				case "setCookie"	:	return new int[]{8	,-1};
				case "post"			:	return new int[]{9	,270};
				case "autoRedirect"	:	return new int[]{10	,-1};
				case "isAvailable"	:	return new int[]{11	,280};
			}
			return null;
		}

		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
				case 0	:	return new string[]{"cookie"};
				case 1	:	return new string[]{"query","encoding"};
				case 2	:	return new string[]{"value"};
				case 3	:	return new string[]{"url","encoding"};
				case 4	:	return new string[]{"url","encoding"};
				case 5	:	return new string[]{"url","file","process"};
				case 6	:	return new string[]{"url","encoding"};
				// getCookie takes no attributes, so it returns the same null as an unknown code.
				case 7	:	break;
				case 8	:	return new string[]{"cookie"};
				case 9	:	return new string[]{"encoding"};
				case 10	:	return new string[]{"allow"};
				case 11	:	return new string[]{"url"};
			}
			return null;
		}
	}
}
