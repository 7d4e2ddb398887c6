/*
 * Exercises WELVINIA helpers one at a time: the XMLSFormat template language, XMLSVerify field
 * rules and the SQL literals they give, XMLSSql update statements, XMLSHtmlExtract tag paths and
 * XMLSWebRequest page decoding. Most tests build one object and check its results against fixed
 * strings. The web test starts an HttpListener on a random local port and serves the files of
 * tests/data/WELVINIA from a background thread, so the requests go over real HTTP and are stopped
 * in finally.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using WELVINIA;
using Xunit;

namespace Welneza.Tests
{
    public class WelviniaTests
    {
        static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "WELVINIA");

        [Fact]
        public void Format_SymbolsInteriorEscapeAndSections()
        {
            // The expected output shows that {*name} puts in a value and "\," gives a plain comma.
            // left keeps three characters and adds "..". leftw at 4 keeps only the first two
            // characters of the title and adds "~", while "ab" comes back unchanged. Text from
            // {=row} on is left out until SetIndex selects that section.
            XMLSFormat f = new XMLSFormat(@"Hi {*name}\, {#left(title,3,..)}|{#leftw(title,4,~)}|{#leftw(short,4,~)}{=row}[{*id}]");
            Hashtable map = new Hashtable { { "name", "Tom" }, { "title", "中文abc" }, { "short", "ab" }, { "id", 7 } };
            Assert.Equal("Hi Tom, 中文a..|中文~|ab", f.Parse(map));
            // SetIndex gives true for a section that exists, and Parse then gives only that
            // section; an unknown section gives false.
            Assert.True(f.SetIndex("row"));
            Assert.Equal("[7]", f.Parse(map));
            Assert.False(f.SetIndex("none"));
        }

        [Fact]
        public void Format_RewritesRelativeUrlsAgainstThePage()
        {
            XMLSFormat f = new XMLSFormat("news/list.html",
                "<img src=\"../img/a.gif\"><a href=\"b.html\">x</a><a href=\"http://h/c\">y</a>");
            // With the page at news/list.html, "../img/a.gif" climbs out of news to img/a.gif,
            // "b.html" gains the news/ folder, and an absolute URL is left alone.
            Assert.Equal("<img src=\"img/a.gif\"><a href=\"news/b.html\">x</a><a href=\"http://h/c\">y</a>", f.Parse(new Hashtable()));
        }

        [Fact]
        public void Verify_RulesTestAndDbValues()
        {
            XMLSVerify v = new XMLSVerify(XMLSDbType.OleDb);
            // Rules are split by "|" into field:$type, each followed by "&key:value" options.
            // empty:0 makes an empty age pass as "0", and empty:$false rejects an empty name.
            Assert.True(v.TryParse("age:$number&empty:0|name:$string&length:3&empty:$false|day:$datetime|code:$string&match:^[a-z]+$"));
            string s = "";
            Assert.True(v.Test("age", ref s));
            Assert.Equal("0", s);
            Assert.False(v.IsError());

            s = "12a";
            Assert.False(v.Test("age", ref s));
            Assert.Equal(XMLSError.Number, v.Error);
            // The message is the field name followed by the rejected value in parentheses.
            Assert.Equal("age(12a)", v.Message);
            s = "abcd";
            Assert.False(v.Test("name", ref s));
            Assert.Equal(XMLSError.Length, v.Error);
            s = "";
            Assert.False(v.Test("name", ref s));
            Assert.Equal(XMLSError.Empty, v.Error);
            s = "x1";
            Assert.False(v.Test("code", ref s));
            Assert.Equal(XMLSError.Match, v.Error);
            s = "1";
            // A field that has no rule fails with Exist.
            Assert.False(v.Test("missing", ref s));
            Assert.Equal(XMLSError.Exist, v.Error);

            // OleDb quotes strings, doubling a quote inside, and wraps dates in #. An age that is
            // not a number becomes NULL. MsSql writes the same date as a quoted string.
            Assert.Equal("'O''N'", v.GetDbValue("name", "O'N"));
            Assert.Equal("#2020-01-02#", v.GetDbValue("day", "2020-01-02"));
            Assert.Equal("NULL", v.GetDbValue("age", "x"));
            XMLSVerify sql = new XMLSVerify(XMLSDbType.MsSql);
            sql.TryParse("day:$datetime");
            Assert.Equal("'2020-01-02'", sql.GetDbValue("day", "2020-01-02"));
        }

        [Fact]
        public void Verify_RuleValuesKeepTheirColonsAndUpdateNeedsItsKey()
        {
            XMLSVerify v = new XMLSVerify(XMLSDbType.MsSql);
            // The match pattern and the text option both contain colons, and the test expects both
            // to be kept whole; the text then takes the field name's place in the message.
            Assert.True(v.TryParse(@"id:$number&empty:$false|at:$string&match:^\d\d:\d\d$&text:Time (hh:mm)"));
            string s = "12";
            Assert.False(v.Test("at", ref s));
            Assert.Equal("Time (hh:mm)(12)", v.Message);
            s = "12:30";
            Assert.True(v.Test("at", ref s));

            // The key goes unquoted into WHERE and the other fields into SET. A key that fails its
            // rule, or is absent, gives null instead of a statement.
            Assert.Equal("update t set [at]= '12:30'  where [id]=7;", XMLSSql.CreateUpdate("t", "id", new Hashtable { { "id", "7" }, { "at", "12:30" } }, v));
            Assert.Null(XMLSSql.CreateUpdate("t", "id", new Hashtable { { "id", "x" }, { "at", "12:30" } }, v));
            Assert.Null(XMLSSql.CreateUpdate("t", "id", new Hashtable { { "at", "12:30" } }, v));
        }

        [Fact]
        public void HtmlExtract_BlockTextAndPathsOfSeveralSegments()
        {
            string html = "<div>a</div>\n<p>text</p>\n<div>b</div><ul><li a=1><li a=2></ul><li a=3>";
            Assert.Equal("text", XMLSHtmlExtract.GetBlockHtml(html, "div|", "1"));
            // "ul/li" finds only li tags inside a ul, while plain "li" also counts the one after
            // the list, three in all.
            Assert.Equal("<li a=1>", XMLSHtmlExtract.GetTag(html, "ul/li"));
            Assert.Equal(new ArrayList { "<li a=1>", "<li a=2>" }, XMLSHtmlExtract.GetTagList(html, "ul/li"));
            Assert.Equal(3, XMLSHtmlExtract.GetTagList(html, "li").Count);
        }

        [Fact]
        public void WebRequest_DetectsGb2312AndUtf8PagesAndIsAvailableReadsTheHeadStatus()
        {
            HttpListener listener = null;
            int port = 0;
            // Tries random ports from 20000 to 59999 (Next's upper bound is exclusive) until Start
            // succeeds; a failure on the twelfth try (i = 11) is rethrown.
            for (int i = 0; listener == null; i++)
            {
                port = new Random().Next(20000, 60000);
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try { listener.Start(); }
                catch (Exception) { listener = null; if (i > 10) throw; }
            }
            Thread server = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Stop is called in finally, which ends the thread.
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    // The URL path names a file in the data folder. The content type names no
                    // charset, so the client has to tell GB2312 from UTF-8 without help from the
                    // header.
                    byte[] body = File.ReadAllBytes(Path.Combine(Data, context.Request.Url.AbsolutePath.TrimStart('/')));
                    context.Response.ContentType = "text/html";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            server.IsBackground = true;
            server.Start();
            try
            {
                string root = "http://127.0.0.1:" + port + "/";
                const string text = "北京是中华人民共和国的首都";
                Assert.Contains(text, new XMLSWebRequest().Get(root + "page_gb2312.html"));
                Assert.Contains(text, new XMLSWebRequest().Get(root + "page_utf8.html"));
                Assert.Contains("<p>首都</p>", new XMLSWebRequest().Get(root + "page_meta_gb2312.html"));
                Assert.True(XMLSWebRequest.IsAvailable(root + "page_utf8.html"));
                // Nothing is expected to listen on loopback port 1, so IsAvailable should give
                // false there.
                Assert.False(XMLSWebRequest.IsAvailable("http://127.0.0.1:1/"));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
