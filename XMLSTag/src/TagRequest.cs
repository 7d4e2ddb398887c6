/*
 * Exposes an XMLSWebRequest to the XMLS script shell as a tag with named methods. GetMethodCode
 * turns a method name into a numeric code, GetParameters lists the attribute names for that code
 * in positional order, and Parse sends the code to a handler in XMLSTagRequestMethod. Handlers
 * read the node's reference and attributes through the shell, check their types, call
 * XMLSWebRequest, and store any result with SetReturnValue. A failed attribute read returns
 * Failed, while type mismatches and caught exceptions go through ThrowRef or ThrowError. Instance
 * methods need a request object that New has already created.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;

using WELVINIA;
using XMLSCore;
using System.Data.SqlClient;

namespace XMLSTag
{
	/// <summary>
	/// Handlers shared by every method of the tag; each takes the running shell and the calling
	/// node and returns the status Parse passes back.
	/// </summary>
	internal class XMLSTagRequestMethod{
		/// <summary>
		/// Creates a request, sharing a caller-supplied CookieContainer when attribute 0 is
		/// present, so several requests can carry the same cookies; without it the parameterless
		/// constructor is used.
		/// </summary>
		public static XMLSReturn New(XMLSShell shell,XMLSNode node){
			if(node.ContainsAttribute(0)){
				object arg;
				if(!node.TryGetAttribute(shell,0,out arg))return XMLSReturn.Failed;
				// Any value that is not a CookieContainer is rejected as a type mismatch on
				// attribute 0, rather than being ignored or replaced.
				if(!(arg is CookieContainer))return shell.ThrowError(
					node,XMLSError.TypeMissmatch,0);
				
				XMLSWebRequest webReq = new XMLSWebRequest((CookieContainer)arg);
				node.SetReturnValue(shell,webReq);
			}
			else{
				XMLSWebRequest webReq = new XMLSWebRequest();
				node.SetReturnValue(shell,webReq);
			}
			return XMLSReturn.Normal;
		}
		/// <summary>
		/// Sets the request body from raw bytes; unlike SetPostQuery, no encoding attribute is read
		/// because the bytes are passed on as given.
		/// </summary>
		public static XMLSReturn SetPostData(XMLSShell shell,XMLSNode node){
			object objref;
			if(!node.TryGetRef(shell,out objref))return XMLSReturn.Failed;
			if(!(objref is XMLSWebRequest))return shell.ThrowRef(node,XMLSError.TypeMissmatch);
			object arg;
			if(!node.TryGetAttribute(shell,0,out arg))return XMLSReturn.Failed;
			if(!(arg is byte[]))return shell.ThrowError(node,
				XMLSError.TypeMissmatch,0);
			
			XMLSWebRequest request = (XMLSWebRequest)objref;
			request.SetPostData((byte[])arg);
			return XMLSReturn.Normal;
		}
		/// <summary>
		/// Sets the request body from a Hashtable of query values, with an optional encoding name
		/// in attribute 1.
		/// </summary>
		public static XMLSReturn SetPostQuery(XMLSShell shell,XMLSNode node){
			object objref;
			if(!node.TryGetRef(shell,out objref))return XMLSReturn.Failed;
			if(!(objref is XMLSWebRequest))return shell.ThrowRef(node,XMLSError.TypeMissmatch);
			object arg;
			if(!node.TryGetAttribute(shell,0,out arg))return XMLSReturn.Failed;
			if(!(arg is Hashtable))return shell.ThrowError(node,
				XMLSError.TypeMissmatch,0);
			
			// Stays null when attribute 1 is absent; the null is passed to SetPostData unchanged.
			Encoding encoding = null;
			if(node.ContainsAttribute(1)){
				string arg1;
				if(!node.TryGetAttribute(shell,1,out arg1))return XMLSReturn.Failed;
				// Encoding.GetEncoding throws for an unknown name; the exception message is
				// reported as a RuntimeError instead of letting it escape the shell.
				try{encoding = System.Text.Encoding.GetEncoding(arg1);}
				catch(Exception ex){return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);}
			}
			
			XMLSWebRequest request = (XMLSWebRequest)objref;
			request.SetPostData((Hashtable)arg,encoding);
			return XMLSReturn.Normal;
		}
		/// <summary>
		/// Returns the request's current CookieContainer so a script can hand it to New or
		/// setCookie on another request.
		/// </summary>
		public static XMLSReturn GetCookie(XMLSShell shell,XMLSNode node){
			object objref;
			if(!node.TryGetRef(shell,out objref))return XMLSReturn.Failed;
			if(!(objref is XMLSWebRequest))return shell.ThrowRef(node,XMLSError.TypeMissmatch);
			
			XMLSWebRequest webReq =  (XMLSWebRequest)objref;
			node.SetReturnValue(shell,webReq.CookieData);
			return XMLSReturn.Normal;	
		}
		public static XMLSReturn AutoRedirect(XMLSShell shell,XMLSNode node){
			object objref;
			if(!node.TryGetRef(shell,out objref))return XMLSReturn.Failed;
			if(!(objref is XMLSWebRequest))return shell.ThrowRef(node,XMLSError.TypeMissmatch);
			
			int redirectFlag;
			if(!node.TryGetAttribute(shell,0,out redirectFlag))return XMLSReturn.Failed;
			XMLSWebRequest webReq =  (XMLSWebRequest)objref;
			// Convert.ToBoolean on an int is true for any nonzero value, so 0 turns redirects off
			// while 1 or 2 both turn them on.
			webReq.AllowAutoRedirect = Convert.ToBoolean(redirectFlag);
			return XMLSReturn.Normal;	
		}
		/// <summary>
		/// Replaces the request's cookie store; the container is assigned, so later changes to it
		/// are seen by both holders.
		/// </summary>
		public static XMLSReturn SetCookie(XMLSShell shell,XMLSNode node){
			object objref;
			if(!node.TryGetRef(shell,out objref))return XMLSReturn.Failed;
			if(!(objref is XMLSWebRequest))return shell.ThrowRef(node,XMLSError.TypeMissmatch);
			
			object arg;
			if(!node.TryGetAttribute(shell,0,out arg))return XMLSReturn.Failed;
			if(!(arg is CookieContainer))return shell.ThrowError(
				node,XMLSError.TypeMissmatch,0);
			
			XMLSWebRequest webReq =  (XMLSWebRequest)objref;
			webReq.CookieData = (CookieContainer)arg;
			return XMLSReturn.Normal;	
		}
		/// <summary>
		/// Fetches a URL with the existing request object so its cookies and settings apply; the
		/// URL is attribute 0 and an optional encoding name is attribute 1.
		/// </summary>
		public static XMLSReturn GetData(XMLSShell shell,XMLSNode node){
			object objref;
			if(!node.TryGetRef(shell,out objref))return XMLSReturn.Failed;
			if(!(objref is XMLSWebRequest))return shell.ThrowRef(node,XMLSError.TypeMissmatch);
			
			string uri;
			if(!node.TryGetAttribute(shell,0,out uri))return XMLSReturn.Failed;
			Encoding encoding = null;
			if(node.ContainsAttribute(1)){
				string encStr;
				if(!node.TryGetAttribute(shell,1,out encStr))return XMLSReturn.Failed;
				try{encoding = System.Text.Encoding.GetEncoding(encStr);}
				catch(Exception ex){return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);}
			}
			
			// Network errors thrown by Get are caught and turned into a RuntimeError, so a failed
			// fetch leaves no return value set.
			try{
				XMLSWebRequest request =  (XMLSWebRequest)objref;
				node.SetReturnValue(shell,request.Get(uri,encoding));
			}
			catch(Exception ex){
				return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);
			}
			return XMLSReturn.Normal;	
		}
		/// <summary>
		/// Same as GetData but needs no request reference, because it calls the static GetEx; no
		/// cookies or post data from a request object are involved.
		/// </summary>
		public static XMLSReturn GetDataEx(XMLSShell shell,XMLSNode node){
			string uri;
			if(!node.TryGetAttribute(shell,0,out uri))return XMLSReturn.Failed;
			Encoding encoding = null;
			if(node.ContainsAttribute(1)){
				string encStr;
				if(!node.TryGetAttribute(shell,1,out encStr))return XMLSReturn.Failed;
				try{encoding = System.Text.Encoding.GetEncoding(encStr);}
				catch(Exception ex){return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);}
			}
			
			try{
				node.SetReturnValue(shell,XMLSWebRequest.GetEx(uri,encoding));
			}
			catch(Exception ex){
				return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);
			}
			return XMLSReturn.Normal;
		}

		/// <summary>
		/// The result of XMLSWebRequest.IsAvailable is converted to an int before being returned to
		/// the script.
		/// </summary>
		public static XMLSReturn IsAvailable(XMLSShell shell,XMLSNode node){
			string uri;
			if(!node.TryGetAttribute(shell,0,out uri))return XMLSReturn.Failed;
			node.SetReturnValue(shell,Convert.ToInt32(XMLSWebRequest.IsAvailable(uri)));

			return XMLSReturn.Normal;
		}

		/// <summary>
		/// Posts the body set earlier by setPostQuery or setPostData to the URL in attribute 0;
		/// attribute 1 is an optional encoding.
		/// </summary>
		public static XMLSReturn PostData(XMLSShell shell,XMLSNode node){
			object objref;
			if(!node.TryGetRef(shell,out objref))return XMLSReturn.Failed;
			if(!(objref is XMLSWebRequest))return shell.ThrowRef(node,XMLSError.TypeMissmatch);

			string uri;
			if(!node.TryGetAttribute(shell,0,out uri))return XMLSReturn.Failed;
			Encoding encoding = null;
			if(node.ContainsAttribute(1)){
				string encStr;
				if(!node.TryGetAttribute(shell,1,out encStr))return XMLSReturn.Failed;
				try{encoding = System.Text.Encoding.GetEncoding(encStr);}
				catch(Exception ex){return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);}
			}
			
			try{
				XMLSWebRequest request =  (XMLSWebRequest)objref;
				node.SetReturnValue(shell,request.Post(uri,encoding));
			}
			catch(Exception ex){
				return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);
			}
			return XMLSReturn.Normal;		
		}
		/// <summary>
		/// Posts without a URL argument, so the encoding name moves to attribute 0 here, matching
		/// GetParameters code 9.
		/// </summary>
		public static XMLSReturn Post(XMLSShell shell,XMLSNode node){
			object objref;
			if(!node.TryGetRef(shell,out objref))return XMLSReturn.Failed;
			if(!(objref is XMLSWebRequest))return shell.ThrowRef(node,XMLSError.TypeMissmatch);

			Encoding encoding = null;
			if(node.ContainsAttribute(0)){
				string encStr;
				if(!node.TryGetAttribute(shell,0,out encStr))return XMLSReturn.Failed;
				try{encoding = System.Text.Encoding.GetEncoding(encStr);}
				catch(Exception ex){return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);}
			}
			
			try{
				XMLSWebRequest request =  (XMLSWebRequest)objref;
				node.SetReturnValue(shell,request.Post(encoding));
			}
			catch(Exception ex){
				return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);
			}
			return XMLSReturn.Normal;		
		}
		/// <summary>
		/// Static download needing no request reference; the file name is first made absolute
		/// through the shell environment, so relative names do not depend on the process working
		/// directory.
		/// </summary>
		public static XMLSReturn Download(XMLSShell shell,XMLSNode node){
			string uri;
			if(!node.TryGetAttribute(shell,0,out uri))return XMLSReturn.Failed;
			string file;
			if(!node.TryGetAttribute(shell,1,out file))return XMLSReturn.Failed;
			try{
				XMLSWebRequest.Download(uri,shell.Environ.GetAbsoluteFilePath(file));
			}
			catch(Exception ex){
				return shell.ThrowError(node,XMLSError.RuntimeError,ex.Message);
			}
			return XMLSReturn.Normal;
		}
	}
	/// <summary>
	/// Maps method names to codes and codes to handlers and parameter lists; the three switches
	/// must agree for a method to work.
	/// </summary>
	internal class XMLSTagRequest{
		/// <summary>
		/// Unknown codes fall through to Normal and do nothing, so a bad code gives no error here.
		/// </summary>
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node){
			switch(node.MethodCode){
				case 0:
					return XMLSTagRequestMethod.New(shell,node);
				case 1:
					return XMLSTagRequestMethod.SetPostQuery(shell,node);
				case 2:
					return XMLSTagRequestMethod.SetPostData(shell,node);
				case 3:
					return XMLSTagRequestMethod.GetData(shell,node);
				case 4:
					return XMLSTagRequestMethod.PostData(shell,node);
				case 5:
					return XMLSTagRequestMethod.Download(shell,node);
				case 6:
					return XMLSTagRequestMethod.GetDataEx(shell,node);
				case 7:
					return XMLSTagRequestMethod.GetCookie(shell,node);
				case 8:
					return XMLSTagRequestMethod.SetCookie(shell,node);
				case 9:
					return XMLSTagRequestMethod.Post(shell,node);
				case 10:
					return XMLSTagRequestMethod.AutoRedirect(shell,node);
				case 11:
					return XMLSTagRequestMethod.IsAvailable(shell,node);
				default:
					return XMLSReturn.Normal;
			}
		}
		/// <summary>
		/// Returns a two-element array whose first element is the code Parse switches on; names not
		/// listed give null.
		/// </summary>
		public static int[] GetMethodCode(string name){
			switch(name){
				case "":
					return new int[]{0,390};
				case "setPostQuery":
					return new int[]{1,-1};
				case "setPostData":
					return new int[]{2,-1};
				case "getData":
					return new int[]{3,270};
				case "postData":
					return new int[]{4,270};
				case "download":
					return new int[]{5,-1};
				case "getDataEx":
					return new int[]{6,270};
				case "getCookie":
					return new int[]{7,260};
				case "setCookie":
					return new int[]{8,-1};
				case "post":
					return new int[]{9,-1};
				case "autoRedirect":
					return new int[]{10,-1};
				case "isAvailable":
					return new int[]{11,-1};
				default:
					return null;
			}
		}
		/// <summary>
		/// Parameter names are in attribute index order, so position 0 is what handlers read as
		/// attribute 0; code 7 takes none and returns null.
		/// </summary>
		public static string[] GetParameters(int methodCode){
			switch(methodCode){
				case 0:
					return new string[]{"cookie"};
				case 1:
					return new string[]{"query","encoding"};
				case 2:
					return new string[]{"value"};
				case 3:
					return new string[]{"url","encoding"};
				case 4:
					return new string[]{"url","encoding"};
				case 5:
					return new string[]{"url","file"};
				case 6:
					return new string[]{"url","encoding"};
				case 7:
					return null;
				case 8:
					return new string[]{"cookie"};
				case 9:
					return new string[]{"encoding"};
				case 10:
					return new string[]{"allow"};
				case 11:
					return new string[]{"url"};
				default:
					return null;
			}
		}
	}
}
