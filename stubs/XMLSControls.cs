/*
 * Stand-in for XMLSControls, the IE-based browser control (WebBrowserEx over the WebBrowser
 * ActiveX) that the task window drives for the browser tag. Mono's own WebBrowser renders nothing
 * and its ActiveXInstance throws, so this plain control fetches the page itself, over HTTP or from
 * a file, and builds an mshtml.HTMLDocument (HtmlAgilityPack) from it. When the page is in,
 * Completed is set and StatusTextChange and ProgressChange are raised, on the thread that called
 * Navigate (the control's thread). No page script runs:
 * InvokeScript returns null and InsertScript only adds the script element. Nothing is drawn:
 * DrawToBitmap gives a blank bitmap of the asked size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using mshtml;

namespace XMLSControls
{
    [Flags]
    public enum BrowserOptions
    {
        DownloadImages = 0x10,
        NoScripts = 0x80,
        NoJava = 0x100,
        NoRunActiveXControls = 0x200,
        NoDownloadActiveXControls = 0x400,
        NoClientPull = 0x20000000,
        Silent = 0x40000000
    }

    /// <summary>
    /// The follow-up location a task attaches to a browser (BrowserWindow.Next).
    /// </summary>
    public class NextLocation
    {
        public string Url;
        public string Domain;
        public string Text;
    }

    public class WebBrowserEx : Control
    {
        public event AxSHDocVw.DWebBrowserEvents2_NewWindow2EventHandler NewWindow;
        public event AxSHDocVw.DWebBrowserEvents2_ProgressChangeEventHandler ProgressChange;
        public event AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEventHandler StatusTextChange;

        public bool EnableHtmlDocumentEventHandling { get; set; }
        public bool FullScreen { get; set; }
        public bool Offline { get; set; }
        public bool OpenInNewWindow { get; set; }
        public bool RegisterAsBrowser { get; set; }
        public bool RegisterAsDropTarget { get; set; }
        public bool ShowWebsiteInDesigner { get; set; }
        public bool TheaterMode { get; set; }
        public bool ScrollBarsVisible { get; set; }
        public bool Border3D { get; set; }
        public BrowserOptions Options { get; set; }
        public NextLocation Next { get; set; }

        /// <summary>
        /// False from Navigate until the page is in.
        /// </summary>
        public bool Completed { get; private set; }
        public HTMLDocument Document { get; private set; }
        public string Url { get; private set; }
        public string LocationName { get; private set; }

        private CookieContainer cookies = new CookieContainer();
        private List<string> history = new List<string>();
        private int historyIndex = -1;
        private int navigation;

        public WebBrowserEx()
        {
            Url = "about:blank";
            LocationName = Url;
            Document = new HTMLDocument("", Url, this);
            Completed = true;
        }

        public HTMLDocument CurrentDocument
        {
            get { return Document; }
        }

        public void Navigate(string url)
        {
            Navigate(url, null, true);
        }

        /// <summary>
        /// Relative addresses are taken against the current page. The page is fetched on a worker
        /// thread; a later Navigate or Stop drops an earlier fetch.
        /// </summary>
        public void Navigate(string url, byte[] postData, bool addHistory)
        {
            string address = Document.Resolve(url);
            if (address == null || address.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                return;
            int id = ++navigation;
            Completed = false;
            if (!IsHandleCreated)
                CreateHandle();
            Thread thread = new Thread(delegate ()
            {
                string final = address;
                string html = Fetch(ref final, postData);
                try
                {
                    BeginInvoke(new MethodInvoker(delegate { Loaded(id, final, html, addHistory); }));
                }
                catch (InvalidOperationException)
                {
                    // closed while loading
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private string Fetch(ref string address, byte[] postData)
        {
            try
            {
                Uri uri = new Uri(address);
                if (uri.Scheme == "about")
                    return "";
                if (uri.IsFile)
                    return Decode(File.ReadAllBytes(uri.LocalPath), null);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.CookieContainer = cookies;
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1)";
                req.Timeout = 60000;
                if (postData != null)
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = postData.Length;
                    using (Stream s = req.GetRequestStream())
                        s.Write(postData, 0, postData.Length);
                }
                HttpWebResponse res;
                try
                {
                    res = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException ex)
                {
                    res = ex.Response as HttpWebResponse;
                    if (res == null)
                        throw;
                }
                using (res)
                {
                    address = res.ResponseUri.AbsoluteUri;
                    MemoryStream ms = new MemoryStream();
                    res.GetResponseStream().CopyTo(ms);
                    return Decode(ms.ToArray(), res.CharacterSet);
                }
            }
            catch (Exception ex)
            {
                return "<html><head><title>" + HTMLElementClass.Esc(address) + "</title></head><body>" + HTMLElementClass.Esc(ex.Message) + "</body></html>";
            }
        }

        /// <summary>
        /// The charset of the response, else of the page's meta tag, else UTF-8.
        /// </summary>
        private static string Decode(byte[] data, string charset)
        {
            if (string.IsNullOrEmpty(charset))
                charset = Regex.Match(Encoding.ASCII.GetString(data), @"(?i)<meta[^>]+charset=[""']?([-\w]+)").Groups[1].Value;
            Encoding enc = Encoding.UTF8;
            try
            {
                if (!string.IsNullOrEmpty(charset))
                    enc = Encoding.GetEncoding(charset);
            }
            catch
            {
            }
            return enc.GetString(data);
        }

        private void Loaded(int id, string address, string html, bool addHistory)
        {
            if (id != navigation || IsDisposed)
                return;
            Document = new HTMLDocument(html, address, this);
            Url = address;
            string title = Document.title;
            LocationName = title.Length > 0 ? title : address;
            if (addHistory)
            {
                history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
                history.Add(address);
                historyIndex = history.Count - 1;
            }
            Completed = true;
            if (StatusTextChange != null)
                StatusTextChange(this, new AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEvent("完成"));
            if (ProgressChange != null)
                ProgressChange(this, new AxSHDocVw.DWebBrowserEvents2_ProgressChangeEvent());
        }

        /// <summary>
        /// Raises NewWindow; true when a handler cancelled the new window.
        /// </summary>
        internal bool RaiseNewWindow()
        {
            AxSHDocVw.DWebBrowserEvents2_NewWindow2Event e = new AxSHDocVw.DWebBrowserEvents2_NewWindow2Event();
            if (NewWindow != null)
                NewWindow(this, e);
            return e.cancel;
        }

        public void Stop()
        {
            navigation++;
            Completed = true;
        }

        public void GoBack()
        {
            if (historyIndex > 0)
                Navigate(history[--historyIndex], null, false);
        }

        public void GoForward()
        {
            if (historyIndex < history.Count - 1)
                Navigate(history[++historyIndex], null, false);
        }

        public object InvokeScript(string scriptName, object[] args)
        {
            return null;
        }

        public void InsertScript(string script)
        {
            Document.InsertScript(script);
        }

        public Bitmap DrawToBitmap(int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.White);
            return bmp;
        }
    }
}
