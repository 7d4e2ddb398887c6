/*
 * Runs script files end to end and checks the page text they produce. Most tests hand a file name
 * to the shared Runner, which loads, runs and returns the buffer. A few tests build XMLSEnviron,
 * XMLSParse, XMLSNode or XMLSHtmlFormat directly, to reach cases a whole run does not expose.
 * XMLSGlobal.Debug and XMLSGlobal.Directory are process-wide statics that some tests change. The
 * "AppCommand" collection keeps xUnit from running this class in parallel with other classes of
 * that collection.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using WELVINIA;
using XMLSCore;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Core
{
    /// <summary>
    /// Runs the scripts of tests/data/XMLSCore as the program does: XMLSEnviron loads the file with the
    /// script engine, XMLSShell runs main, and the page is read from GetBuffer(). The scripts are
    /// copied into a module folder "t" next to the application's resource.xml.
    /// </summary>
    [Collection("AppCommand")]
    public class ScriptTests
    {
        /// <summary>
        /// Shared by every test. The lambda builds a new XMLSScriptEngine each time the runner
        /// calls it. Runner.Module and Runner.Dir give the folders the asserts below build paths
        /// from.
        /// </summary>
        static readonly ScriptRunner Runner = new ScriptRunner("xmlscore", "t", () => new XMLSScriptEngine(), "XMLSCore");

        [Fact]
        public void FunctionsBindArgumentsByPositionAndSubsShareVariables()
        {
            // The result is three parts joined by '|'. A wrong part shows whether positional
            // argument binding or variable sharing between subs broke.
            Assert.Equal("outer|3|9", Runner.Run("call.xmls"));
        }

        [Fact]
        public void FunctionsAreRegisteredWhenTheTreeComesFromTheCache()
        {
            // With Debug off, the second run of the same file may take its parsed tree from the
            // cache. The second identical assert checks that functions are still registered on
            // that path.
            XMLSGlobal.Debug = false;
            try
            {
                Assert.Equal("outer|3|9", Runner.Run("call.xmls"));
                Assert.Equal("outer|3|9", Runner.Run("call.xmls"));
            }
            finally
            {
                // Runs even when an assert throws, because every other test reads the same static
                // flag.
                XMLSGlobal.Debug = true;
            }
        }

        [Fact]
        public void HtmlPageMarkersAndLinks()
        {
            string direct = Runner.Run("page.html");
            // Nothing sets a title when the page runs on its own, so the heading stays empty.
            Assert.Contains("<h1></h1>", direct);
            // Links in the page are rewritten against the module name "t". A page link becomes a
            // ?xmls= request, and a query-only link keeps its query.
            Assert.Contains("href=\"t?xmls=next.html\"", direct);
            Assert.Contains("href=\"t?k=1\"", direct);
            // Relative image sources become file URLs under the module folder.
            Assert.Contains("src=\"file://" + Runner.Module + "img/a.png\"", direct);
            Assert.Contains(" t page.html", direct);
            // show.xmls supplies the title, so the heading now holds "Hi".
            string shown = Runner.Run("show.xmls");
            Assert.Contains("<h1>Hi</h1>", shown);
            Assert.EndsWith("standard", shown);
        }

        [Fact]
        public void ParseErrorShowsTheErrorPage()
        {
            string page = Runner.Run("bad.xmls");
            Assert.Contains("Script error", page);
            // The quotes arrive as &#39; because the message is HTML-encoded on the error page.
            Assert.Contains("Parse error: (line 2: unknown method &#39;if.===&#39;)", page);
        }

        [Fact]
        public void RuntimeErrorInRequestModeIsPlainText()
        {
            // Request mode resolves the module folder from this URL prefix, not from the runner.
            XMLSGlobal.Directory = "file://" + Runner.Dir;
            // The host part "t" names the module and the xmls query value names the script. k=v is
            // an extra query pair.
            XMLSUrl url = new XMLSUrl("about:t?xmls=err.xmls&k=v");
            XMLSEnviron environ = new XMLSEnviron(url, XMLSMode.Request);
            XMLSScript script = new XMLSScriptEngine();
            // Loading succeeds. The failure only happens while main runs.
            Assert.True(environ.Load(script));
            Assert.Equal(XMLSReturn.Error, new XMLSShell(script, environ).Parse());
            Assert.True(environ.Error);
            // The text written before the failure is followed by the bare error message, with no
            // error-page markup around it.
            Assert.Equal("beforeNot found: nosuch", environ.GetBuffer());
        }

        [Fact]
        public void XmlValueAndTrailingBackslash()
        {
            // a $var of an !xml value holds the tag's value; a template may end in a backslash
            Assert.Equal("A|ab\\", Runner.Run("value.xmls"));
        }

        [Fact]
        public void UnendedArgumentOrStatementIsAParseError()
        {
            string page = Runner.Run("unended.xmls");
            Assert.Contains("Parse error: (line 2: &#39;)&#39; expected)", page);
            XMLSNode node = new XMLSNode();
            // Parsing "abc" as an assignment reaches the end of the input with no ';'.
            XMLSParse parse = new XMLSParse(new XMLSScriptEngine(), null, "abc");
            Assert.False(parse.ParseAssignment(node));
            Assert.EndsWith("';' expected at the end of the statement", parse.ErrorDescription);
        }

        [Fact]
        public void BoolAttributeThatIsNoBoolIsAValueError()
        {
            // Load without Parse gives a shell whose Environ can record errors.
            XMLSShell shell = Runner.Load("call.xmls", new NameValueCollection(), XMLSMode.Static);
            XMLSNode node = new XMLSNode();
            node.Attribute = new List<XMLSNode> { new XMLSNode { NodeType = XMLSNodeType.Value, Value = "1" } };
            bool b;
            // A value node "1" is not accepted as a bool. The call fails and also flags the
            // environment.
            Assert.False(node.TryGetAttribute(shell, 0, out b));
            Assert.True(shell.Environ.Error);
        }

        [Fact]
        public void PrivateDataEntries()
        {
            XMLSEnviron environ = new XMLSEnviron("t", "p.html", new NameValueCollection(), XMLSMode.Core);
            // There are four {%...} markers, indexed 0 to 3. Marker 0 carries data=1, marker 1 is
            // named y, marker 2 is goto=y, and marker 3 is named z.
            XMLSHtmlFormat format = new XMLSHtmlFormat(environ, "p.html", "a{%data=1}b{%name=y;title=T}c{%goto=y}d{%name=z}e", 0);
            Assert.Equal("1", format.GetEditData(0));
            // Index 2 is goto=y, so the data lands on the marker named y. Rebuild shows data=G
            // appended to marker 1, not to marker 2.
            Assert.True(format.SetEditData(2, "G"));
            Assert.True(format.SetEditData(3, "N"));
            Assert.Equal("a{%data=1}b{%name=y;title=T;data=G}c{%goto=y}d{%name=z;data=N}e", format.Rebuild());
            // Reading through the goto marker gives the data of its target.
            Assert.Equal("G", format.GetEditData(2));
            // Two markers share the name y. A lookup by name returns the data of the later one, 3.
            format = new XMLSHtmlFormat(environ, "p.html", "{%data=2;name=y}{%name=y;data=3}", 0);
            Assert.Equal("3", format.GetEditData("y"));
        }
    }
}
