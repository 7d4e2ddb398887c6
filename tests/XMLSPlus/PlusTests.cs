using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WELVINIA;
using XMLSCore;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Plus
{
    /// <summary>
    /// The alexa plug-in, loaded from plus/ by XMLSTagPlus.Load as the program does, asked through the
    /// plus tag; the rank service is the stand-in stubs/rank_server.py, reached as the proxy.
    /// </summary>
    [Collection("AppCommand")]
    public class PlusTests
    {
        /// <summary>Runs the module's file with the rank stand-in as the proxy.</summary>
        static string RunWithRankServer(ScriptRunner runner, string file, XMLSMode mode)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Process server = Process.Start(new ProcessStartInfo("python3",
                "\"" + ScriptRunner.Source("stubs/rank_server.py") + "\" " + port) { UseShellExecute = false });
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            try
            {
                for (int i = 0; i < 50; i++)
                {
                    try { using (new TcpClient("127.0.0.1", port)) break; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
                XMLSShell shell = runner.Load(file, new NameValueCollection(), mode);
                shell.Parse();
                return shell.Environ.GetBuffer();
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                server.Kill();
            }
        }

        static bool loaded;

        /// <summary>Loads plus/ as the program does at its start, once: each Load adds its plug-ins again.</summary>
        static void Load()
        {
            if (loaded)
                return;
            // Load reads BaseDirectory + "plus"; the test host's BaseDirectory may lack the last '/'.
            string plus = AppDomain.CurrentDomain.BaseDirectory + "plus";
            Directory.CreateDirectory(plus);
            string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plus", "alexa.dll");
            if (Path.GetFullPath(built) != Path.GetFullPath(Path.Combine(plus, "alexa.dll")))
                File.Copy(built, Path.Combine(plus, "alexa.dll"), true);
            XMLSTagPlus.Load();
            loaded = true;
        }

        [Fact]
        public void PlusTagAsksTheLoadedPlugInForTheRank()
        {
            ScriptRunner runner = new ScriptRunner("xmlsplus", "m", () => new XMLSScriptExtend(), "XMLSPlus", "rank.xmls");
            Load();
            Assert.Equal(1002, new XMLSScriptExtend().GetTagCode("plus"));
            Assert.Equal("1234|56789|0", RunWithRankServer(runner, "rank.xmls", XMLSMode.Core));
        }

        [Fact]
        public void AModulesOwnPlugInLoadsWhenItsMethodIsFirstCalled()
        {
            ScriptRunner runner = new ScriptRunner("xmlsplusm", "m", () => new XMLSScriptExtend(), "XMLSPlus", "module.xmls");
            // Named Alexa, so that it is not the alexa that XMLSTagPlus.Load may have loaded from plus/.
            Directory.CreateDirectory(runner.Module + "plus");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plus", "alexa.dll"), runner.Module + "plus/Alexa.dll");
            Assert.Equal("1234|0|Method not found: nosuch", RunWithRankServer(runner, "module.xmls", XMLSMode.Request));
        }

        /// <summary>
        /// After the module's own echo is loaded, plus.alexa still asks the alexa loaded at start, not
        /// the module's plug-in of another method.
        /// </summary>
        [Fact]
        public void AModulesOwnPlugInAnswersOnlyForItsMethod()
        {
            ScriptRunner runner = new ScriptRunner("xmlspluse", "m", () => new XMLSScriptExtend(), "XMLSPlus", "echo.xmls");
            Load();
            Directory.CreateDirectory(runner.Module + "plus");
            File.Copy(typeof(XMLSPlus.echo).Assembly.Location, runner.Module + "plus/echo.dll");
            Assert.Equal("echo x|1234", RunWithRankServer(runner, "echo.xmls", XMLSMode.Core));
        }
    }
}

namespace XMLSPlus
{
    /// <summary>A plug-in that gives back its value after "echo ".</summary>
    public class echo : XMLSIPlus
    {
        public string[] Parameters { get { return new string[] { "value" }; } }
        public string MethodName { get; set; }
        public string Root { get; set; }
        public int ReturnCode { get { return XMLSTagReturn.String; } }

        public XMLSReturn Execute(XMLSShell shell, XMLSNode node)
        {
            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.EmptyArgument;
            node.SetReturnValue(shell, "echo " + value);
            return XMLSReturn.Ok;
        }
    }
}
