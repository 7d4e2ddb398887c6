/*
 * Exercises the tag library's file, map and array, csv/table/row, content, include, assembly,
 * control, ftp and mail methods through generated scripts. MailFtpServers starts an FTP server and
 * an SMTP server as python3 modules on free loopback ports. It waits until each accepts a
 * connection and kills both in Dispose. Each test calls Run with the body of a main function. Run
 * writes the body into the module folder under the test's name and runs it in Static mode with
 * query k=v0. It keeps the return code in ret and returns the page with the module path replaced
 * by "M/".
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using WELVINIA;
using XMLSCore;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Tags
{
    /// <summary>
    /// An FTP server (Debian's python3-pyftpdlib, user u, password p) and an SMTP server (Debian's
    /// python3-aiosmtpd, writing each mail into a maildir), each on a free 127.0.0.1 port.
    /// </summary>
    public class MailFtpServers : IDisposable
    {
        /// <summary>
        /// A new Guid per fixture keeps runs apart. The ftp subfolder is the server root, and the
        /// mail subfolder receives the SMTP mail.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "xmlstagsrv_" + Guid.NewGuid().ToString("N")) + "/";
        public readonly int FtpPort, SmtpPort;
        readonly Process ftp, smtp;

        public MailFtpServers()
        {
            Directory.CreateDirectory(Root + "ftp");
            FtpPort = FreePort();
            // -w allows uploads, -d sets the served folder, and -u/-P set the only login, u/p.
            ftp = Start("-m pyftpdlib -i 127.0.0.1 -p " + FtpPort + " -w -d " + Root + "ftp -u u -P p", FtpPort);
            SmtpPort = FreePort();
            // The Mailbox handler writes each message into a maildir under Root/mail.
            // SendMailReachesTheSmtpServer reads it from mail/new.
            smtp = Start("-m aiosmtpd -n -l 127.0.0.1:" + SmtpPort + " -c aiosmtpd.handlers.Mailbox " + Root + "mail", SmtpPort);
        }

        public static int FreePort()
        {
            // Port 0 makes the OS pick an unused port. The listener is stopped so the server can
            // bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static Process Start(string args, int port)
        {
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", args);
            info.UseShellExecute = false;
            // Both streams are redirected and read asynchronously below, so a full pipe buffer
            // cannot stall the server.
            info.RedirectStandardOutput = info.RedirectStandardError = true;
            Process p = Process.Start(info);
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // Polls up to 100 times at 100 ms, about ten seconds, until a TCP connection succeeds.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return p; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // Reached only if the port never accepted. The message carries the command line.
            throw new Exception("server did not start: " + args);
        }

        public void Dispose()
        {
            foreach (Process p in new[] { ftp, smtp })
            {
                // Each process has its own try, so a failure on one still lets the other be
                // stopped.
                try { p.Kill(); p.WaitForExit(5000); } catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// The file, csv, table, row, content, include, assembly, control and ftp tags, run from .xmls
    /// scripts through XMLSEnviron, XMLSScriptEngine and XMLSShell as the program joins them. Each
    /// test writes its script (named after the test) into the module folder "f", beside the files
    /// of tests/data/XMLSTag, and reads the page the script wrote.
    /// </summary>
    [Collection("AppCommand")]
    public class FileNetTagTests : IClassFixture<MailFtpServers>
    {
        static readonly ScriptRunner Runner = new ScriptRunner("xmlstag", "f", () => new XMLSScriptEngine(), "XMLSTag");
        /// <summary>
        /// The module folder path. Tests create files here, and Run replaces it with "M/" in the
        /// page text.
        /// </summary>
        static readonly string Mod = Runner.Module;
        readonly MailFtpServers srv;
        /// <summary>
        /// Parse result of the latest Run, checked by tests that expect Error or Continue.
        /// </summary>
        XMLSReturn ret;

        public FileNetTagTests(MailFtpServers servers)
        {
            srv = servers;
            // The map.*Global methods use data/global.xml, so the data folder must exist.
            Directory.CreateDirectory(Mod + "data");
        }

        /// <summary>
        /// CallerMemberName supplies the calling test's name, so each test writes and runs its own
        /// .xmls file. Text in more goes after the main function, for example extra functions.
        /// </summary>
        string Run(string main, string more = "", [CallerMemberName] string name = null)
        {
            string file = name + ".xmls";
            File.WriteAllText(Mod + file, "<function ref=\"main\">\n" + main + "\n</function>\n" + more);
            NameValueCollection query = new NameValueCollection();
            // This query pair reappears in the pager links as ?k=v0&p=.
            query["k"] = "v0";
            XMLSShell shell = Runner.Load(file, query, XMLSMode.Static);
            ret = shell.Parse();
            return shell.Environ.GetBuffer().Replace(Mod, "M/");
        }

        [Fact]
        public void FileTagMethodsWorkInsideTheModule()
        {
            string page = Run(@"
    <file.saveText path=""a.txt"" text=""hello"" endcode=""utf-16""/>
    <file.createDirectory path=""d""/>
    <file.copyFile src=""a.txt"" target=""d/b.txt"" overwrite=""1""/>
    <file.copyFile src=""a.txt"" target=""d/b.txt"" overwrite=""1""/>
    <file.moveFile src=""d/b.txt"" target=""d/c.txt""/>
    <file.copyDirectory src=""d"" target=""d2""/>
    a = $file.existsFile(d/b.txt);
    b = $file.existsFile(d2/c.txt);
    <file.deleteFile path=""d2/c.txt""/>
    <file.deleteDirectory path=""d2"" recursive=""1""/>
    c = $file.existsDirectory(d2);
    e = $file.readText(d/c.txt,utf-16);
    <file.saveText path=""u.txt"" text=""plain""/>
    u = $file.readText(u.txt);
    n = $file.getFileLength(a.txt);
    t = $file.getLastWriteTime(a.txt);
    l = $file.getFiles(d,*.txt);
    s = $file.getDirectories(/);
    <content.write value=""^{*a}{*b}{*c}|{*e}|{*u}|{*n}|{$file.getExtension(a.txt)}|{$file.getFileName(d/c.txt)}|{$file.getFileTitle(d/c.txt)}|""/>
    <content.write value=""^{$file.getDirectoryName(d/c.txt)}|{$file.combine(d,x.txt)}|{$file.getFilePath(a.txt)}|{$file.getTextEncode(a.txt)}|{@l.count()}|{@s.count()}|{@l.get(0)}|""/>
    <content.write value=""@t""/>");
            // a is 0 because b.txt was moved away, b is 1 from the copied folder, and c is 0 after
            // the recursive delete. 12 is "hello" in UTF-16: 5×2 bytes plus a 2-byte BOM. The
            // directory count is taken from disk because other tests leave folders in the module.
            // Joined paths show a doubled slash after "M/".
            Assert.Equal("010|hello|plain|12|.txt|c.txt|c|M/d|M//d/x.txt|M//a.txt|utf-16|1|" + Directory.GetDirectories(Mod).Length + "|c.txt|" + File.GetLastWriteTime(Mod + "a.txt"), page);
            Assert.False(Directory.Exists(Mod + "d2"));
        }

        [Fact]
        public void AFileThatIsNotThereIsAnIOError()
        {
            // The text written before the failing read stays on the page, followed by the IO error
            // message.
            Assert.StartsWith("before|Input/output error", Run(@"
    <content.write value=""before|""/>
    <file.readText path=""none.txt""/>
    <content.write value=""after""/>"));
            Assert.Equal(XMLSReturn.Error, ret);
        }

        [Fact]
        public void MapAndArrayFilesAndTheModuleGlobals()
        {
            // The module globals start with a=1.
            File.WriteAllText(Mod + "data/global.xml", "<map><item name=\"a\">1</item></map>");
            // In order, the six parts are: c from the saved map is 3, and item 1 of the saved
            // array is y. g still holds a=1, loaded before setGlobal, while getGlobal(a) now gives
            // 9. Saving g writes z=26 and also puts its a=1 back over the 9.
            Assert.Equal("3|y|1|9|26|1", Run(@"
    <map.loadXml value=""&lt;map&gt;&lt;item name='c'&gt;3&lt;/item&gt;&lt;/map&gt;"" name=""m""/>
    <m.save path=""m.xml""/>
    <array.loadXml value=""&lt;a&gt;&lt;item&gt;x&lt;/item&gt;&lt;item&gt;y&lt;/item&gt;&lt;/a&gt;"" name=""a""/>
    <a.save path=""a.xml""/>
    g = $map.loadGlobal();
    <map.setGlobal id=""a"" value=""9""/>
    n = $map.load(m.xml);
    b = $array.load(a.xml);
    <content.write value=""^{@n.get(c)}|{@b.get(1)}|{@g.get(a)}|{$map.getGlobal(a)}|""/>
    <g.set id=""z"" value=""26""/>
    <g.saveGlobal/>
    <content.write value=""^{$map.getGlobal(z)}|{$map.getGlobal(a)}""/>"));
        }

        [Fact]
        public void EmptyArrayAndMapFilesLoadBackEmpty()
        {
            // Saved empty array, map and globals load back with count 0, and a missing global
            // reads as empty text. After the global is set, it reads 9. An empty <a></a> cell,
            // read as an array through the table or the row, and loadXml of <a/> or <m/>, each
            // count 0.
            Assert.Equal("0|0|0||9|0|0|0|0", Run(@"
    <array name=""e""/>
    <e.save path=""e.xml""/>
    <map name=""m""/>
    <m.save path=""m.xml""/>
    <m.saveGlobal/>
    a = $array.load(e.xml);
    n = $map.load(m.xml);
    g = $map.loadGlobal();
    <content.write value=""^{@a.count()}|{@n.count()}|{@g.count()}|{$map.getGlobal(k)}|""/>
    <map.setGlobal id=""k"" value=""9""/>
    <content.write value=""^{$map.getGlobal(k)}""/>
    c = $csv();
    <c.load file=""people.csv""/>
    <c.setAt row=""2"" col=""4"" value=""&lt;a&gt;&lt;/a&gt;""/>
    <c.getTable columns=""name,age,born,tags"" row=""2"" name=""t""/>
    ta = @t.getArray(0,tags);
    w = @t.get(0);
    wa = @w.getArray(tags);
    <array.loadXml value=""&lt;a/&gt;"" name=""xa""/>
    <map.loadXml value=""&lt;m/&gt;"" name=""xm""/>
    <content.write value=""^|{@ta.count()}|{@wa.count()}|{@xa.count()}|{@xm.count()}""/>"));
        }

        [Fact]
        public void AMapFromTheCacheIsTheScriptsOwnCopy()
        {
            XMLSGlobal.Debug = false;
            try
            {
                // Debug is off, so both loads come from the cache. Changing x and clearing g does
                // not reach the later loads y and h, which still count 1 each.
                Assert.Equal("1|1", Run(@"
    <map.loadXml value=""&lt;map&gt;&lt;item name='a'&gt;1&lt;/item&gt;&lt;/map&gt;"" name=""m""/>
    <m.save path=""c.xml""/>
    <m.saveGlobal/>
    x = $map.load(c.xml);
    <x.set id=""b"" value=""2""/>
    g = $map.loadGlobal();
    <g.clear/>
    y = $map.load(c.xml);
    h = $map.loadGlobal();
    <content.write value=""^{@y.count()}|{@h.count()}""/>"));
            }
            finally
            {
                XMLSGlobal.Debug = true;
            }
        }

        [Fact]
        public void CsvTableAndRowMethods()
        {
            string page = Run(@"
    c = $csv();
    <c.load file=""people.csv""/>
    <c.setAt row=""3"" col=""2"" value=""42""/>
    <c.getTable columns=""name,age,born,tags"" row=""2"" name=""t""/>
    <content.write value=""^{@c.getAt(2,1)}|{@c.rowCount()}|{@c.colCount()}|{@t.count()}|{@t.getString(1,name)}|{@t.getNumber(1,age)}|""/>
    w = @t.get(0);
    a = @w.getArray(tags);
    m = @t.getMap(1,tags);
    <content.write value=""^{@w.get(name)}|{@w.getNumber(age)}|{@w.getDatetime(born)}|{@w.count()}|{@a.get(1)}|{@m.get(k)}|""/>
    <t.list format=""#[{*name}:{*age}]"" varRow=""r"" varId=""i"" name=""l""/>
    <w.list format=""#({*i}={*v})"" range=""name|age"" varValue=""v"" varId=""i"" name=""l2""/>
    <content.write value=""^{*l}{*l2}""/>
    <t.foreach varRow=""r"" varId=""i""><content.write value=""^{*i}""/></t.foreach>
    x = @w.toMap();
    y = @w.toArray();
    <content.write value=""^|{@x.get(age)}|{@y.get(2)}|""/>
    n = $csv();
    <n.addTable table=""@t"" beginCol=""2""/>
    <n.addArray array=""@y""/>
    <n.save file=""out.csv"" encodding=""utf-16""/>
    <content.write value=""@n.toString()""/>");
            // people.csv has a header row plus ann and bo. Row and column in getAt/setAt count
            // from 1 with the header as row 1, so (2,1) is ann and (3,2) sets bo's age to 42.
            // Indexes into the table count from 0. "bo, b" and the map XML are quoted in the CSV,
            // with inner quotes doubled. foreach writes ids 0 and 1.
            Assert.Equal("ann|3|4|2|bo, b|42|ann|30|1990-01-02|4|y|v|[ann:30][bo, b:42](name=ann)(age=30)01|30|1990-01-02|\r\n"
                + "ann,30,1990-01-02,<a><item>x</item><item>y</item></a>\r\n\"bo, b\",42,1980-05-06,\"<m><item name=\"\"k\"\">v</item></m>\"\r\n"
                + "ann,30,1990-01-02,<a><item>x</item><item>y</item></a>\r\n", page);
            // The saved file starts with FF FE, the little-endian UTF-16 byte order mark. Next
            // come CR 0 LF 0, the empty first line in UTF-16LE, then the first byte of "ann".
            Assert.Equal(new byte[] { 0xFF, 0xFE, 13, 0, 10, 0, (byte)'a' }, new ArraySegment<byte>(File.ReadAllBytes(Mod + "out.csv"), 0, 7));
        }

        [Fact]
        public void RowListWithoutItsVariablesAndABreakInTableForeach()
        {
            // Without varRow or varId, the row list still emits its format once per range entry,
            // giving [x][x]. The break stops table.foreach after row 0.
            Assert.Equal("[x][x]|0|", Run(@"
    c = $csv();
    <c.load file=""people.csv""/>
    <c.getTable columns=""name,age"" row=""2"" name=""t""/>
    w = @t.get(0);
    <w.list format=""#[x]"" range=""name|age"" name=""l""/>
    <content.write value=""^{*l}|""/>
    <table.foreach ref=""t"" varRow=""r"" varId=""i""><content.write value=""^{*i}|""/><break/></table.foreach>"));
            // A break that ends the loop makes Parse return Continue.
            Assert.Equal(XMLSReturn.Continue, ret);
        }

        [Fact]
        public void ContentTagMethods()
        {
            string page = Run(@"
    <content.set id=""title"" value=""Hi""/>
    <content.write value=""$content.get(title)""/>
    <content.html path=""page.html""/>
    v = text;
    <content.text path=""note.txt""/>
    <content.write value=""$content.eval(x.html,&lt;i&gt;{*title}&lt;/i&gt;)""/>
    <content.write value=""^|{$content.file()}|{$content.path()}|{$content.root()}|{$content.getMode()}|{$content.getLength()}|""/>
    <content.html path=""none.html""/>");
            // 26 is the length of the page before the write that asks for it. That is "Hi" (2),
            // "<b>Hi</b>" (9), "T:text" (6) and "<i>Hi</i>" (9). This Static run reports its mode
            // as "task". A missing html file is written as a File stream error with its module
            // path.
            Assert.Equal("Hi<b>Hi</b>T:text<i>Hi</i>|ContentTagMethods.xmls|file://M/|f|task|26|File stream error: Could not find file \"M/none.html\"", page);
        }

        [Fact]
        public void IncludeRunsAFunctionWithArgumentsOrAPage()
        {
            // in a page, a path is read from the page's own folder
            Directory.CreateDirectory(Mod + "inc");
            // outer.html includes part.html from its own folder inc/, which gives [P].
            File.WriteAllText(Mod + "inc/outer.html", "[{$include(part.html)}]");
            File.WriteAllText(Mod + "inc/part.html", "P");
            // a holds "lib-main|", 9 characters, which is the 9 before [P]. Including a method
            // that does not exist adds no text. The missing page's error names the module folder,
            // not inc/.
            Assert.Equal("show:1+2|[lib-main|][<b>Hi</b>]9[P]Extension error: Could not find file \"M/none.html\"", Run(@"
    <content.set id=""title"" value=""Hi""/>
    <content.write value=""$include(lib.xmls,show,1,2)""/>
    <include path=""lib.xmls"" name=""a""/>
    <include path=""page.html"" name=""b""/>
    <content.write value=""^[{*a}][{*b}]{@a.length()}""/>
    <content.html path=""inc/outer.html""/>
    <include path=""lib.xmls"" method=""nosuch""/>
    <include path=""none.html""/>"));
        }

        [Fact]
        public void AssemblyRunsAnotherScript()
        {
            // times comes from the function appended after main and gives 5*6=30. The named
            // attributes a and b give 8+9=17. The final call to add without arguments fails with a
            // Not found message listing path and method.
            Assert.Equal("task|standard|3|7|30|v1|17|Not found: \r\npath=lib.xmls\r\nmethod=add\r\n??=", Run(@"
    s = $assembly(lib.xmls,task);
    d = $assembly(lib.xmls,standard);
    <content.write value=""^{@s.mode()}|{@d.mode()}|{@s.add(1,2)}|{$assembly.execute(lib.xmls,add,3,4)}|{$assembly.call(times,5,6)}|""/>
    <s.setQuery id=""k"" value=""v1""/>
    <assembly.wait time=""1""/>
    <assembly.sleep time=""1""/>
    <content.write value=""^{@s.query()}|""/>
    <assembly.execute path=""lib.xmls"" method=""add"" a=""8"" b=""9"" name=""e""/>
    <content.write value=""^{*e}|""/>
    <s.clear/>
    <assembly.execute path=""lib.xmls"" method=""main""/>
    <assembly.execute path=""lib.xmls"" method=""add""/>", @"
<function ref=""times"" value=""a,b"">
    <return value=""%{*a}*{*b}""/>
</function>"));
            // That final failing execute leaves the whole run at Error.
            Assert.Equal(XMLSReturn.Error, ret);
        }

        [Fact]
        public void ControlTextMethodsAndPager()
        {
            string page = Run(@"
    <content.write value=""^{$control.md5(abc)}|{$control.htmlEncode(&lt;a&amp;b&gt;)}|{$control.htmlDecode(&amp;lt;x&amp;gt;)}|{$control.urlEncode(a b&amp;c)}|{$control.urlDecode(a%20b)}|{$control.urlEncode(中,gb2312)}|""/>
    <content.write value=""^{$control.stripHtml(&lt;p&gt;hi &lt;b&gt;there&lt;/b&gt;&lt;/p&gt;)}|{$control.getFileUrl(http://h/a/b.html,../c.png)}|{$control.getUrlPart(host,http://ex.com:8/p?x=1)}|{$control.getUrlPart(query,http://ex.com:8/p?x=1)}|""/>
    <content.write value=""^{$control.rand(6,0)}|{$control.rand(4,1)}|""/>
    <control.pager count=""35"" size=""10"" page=""2"" query=""p"" format=""#{=ctrl}{*home} {*prev} {*next} {*last} {*page}/{*pages} {*listPage}{=option}&lt;{*text}&gt;{=selected}[{*text}]"" listPage=""1"" name=""q""/>
    <content.write value=""@q""/>
    <control.pager count=""35"" size=""10"" page=""0"" query=""p"" format=""#{=ctrl}{*home} {*listPage}{=option}&lt;{*text}&gt;{=selected}[{*text}]"" listPage=""1"" startPage=""0"" name=""q0""/>
    <content.write value=""^|{*q0}""/>");
            string[] part = page.Split('|');
            // The MD5 is uppercase hex. urlEncode turns the space into '+' and & into %26. In
            // gb2312 the character encodes to the two bytes %d6%d0. getFileUrl resolves ../c.png
            // against the page folder /a/, giving /c.png. getUrlPart drops the port from the host
            // and keeps the '?' of the query.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72|&lt;a&amp;b&gt;|<x>|a+b%26c|a b|%d6%d0|hi there|http://h/c.png|ex.com|?x=1",
                string.Join("|", part, 0, 10));
            // rand with 0 gives digits, and with 1 gives letters.
            Assert.Matches("^[0-9]{6}$", part[10]);
            Assert.Matches("^[a-zA-Z]{4}$", part[11]);
            string q = "file://M/ControlTextMethodsAndPager.xmls?k=v0&p=";
            // 35 items at 10 per page make 4 pages. On page 2, home and prev point to 1, next to 3
            // and last to 4. The option list shows the selected page in brackets.
            Assert.Equal(q + "1 " + q + "1 " + q + "3 " + q + "4 2/4 <1>[2]<3>", part[12]);
            // With startPage 0, the page numbers start at 0, so home points to p=0 and page 0 is
            // the selected option.
            Assert.Equal(q + "0 [0]<1>", part[13]);
        }

        [Fact]
        public void ControlImageMethods()
        {
            using (Bitmap b = new Bitmap(200, 100))
                b.Save(Mod + "img.png", System.Drawing.Imaging.ImageFormat.Png);
            using (Bitmap b = new Bitmap(20, 10))
                b.Save(Mod + "mark.png", System.Drawing.Imaging.ImageFormat.Png);
            // The two "1" results are the return values of reduceImage and convertImage.
            Assert.Equal("200x100|1|1|", Run(@"
    z = $control.getImageSize(img.png);
    <content.write value=""^{@z.get(width)}x{@z.get(height)}|{$control.reduceImage(img.png,small.jpg,50,80)}|{$control.convertImage(img.png,img.jpg)}|""/>
    <control.thumbnail src=""img.png"" target=""th.png"" width=""50"" height=""40"" mode=""5""/>
    <control.waterImage src=""img.png"" target=""w1.jpg"" type=""0"" value=""Hello"" alpha=""0.5"" position=""6""/>
    <control.waterImage src=""img.png"" target=""w2.jpg"" type=""1"" value=""mark.png"" alpha=""0.5"" position=""1""/>"));
            // small.jpg keeps the 2:1 shape at 100x50, thumbnail mode 5 gives exactly 50x40, and
            // both watermarks keep the source size.
            foreach (string f in new[] { "small.jpg:100x50", "img.jpg:200x100", "th.png:50x40", "w1.jpg:200x100", "w2.jpg:200x100" })
                using (Image img = Image.FromFile(Mod + f.Split(':')[0]))
                    Assert.Equal(f, f.Split(':')[0] + ":" + img.Width + "x" + img.Height);
        }

        [Fact]
        public void FtpTagMethodsAgainstARealServer()
        {
            File.WriteAllText(Mod + "up.txt", "up data");
            string ftp = srv.Root + "ftp/";
            // up.txt holds "up data", 7 bytes. The file details list has 2 entries, up.txt and
            // dir1. After the rename, the download reads back the same text. A file uploaded
            // inside dir1 exists there, and the listing of dir1 holds sub. After the removals,
            // dir1 is reported missing.
            Assert.Equal("1|1|7|up.txt|dir1|2|up data|1|sub|0", Run(@"
    f = $ftp(127.0.0.1:" + srv.FtpPort + @",u,p,/);
    <f.createDirectory directoryName=""dir1""/>
    <f.upload fileName=""up.txt""/>
    <content.write value=""^{@f.fileExist(up.txt)}|{@f.directoryExist(dir1)}|{@f.getFileSize(up.txt)}|""/>
    l = @f.getFileList(*.txt);
    d = @f.getDirectoryList();
    x = @f.getFileDetails();
    <f.rename fileName=""up.txt"" newFileName=""up2.txt""/>
    <f.download filePath=""down.txt"" fileName=""up2.txt""/>
    <content.write value=""^{@l.get(0)}|{@d.get(0)}|{@x.count()}|{$file.readText(down.txt)}|""/>
    <f.gotoDirectory directoryName=""dir1""/>
    <f.createDirectory directoryName=""sub""/>
    <f.upload fileName=""up.txt""/>
    <content.write value=""@f.fileExist(up.txt)""/>
    <f.delete fileName=""up.txt""/>
    <f.gotoDirectory directoryName=""/"" isRoot=""1""/>
    s = @f.getDirectoryList(dir1);
    <content.write value=""^|{@s.get(0)}""/>
    <f.removeDirectory folderName=""dir1/sub""/>
    <f.removeDirectory folderName=""dir1""/>
    <f.delete fileName=""up2.txt""/>
    <content.write value=""^|{@f.directoryExist(dir1)}""/>"));
            // The server folder ends empty, so every upload and directory was removed through FTP.
            Assert.Empty(Directory.GetFileSystemEntries(ftp));
        }

        [Fact]
        public void AWrongFtpPasswordIsReported()
        {
            // 530 is the FTP reply for a failed login. The run stops at the first tag that
            // contacts the server.
            Assert.StartsWith("Bad URL: The remote server returned an error: (530)", Run(@"
    f = $ftp(127.0.0.1:" + srv.FtpPort + @",u,wrong,/);
    <f.getFileDetails/>"));
            Assert.Equal(XMLSReturn.Error, ret);
        }

        [Fact]
        public void SendMailReachesTheSmtpServer()
        {
            Assert.Equal("1", Run(@"
    who = Ann;
    <control.sendMail host=""127.0.0.1"" username=""u"" password=""p"" ssl=""0"" port=""" + srv.SmtpPort + @""" from=""a@x.org"" to=""b@y.org"" html=""0"" encoding=""utf-8"" subject=""Hi there"" name=""r"">Body for {*who}</control.sendMail>
    <content.write value=""@r""/>"));
            string mail = File.ReadAllText(Directory.GetFiles(srv.Root + "mail/new")[0]);
            Assert.Contains("Subject: Hi there", mail);
            Assert.Contains("To: b@y.org", mail);
            // The body is checked in Base64 of its UTF-8 bytes, the form it has in the stored
            // mail.
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("Body for Ann")), mail);
        }

        [Fact]
        public void SendMailToAPortWithNoServerGivesZeroAndAMailError()
        {
            // FreePort returns a port with nothing listening, so the connection fails.
            string page = Run(@"
    <control.sendMail host=""127.0.0.1"" username=""u"" password=""p"" ssl=""0"" port=""" + MailFtpServers.FreePort() + @""" from=""a@x.org"" to=""b@y.org"" html=""0"" encoding=""utf-8"" subject=""s"" body=""b"" name=""r""/>
    <content.write value=""@r""/>");
            Assert.StartsWith("Mail error: ", page);
            // The mail error message is written first, then r, which holds 0.
            Assert.EndsWith("0", page);
        }
    }
}
