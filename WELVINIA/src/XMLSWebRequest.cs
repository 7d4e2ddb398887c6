/*
 * Wraps HttpWebRequest for GET and POST calls that return the response body as a string, and runs
 * file downloads in the background. Each instance keeps one cookie container across its requests.
 * Callers set Url and post data first; SetPostData must run before Post. Responses are decoded
 * with the caller's encoding, or else through GetString, which tries a charset= declaration in the
 * text and then byte-level charset detection. Downloads live in a static table keyed by address
 * and report progress, cancellation and completion through XMLSGlobal.AppCommand when that
 * delegate is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Web;
using Mozilla.NUniversalCharDet;
using System.Text.RegularExpressions;
using System.Collections;

namespace WELVINIA
{
    public class XMLSWebRequest
    {
        /// <summary>
        /// Maps each address to its running WebClientEx. Download adds entries; StopDownload,
        /// StopAllDownload and the completion handler remove them. Every access is under
        /// lock(DownloadList), so the check-then-add in Download cannot start the same address
        /// twice.
        /// </summary>
        static Hashtable DownloadList = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Stores the last charset name passed to Report.
        /// </summary>
        public class CharsetListener : ICharsetListener
        {
            public string Charset;
            public void Report(string charset)
            {
                Charset = charset;
            }
        }
        /// <summary>
        /// Carries the address and target path with the client, so the static event handlers can
        /// read them back from the sender.
        /// </summary>
        public class WebClientEx : WebClient
        {
            public string Address
            {
                get;
                set;
            }
            public string FileName
            {
                get;
                set;
            }
        }      

        /// <summary>
        /// Request body for Post. Post reads its Length, so one of the SetPostData overloads must
        /// run before Post.
        /// </summary>
        private byte[] postData;
        private string _url;
        private CookieContainer cookieContainer;
        /// <summary>
        /// Copied into every request's AllowAutoRedirect; defaults to true.
        /// </summary>
        bool _allowAutoRedirect = true;

        public XMLSWebRequest()
        {
            cookieContainer = new CookieContainer();
        }

        /// <summary>
        /// Uses the given container as is, so cookies set by responses are shared with anyone else
        /// holding it.
        /// </summary>
        public XMLSWebRequest(CookieContainer cookie)
        {
            cookieContainer = cookie;
        }

        public CookieContainer CookieData
        {
            get { return cookieContainer; }
            set { cookieContainer = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public bool AllowAutoRedirect
        {
            get { return _allowAutoRedirect; }
            set { _allowAutoRedirect = value; }
        }

        /// <summary>
        /// Cancels and forgets the download for the address; an address not in the table is
        /// ignored.
        /// </summary>
        public static void StopDownload(string address)
        {
            lock (DownloadList)
            {
                if (DownloadList.ContainsKey(address))
                {
                    WebClientEx web = DownloadList[address] as WebClientEx;
                    web.CancelAsync();
                    DownloadList.Remove(address);
                }
            }
        }

        public static void StopAllDownload()
        {
            lock (DownloadList)
            {
                foreach (DictionaryEntry d in DownloadList)
                {
                    WebClientEx web = d.Value as WebClientEx;
                    web.CancelAsync();
                }
                // Cleared after the loop, because removing entries while enumerating the Hashtable
                // would throw.
                DownloadList.Clear();
            }
        }


        /// <summary>
        /// Starts an asynchronous download unless that address is already in the table. In that
        /// case nothing new starts, but the progress notification below is still sent.
        /// </summary>
        public static void Download(string address, string fileName)
        {           
            lock (DownloadList)
            {
                if (!DownloadList.ContainsKey(address))
                {
                    WebClientEx myWebClient = new WebClientEx();
                    myWebClient.Address = address;
                    myWebClient.FileName = fileName;
                    // The completion handler also locks DownloadList, so its Remove cannot run
                    // before the Add below.
                    myWebClient.DownloadFileCompleted+=new System.ComponentModel.AsyncCompletedEventHandler(DownloadFileCompleted);
                    myWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
                    myWebClient.DownloadFileAsync(new Uri(address), fileName);

                    DownloadList.Add(address, myWebClient);
                }
            }
            
            if (XMLSGlobal.AppCommand != null)
            {
                XMLSGlobal.AppCommand((int)EAppCommand.PaintProgress, new Object[] { 2, address, "", fileName });
            }                
        }

        static void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (XMLSGlobal.AppCommand != null)
            {
                // Sizes are converted to megabytes. For example, 3,145,728 of 6,291,456 bytes
                // gives 3, 6 and 50, which formats as "   3Mb/   6Mb   50%" (G2, right-aligned to
                // width 4).
                double bytesIn = double.Parse(e.BytesReceived.ToString()) / 1024 / 1024;
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString()) / 1024 / 1024;
                double percentage = double.Parse(e.BytesReceived.ToString()) * 100 / double.Parse(e.TotalBytesToReceive.ToString());
                string s = String.Format("{0,4:G2}Mb/{1,4:G2}Mb {2,4:G2}%", bytesIn, totalBytes, percentage);

                XMLSGlobal.AppCommand((int)EAppCommand.PaintStatus, new Object[] { ((WebClientEx)sender).Address, s, 0 });
            }   

        }

        /// <summary>
        /// Removes the entry first so the address can be downloaded again. A cancelled download
        /// reports "Cancel" as status; any other ending reports DownloadCompleted.
        /// </summary>
        static void DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            lock (DownloadList)
            {
                DownloadList.Remove(((WebClientEx)sender).Address);
            }

            if (XMLSGlobal.AppCommand != null)
            {
                if (e.Cancelled)
                {
                    XMLSGlobal.AppCommand((int)EAppCommand.PaintStatus, new Object[] { ((WebClientEx)sender).Address, "Cancel",1 });
                }
                else
                    XMLSGlobal.AppCommand((int)EAppCommand.DownloadCompleted, new Object[] { ((WebClientEx)sender).Address });
            }
        }

        public delegate string delegateGet(string url, Encoding encoding);



        /// <summary>
        /// Runs the GET on a thread-pool thread via BeginInvoke and spins on DoEvents, so the UI
        /// keeps processing messages while the caller waits. EndInvoke returns the body or rethrows
        /// the worker's exception.
        /// </summary>
        public static string GetEx(string url, Encoding encoding)
        {
            delegateGet get = new delegateGet(IAsyncGet);
            IAsyncResult ar = get.BeginInvoke(url,encoding, null, null);
            while (!ar.IsCompleted)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            return get.EndInvoke(ar);
        }
        private static string IAsyncGet(string url, Encoding encoding)
        {
            // A new instance, so the request uses a fresh cookie container and auto-redirect left
            // on.
            XMLSWebRequest xmlWeb = new XMLSWebRequest();
            return xmlWeb.Get(url, encoding);
        }        

        public string Get(Encoding encoding)
        {
            return Get(_url, encoding);
        }

        public string Get(string url)
        {
            return Get(url, null);
        }

        /// <summary>
        /// Sends a GET with a fixed browser-like User-Agent and Accept header, no keep-alive, and
        /// this instance's cookies and redirect setting.
        /// </summary>
        public string Get(string url, Encoding encoding)
        {
            HttpWebRequest webrequest = WebRequest.Create(url) as HttpWebRequest;
            webrequest.Method = "GET";
            webrequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0;  Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727;  .NET CLR 3.0.04506.30;  .NET CLR 3.5.21022)";
            webrequest.Accept = "image/gif, image/x-xbitmap,  image/jpeg, image/pjpeg, application/x-shockwave-flash,  application/vnd.ms-excel, application/vnd.ms-powerpoint,  application/msword, application/xaml+xml,   application/vnd.ms-xpsdocument,  application/x-ms-xbap, application/x-ms-application, */*";
            webrequest.CookieContainer = cookieContainer;
            webrequest.KeepAlive = false;
            webrequest.AllowAutoRedirect = _allowAutoRedirect;

            HttpWebResponse webresponse = webrequest.GetResponse() as HttpWebResponse;
            Stream myStream = webresponse.GetResponseStream();

            // A given encoding is applied directly; with null, GetString guesses the charset from
            // the bytes.
            if (encoding != null)
            {
                StreamReader sr = new StreamReader(myStream, encoding);
                return sr.ReadToEnd();
            }
            else
            {
                return GetString(myStream);
            }
        }

        public string Post(string url)
        {
            return Post(url, null);
        }

        public string Post(Encoding encoding)
        {           
            return Post(_url, encoding);
        }

        /// <summary>
        /// Uses the same headers as Get, plus a form-urlencoded content type, and writes postData
        /// as the body before reading the response.
        /// </summary>
        public string Post(string url,Encoding encoding)
        {            
            HttpWebRequest webrequest = WebRequest.Create(url) as HttpWebRequest;
            webrequest.AllowAutoRedirect = _allowAutoRedirect;
            webrequest.Method = "POST";
            webrequest.KeepAlive = false;
            webrequest.ContentType = "application/x-www-form-urlencoded";
            webrequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0;  Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727;  .NET CLR 3.0.04506.30;  .NET CLR 3.5.21022)";
            webrequest.Accept = "image/gif, image/x-xbitmap,  image/jpeg, image/pjpeg, application/x-shockwave-flash,  application/vnd.ms-excel, application/vnd.ms-powerpoint,  application/msword, application/xaml+xml,   application/vnd.ms-xpsdocument,  application/x-ms-xbap, application/x-ms-application, */*";
            webrequest.CookieContainer = cookieContainer;
            webrequest.ContentLength = postData.Length;

            Stream newStream = webrequest.GetRequestStream();
            newStream.Write(postData, 0, postData.Length);
            newStream.Close();

            HttpWebResponse webresponse = webrequest.GetResponse() as HttpWebResponse;
            Stream myStream = webresponse.GetResponseStream();

            if (encoding != null)
            {
                StreamReader sr = new StreamReader(myStream, encoding);
                return sr.ReadToEnd();
            }
            else
            {
                return GetString(myStream);
            }
        }

        public void SetPostData(byte[] post)
        {
            postData = post;
        }

        /// <summary>
        /// Builds "key=value&amp;" for each key, URL-encoding only the values, then drops the final
        /// "&amp;". For example, a="x y" and b="1" give "a=x+y&amp;b=1".
        /// </summary>
        public void SetPostData(System.Collections.Specialized.NameValueCollection queryString, Encoding encoding)
        {
            StringBuilder postDataSB = new StringBuilder();

            foreach (string key in queryString.AllKeys)
            {
                if (encoding != null)
                    postDataSB.AppendFormat("{0}={1}&", key, HttpUtility.UrlEncode(queryString[key], encoding));
                else
                    postDataSB.AppendFormat("{0}={1}&", key, HttpUtility.UrlEncode(queryString[key]));
            }
            // With an empty collection the builder is empty, and setting Length to -1 throws
            // ArgumentOutOfRangeException.
            postDataSB.Length = postDataSB.Length - 1;
            if (encoding != null)
                postData = encoding.GetBytes(postDataSB.ToString());
            else
                postData = (new ASCIIEncoding()).GetBytes(postDataSB.ToString());

        }

        /// <summary>
        /// Same format as the NameValueCollection overload, but the pairs follow the Hashtable's
        /// own order. Values pass through Convert.ToString, which turns null into an empty string.
        /// </summary>
        public void SetPostData(Hashtable queryString, Encoding encoding)
        {
            StringBuilder postDataSB = new StringBuilder();

            foreach (DictionaryEntry d in queryString)
            {
                if (encoding != null)
                    postDataSB.AppendFormat("{0}={1}&", d.Key, HttpUtility.UrlEncode(Convert.ToString(d.Value), encoding));
                else
                    postDataSB.AppendFormat("{0}={1}&", d.Key, HttpUtility.UrlEncode(Convert.ToString(d.Value)));
            }
            postDataSB.Length = postDataSB.Length - 1;
            if (encoding != null)
                postData = encoding.GetBytes(postDataSB.ToString());
            else
                postData = (new ASCIIEncoding()).GetBytes(postDataSB.ToString());

        }        

        /// <summary>
        /// Buffers the whole stream in memory in 512-byte reads and returns null when nothing was
        /// read. The bytes are first decoded as UTF-8 only to look for a charset= declaration.
        /// </summary>
        public static string GetString(Stream mystream)
        {
            MemoryStream ms = new MemoryStream();
            int n = 0;

            byte[] b = new byte[512];
            while ((n = mystream.Read(b, 0, 512)) > 0)
            {
                ms.Write(b, 0, n);
            }

            if (ms.Length > 0)
            {
                ms.Seek(0, SeekOrigin.Begin);
                byte[] bStr = new byte[ms.Length];
                ms.Read(bStr, 0, bStr.Length);

                // Rewinds the buffer so the detector below starts from the first byte.
                ms.Seek(0, SeekOrigin.Begin);
                string s = Encoding.UTF8.GetString(bStr);
                Encoding code = GetEncoding(s);
                // A declared charset other than UTF-8 wins. Otherwise the bytes go to
                // UniversalDetector in 4 KB blocks until it reports done.
                if (code != null && code != Encoding.UTF8)
                    return code.GetString(bStr);

                byte[] buf = new byte[4096];
                UniversalDetector det = new UniversalDetector(null);

                int read;
                while (((read = ms.Read(buf, 0, buf.Length)) > 0) && !det.IsDone())
                {
                    det.HandleData(buf, 0, read);
                }
                det.DataEnd();
                // If the detector finds no charset, the UTF-8 decoding from above is returned.
                if (det.GetDetectedCharset() != null)
                    return Encoding.GetEncoding(det.GetDetectedCharset()).GetString(bStr);
                else
                    return s;


            }
            else
                return null;
        }

        /// <summary>
        /// Sends a HEAD request with a one-second timeout and returns true only for status 200. Any
        /// exception, such as a malformed address, a timeout, or an error status thrown by
        /// GetResponse, yields false.
        /// </summary>
        public static  bool IsAvailable(string webResourceAddress)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.CreateDefault(new Uri(webResourceAddress));
                webRequest.Method = "HEAD";
                webRequest.Timeout = 1000;
                using (HttpWebResponse myHttpWebResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    return myHttpWebResponse.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the first case-insensitive "charset=name" match. For example, content="text/html;
        /// charset=gb2312" gives "gb2312". Any name GetEncoding rejects with ArgumentException maps
        /// to null.
        /// </summary>
        private static Encoding GetEncoding(string html)
        {
            string pattern = @"(?i)\bcharset=(?<charset>[-a-zA-Z_0-9]+)";
            string charset = Regex.Match(html, pattern).Groups["charset"].Value;
            try
            {
                return Encoding.GetEncoding(charset);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }        
    }
}
