using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using WELVINIA;
using XMLSCore;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Part005
{
    /// <summary>
    /// The alexa plug-in, loaded from plus/ by XMLSTagPlus.Load as the program does, asked through the
    /// plus tag; the rank service is the stand-in stubs/rank_server.py, reached as the proxy.
    /// </summary>
    [Collection("007")]
    public class PlusTests
    {
        static string Source([CallerFilePath] string file = null)
        {
            return Path.GetDirectoryName(file);
        }

        [Fact]
        public void PlusTagAsksTheLoadedPlugInForTheRank()
        {
            string dir = Path.Combine(Path.GetTempPath(), "xmls005_" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir + "m");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "005", "rank.xmls"), dir + "m/rank.xmls");
            File.Copy(Path.Combine(Source(), "../../001_Welneza/application/resource.xml"), dir + "resource.xml");
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Process server = Process.Start(new ProcessStartInfo("python3",
                "\"" + Path.Combine(Source(), "../../stubs/rank_server.py") + "\" " + port) { UseShellExecute = false });
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            try
            {
                for (int i = 0; i < 50; i++)
                {
                    try { using (new TcpClient("127.0.0.1", port)) break; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
                // Load reads BaseDirectory + "plus"; the test host's BaseDirectory may lack the last '/'.
                string plus = AppDomain.CurrentDomain.BaseDirectory + "plus";
                Directory.CreateDirectory(plus);
                string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plus", "alexa.dll");
                if (Path.GetFullPath(built) != Path.GetFullPath(Path.Combine(plus, "alexa.dll")))
                    File.Copy(built, Path.Combine(plus, "alexa.dll"), true);
                XMLSTagPlus.Load();
                Assert.Equal(1002, new XMLSScriptExtend().GetTagCode("plus"));
                XMLSGlobal.Directory = "file://" + dir;
                XMLSEnviron environ = new XMLSEnviron("m", "rank.xmls", new NameValueCollection(), XMLSMode.Core);
                XMLSScript script = new XMLSScriptExtend();
                Assert.True(environ.Load(script));
                new XMLSShell(script, environ).Parse();
                Assert.Equal("1234|56789|0", environ.GetBuffer());
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                server.Kill();
            }
        }
    }
}
