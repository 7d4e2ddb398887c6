/*
 * Runs browser, window and task scripts with a shared ScriptRunner over the XMLSTagWin data. Each
 * test checks both the page text a script returns and the commands a BrowserHost received
 * meanwhile. The browser test lets the host make and drive a WebBrowserEx and then inspects a
 * saved screenshot. The window test sets Answer to reply to codes 9 and 23 and checks the order of
 * the recorded calls. The task test serves a single page from its own HttpListener and polls the
 * host until the task's job reports back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using WELVINIA;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Window
{
    /// <summary>
    /// Runs the scripts of tests/data/XMLSTagWin with XMLSScriptExtend, as the program's pages and tasks
    /// do, from a module folder "m" beside the application's resource.xml.
    /// </summary>
    [Collection("AppCommand")]
    public class ScriptTests
    {
        static readonly ScriptRunner Runner = new ScriptRunner("xmlstagwin", "m", () => new XMLSScriptExtend(), "XMLSTagWin");

        [Fact]
        public void BrowserTagDrivesAHiddenBrowser()
        {
            using (BrowserHost host = new BrowserHost())
            {
                XMLSGlobal.MaxBrowser = 1;
                string page = Runner.Run("browser.xmls");
                Assert.Equal("Sign up|shop|1|anna|True|2|2|2nd & last|big|Sign <b>up</b>|"
                    + "<h1 id=\"head\" title=\"big\"><i>New</i></h1>|Q|"
                    + "1||file://" + Runner.Module + "done.html?user=bob&agree=yes&city=gz|<p id=\"msg\">thanks</p>|0", page);
                // Disposing the image releases the lock that Image.FromFile holds on the file.
                using (Image img = Image.FromFile(Runner.Module + "shot.png"))
                    Assert.Equal(new Size(200, 100), img.Size);
                Assert.Equal(new[] { "shop" }, host.Shown);
            }
        }
    
        [Fact]
        public void WindowTagSendsTheMainWindowCommands()
        {
            using (BrowserHost host = new BrowserHost())
            {
                // Code 9 is answered with false and code 23 with the page address; every other
                // recorded code gets null.
                host.Answer = (code, a) => code == 9 ? (object)false : code == 23 ? "about:m?xmls=a.xmls" : null;
                // With the wait set to 1 second, the run must take at least that long, which the
                // InRange check below holds to 1 to 10 seconds.
                XMLSTagWindowMethod.WaitSeconds = 1;
                DateTime start = DateTime.Now;
                Assert.Equal("0|about:m?xmls=a.xmls", Runner.Run("window.xmls"));
                Assert.InRange((DateTime.Now - start).TotalSeconds, 1, 10);
                // Calls keeps recording order, so index 0 is the first command outside codes 20 to
                // 30 that the script sent.
                Assert.Equal(new object[] { "hi" }, host.Calls[0][1]);
                Assert.Equal(new object[] { 3, new object[] { "about:m?xmls=a.xmls", "w1" } }, host.Calls[1]);
                Assert.Equal(new object[] { 17, new object[] { "Open it?", "about:m?xmls=a.xmls", "w1" } }, host.Calls[2]);
                Assert.Equal(new object[] { 13, new object[] { "w1", "Copy", false, "x" } }, host.Calls.Last());
            }
        }

        [Fact]
        public void TaskRunsItsScriptWhichFetchesAPage()
        {
            HttpListener http = new HttpListener();
            // The upper bound is exclusive, giving 20000 to 39999, a range apart from
            // RequestTests' 40001 to 59999.
            int port = new Random().Next(20000, 40000);
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // BeginGetContext is called once, so this listener answers a single request.
            http.BeginGetContext(ar =>
            {
                HttpListenerContext c = http.EndGetContext(ar);
                byte[] body = Encoding.UTF8.GetBytes("hello page");
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }, null);
            // Points request.xmls at this listener's port before the task runs it.
            Runner.SetPort("request.xmls", port);
            using (BrowserHost host = new BrowserHost())
            {
                XMLSGlobal.MaxThreads = 1;
                Assert.Equal("", Runner.Run("task.xmls"));
                string job = "about:m?xmls=request.xmls";
                for (int i = 0; i < 100 && !host.Called(c => (int)c[0] == 6 && ((object[])c[1])[0].Equals(job)); i++)
                    Thread.Sleep(50);
                lock (host.Calls)
                {
                    Assert.Contains(host.Calls, c => (int)c[0] == 4 && ((object[])c[1]).SequenceEqual(new object[] { 3, "http://127.0.0.1:" + port + "/hello", "" }));
                    Assert.Contains(host.Calls, c => (int)c[0] == 1 && ((object[])c[1]).SequenceEqual(new object[] { job, "hello page" }));
                }
            }
            // Stopped after the host is disposed, once polling has seen the job's code 6 or run
            // out of tries.
            http.Stop();
        }
    }
}
