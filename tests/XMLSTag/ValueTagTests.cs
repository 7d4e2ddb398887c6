/*
 * Runs small scripts through the real script pipeline and checks the variables they leave behind.
 * Run writes the given statements into a main function, loads the file with a fixed query string
 * through the shared ScriptRunner, parses it and stores the result in ret. Vars flattens the
 * chosen variables into one comparable string, and Types prints each one's type or "unset". A test
 * that runs several scripts passes a distinct name for each so they get separate files.
 * XMLSGlobal.AppCommand is swapped in one test and put back in a finally block;
 * XMLSGlobal.Application is filled once and then written to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using WELVINIA;
using XMLSCore;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Tags
{
    /// <summary>
    /// Runs small .xmls scripts through XMLSEnviron, XMLSScriptEngine and XMLSShell as the program
    /// joins them, then reads the variables the script set. Each test writes its own file (named
    /// after the test, so the parse cache never mixes them) into the module folder "v". In the
    /// collection of the tests that set XMLSGlobal.AppCommand.
    /// </summary>
    [Collection("AppCommand")]
    public class ValueTagTests
    {
        /// <summary>
        /// One runner shared by every test. Its Module path is the folder each script is written to
        /// and loaded from. The lambda builds an XMLSScriptEngine whenever the runner asks for one.
        /// </summary>
        static readonly ScriptRunner Runner = new ScriptRunner("xmlstagv", "v", () => new XMLSScriptEngine());
        /// <summary>
        /// Result of the latest Run, overwritten by every call, so assert it right after the Run it
        /// belongs to.
        /// </summary>
        XMLSReturn ret;

        /// <summary>
        /// CallerMemberName makes the test's own name the file name. Passing the third argument
        /// lets one test write several separate files.
        /// </summary>
        XMLSShell Run(string main, string more = "", [CallerMemberName] string name = null)
        {
            string file = name + ".xmls";
            // The body goes inside a function named main. The extra text is appended after the
            // closing tag, so functions and subs passed in "more" sit beside main at the top
            // level. Any earlier file with the same name is overwritten.
            File.WriteAllText(Runner.Module + file, "<function ref=\"main\" value=\"\">\n" + main + "\n</function>\n" + more);
            // Every script sees x=42 and y=abc. The $get tests depend on "abc" failing a number
            // check.
            NameValueCollection query = new NameValueCollection();
            query["x"] = "42";
            query["y"] = "abc";
            XMLSShell shell = Runner.Load(file, query, XMLSMode.Static);
            // The shell is returned even when parsing stopped with Error or Warn, so variables set
            // before the stop can still be checked.
            ret = shell.Parse();
            return shell;
        }

        // the values of the named variables, "|" between them; a list or map shows its items
        static string Vars(XMLSShell shell, string names)
        {
            List<string> list = new List<string>();
            // Names are split on commas with no trimming, so the name lists must not contain
            // spaces.
            foreach (string name in names.Split(','))
            {
                object v = shell.GetVarObject(name);
                if (v is IDictionary)
                {
                    List<string> items = new List<string>();
                    foreach (DictionaryEntry e in (IDictionary)v) items.Add(e.Key + ":" + e.Value);
                    // Entries are sorted so the result does not depend on the dictionary's
                    // enumeration order; map a:9, b:2 gives "a:9;b:2".
                    items.Sort();
                    v = string.Join(";", items.ToArray());
                }
                else if (v is ArrayList)
                {
                    List<string> items = new List<string>();
                    foreach (object o in (ArrayList)v) items.Add(Convert.ToString(o));
                    v = string.Join(";", items.ToArray());
                }
                // InvariantCulture keeps numbers and dates stable across machines, e.g. a date
                // prints as "01/02/2024 00:00:00". A null value prints as an empty string, which
                // is how unset variables show up in the expectations.
                list.Add(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            }
            return string.Join("|", list.ToArray());
        }

        static string Types(XMLSShell shell, string names)
        {
            List<string> list = new List<string>();
            foreach (string name in names.Split(','))
            {
                XMLSVar v;
                // The expectations write each type as a number. A variable the shell cannot find
                // prints as "unset".
                list.Add(shell.TryGetVar(name, out v) ? v.Type.ToString() : "unset");
            }
            return string.Join(",", list.ToArray());
        }

        [Fact]
        public void NullEmptyAndEveryVarPrefix()
        {
            // Covers each value prefix in one script. Tracing k = %(1+2)*-3+2*3*3: 3*-3 is -9,
            // plus 18 gives 9. c uses ^ to fill {*x} into text, giving "x=7". The backslash in \@x
            // keeps the @ literal, so j is the text "@x".
            XMLSShell sh = Run(@"
    x = 7;
    z = $null();
    e = $empty.IsEmpty();
    a = plain;
    b = @x;
    c = ^x={*x};
    d = %{*x}*2;
    k = %(1+2)*-3+2*3*3;
    f = #fmt {*x};
    g = !<switch value=""@x""><case value=""7"">seven</case></switch>;
    t = ~$number;
    h = $var(@x);
    <var value=""%{*x}+1"" name=""i""/>
    <var value=""\@x"" name=""j""/>");
            Assert.Equal(XMLSReturn.Continue, ret);
            // f and t hold objects whose text is removed by the two Replace calls, which leaves
            // empty slots; their types are checked on the next lines.
            Assert.Equal("||plain|7|x=7|14|9||seven||7|8|@x", Vars(sh, "z,e,a,b,c,d,k,f,g,t,h,i,j").Replace("XMLSCore.XMLSTextFormat", "").Replace("XMLSCore.XMLSTest", ""));
            Assert.IsType<XMLSTextFormat>(sh.GetVarObject("f"));
            Assert.IsType<XMLSTest>(sh.GetVarObject("t"));
            // z, set by $null(), is the only variable with type -1.
            Assert.Equal("-1,270,270,270,270,280,280,360,270,410,270,280,270", Types(sh, "z,e,a,b,c,d,k,f,g,t,h,i,j"));
        }

        [Fact]
        public void StringMethodsIncludingTheBuilderForm()
        {
            // indexOf(o,5) starts searching at the space and finds the o of "world" at 7. like
            // returns "wor", the list item found in s. The last two lines show that append on a
            // plain string variable turns it into a StringBuilder.
            XMLSShell sh = Run(@"
    s = hello world;
    <string.toUpper ref=""s"" name=""u""/>
    lo = @u.toLower();
    n = @s.length();
    i = @s.indexOf(o,5);
    li = @s.lastIndexOf(o);
    r = @s.replace(world,there);
    t = @s.substring(6);
    t2 = @s.substring(0,5);
    c = @s.compareTo(HELLO WORLD);
    sp = @s.split(\ );
    sw = @s.startsWith(hell);
    ew = @s.endsWith(x);
    words = $array(foo|wor);
    lk = @s.like(@words);
    pad = $string(  xy  );
    tr = @pad.trim();
    ts = @pad.trimStart();
    te = @pad.trimEnd();
    ev = $string.eval(<{*s}>);
    sb = $string();
    @sb.append(ab);
    @sb.append(cd);
    sbl = @sb.length();
    plain = ab;
    @plain.append(cd);");
            Assert.Equal("HELLO WORLD|hello world|11|7|7|hello there|world|hello|1|hello;world|1|0|wor|xy|xy  |  xy|<hello world>|abcd|4|abcd",
                Vars(sh, "u,lo,n,i,li,r,t,t2,c,sp,sw,ew,lk,tr,ts,te,ev,sb,sbl,plain"));
            // Boolean results such as sw and ew print as 1 and 0 in Vars, yet have the same type
            // number as the other numeric results.
            Assert.Equal("280,280,280,280,320,280,280,270,270", Types(sh, "n,i,li,c,sp,sw,ew,lk,tr"));
            Assert.IsType<StringBuilder>(sh.GetVarObject("plain"));
        }

        [Fact]
        public void NumberMethods()
        {
            // With a = -3.6, eval gives 1 + (-3.6*2) = -6.2. Ceiling gives -3 and floor gives -4.
            // round(2.25,1) is expected to give 2.2.
            XMLSShell sh = Run(@"
    a = $number(-3.6);
    e = $number.eval(1+{*a}*2);
    ab = @a.toAbs();
    ce = @a.toCeiling();
    fl = @a.toFloor();
    ro = @a.toRound(0);
    st = @a.toString(0.00);
    rn = $number.random(10);
    abs = $number.abs(-2);
    in = $number.int(7);
    rd = $number.round(2.25,1);
    mi = $number.min(3,7);
    ma = $number.max(3,7);");
            Assert.Equal("-3.6|-6.2|3.6|-3|-4|-4|-3.60|2|7|2.2|3|7", Vars(sh, "a,e,ab,ce,fl,ro,st,abs,in,rd,mi,ma"));
            // random(10) is checked by range only, because its value differs on each run.
            int rn = Convert.ToInt32(sh.GetVarObject("rn"));
            Assert.InRange(rn, 0, 9);
            Assert.Equal("280,280,270,280", Types(sh, "a,e,st,rn"));
        }

        [Fact]
        public void DatetimeMethodsAddAndSpan()
        {
            // The base date is a leap day, so addYears(1) lands on 2025-02-28, addMonths(1) on
            // 03-29 and addDays(1) on 03-01. The span from 02-29 to 03-02 reads as 2 by day() but
            // 48 by hour(), so hour() counts the whole span. dayOfYear is 31+29 = 60.
            XMLSShell sh = Run(@"
    d = $datetime(2024-02-29 10:20:30);
    nw = $datetime.now();
    td = $datetime.today();
    y = @d.year();
    mo = @d.month();
    dd = @d.day();
    h = @d.hour();
    mi = @d.minute();
    se = @d.second();
    ms = @d.millisecond();
    tk = @d.ticks();
    dw = @d.dayOfWeek();
    dy = @d.dayOfYear();
    sp = $datetime.span(2024-03-02,2024-02-29);
    spd = @sp.day();
    sph = @sp.hour();
    ay = @d.addYears(1);
    am = @d.addMonths(1);
    ad = @d.addDays(1);
    ah = @d.addHours(1);
    an = @d.addMinutes(1);
    as = @d.addSeconds(1);
    al = @d.addMilliseconds(5);
    als = @al.millisecond();
    ays = @ay.toString(yyyy-MM-dd);
    ams = @am.toString(MM-dd);
    ads = @ad.toString(MM-dd);
    ts = @ah.toString(HH:mm:ss);
    ts2 = @an.toString(HH:mm:ss);
    ts3 = @as.toString(HH:mm:ss);
    cs = $datetime.convertToString(2024-01-05,dd.MM.yyyy);
    cp = $datetime.compare(2024-01-05,2024-01-04);");
            Assert.Equal("2024|2|29|10|20|30|0|638447988300000000|4|60|2|48|5|2025-02-28|03-29|03-01|11:20:30|10:21:30|10:20:31|05.01.2024|1",
                Vars(sh, "y,mo,dd,h,mi,se,ms,tk,dw,dy,spd,sph,als,ays,ams,ads,ts,ts2,ts3,cs,cp"));
            Assert.Equal(DateTime.Today, sh.GetVarObject("td"));
            Assert.IsType<TimeSpan>(sh.GetVarObject("sp"));
            Assert.Equal("290,290,290,290,290,290,290,290,290,280,290", Types(sh, "d,nw,sp,ay,am,ad,ah,an,as,dw,al"));
        }

        [Fact]
        public void MapMethods()
        {
            // The first merge keeps a at 1 because a is already in m; with reset="1" the second
            // merge overwrites it to 9. The h and p entries are removed before m is checked whole.
            // The range a|z limits the list output to those two keys.
            XMLSShell sh = Run(@"
    m = $map(a:1|b:2);
    g = @m.get(a);
    <map.set ref=""m"" id=""c"" value=""3""/>
    <map.add ref=""m"" id=""d"" value=""2024-01-02""/>
    gn = @m.getNumber(b);
    gd = @m.getDatetime(d);
    cn = @m.count();
    <map.set ref=""m"" id=""h"" value=""&lt;b&gt;""/>
    <map.htmlEncode ref=""m"" value=""h""/>
    he = @m.get(h);
    <map.htmlDecode ref=""m"" value=""h""/>
    hd = @m.get(h);
    <map.set ref=""m"" id=""p"" value=""pw""/>
    <map.md5 ref=""m"" id=""p""/>
    md = @m.get(p);
    <map.remove ref=""m"" id=""h""/>
    <map.remove ref=""m"" id=""p""/>
    m2 = $map(a:9|z:26);
    <map.merge ref=""m"" value=""@m2""/>
    ma = @m.get(a);
    <map.merge ref=""m"" value=""@m2"" reset=""1""/>
    ma2 = @m.get(a);
    <map.loadXml value=""&lt;map&gt;&lt;item name='k'&gt;v&lt;/item&gt;&lt;/map&gt;"" name=""x""/>
    xs = @x.toString();
    <map.list ref=""m"" format=""{*k}={*v};"" range=""a|z"" varValue=""v"" varId=""k"" name=""ls""/>
    m3 = $map(a:1);
    <map.list ref=""m3"" format=""{*k}"" range=""*"" varValue=""w"" varId=""k"" name=""ls2""/>
    <map.clear ref=""m2""/>
    c0 = @m2.count();");
            Assert.Equal("1|2|01/02/2024 00:00:00|4|&lt;b&gt;|<b>|8FE4C11451281C094A6578E6DDBF5EED|1|9|<map><item name=\"k\">v</item></map>|a=9;z=26;|a|0",
                Vars(sh, "g,gn,gd,cn,he,hd,md,ma,ma2,xs,ls,ls2,c0"));
            // d keeps the text it was added with, while getDatetime returned it as a date.
            Assert.Equal("a:9;b:2;c:3;d:2024-01-02;z:26", Vars(sh, "m"));
            Assert.IsType<double>(sh.GetVarObject("gn"));
            Assert.Equal("280,290,280,310,270", Types(sh, "gn,gd,cn,x,xs"));
        }

        [Fact]
        public void ArrayMethods()
        {
            // Trace of a: set id 1 gives b,z,b,3,date. add gives six items, which is the count cn
            // records. remove id 4 drops the date. indexOf(b,1) finds the second b at 2. distinct
            // gives b,z,3,q, and the merge appends x,y.
            XMLSShell sh = Run(@"
    a = $array(b|a|b|3|2024-05-06);
    g = @a.get(0);
    gn = @a.getNumber(3);
    gd = @a.getDatetime(4);
    <array.set ref=""a"" id=""1"" value=""z""/>
    <array.add ref=""a"" value=""q""/>
    cn = @a.count();
    <array.remove ref=""a"" id=""4""/>
    io = @a.indexOf(b,1);
    <array.distinct ref=""a""/>
    b = $array(x|y);
    <array.merge ref=""a"" value=""@b""/>
    <array.list ref=""a"" format=""[{*i}:{*v}]"" varValue=""v"" varId=""i"" name=""ls""/>
    <array.foreach ref=""a"" varValue=""v"">
        last = @v;
    </array.foreach>
    ts = @b.toString();
    <array.loadXml value=""&lt;array&gt;&lt;item&gt;p&lt;/item&gt;&lt;item&gt;q&lt;/item&gt;&lt;/array&gt;"" name=""lx""/>
    <array.clear ref=""b""/>
    bc = @b.count();");
            Assert.Equal("b;z;3;q;x;y|b|3|05/06/2024 00:00:00|6|2|[0:b][1:z][2:3][3:q][4:x][5:y]|y|<array><item>x</item><item>y</item></array>|p;q|0",
                Vars(sh, "a,g,gn,gd,cn,io,ls,last,ts,lx,bc"));
            Assert.Equal("270,280,290,280,320", Types(sh, "g,gn,gd,io,lx"));
        }

        [Fact]
        public void RegexAndMatchMethods()
        {
            // m holds the first match "1" and nextMatch moves on to "22". The backslash in \#
            // keeps # as a literal, the same way \@x does in the first test. listCollection
            // appends every match value in turn, giving "122333".
            XMLSShell sh = Run(@"
    <regex.isMatch input=""abc123"" pattern=""\\d+"" name=""im""/>
    im2 = $regex.isMatch(ABC,abc,IgnoreCase);
    <regex.match input=""a1b22c333"" pattern=""[0-9]+"" name=""m""/>
    <regex.match input=""key=val"" pattern=""(\w+)=(?&lt;v&gt;\w+)"" name=""m2""/>
    <regex.replace input=""a1b2"" pattern=""[0-9]"" replacement=""\#"" name=""rp""/>
    mv = @m.getValue();
    ml = @m.getLength();
    ms = @m.isSuccess();
    nx = @m.nextMatch();
    nv = @nx.getValue();
    g1 = @m2.getGroupIndexValue(1);
    gv = @m2.getGroupNameValue(v);
    <regex.matches input=""a1b22c333"" pattern=""[0-9]+"" name=""mc""/>
    cc = @mc.getCollectionCount();
    c2 = @mc.getCollectionValue(2);
    c2v = @c2.getValue();
    s = $string();
    <mc.listCollection var=""one"">
        v = @one.getValue();
        @s.append(@v);
    </mc.listCollection>");
            Assert.Equal("1|1|a#b#|1|1|1|22|key|val|3|333|122333", Vars(sh, "im,im2,rp,mv,ml,ms,nv,g1,gv,cc,c2v,s"));
            Assert.Equal("241,241,241,280,280", Types(sh, "m,nx,mc,ml,ms"));
        }

        [Fact]
        public void FormatMethodsAndAnIndexOutOfRange()
        {
            // {=name} starts each new section of the format: index 0 is "Hi Bob!", index 1 is "Bye
            // Bob." and "third" is the last. toString(second) picks a section by name whatever the
            // current index. setIndex also accepts a section name. setIndexById(9) is out of
            // range, so the script stops with Error and after stays empty.
            XMLSShell sh = Run(@"
    n = Bob;
    f = #Hi {*n}!{=second}Bye {*n}.{=third}third;
    t0 = @f.toString();
    @f.setIndex(1);
    t1 = @f.toString();
    @f.setIndexByName(third);
    t2 = @f.toString();
    @f.setIndexById(0);
    t3 = @f.toString(second);
    @f.setIndex(third);
    t4 = @f.toString();
    f2 = $format(Hello {*n});
    t5 = @f2.toString();
    @f.setIndexById(9);
    after = x;");
            Assert.Equal("Hi Bob!|Bye Bob.|third|Bye Bob.|third|Hello Bob|", Vars(sh, "t0,t1,t2,t3,t4,t5,after"));
            Assert.Equal("360,360", Types(sh, "f,f2"));
            Assert.Equal(XMLSReturn.Error, ret);
            Assert.EndsWith("9", sh.Environ.GetBuffer());
        }

        [Fact]
        public void TestMethodsComparisonsSelectAndVerify()
        {
            // In the test rules, & joins the checks on one field and | separates fields. verify
            // yields 1 when a rule fails and 0 when all pass: bad fails on age x1, good passes,
            // and "abc" fails length:2.
            XMLSShell sh = Run(@"
    a = $array(1|2|x);
    n1 = $test.isNumber(12.5);
    n2 = $test.isNumber(@a);
    nn = $test.notNumber(@a);
    d1 = $test.isDatetime(2024-01-01);
    nd = $test.notDatetime(nope);
    <test.isMatch value=""abc"" pattern=""^a"" name=""m1""/>
    <test.notMatch value=""abc"" pattern=""^a"" name=""m2""/>
    eq = $test.equal(5,5,yes,no);
    ne = $test.notEqual(5,5,yes,no);
    ls = $test.less(2,10,yes,no);
    le = $test.lessEqual(10,10,yes,no);
    gt = $test.gerater(2,10,yes,no);
    ge = $test.geraterEqual(10,2,yes,no);
    sel = $test.select(b,a:1|b:2,none);
    sel2 = $test.select(c,a:1|b:2,none);
    <test value=""age:$number&amp;empty:$false|name:$string&amp;length:3"" name=""t""/>
    bad = $map(age:x1|name:ab);
    v1 = @t.verify(@bad);
    em = @t.getErrorMessage();
    <test value=""age:$number&amp;empty:$false|name:$string&amp;length:3"" name=""t2""/>
    good = $map(age:7|name:abc);
    v2 = @t2.verify(@good);
    t3 = ~k:$string&length:2;
    v3 = @t3.verify(abc,k);");
            // The Replace strips the message prefix so only the failing field and value, age(x1),
            // are compared.
            Assert.Equal("1|0|1|1|1|1|0|yes|no|yes|yes|no|yes|2|none|1|age(x1)|0|1",
                Vars(sh, "n1,n2,nn,d1,nd,m1,m2,eq,ne,ls,le,gt,ge,sel,sel2,v1,em,v2,v3").Replace("Not a number: ", ""));
            Assert.Equal("410,280,270", Types(sh, "t,v1,em"));
        }

        [Fact]
        public void XmlcSwitchSelectAndInput()
        {
            // k is b, so the switch picks B, the select marks option b as selected before the
            // items from opts, and the checkbox is checked because its value matches @k.
            XMLSShell sh = Run(@"
    k = b;
    opts = $array(x|y);
    sw = !<switch value=""@k""><case value=""a"">A</case><case value=""b"">B</case><default>D</default></switch>;
    <xmlc value=""&lt;switch value='z'&gt;&lt;case value='a'&gt;A&lt;/case&gt;&lt;default&gt;D&lt;/default&gt;&lt;/switch&gt;"" name=""sw2""/>
    <xmlc value=""&lt;select name='s' value='@k'&gt;&lt;option value='b' text='Bb'/&gt;&lt;optionArray data='@opts'/&gt;&lt;/select&gt;"" name=""se""/>
    <xmlc value=""&lt;input type='checkbox' name='c' value='b' checked='@k'/&gt;"" name=""cb""/>
    <xmlc value=""&lt;input type='textarea' name='t' value='a&amp;lt;b'/&gt;"" name=""ta""/>
    <xmlc value=""&lt;select name='c'&gt;&lt;!-- one --&gt;&lt;option value='b' text='Bb'/&gt;&lt;/select&gt;"" name=""sc""/>");
            Assert.Equal("B|D", Vars(sh, "sw,sw2"));
            Assert.Equal("<select  name=\"s\"  value=\"b\" ><option value=\"b\" selected=\"selected\">Bb</option><option value=\"x\">x</option><option value=\"y\">y</option></select>", Vars(sh, "se"));
            Assert.Equal("<input  type=\"checkbox\"  name=\"c\"  checked=\"checked\"  value=\"b\" />", Vars(sh, "cb"));
            // The textarea type becomes a textarea element whose value is written as encoded body
            // text.
            Assert.Equal("<textarea  type=\"textarea\"  name=\"t\" >a&lt;b</textarea>", Vars(sh, "ta"));
            // The comment inside the select is left out of the output.
            Assert.Equal("<select  name=\"c\" ><option value=\"b\">Bb</option></select>", Vars(sh, "sc"));
            Assert.Equal("270,270", Types(sh, "sw,se"));
        }

        // the form markup reader no xmlc method reaches yet: links, empty elements, text, a failed value
        [Fact]
        public void XmlcFormMarkup()
        {
            XMLSShell sh = Run(@"<xmlc value=""&lt;form/&gt;""/>");
            // The first statement of main serves as the context node that the private reader is
            // called with.
            XMLSNode node = sh.Environ.Method["main"].Node.Children[0];
            // The reader is reached by reflection as a private static method. If it is renamed,
            // GetMethod returns null and Invoke throws.
            MethodInfo read = typeof(XMLSTagXmlc).Assembly.GetType("XMLSTag.XMLSTagXmlcMethod").GetMethod("ReadFormXml", BindingFlags.NonPublic | BindingFlags.Static);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<form><p>a &lt;b&gt;<br/><a href='x.html'>Go &amp; <b>see</b></a></p></form>");
            StringBuilder sb = new StringBuilder();
            Assert.Equal(XMLSReturn.Continue, read.Invoke(null, new object[] { sh, node, doc.DocumentElement, sb }));
            // The relative href x.html is turned into a file link under the module folder. The br
            // and the escaped text are written back out.
            Assert.Equal("<p>a &lt;b&gt;<br /><a href=\"file://" + Runner.Module + "x.html\" >Go &amp; <b>see</b></a></p>", sb.ToString());
            // The alt attribute calls an unknown number method, so the reader returns Error.
            doc.LoadXml("<form><p><img src='x.png' alt='$number.nosuch()'/></p>after</form>");
            Assert.Equal(XMLSReturn.Error, read.Invoke(null, new object[] { sh, node, doc.DocumentElement, new StringBuilder() }));
        }

        [Fact]
        public void GetReadsTheQueryStringAndWarnsOnAFailedTest()
        {
            // $get.array keeps the order of the names asked for, giving abc;42. get.set adds z to
            // the query so $get(z) can read it. The last $get fails its number check on "abc",
            // which ends the run with Warn before after is set.
            XMLSShell sh = Run(@"
    x = $get(x);
    x2 = $get.get(x,:$number);
    m = $get.map(x|y);
    a = $get.array(y|x);
    <get.set id=""z"" value=""new""/>
    z = $get(z);
    y = $get(y,:$number);
    after = reached;");
            Assert.Equal("42|42|x:42;y:abc|abc;42|new||", Vars(sh, "x,x2,m,a,z,y,after"));
            Assert.Equal("270,310,320", Types(sh, "x,m,a"));
            Assert.Equal(XMLSReturn.Warn, ret);
            Assert.Equal("Not a number: (abc)", sh.Environ.GetBuffer());
        }

        [Fact]
        public void ApplicationGetAndSet()
        {
            // Application is process-wide state: it is loaded from application.xml only when
            // empty, and the tagtest value written here stays in it after the test.
            if (XMLSGlobal.Application == null)
                XMLSGlobal.Application = new XMLSXmlMap(Runner.Dir + "application.xml").Map;
            XMLSShell sh = Run(@"
    th = $application.get(threads);
    <application.set id=""tagtest"" value=""v1""/>
    mi = $application.get(tagtest);");
            Assert.Equal(Convert.ToString(XMLSGlobal.Application["threads"]) + "|v1", Vars(sh, "th,mi"));
            Assert.Equal("v1", XMLSGlobal.Application["tagtest"]);
        }

        [Fact]
        public void DebugWritesToTheOutputAndTryModeKeepsGoing()
        {
            List<string> output = new List<string>();
            XMLSGlobal.XMLSAppCommand old = XMLSGlobal.AppCommand;
            // Collects every application command instead of running it. The previous handler is
            // put back in the finally block even if Run throws.
            XMLSGlobal.AppCommand = (code, avgs) => { output.Add(code + ":" + avgs[0] + ":" + avgs[1]); return null; };
            XMLSShell sh;
            try
            {
                // Between beginTry and endTry the failing less call does not stop the script; its
                // message is kept for getTry, and clearTry empties it so isTry reads 0. After
                // endTry the unknown @nosuchvar stops the run, so notreached stays empty.
                sh = Run(@"
    m = $map(a:1);
    <debug value=""@m""/>
    <debug.beginTry/>
    n = $test.less(abc,1,y,n);
    it = $debug.isTry();
    gt = $debug.getTry();
    <debug.clearTry/>
    it2 = $debug.isTry();
    <debug.endTry/>
    after = yes;
    x = @nosuchvar;
    notreached = yes;");
            }
            finally
            {
                XMLSGlobal.AppCommand = old;
            }
            // Exactly one command is expected: code 1, the script's query path with the file name,
            // and the map printed under its name.
            Assert.Equal(new[] { "1:v?xmls=DebugWritesToTheOutputAndTryModeKeepsGoing.xmls:@m=\r\n  a:1" }, output.ToArray());
            Assert.Equal("1|Error: value >> abc|0|yes|", Vars(sh, "it,gt,it2,after,notreached"));
            Assert.Equal(XMLSReturn.Error, ret);
        }

        [Fact]
        public void HtmlExtractMethods()
        {
            // The same markup feeds every extraction. getKeep keeps only the p tags with the text
            // of everything else. getSkip drops the p tags but keeps their content. getStrip
            // removes b elements together with their text. clearRemark drops only the comment.
            XMLSShell sh = Run(@"
    <string value=""&lt;div id=&quot;a&quot; class=&quot;c&quot;&gt;&lt;!-- n --&gt;&lt;p&gt;one&lt;/p&gt;&lt;p class=&quot;x&quot;&gt;two &lt;b&gt;bold&lt;/b&gt;&lt;/p&gt;&lt;/div&gt;&lt;span&gt;tail&lt;/span&gt;"" name=""h""/>
    oh = $html.outerHtml(@h,div.id=a/p);
    ih = $html.innerHtml(@h,div/p.class=x);
    ohl = $html.outerHtmlList(@h,p);
    ihl = $html.innerHtmlList(@h,p);
    ga = $html.getAttribute(@h,class);
    gk = $html.getKeep(@h,p|);
    gs = $html.getSkip(@h,p|);
    gt = $html.getTag(@h,p);
    gtl = $html.getTagList(@h,p);
    gst = $html.getStrip(@h,b|);
    ihe = $html.innerHtmlEx(@h,p,bold);
    ohe = $html.outerHtmlEx(@h,p,one);
    gta = $html.getTagAttribute(@h,p,class);
    gtn = $html.getTagName(@h);
    gb = $html.getBlock(@h,div|span|);
    gbh = $html.getBlockHtml(@h,div|span|,1);
    tx = $html.getText(@h);
    fm = #({*tag}:{*content});
    gbv = $html.getBlockView(@h,div|span|,p|,@fm);
    ca = $html.clearAttribute(@h,div|p);
    gc = $html.getClear(@h,one|tail);
    cr = $html.clearRemark(@h);
    vals = $array(k1|k2);
    sta = $html.setTagAttribute(@h,p,class,@vals);");
            Assert.Equal("<p>one</p>|two <b>bold</b>|<p>one</p>;<p class=\"x\">two <b>bold</b></p>|one;two <b>bold</b>|c|<p>one</p><p class=\"x\">two bold</p>tail",
                Vars(sh, "oh,ih,ohl,ihl,ga,gk"));
            Assert.Equal("<div id=\"a\" class=\"c\"><!-- n -->onetwo <b>bold</b></div><span>tail</span>|<p>|<p>;<p class=\"x\">|<div id=\"a\" class=\"c\"><!-- n --><p>one</p><p class=\"x\">two </p></div><span>tail</span>",
                Vars(sh, "gs,gt,gtl,gst"));
            Assert.Equal("two <b>bold</b>|<p>one</p>|;x|div|tail|(div:<p>one</p><p class=\"x\">two bold</p>)(span:tail)", Vars(sh, "ihe,ohe,gta,gtn,gbh,gbv"));
            Assert.Equal(2, ((ArrayList)sh.GetVarObject("gb")).Count);
            // The carriage returns are removed so the line breaks compare the same whether they
            // are written as CR LF or LF.
            Assert.Equal("one\ntwo \nbold\ntail", Vars(sh, "tx").Replace("\r", ""));
            Assert.Equal("<div><!-- n --><p>one</p><p>two <b>bold</b></p></div><span>tail</span>|<div id=\"a\" class=\"c\"><!-- n --><p></p><p class=\"x\">two <b>bold</b></p></div><span></span>|<div id=\"a\" class=\"c\"><p>one</p><p class=\"x\">two <b>bold</b></p></div><span>tail</span>|<div id=\"a\" class=\"c\"><!-- n --><p>one</p><p class=\"k2\">two <b>bold</b></p></div><span>tail</span>",
                Vars(sh, "ca,gc,cr,sta"));
            Assert.Equal("320,320,320,320,270", Types(sh, "ohl,gtl,gta,gb,gbv"));
        }

        [Fact]
        public void HtmlStopsWithAnErrorWhenAnAttributeFails()
        {
            // @missing is never set, so the call fails, the run stops with Error and after is
            // never assigned.
            XMLSShell sh = Run(@"
    oh = $html.outerHtml(@missing,p);
    after = yes;");
            Assert.Equal(XMLSReturn.Error, ret);
            Assert.Equal("unset", Types(sh, "after"));
            Assert.Contains("missing", sh.Environ.GetBuffer());
        }

        [Fact]
        public void IfElseifElseTakeOneBranch()
        {
            // For n = 5: the first chain fails 5<3, takes 5<10 and skips else. The second takes
            // ==5 and skips the elseif even though its value is 1. The third fails on the empty
            // value and takes >=5. The fourth fails 5<>5 and falls to else.
            XMLSShell sh = Run(@"
    n = 5;
    <if.< value=""@n"" compare=""3"">r1 = lt3;</if.<>
    <elseif.< value=""@n"" compare=""10"">r1 = lt10;</elseif.<>
    <else>r1 = big;</else>
    <if.== value=""@n"" compare=""5"">r2 = five;</if.==>
    <elseif value=""1"">r2 = elseif;</elseif>
    <else>r2 = else;</else>
    <if value="""">r3 = empty;</if>
    <elseif.>= value=""@n"" compare=""5"">r3 = ge;</elseif.>=>
    <if.<> value=""@n"" compare=""5"">r4 = ne;</if.<>>
    <else>r4 = else;</else>
    after = yes;");
            Assert.Equal("lt10|five|ge|else|yes", Vars(sh, "r1,r2,r3,r4,after"));
        }

        [Fact]
        public void WhileSwitchCallSubReturnAndEnd()
        {
            // The first loop appends 1, 2 and 3, then breaks when i reaches 4. The second counts j
            // down from 3 to 0. first splits "123" on 2 and returns the first item, "1". end
            // inside setx stops the whole script with End, so subafter and notreached stay empty.
            XMLSShell sh = Run(@"
    i = 0;
    s = $string();
    <while.< value=""@i"" compare=""10"">
        i = %{*i}+1;
        <if.== value=""@i"" compare=""4""><break/></if.==>
        @s.append(@i);
    </while.<>
    j = 3;
    <while.>= value=""@j"" compare=""1"">j = %{*j}-1;</while.>=>
    <switch value=""b"">
        <case value=""a"">sw = A;</case>
        <case value=""b"">sw = B;</case>
        <default>sw = D;</default>
    </switch>
    <switch value=""q""><case value=""a"">sw2 = A;</case><default>sw2 = D;</default></switch>
    sel = $switch.select(b,a:1|b:2,none);
    c = @add(2,3);
    <call ref=""add"" x=""10"" y=""1"" name=""c2""/>
    f = @first(@s);
    @setx();
    notreached = yes;", @"
<function ref=""add"" value=""a,b""><return value=""%{*a}+{*b}""/></function>
<function ref=""first"" value=""list"">
    l = @list.split(2);
    <array.foreach ref=""l"" varValue=""v""><return value=""@v""/></array.foreach>
    <return value=""none""/>
</function>
<sub ref=""setx"">subset = yes;<end/>subafter = yes;</sub>");
            Assert.Equal("123|0|B|D|2|5|11|1|yes||", Vars(sh, "s,j,sw,sw2,sel,c,c2,f,subset,subafter,notreached"));
            Assert.Equal(XMLSReturn.End, ret);
        }

        [Fact]
        public void LoopsLeaveOnBreakAndPassReturnOn()
        {
            // break leaves array.list before c, so ls is "ab". return inside map.list leaves inmap
            // with "v", not "fell through". break in listCollection stops after the first match,
            // so n is 1.
            XMLSShell sh = Run(@"
    a = $array(a|b|c);
    <array.list ref=""a"" format=""{*v}"" varValue=""v"" name=""ls"">
        <if.== value=""@v"" compare=""c""><break/></if.==>
    </array.list>
    m = $map(k:v);
    r = @inmap(@m);
    <regex.matches input=""1 2 3"" pattern=""[0-9]"" name=""mc""/>
    n = 0;
    <mc.listCollection var=""one"">n = %{*n}+1;<break/></mc.listCollection>
    after = yes;", @"
<function ref=""inmap"" value=""m"">
    <map.list ref=""m"" format=""x"" range=""*"" varValue=""v""><return value=""@v""/></map.list>
    <return value=""fell through""/>
</function>");
            Assert.Equal("ab|v|1|yes", Vars(sh, "ls,r,n,after"));
        }

        [Fact]
        public void WrongTypesAndUnknownMethodsStopWithAnError()
        {
            // map.get on a string variable stops the run with Error, and the buffer names s.
            XMLSShell sh = Run(@"
    s = text;
    <map.get ref=""s"" id=""a""/>
    after = yes;");
            Assert.Equal(XMLSReturn.Error, ret);
            Assert.Equal("unset", Types(sh, "after"));
            Assert.Contains("s(", sh.Environ.GetBuffer());

            // Each further script gets its own file name, so it does not overwrite or reuse the
            // previous one.
            sh = Run(@"
    a = $array(x);
    g = @a.getNumber(0);", "", "WrongTypes2");
            Assert.Equal(XMLSReturn.Error, ret);
            Assert.Equal("unset", Types(sh, "g"));

            sh = Run(@"
    s = text;
    u = @s.nosuch(1);", "", "WrongTypes3");
            Assert.Equal(XMLSReturn.Error, ret);
            Assert.Contains("s.nosuch(1)", sh.Environ.GetBuffer());
        }
    }
}
