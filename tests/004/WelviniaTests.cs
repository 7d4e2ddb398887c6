using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using WELVINIA;
using Xunit;

namespace Welneza.Tests
{
    public class WelviniaTests
    {
        static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "004");

        const string Page = "<div id=\"nav\"><ul><li>x</li></ul></div>"
            + "<div id=\"main\"><div class=\"in\">A<div>B</div></div>"
            + "<ul><li><a href=\"a.html\">One</a></li><li><a href='b.html' class=k>Two</a></li><li><a>Three</a></li></ul>"
            + "<img src=\"p.gif\"></div>";

        [Fact]
        public void Format_SymbolsInteriorEscapeAndSections()
        {
            XMLSFormat f = new XMLSFormat(@"Hi {*name}\, {#left(title,3,..)}|{#leftw(title,4,~)}|{#leftw(short,4,~)}{=row}[{*id}]");
            Hashtable map = new Hashtable { { "name", "Tom" }, { "title", "中文abc" }, { "short", "ab" }, { "id", 7 } };
            Assert.Equal("Hi Tom, 中文a..|中文~|ab", f.Parse(map));
            Assert.True(f.SetIndex("row"));
            Assert.Equal("[7]", f.Parse(map));
            Assert.False(f.SetIndex("none"));
        }

        [Fact]
        public void Format_RewritesRelativeUrlsAgainstThePage()
        {
            XMLSFormat f = new XMLSFormat("news/list.html",
                "<img src=\"../img/a.gif\"><a href=\"b.html\">x</a><a href=\"http://h/c\">y</a>");
            Assert.Equal("<img src=\"img/a.gif\"><a href=\"news/b.html\">x</a><a href=\"http://h/c\">y</a>", f.Parse(new Hashtable()));
        }

        [Fact]
        public void HtmlExtract_PathsNestingAndLists()
        {
            Assert.Equal("<ul><li><a href=\"a.html\">One</a></li><li><a href='b.html' class=k>Two</a></li><li><a>Three</a></li></ul>",
                XMLSHtmlExtract.OuterHtml(Page, "div.id=main/ul"));
            Assert.Equal("A<div>B</div>", XMLSHtmlExtract.InnerHtml(Page, "div.class=in"));
            Assert.Null(XMLSHtmlExtract.InnerHtml(Page, "div.id=none/ul"));
            Assert.Equal(new object[] { "One", "Two", "Three" }, XMLSHtmlExtract.InnerHtmlList(Page, "a").ToArray());
            Assert.Equal("<li><a>Three</a></li>", XMLSHtmlExtract.OuterHtmlEx(Page, "li", "Three"));
            Assert.Equal("<img src=\"p.gif\">", XMLSHtmlExtract.GetTag(Page, "img"));
            Assert.Equal(4, XMLSHtmlExtract.GetTagList(Page, "li").Count);
            Assert.Equal("k", XMLSHtmlExtract.GetAttribute("<a href='b.html' class=k>Two</a>", "class"));
            Assert.Equal("a", XMLSHtmlExtract.GetTagName("  <A href=x>"));
            Assert.Null(XMLSHtmlExtract.GetTagName("text <b>"));
        }

        [Fact]
        public void HtmlExtract_TagAttributesRoundTrip()
        {
            ArrayList hrefs = XMLSHtmlExtract.GetTagAttribute(Page, "a", "href");
            Assert.Equal(new object[] { "a.html", "b.html", "" }, hrefs.ToArray());
            string html = XMLSHtmlExtract.SetTagAttribute(Page, "a", "href", new ArrayList { "x.html", "y.html", "z.html" });
            Assert.Equal(new object[] { "x.html", "y.html", "" }, XMLSHtmlExtract.GetTagAttribute(html, "a", "href").ToArray());
            Assert.Equal(Page.Replace("a.html", "x.html").Replace("b.html", "y.html"), html);
        }

        [Fact]
        public void HtmlExtract_BlocksAndBlockPath()
        {
            string html = "<p>t</p><div>a</div> mid <table><tr><td>c</td></tr></table>";
            ArrayList block = XMLSHtmlExtract.GetBlock(html, "div|table");
            Assert.Equal(new object[] { "<p>t</p>", "<div>a</div>", " mid ", "<table><tr><td>c</td></tr></table>" }, block.ToArray());
            Assert.Equal("<tr><td>c</td></tr>", XMLSHtmlExtract.GetBlockHtml(html, "div|table", "3"));
            Assert.Null(XMLSHtmlExtract.GetBlock("<p>t</p>", "div|"));
        }

        [Fact]
        public void Verify_RulesTestAndDbValues()
        {
            XMLSVerify v = new XMLSVerify(XMLSDbType.OleDb);
            Assert.True(v.TryParse("age:$number&empty:0|name:$string&length:3&empty:$false|day:$datetime|code:$string&match:^[a-z]+$"));
            string s = "";
            Assert.True(v.Test("age", ref s));
            Assert.Equal("0", s);
            Assert.False(v.IsError());

            s = "12a";
            Assert.False(v.Test("age", ref s));
            Assert.Equal(XMLSError.Number, v.Error);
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
            Assert.False(v.Test("missing", ref s));
            Assert.Equal(XMLSError.Exist, v.Error);

            Assert.Equal("'O''N'", v.GetDbValue("name", "O'N"));
            Assert.Equal("#2020-01-02#", v.GetDbValue("day", "2020-01-02"));
            Assert.Equal("NULL", v.GetDbValue("age", "x"));
            XMLSVerify sql = new XMLSVerify(XMLSDbType.MsSql);
            sql.TryParse("day:$datetime");
            Assert.Equal("'2020-01-02'", sql.GetDbValue("day", "2020-01-02"));
        }

        [Fact]
        public void Csv_LoadQuotedFieldsTablesAndRoundTrip()
        {
            string path = Path.Combine(Data, "items.csv");
            XMLSCsv csv = new XMLSCsv();
            csv.Load(path, null);
            Assert.Equal(4, csv.RowCount);
            Assert.Equal(3, csv.ColCount);
            Assert.Equal("Smith, John", csv[2, 2]);
            Assert.Equal("said \"hi\"", csv[2, 3]);
            Assert.Equal("two\r\nlines", csv[3, 3]);
            Assert.Equal("王", csv[4, 2]);
            Assert.Equal(File.ReadAllText(path), csv.ToString());
            Assert.Throws<ArgumentOutOfRangeException>(() => csv[5, 1]);

            DataTable table = csv.GetDataTable("name,note", 2, 3, 2, -1);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("note", table.Columns[1].ColumnName);
            Assert.Equal("Lee", table.Rows[1]["name"]);

            csv[6, 2] = "z";
            csv.AddArray(new ArrayList { 1, "b" });
            Assert.Equal(7, csv.RowCount);
            Assert.Equal("", csv[5, 1]);
            Assert.Equal("b", csv[7, 2]);
        }

        [Fact]
        public void XmlMap_LoadSetSaveInTheMapTagFormat()
        {
            string path = Path.Combine(Path.GetTempPath(), "h004_map_" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(Data, "application.xml"), path);
            try
            {
                XMLSXmlMap map = new XMLSXmlMap(path);
                Assert.Equal("2", map.GetValue("threads"));
                map.SetValue("threads", 5u);
                map.SetValue("new", "a<b");
                map.Save(path);

                Assert.Equal("5", XMLSXmlMap.GetKeyValue(path, "threads"));
                Assert.Equal("a<b", XMLSXmlMap.GetKeyValue(path, "new"));
                Assert.Equal("about:blank", XMLSXmlMap.GetKeyValue(path, "home"));
                Assert.Null(XMLSXmlMap.GetKeyValue(path, "nokey"));
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                Assert.Equal(4, doc.SelectNodes("/map/item[@name]").Count);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WebRequest_DetectsGb2312AndUtf8Pages()
        {
            HttpListener listener = null;
            int port = 0;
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
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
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
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Ftp_ListsSizesAndMovesBetweenDirectories()
        {
            string root = Path.Combine(Path.GetTempPath(), "h004_ftp_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "f1.txt"), "hello");
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Debian's python3-pyftpdlib: /usr/bin/python3 is the interpreter that has it.
            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -u u -P p -d \"" + root + "\"") { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                for (int i = 0; ; i++)
                {
                    try { new TcpClient("127.0.0.1", port).Close(); break; }
                    catch (SocketException) { if (i > 50) throw; Thread.Sleep(100); }
                }
                XMLSFtp ftp = new XMLSFtp("127.0.0.1:" + port, "u", "p", "");
                Assert.Equal(new[] { "f1.txt" }, ftp.GetFileList("*.txt"));
                Assert.Equal(new[] { "sub" }, ftp.GetDirectoryList());
                Assert.Equal(5, ftp.GetFileSize("f1.txt"));
                Assert.False(ftp.FileExist("sub"));

                ftp.GotoDirectory("sub", false);
                ftp.Upload(Path.Combine(root, "f1.txt"));
                ftp.Rename("f1.txt", "f2.txt");
                Assert.True(File.Exists(Path.Combine(root, "sub", "f2.txt")));
                ftp.GotoDirectory("/", true);
                string local = Path.Combine(root, "down.txt");
                ftp.Download(local, "f1.txt");
                Assert.Equal("hello", File.ReadAllText(local));
            }
            finally
            {
                server.Kill();
                Directory.Delete(root, true);
            }
        }
    }
}
