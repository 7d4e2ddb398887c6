/*
 * Exposes window and HTTP operations to the XMLS interpreter. XMLSTagWindow turns a method name
 * into a numeric code and a return kind, lists the attribute names for each code, and sends a node
 * to XMLSTagWindowMethod by its code. The XMLSTagRequestMethod handlers read a node's reference
 * and positional attributes, drive an XMLSWebRequest, and store the outcome with SetReturnValue.
 * XMLSWebRequest keeps a cookie container, pending post bytes and the last URL across Get and Post
 * calls, and works out the response text encoding. It also runs file downloads asynchronously,
 * tracks them in a shared table keyed by address, and reports them through the AddTask, UpdateTask
 * and RemoveTask application commands.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using mshtml;
using WELVINIA;
using XMLSCore;
using XMLSTag;
using System.Text.RegularExpressions;
using System.Threading;

namespace XMLSTag{
	public class XMLSTagWindow{
		/// <summary>
		/// Dispatches on node.MethodCode, which is expected to come from GetMethodCode. A code that
		/// matches no case performs nothing and still returns Succeed.
		/// </summary>
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node){
			XMLSReturn ret = XMLSReturn.Succeed;

			switch(node.MethodCode){
			case (int)XMLSTagWindowMethodCode.Out:
				ret = XMLSTagWindowMethod.Out(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.Open:
				ret = XMLSTagWindowMethod.Open(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.InvokeScript:
				ret = XMLSTagWindowMethod.InvokeScript(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.InsertScript:
				ret = XMLSTagWindowMethod.InsertScript(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.GetUrl:
				ret = XMLSTagWindowMethod.GetUrl(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.GetStatus:
				ret = XMLSTagWindowMethod.GetStatus(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.GetImage:
				ret = XMLSTagWindowMethod.GetImage(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.GetName:
				ret = XMLSTagWindowMethod.GetName(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.Wait:
				ret = XMLSTagWindowMethod.Wait(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.GetActiveName:
				ret = XMLSTagWindowMethod.GetActiveUrl(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.GetClipboard:
				ret = XMLSTagWindowMethod.GetClipboard(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.SetClipboard:
				ret = XMLSTagWindowMethod.SetClipboard(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.ExecCommand:
				ret = XMLSTagWindowMethod.ExecCommand(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.Active:
				ret = XMLSTagWindowMethod.Active(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.GetDocumentText:
				ret = XMLSTagWindowMethod.GetDocumentText(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.GetBodyText:
				ret = XMLSTagWindowMethod.GetBodyText(shell, node);	break;
			case (int)XMLSTagWindowMethodCode.SendMessage:
				ret = XMLSTagWindowMethod.SendMessage(shell, node);	break;
			}
			return ret;
		}

		/// <summary>
		/// Returns a two-element array: index 0 is the method code and index 1 is the XMLSTagReturn
		/// kind of the result. For example, "getStatus" gives the GetStatus code paired with Int.
		/// An unrecognized name returns null, so callers must check for null before indexing.
		/// </summary>
		public static int[] GetMethodCode(string name){
			switch(name){
			case "out":
				return new int[]{(int)XMLSTagWindowMethodCode.Out, XMLSTagReturn.None};
			case "open":
				return new int[]{(int)XMLSTagWindowMethodCode.Open, XMLSTagReturn.None};
			case "invokeScript":
				return new int[]{(int)XMLSTagWindowMethodCode.InvokeScript, XMLSTagReturn.Unknown};
			case "insertScript":
				return new int[]{(int)XMLSTagWindowMethodCode.InsertScript, XMLSTagReturn.None};
			case "getUrl":
				return new int[]{(int)XMLSTagWindowMethodCode.GetUrl, XMLSTagReturn.String};
			case "getStatus":
				return new int[]{(int)XMLSTagWindowMethodCode.GetStatus, XMLSTagReturn.Int};
			case "getImage":
				return new int[]{(int)XMLSTagWindowMethodCode.GetImage, XMLSTagReturn.Unknown};
			case "getName":
				return new int[]{(int)XMLSTagWindowMethodCode.GetName, XMLSTagReturn.String};
			case "wait":
				return new int[]{(int)XMLSTagWindowMethodCode.Wait, XMLSTagReturn.None};
			case "getActiveName":			
				return new int[]{(int)XMLSTagWindowMethodCode.GetActiveName, XMLSTagReturn.String};
			case "getClipboard":			
				return new int[]{(int)XMLSTagWindowMethodCode.GetClipboard, XMLSTagReturn.Unknown};
			case "setClipboard":			
				return new int[]{(int)XMLSTagWindowMethodCode.SetClipboard, XMLSTagReturn.None};
			case "execCommand":			
				return new int[]{(int)XMLSTagWindowMethodCode.ExecCommand, XMLSTagReturn.None};
			case "active":			
				return new int[]{(int)XMLSTagWindowMethodCode.Active, XMLSTagReturn.None};
			case "getDocumentText":			
				return new int[]{(int)XMLSTagWindowMethodCode.GetDocumentText, XMLSTagReturn.String};
			case "getBodyText":			
				return new int[]{(int)XMLSTagWindowMethodCode.GetBodyText, XMLSTagReturn.String};
			case "sendMessage":			
				return new int[]{(int)XMLSTagWindowMethodCode.SendMessage, XMLSTagReturn.None};
			default:
				return null;
			}
		}

		/// <summary>
		/// Returns attribute names in positional order for a method code, for example Open gives
		/// path at index 0 and target at 1. GetActiveName and unknown codes return null rather than
		/// an empty array.
		/// </summary>
		public static string[] GetParameters(int methodCode){
			switch(methodCode){
			case (int)XMLSTagWindowMethodCode.Out:
				return new string[]{"value"};
			case (int)XMLSTagWindowMethodCode.Open:
				return new string[]{"path", "target"};			
			case (int)XMLSTagWindowMethodCode.InvokeScript:
				return new string[]{"url", "method", "avgs"};			
			case (int)XMLSTagWindowMethodCode.InsertScript:
				return new string[]{"url", "script"};			
			case (int)XMLSTagWindowMethodCode.GetUrl:
				return new string[]{"value"};			
			case (int)XMLSTagWindowMethodCode.GetStatus:
				return new string[]{"value"};			
			case (int)XMLSTagWindowMethodCode.GetImage:
				return new string[]{"url", "src"};			
			case (int)XMLSTagWindowMethodCode.GetName:
				return new string[]{"url"};			
			case (int)XMLSTagWindowMethodCode.Wait:
				return new string[]{"name"};			
			case (int)XMLSTagWindowMethodCode.GetActiveName:
				return null;			
			case (int)XMLSTagWindowMethodCode.GetClipboard:
				return new string[]{"type"};			
			case (int)XMLSTagWindowMethodCode.SetClipboard:
				return new string[]{"type", "value"};			
			case (int)XMLSTagWindowMethodCode.ExecCommand:
				return new string[]{"name", "command", "showUI", "value"};			
			case (int)XMLSTagWindowMethodCode.Active:
				return new string[]{"name"};			
			case (int)XMLSTagWindowMethodCode.GetDocumentText:
				return new string[]{"name"};
			case (int)XMLSTagWindowMethodCode.GetBodyText:
				return new string[]{"name"};
			case (int)XMLSTagWindowMethodCode.SendMessage:
				return new string[]{"text", "url", "target"};			
			default:
				return null;
			}
		}
	}

	/// <summary>
	/// Each handler validates the node's reference and its attributes in order, returns early on
	/// the first problem, and only then touches the XMLSWebRequest, so a failed check leaves the
	/// request object unchanged.
	/// </summary>
	class XMLSTagRequestMethod{
		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// new (クラス)
		/// 引数
		///   0 - クッキー <オプション>
		/// 結果
		///   参照 - インスタンス
		/// </summary>
		public static XMLSReturn New(XMLSShell shell, XMLSNode node){
			// The cookie attribute is optional: when present it must be a CookieContainer that the
			// new request then uses; otherwise the request gets a fresh container of its own.
			if(node.ContainsAttribute(0)){
				object cookie;
				// A false result from TryGetAttribute is passed up as XMLSReturn.Wait instead of
				// an error; every handler below follows the same convention.
				if(node.TryGetAttribute(shell, 0, out cookie) == false) return XMLSReturn.Wait;
				if(cookie is System.Net.CookieContainer == false){
					return shell.ThrowError(node, WELVINIA.XMLSError.InvalidCast, 0);
				}
				XMLSWebRequest req = new XMLSWebRequest((System.Net.CookieContainer)cookie);
				node.SetReturnValue(shell, req);
			} else {
				XMLSWebRequest req = new XMLSWebRequest();
				node.SetReturnValue(shell, req);
			}

			return XMLSReturn.Succeed;
		}

		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// setPostData (クラス)
		/// 引数
		///   0 - ポストデータ
		/// 結果
		///   なし
		/// </summary>
		public static XMLSReturn SetPostData(XMLSShell shell, XMLSNode node){
			object obj;

			// The reference is the object the method is called on; anything other than an
			// XMLSWebRequest is reported through ThrowRef, while a bad argument is reported
			// through ThrowError with its attribute index.
			if(node.TryGetRef(shell, out obj) == false) return XMLSReturn.Wait;
			if(obj is XMLSWebRequest == false){
				return shell.ThrowRef(node, WELVINIA.XMLSError.InvalidCast);
			}
			object data;
			if(node.TryGetAttribute(shell, 0, out data) == false) return XMLSReturn.Wait;
			// Only a raw byte array is accepted here; SetPostQuery is the variant that builds the
			// body from a key/value table.
			if(data is byte[] == false){
				return shell.ThrowError(node, WELVINIA.XMLSError.InvalidCast, 0);
			}
			XMLSWebRequest req;
			req = (XMLSWebRequest)obj;
			req.SetPostData((byte[])data);
			return XMLSReturn.Succeed;
		}
		
		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// setPostQuery (クラス)
		/// 引数
		///   0 - ポストクエリ
		///   1 - エンコーディング (オプション)
		/// 結果
		///   なし
		/// </summary>
		public static XMLSReturn SetPostQuery(XMLSShell shell, XMLSNode node){
			object obj;

			if(node.TryGetRef(shell, out obj) == false) return XMLSReturn.Wait;
			if(obj is XMLSWebRequest == false){
				return shell.ThrowRef(node, WELVINIA.XMLSError.InvalidCast);
			}
			object queryString;
			if(node.TryGetAttribute(shell, 0, out queryString) == false) return XMLSReturn.Wait;
			// Attribute 0 must be a Hashtable; SetPostData then turns it into an encoded key=value
			// body.
			if(queryString is Hashtable == false){
				return shell.ThrowError(node, WELVINIA.XMLSError.InvalidCast, 0);
			}
			Encoding encoding = null;
			string enc;
			// When attribute 1 is absent the encoding stays null, which makes the values
			// URL-encoded with the default and the body stored as ASCII bytes. An unknown encoding
			// name becomes an Internal error carrying the exception message.
			if(node.ContainsAttribute(1)){
				if(node.TryGetAttribute(shell, 1, out enc) == false) return XMLSReturn.Wait;
				try{ encoding = Encoding.GetEncoding(enc); }catch(Exception ex){ return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message); }
			}
			
			XMLSWebRequest req;
			req = (XMLSWebRequest)obj;
			req.SetPostData((Hashtable)queryString, encoding);
			return XMLSReturn.Succeed;
		}

		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// getCookie (クラス)
		/// 引数
		///   なし
		/// 結果
		///   クッキー
		/// </summary>
		public static XMLSReturn GetCookie(XMLSShell shell, XMLSNode node){
			object obj;

			if(node.TryGetRef(shell, out obj) == false) return XMLSReturn.Wait;
			if(obj is XMLSWebRequest == false){
				return shell.ThrowRef(node, WELVINIA.XMLSError.InvalidCast);
			}
			XMLSWebRequest req;
			req = (XMLSWebRequest)obj;
			// Returns the request's current container object itself, so later cookies the request
			// receives also show up through this value.
			node.SetReturnValue(shell, req.CookieData);
			return XMLSReturn.Succeed;
		}

		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// autoRedirect (クラス)
		/// 引数
		///   0 - 自動リダイレクト
		/// 結果
		///   なし
		/// </summary>
		public static XMLSReturn AutoRedirect(XMLSShell shell, XMLSNode node){
			object obj;

			if(node.TryGetRef(shell, out obj) == false) return XMLSReturn.Wait;
			if(obj is XMLSWebRequest == false){
				return shell.ThrowRef(node, WELVINIA.XMLSError.InvalidCast);
			}
			int allow;
			if(node.TryGetAttribute(shell, 0, out allow) == false) return XMLSReturn.Wait;
			XMLSWebRequest req;
			req = (XMLSWebRequest)obj;
			// Convert.ToBoolean maps any nonzero int to true, so 0 turns redirects off and 1 or 2
			// turn them on.
			req.AllowAutoRedirect = Convert.ToBoolean(allow);
			return XMLSReturn.Succeed;
		}

		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// setCookie (クラス)
		/// 引数
		///   0 - クッキー
		/// 結果
		///   なし
		/// </summary>
		public static XMLSReturn SetCookie(XMLSShell shell, XMLSNode node){
			object obj;

			if(node.TryGetRef(shell, out obj) == false) return XMLSReturn.Wait;
			if(obj is XMLSWebRequest == false){
				return shell.ThrowRef(node, WELVINIA.XMLSError.InvalidCast);
			}
			object cookie;
			if(node.TryGetAttribute(shell, 0, out cookie) == false) return XMLSReturn.Wait;
			if(cookie is System.Net.CookieContainer == false){
				return shell.ThrowError(node, WELVINIA.XMLSError.InvalidCast, 0);
			}
			XMLSWebRequest req;
			req = (XMLSWebRequest)obj;
			req.CookieData = (System.Net.CookieContainer)cookie;
			return XMLSReturn.Succeed;
		}

		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// getData (クラス)
		/// 引数
		///   0 - URL
		///   1 - エンコーディング
		/// 結果
		///   ポストデータ
		/// </summary>
		public static XMLSReturn GetData(XMLSShell shell, XMLSNode node){
			object obj;

			if(node.TryGetRef(shell, out obj) == false) return XMLSReturn.Wait;
			if(obj is XMLSWebRequest == false){
				return shell.ThrowRef(node, WELVINIA.XMLSError.InvalidCast);
			}
			string url;
			// The URL comes first because it is required; the optional encoding at index 1
			// controls decoding, and when it is null Get detects the charset from the response.
			if(node.TryGetAttribute(shell, 0, out url) == false) return XMLSReturn.Wait;
			Encoding encoding = null;
			if(node.ContainsAttribute(1)){
				string enc;
				if(node.TryGetAttribute(shell, 1, out enc) == false) return XMLSReturn.Wait;
				try{ encoding = Encoding.GetEncoding(enc); }catch(Exception ex){ return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message); }
			}
			try{			
				XMLSWebRequest req;
				req = (XMLSWebRequest)obj;
				// Get also records the URL on the request, so a later Post(encoding) without a URL
				// targets this same address.
				node.SetReturnValue(shell, req.Get(url, encoding));
			}catch(Exception ex){
				return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message);
			}
			return XMLSReturn.Succeed;
		}

		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// getDataEx (static メソッド)
		/// 引数
		///   0 - URL
		///   1 - エンコーディング (オプション)
		/// 結果
		///   ポストデータ
		/// </summary>
		public static XMLSReturn GetDataEx(XMLSShell shell, XMLSNode node){
			string url;
			if(node.TryGetAttribute(shell, 0, out url) == false) return XMLSReturn.Wait;
			Encoding encoding = null;
			if(node.ContainsAttribute(1)){
				string enc;
				if(node.TryGetAttribute(shell, 1, out enc) == false) return XMLSReturn.Wait;
				try{ encoding = Encoding.GetEncoding(enc); }catch(Exception ex){ return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message); }
			}
			try{			
				// GetEx runs on a separate XMLSWebRequest, so none of this interpreter's request
				// cookies or redirect setting apply to it.
				node.SetReturnValue(shell, XMLSWebRequest.GetEx(url, encoding));
			}catch(Exception ex){
				return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message);
			}
			return XMLSReturn.Succeed;
		}

		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// isAvailable (static メソッド)
		/// 引数
		///   0 - URL
		/// 結果
		///   利用可否 (1/0)
		/// </summary>
		public static XMLSReturn IsAvailable(XMLSShell shell, XMLSNode node){
			string url;
			if(node.TryGetAttribute(shell, 0, out url) == false) return XMLSReturn.Wait;
			// Convert.ToInt32 turns the boolean into 1 for available and 0 for not.
			node.SetReturnValue(shell, Convert.ToInt32(XMLSWebRequest.IsAvailable(url)));
			return XMLSReturn.Succeed;
		}
		
		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// postData (クラス)
		/// 引数
		///   0 - URL
		///   1 - エンコーディング (オプション)
		/// 結果
		///   ポストデータ
		/// </summary>
		public static XMLSReturn PostData(XMLSShell shell, XMLSNode node){
			object obj;

			if(node.TryGetRef(shell, out obj) == false) return XMLSReturn.Wait;
			if(obj is XMLSWebRequest == false){
				return shell.ThrowRef(node, WELVINIA.XMLSError.InvalidCast);
			}
			string url;
			if(node.TryGetAttribute(shell, 0, out url) == false) return XMLSReturn.Wait;
			Encoding encoding = null;
			if(node.ContainsAttribute(1)){
				string enc;
				if(node.TryGetAttribute(shell, 1, out enc) == false) return XMLSReturn.Wait;
				try{ encoding = Encoding.GetEncoding(enc); }catch(Exception ex){ return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message); }
			}
			try{			
				XMLSWebRequest req;
				req = (XMLSWebRequest)obj;
				// The body must already have been set with setPostData or setPostQuery, because
				// Post sends the stored post bytes.
				node.SetReturnValue(shell, req.Post(url, encoding));
			}catch(Exception ex){
				return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message);
			}
			return XMLSReturn.Succeed;
		}

		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// post (クラス)
		/// 引数
		///   0 - エンコーディング (オプション)
		/// 結果
		///   ポストデータ
		/// </summary>
		public static XMLSReturn Post(XMLSShell shell, XMLSNode node){
			object obj;

			if(node.TryGetRef(shell, out obj) == false) return XMLSReturn.Wait;
			if(obj is XMLSWebRequest == false){
				return shell.ThrowRef(node, WELVINIA.XMLSError.InvalidCast);
			}
			Encoding encoding = null;
			// Here the encoding is attribute 0 because this form takes no URL; the request posts
			// to the URL it last used.
			if(node.ContainsAttribute(0)){
				string enc;
				if(node.TryGetAttribute(shell, 0, out enc) == false) return XMLSReturn.Wait;
				try{ encoding = Encoding.GetEncoding(enc); }catch(Exception ex){ return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message); }
			}
			try{			
				XMLSWebRequest req;
				req = (XMLSWebRequest)obj;
				// Uses the URL stored by the previous Get or Post on this request object.
				node.SetReturnValue(shell, req.Post(encoding));
			}catch(Exception ex){
				return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message);
			}
			return XMLSReturn.Succeed;
		}

		/// <summary>
		/// シグネチャ(オーバーロードなし)
		/// download (static メソッド)
		/// 引数
		///   0 - URL
		///   1 - 出力ファイル名
		///   2 - 進捗画面URL(オプション)
		/// 結果
		/// 
		/// </summary>
		public static XMLSReturn Download(XMLSShell shell, XMLSNode node){
			string url;
			if(node.TryGetAttribute(shell, 0, out url) == false) return XMLSReturn.Wait;
			string path;
			if(node.TryGetAttribute(shell, 1, out path) == false) return XMLSReturn.Wait;
			string progress = null;
			if(node.ContainsAttribute(2)){
				if(node.TryGetAttribute(shell, 2, out progress) == false) return XMLSReturn.Wait;
				progress = shell.Environ.GetAbsoluteWebPath(progress);
				progress = progress + "&address=" + System.Web.HttpUtility.UrlEncode(url);
				progress = progress + "&file=" + System.Web.HttpUtility.UrlEncode(shell.Environ.GetAbsoluteFilePath(path));
			}
			try{
				// Returns once the download has started; the file is written in the background,
				// and completion is reported through DownloadFileCompleted.
				XMLSWebRequest.Download(url, shell.Environ.GetAbsoluteFilePath(path), progress);
			}catch(Exception ex){
				return shell.ThrowError(node, WELVINIA.XMLSError.Internal, ex.Message);
			}
			return XMLSReturn.Succeed;
		}


	}

	public class XMLSWebRequest{
		/// <summary>
		/// Shared by all instances and by the download event handlers, it maps each download
		/// address to its WebClientEx. The synchronized wrapper makes single operations
		/// thread-safe, and a lock still guards the remove and clear paths that span several steps.
		/// </summary>
		static Hashtable DownloadList = Hashtable.Synchronized(new Hashtable());

		private System.Net.CookieContainer cookieContainer;
    	private byte[] postData;
		/// <summary>
		/// Redirects are followed by default until autoRedirect sets this flag otherwise.
		/// </summary>
		private bool _allowAutoRedirect = true;
		/// <summary>
		/// Set by every Get and Post call, this lets the overloads that take no URL reuse the last
		/// address.
		/// </summary>
		private string _url;

		public XMLSWebRequest(){
			cookieContainer = new System.Net.CookieContainer();
		}

		public XMLSWebRequest(System.Net.CookieContainer cookie){
			cookieContainer = cookie;
		}

		public System.Net.CookieContainer CookieData{
			get{
				return cookieContainer;
			}
			set{
				cookieContainer = value;
			}
		}

		public string Url{
			get{
				return _url;
			}
			set{
				_url = value;
			}
		}

		public bool AllowAutoRedirect{
			get{
				return _allowAutoRedirect;
			}
			set{
				_allowAutoRedirect = value;
			}
		}

		/// <summary>
		/// Carries the address, target file and progress page along with the client, so the static
		/// event handlers can find them through sender.
		/// </summary>
		public class WebClientEx : System.Net.WebClient{
			public string Address{get;set;}
			public string FileName{get;set;}
			public string Progress{get;set;}
		}
		/// <summary>
		/// After CancelAsync the completion handler still runs with Cancelled set, and its own
		/// Remove finds nothing to do because the entry is already gone here.
		/// </summary>
		public static void StopDownload(string address){
			lock(DownloadList){
				if(DownloadList.ContainsKey(address)){
					WebClientEx wc = DownloadList[address] as WebClientEx;
					wc.CancelAsync();
					DownloadList.Remove(address);
				}
			}
		}
		/// <summary>
		/// Cancels every tracked client and then empties the table while holding the lock, so no
		/// new entry is lost between the loop and Clear.
		/// </summary>
		public static void StopAllDownload(){
			lock(DownloadList){
				foreach(DictionaryEntry item in DownloadList){
					WebClientEx wc = item.Value as WebClientEx;
					wc.CancelAsync();
				}
				DownloadList.Clear();
			}
		}
		public static int GetDownloadCount(){
			return DownloadList.Count;
		}

		/// <summary>
		/// Downloads are keyed by address, so a second call for an address already in progress
		/// starts nothing new, but it still sends AddTask.
		/// </summary>
		public static void Download(string address, string fileName, string statusProgress){
			if(!DownloadList.ContainsKey(address)) {
				WebClientEx wc = new WebClientEx();
				wc.Address = address;
				wc.FileName = fileName;
				wc.Progress = statusProgress;
				wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadFileCompleted);
				wc.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(DownloadProgressChanged);
				System.Uri url = new System.Uri(address);

				// The client is added to the table only after the download has started, and it is
				// removed again when DownloadFileCompleted fires.
				wc.DownloadFileAsync(url, fileName);
				DownloadList.Add(address, wc);
			}

			if((XMLSGlobal.AppCommand != null)){
				XMLSGlobal.AppCommand.Invoke((int)XMLSCoreCommand.AddTask, (int)XMLSTagWindowCommand.DownloadIcon, address, "");
			}
			
		}

		/// <summary>
		/// Converts byte counts into megabytes and a percentage for the task display. For example,
		/// 1572864 of 3145728 bytes formats as " 1.5Mb/   3Mb   50%", since each value uses G2 and
		/// is padded to width 4.
		/// </summary>
		private static void DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e) {
			if((XMLSGlobal.AppCommand != null)){
				double bytesIn = double.Parse(e.BytesReceived.ToString()) / 1024 / 1024;
				double totalBytes = double.Parse(e.TotalBytesToReceive.ToString()) / 1024 / 1024;
				double percentage = double.Parse(e.BytesReceived.ToString()) / e.TotalBytesToReceive * 100;
				string msg = string.Format("{0,4:G2}Mb/{1,4:G2}Mb {2,4:G2}%", bytesIn, totalBytes, percentage);
	            XMLSGlobal.AppCommand.Invoke((int)XMLSCoreCommand.UpdateTask, 
	            	((WebClientEx)sender).Address, msg);
			}
        }
		private static void DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e){
			lock(DownloadList){
				// The entry is removed first, so a new Download for the same address can start
				// even while the completion handling below is still running.
				DownloadList.Remove(((WebClientEx)sender).Address);
			}
			// Only downloads started with a progress page queue a follow-up task, which receives
			// completed=0 when cancelled and completed=1 otherwise.
			if(((WebClientEx)sender).Progress != null){
	        	string xmlPath;
	        	if(e.Cancelled){
					xmlPath = ((WebClientEx)sender).Progress + "&completed=0";
		        } else {
					xmlPath = ((WebClientEx)sender).Progress + "&completed=1";
		        }
		        XMLSTask.Add("task", xmlPath);
		     }
			if((XMLSGlobal.AppCommand != null)){
				XMLSGlobal.AppCommand.Invoke((int)XMLSCoreCommand.RemoveTask, 
					((WebClientEx)sender).Address);
			}
		}
		public delegate string delegateGet(string url, Encoding encoding);

		/// <summary>
		/// Runs the fetch on a thread-pool thread through BeginInvoke, and keeps the UI message
		/// loop alive with DoEvents until it finishes. EndInvoke then returns the string or
		/// rethrows any exception from the worker.
		/// </summary>
		public static string GetEx(string url, Encoding encoding){
			delegateGet e = new delegateGet(IAsyncGet);
			IAsyncResult ar = e.BeginInvoke(url, encoding, null, null);
			while(ar.IsCompleted == false) {
				Application.DoEvents();
			}
			return e.EndInvoke(ar);
		}

		/// <summary>
		/// Each call builds a fresh request with its own new cookie container.
		/// </summary>
		private static string IAsyncGet(string url, Encoding encoding){
			XMLSWebRequest req = new XMLSWebRequest();
			return req.Get(url, encoding);
		}

		public string Get(Encoding encoding){
			return Get(_url, encoding);
		}

		/// <summary>
		/// Stores the last charset name passed to Report.
		/// </summary>
		public class CharsetListener : Mozilla.NUniversalCharDet.ICharsetListener {
            public string Charset;

            public void Report(string charset) {
                Charset = charset;
            }
        }


		public string Get(string url){
			return Get(url, null);
		}

		/// <summary>
		/// Sets _url before the request, so the stored URL changes even when the call fails.
		/// AddTask is sent beforehand and RemoveTask in finally, so the task display is cleared on
		/// both success and exception.
		/// </summary>
		public string Get(string url, Encoding encoding){
			_url = url;
			if((XMLSGlobal.AppCommand != null)){
				XMLSGlobal.AppCommand.Invoke((int)XMLSCoreCommand.AddTask, (int)XMLSTagWindowCommand.DownloadIcon, url, "");
			}
			try{
				System.Net.HttpWebRequest req = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
				req.Method = "GET";
				req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0;  Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727;  .NET CLR 3.0.04506.30;  .NET CLR 3.5.21022)";
				req.Accept = "image/gif, image/x-xbitmap,  image/jpeg, image/pjpeg, application/x-shockwave-flash,  application/vnd.ms-excel, application/vnd.ms-powerpoint,  application/msword, application/xaml+xml,   application/vnd.ms-xpsdocument,  application/x-ms-xbap, application/x-ms-application, */*";
				// Sharing the container means cookies set by this response are sent by later Get
				// and Post calls on the same object.
				req.CookieContainer = cookieContainer;
				req.KeepAlive = false;
				req.AllowAutoRedirect = _allowAutoRedirect;
			
				System.Net.HttpWebResponse res = req.GetResponse() as System.Net.HttpWebResponse;
				using(System.IO.Stream mystream = res.GetResponseStream())
				if(encoding != null){
					System.IO.StreamReader sr = new System.IO.StreamReader(mystream, encoding);
					return sr.ReadToEnd();
				} else {
					return XMLSWebRequest.GetString(mystream);
				}
			}catch{
				throw;
			}finally{
				if((XMLSGlobal.AppCommand != null)){
					XMLSGlobal.AppCommand.Invoke((int)XMLSCoreCommand.RemoveTask, url);
				}
			}
		}

		public string Post(string url){
			return Post(url, null);
		}

		public string Post(Encoding encoding){
			return Post(_url, encoding);
		}
		
		/// <summary>
		/// The body length and bytes come from the stored post data, so SetPostData must be called
		/// first. Cookies and the redirect flag are shared with Get in the same way.
		/// </summary>
		public string Post(string url, Encoding encoding){
			_url = url;
			try {
				System.Net.HttpWebRequest req = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
				req.AllowAutoRedirect = _allowAutoRedirect;
				req.Method = "POST";
				req.KeepAlive = false;
				req.ContentType = "application/x-www-form-urlencoded";
				req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0;  Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727;  .NET CLR 3.0.04506.30;  .NET CLR 3.5.21022)";
				req.Accept = "image/gif, image/x-xbitmap,  image/jpeg, image/pjpeg, application/x-shockwave-flash,  application/vnd.ms-excel, application/vnd.ms-powerpoint,  application/msword, application/xaml+xml,   application/vnd.ms-xpsdocument,  application/x-ms-xbap, application/x-ms-application, */*";
				req.CookieContainer = cookieContainer;

				req.ContentLength = postData.Length;
				System.IO.Stream reqStream = req.GetRequestStream();
				reqStream.Write(postData, 0, postData.Length);
				reqStream.Close();

				System.Net.HttpWebResponse res = req.GetResponse() as System.Net.HttpWebResponse;
				using(System.IO.Stream mystream = res.GetResponseStream())
				if(encoding != null){
					System.IO.StreamReader sr = new System.IO.StreamReader(mystream, encoding);
					return sr.ReadToEnd();
				} else {
					return XMLSWebRequest.GetString(mystream);
				}
			}catch{
				throw;
			}finally{
				if((XMLSGlobal.AppCommand != null)){
					XMLSGlobal.AppCommand.Invoke((int)XMLSCoreCommand.RemoveTask, url);
				}
			}
		}

		/// <summary>
		/// Stores the caller's array as is; Post reads it at send time.
		/// </summary>
		public void SetPostData(byte[] post){
			postData = post;
		}

		/// <summary>
		/// Builds an application/x-www-form-urlencoded body in which values are URL-encoded and
		/// keys are inserted unchanged. For example, a=x y, b=1 gives "a=x+y&amp;b=1".
		/// </summary>
		public void SetPostData(NameValueCollection queryString, Encoding encoding){
			StringBuilder sb = new StringBuilder();
			foreach (string key in queryString.AllKeys){
				if(encoding != null){
					sb.AppendFormat("{0}={1}&", key, System.Web.HttpUtility.UrlEncode(queryString[key], encoding));
				} else {
					sb.AppendFormat("{0}={1}&", key, System.Web.HttpUtility.UrlEncode(queryString[key]));
				}
			}
		    // Drops the final '&' that the loop appends after the last pair.
		    sb.Length = sb.Length - 1;
			if(encoding != null){
		    	postData = encoding.GetBytes(sb.ToString());
	    	}else{
		    	postData = System.Text.Encoding.ASCII.GetBytes(sb.ToString());
			}
		}

		/// <summary>
		/// Works like the NameValueCollection form, but each value passes through Convert.ToString
		/// first. Pair order follows Hashtable enumeration, which may not match insertion order.
		/// </summary>
		public void SetPostData(Hashtable queryString, Encoding encoding){
			StringBuilder sb = new StringBuilder();
			foreach (DictionaryEntry item in queryString){
				if(encoding != null){
					sb.AppendFormat("{0}={1}&", item.Key, System.Web.HttpUtility.UrlEncode(Convert.ToString(item.Value), encoding));
				} else {
					sb.AppendFormat("{0}={1}&", item.Key, System.Web.HttpUtility.UrlEncode(Convert.ToString(item.Value)));
				}
			}
		    sb.Length = sb.Length - 1;
			// The body bytes use the same encoding as the URL escaping; without one they are
			// ASCII, which is enough for percent-escaped values.
			if(encoding != null){
		    	postData = encoding.GetBytes(sb.ToString());
	    	}else{
		    	postData = System.Text.Encoding.ASCII.GetBytes(sb.ToString());
			}
		}

		/// <summary>
		/// Reads the whole stream into memory in 512-byte chunks and then picks a decoding in three
		/// steps: a charset= declaration found in a UTF-8 view of the text, then the universal
		/// detector, and finally the UTF-8 text itself. An empty stream returns null.
		/// </summary>
		public static string GetString(System.IO.Stream mystream){
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			// 読み込んだバイト数
			int bytesSize = 0;
			// バッファ
			byte[] buffer = new byte[512];
			while((bytesSize = mystream.Read(buffer, 0, 512)) > 0){
				ms.Write(buffer, 0, bytesSize);
			}

			//取得したデータをStringに変換する
			if(ms.Length > 0){
				ms.Seek(0, System.IO.SeekOrigin.Begin);
				byte[] bResult = new byte[ms.Length];
				ms.Read(bResult, 0, bResult.Length);
				ms.Seek(0, System.IO.SeekOrigin.Begin);
				// 結果
                string tmpResult = System.Text.Encoding.UTF8.GetString(bResult);
	    
                // 文字エンコーディング
                System.Text.Encoding htmlEncoding = GetEncoding(tmpResult);
                // A declared charset other than UTF-8 re-decodes the original bytes. For example,
                // text containing charset=Shift_JIS is decoded as Shift_JIS.
                if (htmlEncoding != null && htmlEncoding != System.Text.Encoding.UTF8) {
                    // 指定したエンコーディングに変換できるのであれば
                    return htmlEncoding.GetString(bResult);
                }
                // 文字列解析開始
                byte[] buf = new byte[4096];
                // The stream was rewound just above, so the detector reads the buffered bytes from
                // the start.
                CharsetListener listener = new CharsetListener();
                // ICharsetListenerはエンコードの種類があっていた場合、イベントを発生させる
                Mozilla.NUniversalCharDet.UniversalDetector determinator = new Mozilla.NUniversalCharDet.UniversalDetector(null);
                // Feeding stops once the detector reports it is done or the memory stream is
                // exhausted.
                while (ms.Read(buf, 0, buf.Length) > 0 && !determinator.IsDone()) {
                    determinator.HandleData(buf, 0, buf.Length);
                }
                determinator.DataEnd();
                // When the detector names a charset, the bytes are decoded with it; otherwise the
                // earlier UTF-8 text is returned.
                if (determinator.GetDetectedCharset() != null) {
                    return System.Text.Encoding.GetEncoding(determinator.GetDetectedCharset()).GetString(bResult);
                } else {
    				return tmpResult;
                }
            }
		    return null;
		}

		/// <summary>
		/// Sends a HEAD request with a 1000 ms timeout, and only a 200 status counts as available.
		/// Any exception, including the WebException raised for a 404 or a timeout, is caught and
		/// returns false.
		/// </summary>
		public static bool IsAvailable(string webResourceAddress){
			try{
				System.Net.HttpWebRequest webReq = (System.Net.HttpWebRequest)System.Net.WebRequest.CreateDefault
                                       (new System.Uri(webResourceAddress));
 				webReq.Method = "HEAD";
 				webReq.Timeout = 1000;
 				using(System.Net.HttpWebResponse res = (System.Net.HttpWebResponse)webReq.GetResponse())
 				return (res.StatusCode == System.Net.HttpStatusCode.OK);
			}catch{
				return false;
			}
		}
		
        /// <summary>
        /// Scans the text for a charset= token, case-insensitively, and maps it to an Encoding. For
        /// example, "content=\"text/html; charset=EUC-JP\"" yields EUC-JP. A name that
        /// Encoding.GetEncoding does not recognize raises ArgumentException, which is caught and
        /// returned as null.
        /// </summary>
        private static Encoding GetEncoding(string html) {
            string charsetMatcher = @"(?i)\bcharset=(?<charset>[-a-zA-Z_0-9]+)";
            string charset = System.Text.RegularExpressions.Regex.Match(html, charsetMatcher).Groups["charset"].Value;
            try {
                return System.Text.Encoding.GetEncoding(charset);
            } catch (System.ArgumentException) {
                return null;
            }
        }

	}

}
