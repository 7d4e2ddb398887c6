/*
 * Runs the request scripts from the XMLSTagWin data folder through a shared ScriptRunner against a
 * local HttpListener, and compares each script's output buffer with the expected text. The static
 * fields start the listener on a random port, and the static constructor passes that port to the
 * runner for every "request*" script before any test runs. Each test loads a script, sets the
 * variable "body" to an optional value, parses it and reads the environment buffer. The download
 * test also installs a BrowserHost and polls its recorded commands.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using WELVINIA;
using XMLSCore;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Window
{
    /// <summary>
    /// The request tag (390) through XMLSScriptExtend, against an HttpListener on 127.0.0.1 that
    /// sets and echoes cookies, echoes posts, redirects, answers HEAD with 204 and serves a file.
    /// </summary>
    [Collection("AppCommand")]
    public class RequestTests
    {
        /// <summary>
        /// 200000 bytes cycling 0 to 255, since the byte cast keeps the low 8 bits; index 256, for
        /// example, gives 0.
        /// </summary>
        static readonly byte[] Blob = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
        static readonly int Port = Serve();
        static readonly ScriptRunner Runner = new ScriptRunner("xmlsreq", "m", () => new XMLSScriptExtend(), "XMLSTagWin", "request*");

        static RequestTests()
        {
            Runner.SetPort("request*", Port);
        }

        static int Serve()
        {
            HttpListener http = new HttpListener();
            // Next's upper bound is exclusive, so the port falls in 40001 to 59999.
            int port = new Random().Next(40001, 60000);
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            new Thread(() =>
            {
                for (;;)
                {
                    // GetContext blocks until a request arrives, so requests are served one at a
                    // time on this background thread for the life of the process.
                    HttpListenerContext c = http.GetContext();
                    try
                    {
                        HttpListenerRequest q = c.Request;
                        string text = null;
                        byte[] body = null;
                        switch (q.Url.AbsolutePath)
                        {
                            case "/hello": text = "hello page"; break;
                            // The cookie has path "/", so later requests to /who on the same host
                            // can carry it back in the Cookie header.
                            case "/set": c.Response.SetCookie(new Cookie("sid", "abc", "/")); text = "set"; break;
                            // Echoes the raw Cookie header, or "none" when the request carried
                            // none.
                            case "/who": text = q.Headers["Cookie"] ?? "none"; break;
                            // Method and body joined by a colon; a POST with body a=1+2 returns
                            // "POST:a=1+2".
                            case "/post": text = q.HttpMethod + ":" + new StreamReader(q.InputStream).ReadToEnd(); break;
                            case "/moved": c.Response.StatusCode = 302; c.Response.RedirectLocation = "/hello"; text = "moved"; break;
                            // No text is set, so the body below is empty and nothing is written.
                            case "/empty": c.Response.StatusCode = 204; break;
                            case "/file": body = Blob; break;
                        }
                        // Unknown paths and /empty fall through to an empty UTF-8 body.
                        body = body ?? Encoding.UTF8.GetBytes(text ?? "");
                        // The length is set even for HEAD, so a HEAD reply reports the size
                        // without sending a body.
                        c.Response.ContentLength64 = body.Length;
                        if (q.HttpMethod != "HEAD" && body.Length > 0)
                            c.Response.OutputStream.Write(body, 0, body.Length);
                        c.Response.Close();
                    }
                    catch (HttpListenerException) { }
                }
            }) { IsBackground = true }.Start();
            return port;
        }

        static string Run(string file, object body = null)
        {
            XMLSShell shell = Runner.Load(file, new NameValueCollection(), XMLSMode.Core);
            // Sets the script variable body before Parse so the script can read it; it is null
            // when the test passes nothing.
            shell.SetVarObject("body", 260, body);
            shell.Parse();
            return shell.Environ.GetBuffer();
        }

        [Fact]
        public void RequestFetchesAPage()
        {
            Assert.Equal("hello page", Run("request.xmls"));
        }

        [Fact]
        public void CookiesStayWithTheirRequestAndTravelByGetCookie()
        {
            Assert.Equal("sid=abc|none|sid=abc|sid=abc|none", Run("requestcookie.xmls"));
        }

        [Fact]
        public void PostSendsTheQueryToTheLastUrlAndPostDataTheBytes()
        {
            Assert.Equal("GET:|POST:a=1+2|POST:raw", Run("requestpost.xmls", Encoding.ASCII.GetBytes("raw")));
        }

        [Fact]
        public void RedirectCanBeTurnedOffAndIsAvailableReadsTheHeadStatus()
        {
            Assert.Equal("hello page|moved|0|0|1", Run("requestredirect.xmls"));
        }

        [Fact]
        public void DownloadShowsARowWithProgressAndRunsTheProgressPage()
        {
            using (BrowserHost host = new BrowserHost())
            {
                XMLSGlobal.MaxThreads = 1;
                Assert.Equal("", Run("requestdownload.xmls"));
                string url = "http://127.0.0.1:" + Port + "/file";
                // The progress page address carries the download url encoded by
                // HttpUtility.UrlEncode, and the file path after "&file=" varies, so the match
                // uses StartsWith and EndsWith.
                string page = "about:m?xmls=requestdone.xmls&address=" + System.Web.HttpUtility.UrlEncode(url) + "&file=";
                Func<object[], bool> done = c => (int)c[0] == 1 && ((string)((object[])c[1])[0]).StartsWith(page)
                    && ((string)((object[])c[1])[0]).EndsWith("requestdl.bin&completed=1") && ((object[])c[1])[1].Equals("done 1");
                // Polls up to 100 times at 50 ms, about 5 seconds, for the finishing command
                // before asserting.
                for (int i = 0; i < 100 && !host.Called(done); i++)
                    Thread.Sleep(50);
                // Holds the list's lock so the UI thread cannot append while the asserts enumerate
                // it.
                lock (host.Calls)
                {
                    Assert.Contains(new object[] { 4, new object[] { 3, url, "" } }, host.Calls);
                    Assert.Contains(host.Calls, c => (int)c[0] == 5 && ((object[])c[1])[0].Equals(url) && ((string)((object[])c[1])[1]).EndsWith("%"));
                    Assert.Contains(host.Calls, c => (int)c[0] == 6 && ((object[])c[1])[0].Equals(url));
                    Assert.Contains(host.Calls, c => done(c));
                }
                // The saved file must equal Blob byte for byte.
                Assert.Equal(Blob, File.ReadAllBytes(Runner.Module + "requestdl.bin"));
            }
        }
    }
}
