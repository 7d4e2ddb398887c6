using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.CompilerServices;
using WELVINIA;
using XMLSCore;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Part003
{
    /// <summary>
    /// Runs the scripts of tests/data/003 as the program does: XMLSEnviron loads the file with the
    /// script engine, XMLSShell runs main, and the page is read from GetBuffer(). The scripts are
    /// copied into a module folder "t" next to the application's resource.xml.
    /// </summary>
    [Collection("007")]
    public class ScriptTests
    {
        static readonly string Dir = Setup();

        static string Setup()
        {
            string dir = Path.Combine(Path.GetTempPath(), "xmls003_" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir + "t");
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "003")))
                File.Copy(f, dir + "t/" + Path.GetFileName(f));
            File.Copy(Path.Combine(Source(), "../../001_Welneza/application/resource.xml"), dir + "resource.xml");
            XMLSGlobal.Directory = "file://" + dir;
            return dir;
        }

        static string Source([CallerFilePath] string file = null)
        {
            return Path.GetDirectoryName(file);
        }

        static string Run(string file, XMLSMode mode = XMLSMode.Core)
        {
            XMLSGlobal.Directory = "file://" + Dir;
            XMLSEnviron environ = new XMLSEnviron("t", file, new NameValueCollection(), mode);
            XMLSScript script = new XMLSScriptEngine();
            if (environ.Load(script))
                new XMLSShell(script, environ).Parse();
            return environ.GetBuffer();
        }

        [Fact]
        public void FunctionsBindArgumentsByPositionAndSubsShareVariables()
        {
            Assert.Equal("outer|3|9", Run("call.xmls"));
        }

        [Fact]
        public void FunctionsAreRegisteredWhenTheTreeComesFromTheCache()
        {
            XMLSGlobal.Debug = false;
            try
            {
                Assert.Equal("outer|3|9", Run("call.xmls"));
                Assert.Equal("outer|3|9", Run("call.xmls"));
            }
            finally
            {
                XMLSGlobal.Debug = true;
            }
        }

        [Fact]
        public void HtmlPageMarkersAndLinks()
        {
            string direct = Run("page.html");
            Assert.Contains("<h1></h1>", direct);
            Assert.Contains("href=\"t?xmls=next.html\"", direct);
            Assert.Contains("href=\"t?k=1\"", direct);
            Assert.Contains("src=\"file://" + Dir + "t/img/a.png\"", direct);
            Assert.Contains(" t page.html", direct);
            string shown = Run("show.xmls");
            Assert.Contains("<h1>Hi</h1>", shown);
            Assert.EndsWith("standard", shown);
        }

        [Fact]
        public void ParseErrorShowsTheErrorPage()
        {
            string page = Run("bad.xmls");
            Assert.Contains("Script error", page);
            Assert.Contains("Parse error: (line 2: unknown method &#39;if.===&#39;)", page);
        }

        [Fact]
        public void RuntimeErrorInRequestModeIsPlainText()
        {
            XMLSGlobal.Directory = "file://" + Dir;
            XMLSUrl url = new XMLSUrl("about:t?xmls=err.xmls&k=v");
            XMLSEnviron environ = new XMLSEnviron(url, XMLSMode.Request);
            XMLSScript script = new XMLSScriptEngine();
            Assert.True(environ.Load(script));
            Assert.Equal(XMLSReturn.Error, new XMLSShell(script, environ).Parse());
            Assert.True(environ.Error);
            Assert.Equal("beforeNot found: nosuch", environ.GetBuffer());
        }
    }
}
