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
        static readonly ScriptRunner Runner = new ScriptRunner("xmls003", "t", () => new XMLSScriptEngine(), "003");

        [Fact]
        public void FunctionsBindArgumentsByPositionAndSubsShareVariables()
        {
            Assert.Equal("outer|3|9", Runner.Run("call.xmls"));
        }

        [Fact]
        public void FunctionsAreRegisteredWhenTheTreeComesFromTheCache()
        {
            XMLSGlobal.Debug = false;
            try
            {
                Assert.Equal("outer|3|9", Runner.Run("call.xmls"));
                Assert.Equal("outer|3|9", Runner.Run("call.xmls"));
            }
            finally
            {
                XMLSGlobal.Debug = true;
            }
        }

        [Fact]
        public void HtmlPageMarkersAndLinks()
        {
            string direct = Runner.Run("page.html");
            Assert.Contains("<h1></h1>", direct);
            Assert.Contains("href=\"t?xmls=next.html\"", direct);
            Assert.Contains("href=\"t?k=1\"", direct);
            Assert.Contains("src=\"file://" + Runner.Module + "img/a.png\"", direct);
            Assert.Contains(" t page.html", direct);
            string shown = Runner.Run("show.xmls");
            Assert.Contains("<h1>Hi</h1>", shown);
            Assert.EndsWith("standard", shown);
        }

        [Fact]
        public void ParseErrorShowsTheErrorPage()
        {
            string page = Runner.Run("bad.xmls");
            Assert.Contains("Script error", page);
            Assert.Contains("Parse error: (line 2: unknown method &#39;if.===&#39;)", page);
        }

        [Fact]
        public void RuntimeErrorInRequestModeIsPlainText()
        {
            XMLSGlobal.Directory = "file://" + Runner.Dir;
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
