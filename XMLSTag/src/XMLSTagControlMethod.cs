/*
 * Provides script-callable helpers for paging, database listings, mail, URL and HTML encoding,
 * hashing, random values and images. Each method reads its arguments by position through
 * node.TryGetAttribute, returns ERROR as soon as a required one cannot be read, and gives its
 * result to the script through node.SetReturnValue. Pager, DataPager and DataList render through
 * an XMLSTextFormat, picking sections such as ctrl, option, selected and list with SetIndex before
 * Parse. DataPager and DataList render their SQL text as a format, query the GetDb connection and
 * run child nodes once per row.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Mail;

using WELVINIA;
using XMLSCore;
using XMLSDb;

namespace XMLSTag
{
    class XMLSTagControlMethod
    {
        #region 预设方法
        /// <summary>
        /// Pager()
        /// 数据分页
        /// </summary>
        public static XMLSReturn Pager(XMLSShell shell, XMLSNode node)
        {
            // CountTotal, PageSize and Page are required attributes 0 to 2; the page variable name
            // and the format follow at 3 and 4.
            Int32 CountTotal, PageSize, Page, PageHomeValue, CountPageList;
            if (!node.TryGetAttribute(shell, 0, out CountTotal))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 1, out PageSize))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 2, out Page))
                return XMLSReturn.ERROR;
            String PageVarName;
            Object CtrlFormat;
            if (!node.TryGetAttribute(shell, 3, out PageVarName))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 4, out CtrlFormat))
                return XMLSReturn.ERROR;
            XMLSTextFormat StrFormat;
            // The format may arrive as an already built XMLSTextFormat or as text, which is
            // compiled here. Either way, its named sections are selected later with SetIndex.
            if (CtrlFormat is XMLSTextFormat)
                StrFormat = (XMLSTextFormat)CtrlFormat;
            else
                StrFormat = new XMLSTextFormat(Convert.ToString(CtrlFormat));
            CountPageList = 0;


            // Attribute 5 sets how many page numbers to show on each side of the current page.
            // Left at 0, it lists every page; a negative value builds no list.
            if (node.ContainsAttribute(5))
            {
                if (!node.TryGetAttribute(shell, 5, out CountPageList))
                    return XMLSReturn.ERROR;
            }
            // Attribute 6 is the number of the first page. It is 1 unless given, so links can
            // count from 0 or from any other base.
            if (node.ContainsAttribute(6))
            {
                if (!node.TryGetAttribute(shell, 6, out PageHomeValue))
                    return XMLSReturn.ERROR;
            }
            else
                PageHomeValue = 1;

            // Clamping PageSize to at least 1 keeps the division below from dividing by zero.
            PageSize = PageSize < 1 ? 1 : PageSize;
            // Integer division truncates toward zero. With CountTotal 95, PageSize 10 and base 1,
            // the last page is 94/10+1 = 10. With CountTotal 0 it is (-1)/10+1 = 1, which still
            // gives one page.
            Int32 PageEnd = (CountTotal - 1) / PageSize + PageHomeValue;
            Hashtable hash = new Hashtable();

            // Next and previous are clamped to the first and last page; Page itself is used as
            // given.
            Int32 PageNext = Page + 1 > PageEnd ? PageEnd : Page + 1;
            Int32 PagePrev = Page - 1 < PageHomeValue ? PageHomeValue : Page - 1;
            String Querystring;
            System.Collections.Specialized.NameValueCollection query=shell.Environ.QueryString;
            // The link base is the current path and file, followed by every query pair except the
            // page variable. Each pair is URL-encoded and ends in "&", so appending PageVarName=n
            // gives a full link. With query a=1&page=3 and PageVarName "page", links read
            // PATH+FILE+"?a=1&page=" plus the number.
            Querystring = shell.Environ.PATH + shell.Environ.FILE + "?";
            for (int i = 0; i < query.Count; i++)
            {
                if (query.GetKey(i) != PageVarName)
                    Querystring += HttpUtility.UrlEncode(query.GetKey(i)) + "=" + HttpUtility.UrlEncode(query.Get(i)) + "&";
            }
            // home always points to the base page PageHomeValue, and last always points to
            // PageEnd.
            hash["home"] = Querystring + PageVarName + "=" + PageHomeValue;//首页
            // On the last page, next equals Page and its link becomes "#"; prev does the same on
            // the first page.
            if (PageNext != Page)
            {
                hash["next"] = Querystring + PageVarName + "=" + PageNext;//下一页
            }
            else
                hash["next"] = "#";
            if (PagePrev != Page)
            {
                hash["prev"] = Querystring + PageVarName + "=" + PagePrev;//上一页
            }
            else
                hash["prev"] = "#";
            hash["last"] = Querystring + PageVarName + "=" + PageEnd;//末页
            // page, pages and count are stored as numbers and the links as strings, for the ctrl
            // section below.
            hash["page"] = Page;
            hash["pages"] = PageEnd;
            hash["count"] = CountTotal;

            // The page-number list reuses PageNext and PagePrev as the low and high ends of its
            // window. With Page 5, CountPageList 3 and PageEnd 6, the window is 2 to 6, clamped at
            // both ends.
            if (CountPageList != 0)
            {
                PageNext = Page - CountPageList < PageHomeValue ? PageHomeValue : Page - CountPageList;
                PagePrev = Page + CountPageList > PageEnd ? PageEnd : Page + CountPageList;
            }
            else
            {
                PageNext = PageHomeValue;
                PagePrev = PageEnd;
            }
            // A negative CountPageList skips the list, so the ctrl section then sees no listPage
            // key.
            if (CountPageList >= 0)
            {
                StringBuilder PageList = new StringBuilder(150);//记录转换后的页码
                // One Hashtable is refilled for every entry, holding the page number as text and
                // its link.
                Hashtable PageListTemp = new Hashtable();//下拉列表分页时存放数据使用

                // The format needs an option section; without one, an error naming attribute 4 is
                // raised.
                if (!StrFormat.SetIndex("option"))//下拉列表项使用的格式
                    return shell.ThrowError(node, XMLSError.ERROR, 4);
                for (int i = PageNext; i <= PagePrev; i++)
                {
                    PageListTemp["text"] = i;//option文本
                    PageListTemp["link"] = Querystring + PageVarName + "=" + i;//option链接
                    // The current page is rendered with the selected section, and option is
                    // selected again for the pages that follow.
                    if (i != Page)//转换下拉列表项
                        StrFormat.Parse(shell, node, PageListTemp, PageList);
                    else//转换下拉列表项
                    {
                        if (!StrFormat.SetIndex("selected"))//选择项使用的格式
                            shell.ThrowError(node, XMLSError.ERROR, 4);
                        StrFormat.Parse(shell, node, PageListTemp, PageList);
                        StrFormat.SetIndex("option");
                    }
                }
                hash["listPage"] = PageList.ToString();//下拉列表
            }
            // The ctrl section renders the hash of links and counts, and its output string becomes
            // the tag's value.
            StrFormat.SetIndex("ctrl");//分页的格式
            StringBuilder OutPut = new StringBuilder(300);
            StrFormat.Parse(shell, node, hash, OutPut);
            node.SetReturnValue(shell, OutPut.ToString());
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// DataPager()
        /// 数据分表
        /// </summary>
        public static XMLSReturn DataPager(XMLSShell shell, XMLSNode node)
        {
            // Attributes 0 to 7 are required: table, columns, filter, order, page size, page, page
            // variable name and format. Attributes 8 to 11 are optional.
            String Table, Columns, Filter, Order, PageVarName;
            Int32 PageSize, Page, CountPageList;
            Object CtrlFormat;
            String ConnectName = "";

            if (!node.TryGetAttribute(shell, 0, out Table))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 1, out Columns))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 2, out Filter))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 3, out Order))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 4, out PageSize))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 5, out Page))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 6, out PageVarName))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 7, out CtrlFormat))
                return XMLSReturn.ERROR;

            XMLSTextFormat StrFormat;
            if (CtrlFormat is XMLSTextFormat)
                StrFormat = (XMLSTextFormat)CtrlFormat;
            else
                StrFormat = new XMLSTextFormat(Convert.ToString(CtrlFormat));
            String RecordVarName = null;
            if (node.ContainsAttribute(9))
            {
                if (!node.TryGetAttribute(shell, 9, out RecordVarName))
                    return XMLSReturn.ERROR;
            }
            String IdxVarName = null;
            if (node.ContainsAttribute(10))
            {
                if (!node.TryGetAttribute(shell, 10, out IdxVarName))
                    return XMLSReturn.ERROR;
            }

            // Attribute 11 names the connection; when it is absent, the empty name is passed to
            // GetDb.
            if (node.ContainsAttribute(11))
            {
                if (!node.TryGetAttribute(shell, 11, out ConnectName))
                    return XMLSReturn.ERROR;
            }
            // A null database from GetDb raises a DB error before any query runs.
            XMLSIDb Db = shell.Environ.GetDb(ConnectName);
            if (Db == null)
                return shell.ThrowError(node, XMLSError.DB, 11);
            // The filter is itself a text format, rendered with the database type into SqlPart.
            // Both the count query and the page query use SqlPart, so they cover the same rows.
            StringBuilder SqlPart = new StringBuilder();
            XMLSTextFormat SqlPartFormat = new XMLSTextFormat(Filter);
            XMLSReturn r = SqlPartFormat.Parse(shell, node, Db.DbType, SqlPart);
            if (r != XMLSReturn.NORMAL)
                return r;
            // The total comes first because CreatePage takes it along with the page size and page
            // number.
            Int32 CountRecord = Convert.ToInt32(Db.ExecuteScalar(XMLSSql.CreateCount(Table, SqlPart.ToString())));

            
            DataTable dt;
            try
            {
                // Exceptions while fetching the page become DB errors carrying the exception
                // message.
                dt = Db.DataSet(XMLSSql.CreatePage(Table, Columns, SqlPart.ToString(), Order, CountRecord, PageSize, Page)).Tables[0];
            }
            catch (Exception e)
            {
                return shell.ThrowError(node, XMLSError.DB, e.Message);
            }

            // These clamps run after the query, so CreatePage received PageSize and Page as given;
            // here they only shape the links. With 0 records PageEnd is (0-1)/10+1 = 1, and Page
            // is forced into 1..PageEnd.
            PageSize = PageSize < 1 ? 1 : PageSize;
            Int32 PageEnd = (CountRecord - 1) / PageSize + 1;
            if (Page > PageEnd)
                Page = PageEnd;
            else if (Page < 1)
                Page = 1;

            Int32 PageNext = Page + 1 > PageEnd ? PageEnd : Page + 1;
            Int32 PagePrev = Page - 1 < 1 ? 1 : Page - 1;
            String Querystring = "";
            Hashtable hash = new Hashtable();
            Hashtable result = new Hashtable();
            System.Collections.Specialized.NameValueCollection query = shell.Environ.QueryString;
            // Links take the form ROOT?xmls=FILE& plus the current query pairs. The xmls key and
            // the page variable are skipped: the first is already written, and the second is
            // appended per link.
            Querystring = shell.Environ.ROOT + "?xmls=" + shell.Environ.FILE + "&";
            for (int i = 0; i < query.Count; i++)
            {
                //不能记录xmls页变量和页码
                if (query.GetKey(i) != "xmls" && query.GetKey(i) != PageVarName)
                    Querystring += HttpUtility.UrlEncode(query.GetKey(i)) + "=" + HttpUtility.UrlEncode(query.Get(i)) + "&";
            }

            // Here the first page is always 1, unlike Pager's configurable base.
            hash["home"] = Querystring + PageVarName + "=1";//首页
            if (PageNext != Page)
            {
                hash["next"] = Querystring + PageVarName + "=" + PageNext;//下一页
            }
            else
                hash["next"] = "#";
            if (PagePrev != Page)
            {
                hash["prev"] = Querystring + PageVarName + "=" + PagePrev;//上一页
            }
            else
                hash["prev"] = "#";
            hash["last"] = Querystring + PageVarName + "=" + PageEnd;//末页
            hash["page"] = Page;
            hash["pages"] = PageEnd;
            hash["count"] = CountRecord;

            // result is the tag's return value and holds count, page and pages now, then list and
            // ctrl below; hash only feeds the ctrl section.
            result["count"] = CountRecord;
            result["page"] = Page;
            result["pages"] = PageEnd;


            StringBuilder PageList = new StringBuilder(300);
            // Rows are rendered with the list section. If that section is missing, the error names
            // format attribute 7 with "(list)" added.
            if (!StrFormat.SetIndex("list"))//记录集格式
                return shell.ThrowError(node, XMLSError.ERROR, shell.Script.GetParameterName(node.TagCode, node.MethodCode, 7) + "(list)");
            r = XMLSReturn.NORMAL;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Before each row, the row index and the DataRow are stored in the named
                // variables, so child nodes and the format can read them.
                if (IdxVarName != null)//记录索引
                    shell.SetVarObject(IdxVarName, 280, i);
                if (RecordVarName != null)//单记录的DataRow对象
                    shell.SetVarObject(RecordVarName, 340, dt.Rows[i]);
                // Child nodes run once per row. Without children, r stays NORMAL and only the
                // format renders the row.
                if (node.Children != null)//在分表中插入自身子节点
                    r = shell.Script.Parse(shell, node);
                // BREAK from the children stops the row loop, but the control part is still built.
                // Any other result besides NORMAL is returned at once, without setting a return
                // value.
                if (r == XMLSReturn.BREAK)
                    break;
                else if (r == XMLSReturn.NORMAL)
                {
                    // A non-NORMAL result from rendering a row is returned at once.
                    r = StrFormat.Parse(shell, node, dt.Rows[i], PageList);//记录集转换
                    if (r != XMLSReturn.NORMAL)
                        return r;
                }
                else
                {
                    return r;
                }
            }
            result["list"] = PageList.ToString();

            // Attribute 8 reuses CtrlFormat as the window size; when it is absent, no listPage key
            // is added.
            if (node.ContainsAttribute(8))
            {
                if (!node.TryGetAttribute(shell, 8, out CtrlFormat))//列表
                    return XMLSReturn.ERROR;
            }
            else
                CtrlFormat = null;
            if (CtrlFormat != null)
            {
                // Unlike Pager, 0 here yields only the current page. With Page 1, window 2 and
                // PageEnd 10, the list covers pages 1 to 3.
                CountPageList = Convert.ToInt32(CtrlFormat);
                StringBuilder PageListNum = new StringBuilder();
                PageNext = Page - CountPageList < 1 ? 1 : Page - CountPageList;
                PagePrev = Page + CountPageList > PageEnd ? PageEnd : Page + CountPageList;
                if (!StrFormat.SetIndex("option"))//切换项
                    return shell.ThrowError(node, XMLSError.ERROR, 7);
                
                Hashtable PageListTemp = new Hashtable();//下拉列表分页时存放数据使用
                // As in Pager, the current page uses the selected section, and option is restored
                // afterwards.
                for (int i = PageNext; i <= PagePrev; i++)
                {
                    PageListTemp["text"] = i;
                    PageListTemp["link"] = Querystring + PageVarName + "=" + i;
                    if (i != Page)
                    {
                        StrFormat.Parse(shell, node, PageListTemp, PageListNum);
                    }
                    else
                    {
                        if (!StrFormat.SetIndex("selected"))//选择项
                            shell.ThrowError(node, XMLSError.ERROR, 7);
                        StrFormat.Parse(shell, node, PageListTemp, PageListNum);
                        StrFormat.SetIndex("option");
                    }
                }
                hash["listPage"] = PageListNum.ToString();
            }
            // The ctrl string is stored in result next to list, rather than returned on its own.
            StrFormat.SetIndex("ctrl");//分页控制
            StringBuilder CtrlStr = new StringBuilder(300);
            StrFormat.Parse(shell, node, hash, CtrlStr);
            result["ctrl"] = CtrlStr.ToString();

            node.SetReturnValue(shell, result);
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// DataList()
        /// 子表
        /// </summary>
        public static XMLSReturn DataList(XMLSShell shell, XMLSNode node)
        {
            // The connection name stays empty unless attribute 5 gives one.
            String ConnectName = "";
            String Sql;
            if (!node.TryGetAttribute(shell, 0, out Sql))
                return XMLSReturn.ERROR;
             // Attribute 1 is the row format, given either as a built XMLSTextFormat or as text.
             Object StrFormat;
            if (!node.TryGetAttribute(shell, 1, out  StrFormat))
                return XMLSReturn.ERROR;
            XMLSTextFormat DataFormat;
            if (StrFormat is XMLSTextFormat)
                DataFormat = (XMLSTextFormat)StrFormat;
            else
                DataFormat = new XMLSTextFormat(Convert.ToString(StrFormat));
            String RecordVarName = null;
            if (node.ContainsAttribute(2))
            {
                if (!node.TryGetAttribute(shell, 2, out RecordVarName))
                    return XMLSReturn.ERROR;
            }
            String IdxVarName = null;
            if (node.ContainsAttribute(3))
            {
                if (!node.TryGetAttribute(shell, 3, out IdxVarName))
                    return XMLSReturn.ERROR;
            }
            if (node.ContainsAttribute(5))//指定数据库连接字符
            {
                if (!node.TryGetAttribute(shell, 5, out ConnectName))
                    return XMLSReturn.ERROR;
            }
            //获取指定连接属性
            XMLSIDb Db = shell.Environ.GetDb(ConnectName);
            if (Db == null)
                return shell.ThrowError(node, XMLSError.DB, 4);
            StringBuilder SqlPart = new StringBuilder();
            // The SQL text is a format rendered with the database type before it runs, like
            // DataPager's filter.
            XMLSTextFormat SqlPartFormat = new XMLSTextFormat(Sql);
            XMLSReturn r = SqlPartFormat.Parse(shell, node, Db.DbType, SqlPart);
            if (r != XMLSReturn.NORMAL)
                return r;
            DataTable dt;
            String CountVarName;
            try
            {
                dt = Db.DataSet(SqlPart.ToString()).Tables[0];
                // When attribute 4 is given, the row count goes into the named variable before any
                // row is processed.
                if (node.ContainsAttribute(4))
                {
                    if (!node.TryGetAttribute(shell, 4, out CountVarName))
                        return XMLSReturn.ERROR;
                    shell.SetVarObject(CountVarName, 280, dt.Rows.Count);
                }
            }
            catch (Exception e)
            {
                return shell.ThrowError(node, XMLSError.DB, e.Message);
            }

            StringBuilder PageList = new StringBuilder(300);

            r = XMLSReturn.NORMAL;
            // Rows run as in DataPager: index and DataRow variables are set and children are
            // parsed. BREAK ends the loop and keeps the text built so far; other non-NORMAL
            // results return at once.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (IdxVarName != null)//记录索引
                    shell.SetVarObject(IdxVarName, 280, i);
                if (RecordVarName != null)//单记录的DataRow对象
                    shell.SetVarObject(RecordVarName, 340, dt.Rows[i]);
                if (node.Children != null)//在分表中插入自身子节点
                    r = shell.Script.Parse(shell, node);
                if (r == XMLSReturn.BREAK)
                    break;
                else if (r == XMLSReturn.NORMAL)
                {
                    // The format is used without selecting a section, and each row appends its
                    // text to one builder.
                    r = DataFormat.Parse(shell, node, dt.Rows[i], PageList);//记录集转换
                    if (r != XMLSReturn.NORMAL)
                        return r;
                }
                else
                {
                    return r;
                }
            }
            // The return value joins all rendered rows into one string, which is empty when no
            // rows came back.
            node.SetReturnValue(shell, PageList.ToString());
            return XMLSReturn.NORMAL;
        }
        /// <summary>
        /// 邮件
        /// </summary>
        public static XMLSReturn SendMail(XMLSShell shell, XMLSNode node)
        {
            // Attributes in order: host, user, password, SSL flag, port, from, to, HTML flag,
            // encoding name, subject, and an optional body.
            SmtpClient client = new SmtpClient();
            String mailHost;
            if (!node.TryGetAttribute(shell, 0, out mailHost))
                return XMLSReturn.ERROR;
            client.Host = mailHost;
            String mailUid;
            if (!node.TryGetAttribute(shell, 1, out mailUid))
                return XMLSReturn.ERROR;
            String mailPwd;
            if (!node.TryGetAttribute(shell, 2, out mailPwd))
                return XMLSReturn.ERROR;
            client.Credentials = new NetworkCredential(mailUid, mailPwd);
            String mailSsl;
            if (!node.TryGetAttribute(shell, 3, out mailSsl))
                return XMLSReturn.ERROR;
            // Only the text "1" enables SSL and any other value disables it; the HTML flag at
            // attribute 7 follows the same rule.
            if (mailSsl == "1")
                client.EnableSsl = true;
            else
                client.EnableSsl = false;
            Int32 mailPort;

            if (!node.TryGetAttribute(shell, 4, out mailPort))
                return XMLSReturn.ERROR;
            client.Port = mailPort;
            client.Timeout = 999999;

            String mailFrom;
            String mailTo;
            if (!node.TryGetAttribute(shell, 5, out mailFrom))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 6, out mailTo))
                return XMLSReturn.ERROR;
            MailMessage msg = new MailMessage(mailFrom, mailTo);
            String mailHtml;
            if (!node.TryGetAttribute(shell, 7, out mailHtml))
                return XMLSReturn.ERROR;
            String mailEncoding;
            if (!node.TryGetAttribute(shell, 8, out mailEncoding))
                return XMLSReturn.ERROR;
            String mailSubject;
            if (!node.TryGetAttribute(shell, 9, out mailSubject))
                return XMLSReturn.ERROR;
            msg.Subject = mailSubject;
            String mailBody;
            // Without attribute 10, the body is the node's own text rendered as a format, so it
            // can embed script values.
            if (node.ContainsAttribute(10))
            {
                if (!node.TryGetAttribute(shell, 10, out mailBody))
                    return XMLSReturn.ERROR;
                msg.Body = mailBody;
            }
            else
            {
                XMLSTextFormat TextFormat = new XMLSTextFormat(node.Value);
                StringBuilder OutputContent = new StringBuilder();
                TextFormat.Parse(shell, node, OutputContent);
                msg.Body = OutputContent.ToString();
            }
            // A null encoding name keeps MailMessage's default subject and body encodings.
            if (mailEncoding != null)
            {
                msg.SubjectEncoding = Encoding.GetEncoding(mailEncoding);
                msg.BodyEncoding = Encoding.GetEncoding(mailEncoding);
            }

            msg.IsBodyHtml = mailHtml == "1";
            // On success the tag's value is 1. On failure it is 0 and the exception message is
            // reported through ThrowError, while the method still returns NORMAL.
            try
            {
                client.Send(msg);
                node.SetReturnValue(shell, 1);
            }
            catch (Exception ex)
            {
                node.SetReturnValue(shell, 0);
                shell.ThrowError(node, XMLSError.MAIL, ex.Message);
            }
            finally
            {
                // The message and the client are disposed whether sending succeeded or not.
                msg.Dispose();
                client.Dispose();
            }
            return XMLSReturn.NORMAL;

        }
        #endregion

        #region 自定义方法
        /// <summary>
        /// HTML编码
        /// </summary>
        public static XMLSReturn HtmlEncode(XMLSShell shell, XMLSNode node)
        {
            String str;
            if (!node.TryGetAttribute(shell, 0, out str))
                return XMLSReturn.ERROR;
            node.SetReturnValue(shell, HttpUtility.HtmlEncode(str));
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// HTML解码
        /// </summary>
        public static XMLSReturn HtmlDecode(XMLSShell shell, XMLSNode node)
        {
            String str;
            if (!node.TryGetAttribute(shell, 0, out str))
                return XMLSReturn.ERROR;
            node.SetReturnValue(shell, HttpUtility.HtmlDecode(str));
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// Url编码
        /// </summary>
        public static XMLSReturn UrlEncode(XMLSShell shell, XMLSNode node)
        {
            String str;
            if (!node.TryGetAttribute(shell, 0, out str))
                return XMLSReturn.ERROR;
            // With attribute 1, the named encoding converts the text to bytes; without it,
            // HttpUtility encodes as UTF-8.
            if (node.ContainsAttribute(1))
            {
                Encoding en = null;
                String enc;
                if (!node.TryGetAttribute(shell, 1, out enc))
                    return XMLSReturn.ERROR;
                en = Encoding.GetEncoding(enc);
                node.SetReturnValue(shell, HttpUtility.UrlEncode(str, en));
            }
            else
                node.SetReturnValue(shell, HttpUtility.UrlEncode(str));
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// Url解码
        /// </summary>
        public static XMLSReturn UrlDecode(XMLSShell shell, XMLSNode node)
        {
            String str;
            if (!node.TryGetAttribute(shell, 0, out str))
                return XMLSReturn.ERROR;
            // Follows the same rule as UrlEncode: the named encoding if one is given, otherwise
            // UTF-8.
            if (node.ContainsAttribute(1))
            {
                Encoding en = null;
                String enc;
                if (!node.TryGetAttribute(shell, 1, out enc))
                    return XMLSReturn.ERROR;
                en = Encoding.GetEncoding(enc);
                node.SetReturnValue(shell, HttpUtility.UrlDecode(str, en));
            }
            else
                node.SetReturnValue(shell, HttpUtility.UrlDecode(str));
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// MD5
        /// </summary>
        public static XMLSReturn Md5(XMLSShell shell, XMLSNode node)
        {
            String StringValue;
            if (!node.TryGetAttribute(shell, 0, out StringValue))
                return XMLSReturn.ERROR;
            // The MD5 digest comes back as a hexadecimal string.
            node.SetReturnValue(shell, FormsAuthentication.HashPasswordForStoringInConfigFile(StringValue, "MD5"));
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// 取文件URL
        /// </summary>
        public static XMLSReturn GetFileUrl(XMLSShell shell, XMLSNode node)
        {
            String BaseUrl;
            if (!node.TryGetAttribute(shell, 0, out BaseUrl))
                return XMLSReturn.ERROR;
            String Url;
            if (!node.TryGetAttribute(shell, 1, out Url))
                return XMLSReturn.ERROR;
            try
            {
                Uri root = new Uri(BaseUrl);
                // The relative Url is resolved against BaseUrl by standard Uri rules: a base
                // ending in /a/b.html combined with c.png gives the same host with /a/c.png, and
                // an absolute Url is kept whole. A malformed base makes the value null.
                Uri file = new Uri(root, Url);
                node.SetReturnValue(shell, file.ToString());
            }
            catch
            {
                node.SetReturnValue(shell, null);
            }
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// 取URL的部件
        /// </summary>
        public static XMLSReturn GetUrlPart(XMLSShell shell, XMLSNode node)
        {
            String Part;
            if (!node.TryGetAttribute(shell, 0, out Part))
                return XMLSReturn.ERROR;
            String UrlStr;
            if (!node.TryGetAttribute(shell, 1, out UrlStr))
                return XMLSReturn.ERROR;
            try
            {
                Uri url = new Uri(UrlStr);
                // Only host, path and query are recognized; any other part sets no return value.
                // Uri.Query keeps its leading "?", so a query of a=1 comes back as "?a=1".
                switch (Part)
                {
                    case "host":
                        node.SetReturnValue(shell, url.Host);
                        break;
                    case "path":
                        node.SetReturnValue(shell, url.AbsolutePath);
                        break;
                    case "query":
                        node.SetReturnValue(shell, url.Query);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // A string that Uri cannot parse as an absolute address makes the value null.
                node.SetReturnValue(shell, null);
            }
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// 取图片大小
        /// </summary>
        public static XMLSReturn GetImageSize(XMLSShell shell, XMLSNode node)
        {
            String File;
            if (!node.TryGetAttribute(shell, 0, out File))
                return XMLSReturn.ERROR;
            // The path is made absolute through the environment before the image is read.
            File = shell.Environ.GetAbsoluteFilePath(File);
            Int32 Width = 0, Height = 0;
            Hashtable hash = new Hashtable(2);

            // When the size cannot be read, width and height are both 0, so the value is always a
            // hash with these two keys.
            if (XMLSImage.GetImageSize(File, ref Width, ref Height))
            {
                hash["width"] = Width;
                hash["height"] = Height;
            }
            else
            {
                hash["width"] = 0;
                hash["height"] = 0;
            }
            node.SetReturnValue(shell, hash);
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// 转换图像格式
        /// </summary>
        public static XMLSReturn ConvertImage(XMLSShell shell, XMLSNode node)
        {
            String File, File2;
            if (!node.TryGetAttribute(shell, 0, out File))
                return XMLSReturn.ERROR;
            File = shell.Environ.GetAbsoluteFilePath(File);
            if (!node.TryGetAttribute(shell, 1, out File2))
                return XMLSReturn.ERROR;
            // Quality defaults to 100. Both paths are made absolute before conversion, and the
            // converter's result is passed back through Convert.ToInt32.
            Int32 intQuality = 100;
            if (node.ContainsAttribute(2))
            {
                if (!node.TryGetAttribute(shell, 2, out intQuality))
                    return XMLSReturn.ERROR;
            }
            File2 = shell.Environ.GetAbsoluteFilePath(File2);
            node.SetReturnValue(shell, Convert.ToInt32(XMLSImage.ConvertType(File, File2, intQuality)));
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// 取纯文本
        /// </summary>
        public static XMLSReturn StripHtml(XMLSShell shell, XMLSNode node)
        {
            String StringValue;
            if (!node.TryGetAttribute(shell, 0, out StringValue))
                return XMLSReturn.ERROR;
            node.SetReturnValue(shell, XMLSHelper.StripHTML(StringValue));
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// 取随机数
        /// </summary>
        public static XMLSReturn Rand(XMLSShell shell, XMLSNode node)
        {
            Int32 RndCount;
            if (!node.TryGetAttribute(shell, 0, out RndCount))
                return XMLSReturn.ERROR;
            Int32 RndType;
            if (!node.TryGetAttribute(shell, 1, out RndType))
                return XMLSReturn.ERROR;
            // RndType selects the generator: 0 for RndNum, 1 for RndChar, 2 for RndCode. Any other
            // value falls back to RndNum.
            switch (RndType)
            {
                case 0:
                    node.SetReturnValue(shell, XMLSHelper.RndNum(RndCount));
                    break;
                case 1:
                    node.SetReturnValue(shell, XMLSHelper.RndChar(RndCount));
                    break;
                case 2:
                    node.SetReturnValue(shell, XMLSHelper.RndCode(RndCount));
                    break;
                default:
                    node.SetReturnValue(shell, XMLSHelper.RndNum(RndCount));
                    break;
            }
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// 缩小放大图像
        /// </summary>
        public static XMLSReturn SizeImage(XMLSShell shell, XMLSNode node)
        {
            String File, File2;
            Int32 Percent, Quality;

            if (!node.TryGetAttribute(shell, 0, out File))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 1, out File2))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 2, out Percent))
                return XMLSReturn.ERROR;
            // Quality defaults to 0 here, unlike the 100 used by ConvertImage, WaterImage and
            // Thumbnail, and is passed as is to ReduceImage.
            Quality = 0;
            if (node.ContainsAttribute(3))
            {
                if (!node.TryGetAttribute(shell, 3, out Quality))
                    return XMLSReturn.ERROR;
            }
            File = shell.Environ.GetAbsoluteFilePath(File);
            File2 = shell.Environ.GetAbsoluteFilePath(File2);
            node.SetReturnValue(shell, Convert.ToInt32(XMLSImage.ReduceImage(File, File2, Percent, Quality)));
            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// 图片加水印
        /// </summary>
        public static XMLSReturn WaterImage(XMLSShell shell, XMLSNode node)
        {
            String FileSource, FileTarget, Words, WatermarkPosition, WatermarkType;
            Double Transparency;
            Int32 JpegQuality;


            if (!node.TryGetAttribute(shell, 0, out FileSource))
                return XMLSReturn.ERROR;

            if (!node.TryGetAttribute(shell, 1, out FileTarget))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 2, out WatermarkType))
                return XMLSReturn.ERROR;

            if (!node.TryGetAttribute(shell, 3, out Words))
                return XMLSReturn.ERROR;
            // Transparency defaults to 0.1 and is narrowed to float for the drawing calls.
            Transparency = 0.1;

            if (node.ContainsAttribute(4))
            {
                if (!node.TryGetAttribute(shell, 4, out Transparency))
                    return XMLSReturn.ERROR;
            }
            JpegQuality = 100;
            if (node.ContainsAttribute(6))
            {

                if (!node.TryGetAttribute(shell, 6, out JpegQuality))
                    return XMLSReturn.ERROR;
            }
            // Position codes "1" to "6" pick a top or bottom placement. "0" and any unknown code
            // keep Random, and an attribute that cannot be read fails with ERROR.
            ImagePosition position = ImagePosition.Random;
            if (node.ContainsAttribute(5))
            {
                if (node.TryGetAttribute(shell, 5, out WatermarkPosition))
                {
                    switch (WatermarkPosition)
                    {
                        case "1":
                            position = ImagePosition.TopLeft;
                            break;
                        case "2":
                            position = ImagePosition.TopCenter;
                            break;
                        case "3":
                            position = ImagePosition.TopRight;
                            break;
                        case "4":
                            position = ImagePosition.BottomLeft;
                            break;
                        case "5":
                            position = ImagePosition.BottomCenter;
                            break;
                        case "6":
                            position = ImagePosition.BottomRight;
                            break;
                        case "0":
                            position = ImagePosition.Random;
                            break;
                        default:
                            break;
                    }
                }
                else
                    return XMLSReturn.ERROR;

            }
            FileSource = shell.Environ.GetAbsoluteFilePath(FileSource);
            FileTarget = shell.Environ.GetAbsoluteFilePath(FileTarget);

            try
            {
                Boolean flag = false;
                XMLSImage image = new XMLSImage();
                // Type "1" treats Words as an image path, resolved like the other files; type "0"
                // draws Words as text. Any other type leaves flag false and reports an IMAGE
                // error.
                if ("1" == WatermarkType)
                {
                    Words = shell.Environ.GetAbsoluteFilePath(Words);
                    flag = image.DrawImage(FileSource, FileTarget, Words, (float)Transparency, position, JpegQuality);
                }
                else if ("0" == WatermarkType)
                {
                    flag = image.DrawWords(FileSource, FileTarget, Words, (float)Transparency, position, JpegQuality);
                }
                if (!flag)
                    return shell.ThrowError(node, XMLSError.IMAGE, "error");
            }
            catch (Exception ex)
            {
                // Exceptions raised while drawing become IMAGE errors carrying the exception
                // message.
                return shell.ThrowError(node, XMLSError.IMAGE, ex.Message);
            }

            return XMLSReturn.NORMAL;
        }

        /// <summary>
        /// 缩略图
        /// </summary>
        public static XMLSReturn Thumbnail(XMLSShell shell, XMLSNode node)
        {
            String FileSource, FileTarget;
            Int32 Width, Height, Type;
            if (!node.TryGetAttribute(shell, 0, out FileSource))
                return XMLSReturn.ERROR;

            if (!node.TryGetAttribute(shell, 1, out FileTarget))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 2, out Width))
                return XMLSReturn.ERROR;
            if (!node.TryGetAttribute(shell, 3, out Height))
                return XMLSReturn.ERROR;
            // Mode stays W when attribute 4 is absent or holds a number outside 0 to 6.
            ImageMode Mode = ImageMode.W;
            if (node.ContainsAttribute(4))
            {
                if (!node.TryGetAttribute(shell, 4, out Type))
                    return XMLSReturn.ERROR;
                switch (Type)
                {
                    case 0:
                        Mode = ImageMode.Auto;
                        break;
                    case 1:
                        Mode = ImageMode.W;
                        break;
                    case 2:
                        Mode = ImageMode.H;
                        break;
                    case 3:
                        Mode = ImageMode.Cut;
                        break;
                    case 4:
                        Mode = ImageMode.HW;
                        break;
                    case 5:
                        Mode = ImageMode.Fill;
                        break;
                    case 6:
                        Mode = ImageMode.Percent;
                        break;
                    default:
                        break;
                }
            }
            Int32 Quality = 100;
            if (node.ContainsAttribute(5))
            {
                if (!node.TryGetAttribute(shell, 5, out Quality))
                    return XMLSReturn.ERROR;
            }
            FileSource = shell.Environ.GetAbsoluteFilePath(FileSource);
            FileTarget = shell.Environ.GetAbsoluteFilePath(FileTarget);

            // Any exception from the thumbnail call becomes an IMAGE error with its message;
            // otherwise the method returns NORMAL without setting a return value.
            try
            {
                XMLSImage image = new XMLSImage();
                image.Thumbnail(FileSource, FileTarget, Width, Height, Mode, Quality);
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.IMAGE, ex.Message);
            }
            return XMLSReturn.NORMAL;
        }

        #endregion
    }
}
