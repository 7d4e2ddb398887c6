/*
 * Holds the per-request state of one script page: its root and file paths, query string,
 * variables, registered functions, output buffer and error flag. Load picks LoadCode or LoadHtml
 * by extension. Each takes a parsed node tree from the application-wide HttpRuntime cache or
 * builds one, then registers the page's functions in Method for this environment. The path helpers
 * resolve references against PATH, FILE and SELF. ThrowError and ThrowWarn set Error and rewrite
 * Buffer, walking a node's Parent chain for source excerpts, while the static log helpers insert
 * rows into an xmlsLog table through the "log" connection.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Data;

using System.Web;
using System.Web.Caching;

using WELVINIA;
using XMLSDb;

namespace XMLSCore
{
	public class XMLSEnviron
	{
        /// <summary>
        /// Page variables by name; SetContentVar and SetContentObject overwrite an existing entry,
        /// and Clear empties it.
        /// </summary>
        public Dictionary<string, XMLSVar> Content = new Dictionary<string, XMLSVar>(10);
		/// <summary>
		/// Clear calls Clear on this collection, so it must be set first; the parameterless
		/// constructor leaves it null.
		/// </summary>
		public NameValueCollection QueryString;

		/// <summary>
		/// FILE is relative to PATH, and SELF is derived from FILE by GetSelfPath; the path helpers
		/// join relative references to SELF.
		/// </summary>
		public string ROOT;
		public string SELF;
		public string FILE;
		/// <summary>
		/// Built as XMLSGlobal.Directory + root + "/". LoadCode and the error readers pass PATH +
		/// file to new Uri, so it must form an absolute URI.
		/// </summary>
		public string PATH;

        /// <summary>
        /// Created on the first request for the default connection and then reused for the lifetime
        /// of this environment.
        /// </summary>
        private XMLSIDb _DefaultDb = null;

         public XMLSIDb GetDb(string connectionName)
		{
            // An empty name and "default" share the cached instance, while any other name asks the
            // factory again on each call. If the factory returns null, the field stays null and
            // the next call tries again.
            if (connectionName == string.Empty || connectionName == "default") {
                if (this._DefaultDb != null) {
                    return this._DefaultDb;
                }

                this._DefaultDb = XMLSDbFactory.GetDb(this.ROOT, "default");
                return this._DefaultDb;
            }
            return XMLSDbFactory.GetDb(this.ROOT, connectionName);
		}

        /// <summary>
        /// Selects how errors are written: Static appends plain text to Buffer, and other modes
        /// build formatted pages.
        /// </summary>
        public XMLSMode Mode;

        /// <summary>
        /// Functions of the loaded page keyed by ref name. Entries are added with Add, so
        /// registering an existing key such as a second "main" throws ArgumentException.
        /// </summary>
        public Dictionary<string, XMLSFunction> Method = new Dictionary<string, XMLSFunction>();
        public Dictionary<string, XMLSNode> TempNode = new Dictionary<string, XMLSNode>();

        /// <summary>
        /// 生成html内容
        /// </summary>
        public StringBuilder Buffer = new StringBuilder(1000);

        /// <summary>
        /// 执行状态
        /// </summary>
        public bool Error;

		/// <summary>
		/// 环境
		/// </summary>
        public XMLSEnviron(string root, string file, NameValueCollection query, XMLSMode mode)
        {
            // PATH must end in "/" because FILE and other relative paths are appended to it
            // directly.
            this.PATH = XMLSGlobal.Directory + root + "/";
            this.ROOT = root;
            this.SELF = XMLSHelper.GetSelfPath(string.Empty, file);
            this.FILE = file;
            this.QueryString = query;
            this.Mode = mode;
		}

        /// <summary>
        /// Same setup as the root/file constructor, taking root, file and query from an XMLSUrl.
        /// </summary>
        public XMLSEnviron(XMLSUrl xmlsUrl, XMLSMode mode)
        {
            this.PATH = XMLSGlobal.Directory + xmlsUrl.Root + "/";
            this.ROOT = xmlsUrl.Root;
            this.SELF = XMLSHelper.GetSelfPath(string.Empty, xmlsUrl.File);
            this.FILE = xmlsUrl.File;
            this.QueryString = xmlsUrl.Query;
            this.Mode = mode;
        }

        /// <summary>
        /// Leaves every path, QueryString and Mode unset; they must be assigned before Load, the
        /// path helpers or Clear are used.
        /// </summary>
        public XMLSEnviron()
        {

        }

        
		/// <summary>
		/// 载入
		/// </summary>
        public bool Load(XMLSScript script)
        {
            // The loader is chosen by a case-sensitive extension test, so "page.XMLS" falls to the
            // error branch. That branch reports the "define" resource text followed by FILE and
            // returns false.
            if(this.FILE.EndsWith(".xmls"))
            {
                return this.LoadCode(script);
            }
            else if (this.FILE.EndsWith(".html"))
            {
                return this.LoadHtml(script);
            }
            else
            {
                this.ThrowError(this.GetResourceString("define") + this.FILE);
                return false;
            }
        }

        /// <summary>
        /// Returns false after ThrowError when the script can't be read or parsed, and true
        /// otherwise.
        /// </summary>
        public bool LoadCode(XMLSScript script)
        {
            XMLSNode root = null;
            // The local file path is the cache key, so every environment loading the same script
            // shares one parsed tree.
            string uriFile = new Uri(this.PATH + this.FILE).LocalPath;
            // In debug mode the cache is neither read nor written, so every request re-reads and
            // re-parses the file.
            if (!XMLSGlobal.Debug)
            {
                root = HttpRuntime.Cache[uriFile] as XMLSNode;
            }
            if (root == null)
            {
                root = new XMLSNode();
                root.NodeType = XMLSNodeType.Code;
                root.Value = this.FILE;

                string CodeScript = "";
                try
                {
                    // Any read failure, such as a missing file, is reported as NotFindFile with
                    // the exception message.
                    StreamReader sr = File.OpenText(uriFile);
                    CodeScript = sr.ReadToEnd();
                    sr.Close();
                }
                catch (Exception EX)
                {
                    this.ThrowError(root, XMLSError.NotFindFile, EX.Message);
                    return false;
                }

                // XMLSParse fills root from the source text; a false result is reported with its
                // ErrorDescription.
                XMLSParse parse = new XMLSParse(script, this, CodeScript);
                if (!parse.Parse(root))
                {
                    this.ThrowError(root, XMLSError.ParseError, parse.ErrorDescription);
                    return false;
                }

                if (!XMLSGlobal.Debug)
                {
                    // Sliding five-minute expiry with no file dependency: the entry lives while
                    // requests keep touching it, so edits to the script are seen only after five
                    // idle minutes.
                    HttpRuntime.Cache.Insert(uriFile, root, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5));
                }
            }
            else
            {
                // On a cache hit the tree is reused, but Method belongs to this environment and is
                // rebuilt from the root's children. The assignments below write into the shared
                // cached nodes.
                for (int I = 0; I < root.Children.Count; I++)
                {
                    XMLSNode NODE = root.Children[I];
                    XMLSFunction func = new XMLSFunction();
                    func.Node = NODE;
                    if (NODE.Value != null)
                    {
                        // Value lists the parameter names, so "a,b" gives {"a","b"}; with a null
                        // Value, Parameters keeps its default.
                        func.Parameters = NODE.Value.Split(',');
                    }
                    NODE.TagCode = FunctionCode.Code;
                    NODE.MethodCode = MethodCode.None;
                    NODE.NodeType = XMLSNodeType.Function;
                    // Only a node named "function" is registered with Sub false; every other child
                    // gets Sub true.
                    if (NODE.Name == "function")
                    {
                        func.Sub = false;
                    }
                    else
                    {
                        func.Sub = true;
                    }
                    // Keyed by Ref, so two children with the same Ref make Add throw.
                    this.Method.Add(NODE.Ref, func);

                }
            }
            return true;
        }

        public bool LoadHtml(XMLSScript script)
        {
            XMLSNode root = null;
            // Unlike LoadCode, the key is the unconverted PATH + FILE, prefixed with "@" to keep
            // it apart from code file keys.
            string uriFile = this.PATH + this.FILE;
            if (!XMLSGlobal.Debug)
            {
                root = HttpRuntime.Cache["@" + uriFile] as XMLSNode;
            }
            if (root == null)
            {
                // Builds a fixed tree for a plain HTML page: an Html root, one "main" function
                // node, and under it a single Layout node whose only attribute is the page's own
                // path.
                root = new XMLSNode();
                root.NodeType = XMLSNodeType.Html;
                root.Children = new List<XMLSNode>();
                root.Value = this.FILE;
                XMLSNode NODE = new XMLSNode(root);
                root.Children.Add(NODE);
                NODE.Ref = "main";
                NODE.TagCode = FunctionCode.Code;
                NODE.MethodCode = MethodCode.None;
                XMLSFunction func = new XMLSFunction();
                func.Node = NODE;
                func.Sub = false;
                func.Parameters = null;

                NODE.Children = new List<XMLSNode>();
                XMLSNode NODE2 = new XMLSNode(NODE);
                NODE2.Attribute = new List<XMLSNode>();
                NODE.Children.Add(NODE2);
                NODE2.TagCode = HtmlCode.Layout;
                NODE2.MethodCode = MethodCode.Layout;
                XMLSNode ATTRIBUTE = new XMLSNode(NODE2);
                ATTRIBUTE.NodeType = XMLSNodeType.Constant;
                // The leading "/" sends it through the "/" branch of GetAbsoluteWebPath. For
                // example, FILE "news/a.html" becomes "/news/a.html" and then PATH +
                // "news/a.html".
                ATTRIBUTE.Value = "/" + this.FILE;
                NODE2.Attribute.Add(ATTRIBUTE);

                // The function is registered only in this environment; the cached tree keeps the
                // node, and the else branch re-creates the function.
                this.Method.Add("main", func);

                if (!XMLSGlobal.Debug)
                {
                    HttpRuntime.Cache.Insert("@" + uriFile, root, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5));
                }

            }
            else
            {
                // The cached tree always has the "main" node as its first child, as built above.
                XMLSNode NODE = root.Children[0];
                XMLSFunction func = new XMLSFunction();
                func.Node = NODE;
                NODE.TagCode = FunctionCode.Code;
                NODE.MethodCode = MethodCode.None;
                func.Sub = false;
                NODE.NodeType = XMLSNodeType.Function;
                this.Method.Add("main", func);
            }
            return true;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="message"></param>
        static public void WriteLog( int logType,string message)
        {
            // A null message is dropped, and nothing is written when no "log" connection is found
            // for the site root.
            if (message == null) return;
            XMLSIDb db = XMLSDbFactory.GetDb(XMLSHelper.GetRoot(), "log");
            if (db != null)
            {
                // Messages are cut to 65535 characters before being stored.
                if (message.Length > 65535)
                {
                    message = message.Substring(0, 65535);
                }
                // Single quotes are doubled so the message stays inside its SQL string literal;
                // the int log type is concatenated as is.
                db.ExecuteNonQuery("insert into xmlsLog(LogType,Message) values(" + logType + ",'" + message.Replace("'", "''") + "')");
            }
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="message"></param>
        public void WriteCurrentLog(int logType, string message)
        {
            if (message == null) return;
            // Same as WriteLog but uses this environment's ROOT instead of XMLSHelper.GetRoot().
            XMLSIDb db = XMLSDbFactory.GetDb(this.ROOT, "log");
            if (db != null)
            {
                if (message.Length > 65535)
                {
                    message = message.Substring(0, 65535);
                }
                db.ExecuteNonQuery("insert into xmlsLog(LogType,Message) values(" + logType + ",'" + message.Replace("'", "''") + "')");
            }
        }

        /// <summary>
        /// 自动写错误日志
        /// </summary>
        /// <param name="message"></param>
        static public void WriteErrorLog(string message)
        {
            // Inside a request, the URL and client address are prepended, each on its own line.
            // Outside one, the message is logged unchanged; either way it is logged with type 2.
            if (HttpContext.Current != null)
            {
                message = "URL:" + HttpContext.Current.Request.Url.ToString() + "\r\nIP:" + HttpContext.Current.Request.UserHostAddress + "\r\n" + message;
            }
            XMLSEnviron.WriteLog(2, message);
        }

        /// <summary>
        /// 设置内容
        /// </summary>
        public void SetContentVar(string key, XMLSVar value)
        {
            this.Content[key] = value;
        }

        /// <summary>
        /// 得到内容
        /// </summary>
        public bool TryGetContentVar(string key, out XMLSVar value)
        {
            if (this.Content.TryGetValue(key, out value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设置内容
        /// </summary>
        public void SetContentObject(string key, int type, object obj)
        {
            // Wraps the object with its type code, which GetContentObject uses to decide how a
            // bracketed key indexes it.
            XMLSVar var = new XMLSVar();
            var.Value = obj;
            var.Type = type;
            this.Content[key] = var;
        }

        /// <summary>
        /// 得到内容
        /// </summary>
        public object GetContentObject(string key)
        {
            XMLSVar var;
            // A key of the form name[arg] indexes into variable name. For "row[id]", pos is 3,
            // refStr is "row" and arg takes 7 - 3 - 2 = 2 characters after the bracket: "id".
            if (key.EndsWith("]"))
            {
                Int32 pos = key.IndexOf("[");
                // pos > 0 needs a non-empty name, so "[x]" yields null. A key ending in "]" with
                // no "[" also yields null rather than a plain lookup.
                if (pos > 0)
                {
                    string refStr = key.Substring(0, pos);
                    string arg = key.Substring(pos + 1, key.Length - pos - 2);
                    if (this.Content.TryGetValue(refStr, out var))
                    {
                        // A Hashtable gives null for a missing key, an ArrayList throws on a
                        // non-numeric or out-of-range index, and a DataRow throws on an unknown
                        // column. Any other type code yields null.
                        switch (var.Type)
                        {
                            case VarType.Hashtable:
                                return ((Hashtable)var.Value)[arg];
                            case VarType.ArrayList:
                                return ((ArrayList)var.Value)[Convert.ToInt32(arg)];
                            case VarType.DataRow:
                                return ((DataRow)var.Value)[arg];
                        }
                    }
                }
            }
            else
            {
                if (this.Content.TryGetValue(key, out var))
                {
                    return var.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a reference from the current page FILE into a full path. The branches are tried
        /// in order, so a leading "?" wins over every other form.
        /// </summary>
        public string GetAbsoluteWebPath(string src)
        {
            if (src.StartsWith("?"))
            {
                // A query-only reference becomes an "about:" URI carrying ROOT.
                return "about:" + this.ROOT + src;
            }
            if (src.StartsWith("/"))
            {
                return this.PATH + src.Substring(1);
            }
            else if (src.StartsWith("../"))
            {
                // Parent-relative references are resolved against FILE by
                // XMLSHelper.ConvertRelativeUrl before PATH is prefixed.
                return this.PATH + XMLSHelper.ConvertRelativeUrl(this.FILE, src);
            }
            else if (src.StartsWith("file://") || src.StartsWith("http://") || src.StartsWith("ftp://") || src.StartsWith("https://"))
            {
                // Absolute URLs with a file, http, ftp or https scheme pass through unchanged.
                return src;
            }
            else
            {
                // Anything else is joined to PATH and SELF with a "/" between SELF and src.
                return this.PATH + this.SELF + "/" + src;
            }
        }

        public string GetAbsoluteFilePath(string path)
        {
            // Works only when the resolved result is an absolute URI; Uri throws
            // UriFormatException otherwise.
            return new Uri(this.GetAbsoluteWebPath(path)).LocalPath;
        }

        public string GetAbsoluteWebPath(string path, string src)
        {
            if (src.StartsWith("?"))
            {
                return this.ROOT + src;
            }
            if (src.StartsWith("/"))
            {
                return this.PATH + src.Substring(1);
            }
            else if (src.StartsWith("\\"))
            {
                return src;
            }
            else if (src.StartsWith("../"))
            {
                return this.PATH + XMLSHelper.ConvertRelativeUrl(path, src);
            }
            else if (src.StartsWith("http://") || src.StartsWith("ftp://") || src.StartsWith("https://"))
            {
                return src;
            }
            else
            {
                string SELF = XMLSHelper.GetSelfPath(this.PATH, path);
                return SELF + src;
            }

        }

        /// <summary>
        /// Returns a path relative to PATH rather than a full one, so "/img/a.png" gives
        /// "img/a.png"; other references are joined directly to SELF.
        /// </summary>
        public string GetCurrentWebPath(string src)
        {
            if (src.StartsWith("/"))
            {
                return src.Substring(1);
            }
            else if (src.StartsWith("../"))
            {
                return XMLSHelper.ConvertRelativeUrl(this.FILE, src);
            }
            else
            {
                return this.SELF + src;
            }
        }

        public string GetCurrentWebPath(string path, string src)
        {
            if (src.StartsWith("/"))
            {
                return src.Substring(1);
            }
            else if (src.StartsWith("../"))
            {
                return XMLSHelper.ConvertRelativeUrl(path, src);
            }
            else
            {
                // GetSelfPath gets an empty base here, unlike the absolute overload, which passes
                // PATH.
                string SELF = XMLSHelper.GetSelfPath(string.Empty, path);
                return SELF + src;
            }
        }

        public string GetResourceString(string key)
        {
            // Looks the key up in resource.xml under XMLSGlobal.Directory through XMLSXmlMap; of
            // the callers here, only the "debug" lookup is checked for null.
            return XMLSXmlMap.GetKeyValue(new Uri( XMLSGlobal.Directory + "resource.xml").LocalPath, key);
        }

        public void Clear()
        {
            // Resets per-request data for reuse; Method, TempNode and the Error flag are left as
            // they are.
            this.QueryString.Clear();
            this.Buffer.Length = 0;
            this.Content.Clear();
        }


        /// <summary>
        /// 得到生成的内容
        /// </summary>
        public string GetBuffer()
        {
            return Buffer.ToString();
        }

        /// <summary>
        /// 抛出错误
        /// </summary>
        public XMLSReturn ThrowError(XMLSNode node, XMLSError errorCode, String error)
        {
            // Only the first error is reported; later calls return Error without touching Buffer.
            if (this.Error)
            {
                return XMLSReturn.Error;
            }
            this.Error = true;
            // Static mode appends the resource text for the lower-cased error code, then the
            // message; NotFindFile, for example, looks up "notfindfile".
            if (this.Mode == XMLSMode.Static)
            {
                this.Buffer.Append(this.GetResourceString(errorCode.ToString().ToLower()) + error);
                return XMLSReturn.Error;
            }
            // Other modes build an HTML diagnostic with source excerpts and pass it to the string
            // overload.
            return ThrowError(this.GetErrorContent(node, errorCode, error));
        }

        /// <summary>
        /// Doesn't check Error, so it also runs when called directly, as Load does, after an
        /// earlier error.
        /// </summary>
        public XMLSReturn ThrowError(String error)
        {
            this.Error = true;
            if (this.Mode == XMLSMode.Static)
            {
                this.Buffer.Append(error);
                return XMLSReturn.Error;
            }
            // With XMLSGlobal.Error off, only the generic "error" resource text is appended and
            // the details are not shown.
            if (!XMLSGlobal.Error)
            {
                this.Buffer.Append(this.GetResourceString("error"));
                return XMLSReturn.Error;
            }
            // Earlier output is discarded so the page shows only the diagnostic. It is wrapped in
            // the "debug" template through its content placeholder, or written raw when no
            // template is found.
            this.Buffer.Length = 0;
            string format = this.GetResourceString("debug");
            if (format != null)
            {
                XMLSFormat template = new XMLSFormat(format);
                Hashtable hash = new Hashtable();
                hash["content"] = error;
                this.Buffer.Append(template.Parse(hash));
            }
            else
            {
                this.Buffer.Append(error);
            }
            return XMLSReturn.Error;
        }


        public XMLSReturn ThrowWarn(XMLSNode node, XMLSError errorCode, String error)
        {
            // Always sets Error and clears Buffer, even after an earlier error, and returns Warn
            // rather than Error.
            this.Error = true;
            this.Buffer.Length = 0;
            if (this.Mode == XMLSMode.Dynamic)
            {
                // Dynamic mode fills the "warn" template with file, content and title; any other
                // mode writes the title text and message plainly.
                string format = this.GetResourceString("warn");
                XMLSFormat template = new XMLSFormat(format);
                Hashtable hash = new Hashtable();
                hash["file"] = this.FILE;
                hash["content"] = error;
                hash["title"] = this.GetResourceString(errorCode.ToString().ToLower());
                this.Buffer.Append(template.Parse(hash));
            }
            else
            {
                this.Buffer.Append(this.GetResourceString(errorCode.ToString().ToLower()));
                this.Buffer.Append(error);
            }
            return XMLSReturn.Warn;
        }

        private String GetErrorContent(XMLSNode node, XMLSError errorCode, String error)
        {
            StringBuilder sb = new StringBuilder();
            // node must be non-null; its TagCode, MethodCode and Position are read directly.
            sb.AppendFormat("<div class=\"file\">File:{0}</div>", this.FILE);
            sb.AppendFormat("<div class=\"function\">Function Code:{0}</div>", node.TagCode);
            sb.AppendFormat("<div class=\"method\">Method Code:{0}</div>", node.MethodCode);
            sb.AppendFormat("<div class=\"content\">{0}({1})</div>", this.GetResourceString(errorCode.ToString().ToLower()), HttpUtility.HtmlEncode(error));
            // Walks from node up the Parent chain. A Code, Html or Text node names a file: its
            // name and an excerpt at the current index are written, then index resets to 0. Any
            // other node with a nonzero Position sets index, so the next enclosing file shows
            // where that node sits. An error at 120 in an included file whose include node is at
            // 40 in the outer page gives excerpts at 120, then 40.
            XMLSNode NODE = node;
            int index = node.Position;
            do
            {
                switch (NODE.NodeType)
                {
                    case XMLSNodeType.Code:
                        sb.AppendFormat("<div class=\"position\">{0}</div>", NODE.Value);
                        sb.Append(this.GetErrorCode(NODE.Value, index));
                        index = 0;
                        break;
                    case XMLSNodeType.Html:
                        sb.AppendFormat("<div class=\"position\">{0}</div>", NODE.Value);
                        sb.Append(this.GetErrorHtml(NODE.Value, index));
                        index = 0;
                        break;
                    case XMLSNodeType.Text:
                        sb.AppendFormat("<div class=\"position\">{0}</div>", NODE.Value);
                        sb.Append(this.GetErrorText(NODE.Value, index));
                        index = 0;
                        break;
                    default:
                        if (NODE.Position != 0)
                        {
                            index = NODE.Position;
                        }
                        break;
                }
                NODE = NODE.Parent;
            } while (NODE != null);
            return sb.ToString();
        }

        /// <summary>
        /// Builds an excerpt from a script file at a character offset into its raw text, and
        /// returns an empty string when the file no longer exists.
        /// </summary>
        private string GetErrorCode(string file, int index)
        {
            StringBuilder sb = new StringBuilder();
            string FilePath = this.PATH + file;
            if (File.Exists(new Uri(FilePath).LocalPath))
            {
                sb.Append("<div class=\"source\">");
                StreamReader sr = File.OpenText(new Uri(FilePath).LocalPath);
                string TempScript = sr.ReadToEnd();
                sr.Close();
                return this.CreateErrorHtml(TempScript, index);
            }
            return sb.ToString();
        }

        private string GetErrorHtml(string file, int index)
        {
            StringBuilder sb = new StringBuilder();
            string FilePath = this.PATH + file;
            if (File.Exists(new Uri(FilePath).LocalPath))
            {
                StreamReader sr = File.OpenText(new Uri(FilePath).LocalPath);
                string TempScript = sr.ReadToEnd();
                sr.Close();
                int NewIndex = 0;
                // GetTextPosition replaces the source and index with the text and offset the
                // excerpt is drawn from.
                XMLSHtmlFormat format = new XMLSHtmlFormat(this, file, TempScript, 0);
                format.GetTextPosition(index, out TempScript, out NewIndex);
                return this.CreateErrorHtml(TempScript, NewIndex);
            }
            return String.Empty;
        }

        private string GetErrorText(string file, int index)
        {
            StringBuilder sb = new StringBuilder();
            string FilePath = this.PATH + file;
            if (File.Exists(new Uri(FilePath).LocalPath))
            {
                StreamReader sr = File.OpenText(new Uri(FilePath).LocalPath);
                string TempScript = sr.ReadToEnd();
                sr.Close();
                int NewIndex = 0;
                // Same as GetErrorHtml, but maps the offset through XMLSTextFormat instead.
                XMLSTextFormat format = new XMLSTextFormat(TempScript);
                format.GetTextPosition(index, out TempScript, out NewIndex);
                return this.CreateErrorHtml(TempScript, NewIndex);
            }
            return String.Empty;
        }

        private string CreateErrorHtml(string content, int pos)
        {
            // Shows up to 500 characters on each side of pos: those before it in the "good" span
            // and those from it on in the "bad" span, with "..." where text is cut. For pos 1200
            // in 1500 characters, characters 700-1199 follow "...", and 1200-1499 appear with no
            // trailing dots.
            int distance = 500;
            StringBuilder sb = new StringBuilder();
            sb.Append("<div class=\"source\">");
            sb.Append("<span class=\"good\">");
            // pos must lie between 0 and content.Length or Substring throws; at exactly 500, the
            // whole prefix is shown without dots.
            if (pos > distance)
            {
                sb.Append("...");
                // CRLF in the encoded text becomes <br/>, while lone LF line ends stay as they
                // are.
                sb.Append(HttpUtility.HtmlEncode(content.Substring(pos - distance, distance)).Replace("\r\n", "<br/>"));
            }
            else
            {
                sb.Append(HttpUtility.HtmlEncode(content.Substring(0, pos)).Replace("\r\n", "<br/>"));
            }
            sb.Append("</span>");
            sb.Append("<span class=\"bad\">");
            if (content.Length - pos > distance)
            {

                sb.Append(HttpUtility.HtmlEncode(content.Substring(pos, distance)).Replace("\r\n", "<br/>"));
                sb.Append("...");
            }
            else
            {
                sb.Append(HttpUtility.HtmlEncode(content.Substring(pos)).Replace("\r\n", "<br/>"));
            }
            sb.Append("</span>");
            sb.Append("</div>");
            return sb.ToString();
        }

    }
}
