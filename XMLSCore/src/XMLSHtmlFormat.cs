/*
 * Splits a page's text once, at construction, into an ordered list of XMLSFormatValue items:
 * literal STRING runs and brace markers such as {*...}, {@...}, {#...} or {%...}. During the same
 * pass it rewrites path values in href, src and background attributes inside tags. Parse then
 * walks that list on each render, appending literals and the output of lookups, includes,
 * templates, methods and XML nodes to a StringBuilder, and it stops at the first non-Normal
 * result. Rebuild and GetTextPosition turn the list back into marker text. GetEditData and
 * SetEditData read and rewrite the data= part of {%...} items, either by position or by name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;
using WELVINIA;

namespace XMLSCore
{
    /// <summary>
    /// Holds the parsed item list for one page. Every other member reads or edits the list that the
    /// constructor fills, so the constructor's single scan is the only place where the text is
    /// tokenized.
    /// </summary>
    public class XMLSHtmlFormat {

        /// <summary>
        /// Set once from the constructor's mode argument. IsHtmlAttribute skips href rewriting when
        /// this is above 0, and skips src and background rewriting when it is above 1. With mode 2,
        /// every attribute path is left exactly as written.
        /// </summary>
        private int EditMode;       // 编辑模式 0:关闭 1:编辑页 2:编辑效果
        /// <summary>
        /// Parsed items in source order. Every marker item is preceded by a STRING item, which may
        /// be empty, and the constructor always ends the list with one STRING holding the tail. The
        /// list is therefore never empty after construction. The 30 is only an initial capacity.
        /// </summary>
        private List<XMLSFormatValue> _ParseValues = new List<XMLSFormatValue>(30);
        /// <summary>
        /// An element node whose Value is the page's webPath. Parse sets its Parent to the caller's
        /// node and passes it when building template, method and XML nodes.
        /// </summary>
        private XMLSNode FileNode = new XMLSNode();

        /// <summary>
        /// environ supplies PATH, used to find the page's directory for relative paths, and ROOT,
        /// used as the prefix of rewritten links. webPath is appended to PATH, and mode becomes
        /// EditMode.
        /// </summary>
        public XMLSHtmlFormat(XMLSEnviron environ, string webPath, string text, int mode)
        {
            this.EditMode = mode;
            string fileDir = environ.PATH + webPath;
            FileNode.Value = webPath;
            FileNode.NodeType = WELVINIA.XMLSNodeType.XML_NODE_ELEMENT;

            // Trims fileDir to its directory and keeps the trailing slash. For example, PATH
            // "/site" plus webPath "/a/b.html" gives "/site/a/". A slash only at index 0, or no
            // slash at all, leaves fileDir empty.
            int i = fileDir.LastIndexOf("/");
            if (i > 0)
            { fileDir = fileDir.Substring(0, i + 1); }
            else
            { fileDir = string.Empty; }

            // Pointer scan: pS is the first char, pE is one past the last, and p is the cursor.
            // start is the index where the pending literal begins, so text from start up to p is
            // literal text not yet put into an item.
            unsafe
            {
                fixed (char* pS = text)
                {
                    char* p = pS;
                    char* pE = p + text.Length;
                    char* pF;

                    // True between a '<' and the next '>'. Attribute paths are examined only while
                    // it is set, so an href-like string in plain text is never rewritten.
                    bool isHtmlNode = false;

                    int start = 0;
                    int pos;
                    int nCx;
                    int type;

                    XMLSFormatValue value;

                    // Tests run in this order: '<', then '{', then tag contents. A '{' inside a
                    // tag is therefore tried as a marker and never as the start of an attribute. A
                    // '{' followed by any other char does nothing and stays literal.
                    do
                    {
                        if (*p == '<')
                        {
                            isHtmlNode = true;
                        }
                        else if (*p == '{')
                        {
                            // {*} 数据
                            if (*(p + 1) == '*')
                            {
                                // Before each marker, the pending literal up to the '{' is emitted
                                // as its own new STRING item, even when it is empty. For example,
                                // "}{" between two adjacent markers yields an empty STRING between
                                // them.
                                value = new XMLSFormatValue();
                                value.Value = text.Substring(start, System.Convert.ToInt32(p - pS) - start);
                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                this._ParseValues.Add(value);
                                // start moves to the '{'. If no closing brace is found, the marker
                                // text itself then ends up in the final STRING tail as plain text.
                                start = System.Convert.ToInt32(p - pS);

                                // Skips the '{' and the marker char, so p points at the first char
                                // of the item body.
                                p += 2;

                                pF = p;
                                // Finds the first '}' not preceded by a backslash, so an escaped
                                // brace stays in the body, which DecodeTagChar then processes. In
                                // "{*a\}b}", the body is "a\}b".
                                for (; pF < pE; pF += 1)
                                {
                                    if (*pF == '}' && *(pF - 1) != '\\')
                                    {
                                        value = new XMLSFormatValue();
                                        value.Value = XMLSFormat.DecodeTagChar(text.Substring(System.Convert.ToInt32(p - pS), System.Convert.ToInt32(pF - p)));
                                        value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_VALUE;
                                        this._ParseValues.Add(value);
                                        // start moves past the '}', so the next literal begins
                                        // right after the marker.
                                        start = System.Convert.ToInt32(pF - pS) + 1;
                                        break;
                                    }
                                }
                                // p lands on the closing '}', or on pE when none was found, and
                                // the loop's p += 1 steps past it. With no '}' the loop ends, and
                                // everything from the '{' on goes into the final STRING.
                                p = pF;
                            }
                            // {@} 模板
                            else if (*(p + 1) == '@')
                            {
                                // Same steps as the {* branch, but the body becomes a TEMPLATE
                                // item. Parse parses it with ParseRef, and Contains searches only
                                // items of this type.
                                value = new XMLSFormatValue();
                                value.Value = text.Substring(start, System.Convert.ToInt32(p - pS) - start);
                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                this._ParseValues.Add(value);
                                start = System.Convert.ToInt32(p - pS);

                                p += 2;

                                pF = p;
                                for (; pF < pE; pF += 1)
                                {
                                    if (*pF == '}' && *(pF - 1) != '\\')
                                    {
                                        value = new XMLSFormatValue();
                                        value.Value = XMLSFormat.DecodeTagChar(text.Substring(System.Convert.ToInt32(p - pS), System.Convert.ToInt32(pF - p)));
                                        value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_TEMPLATE;
                                        this._ParseValues.Add(value);
                                        start = System.Convert.ToInt32(pF - pS) + 1;
                                        break;
                                    }
                                }
                                p = pF;
                            }
                            // {#} 递归
                            else if (*(p + 1) == '#')
                            {
                                // Same steps again. The body becomes an INCLUDE item: Parse maps
                                // root, self, path and file to environ fields and sends any other
                                // name to XMLSInterior.
                                value = new XMLSFormatValue();
                                value.Value = text.Substring(start, System.Convert.ToInt32(p - pS) - start);
                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                this._ParseValues.Add(value);
                                start = System.Convert.ToInt32(p - pS);

                                p += 2;

                                pF = p;
                                for (; pF < pE; pF += 1)
                                {
                                    if (*pF == '}' && *(pF - 1) != '\\')
                                    {
                                        value = new XMLSFormatValue();
                                        value.Value = XMLSFormat.DecodeTagChar(text.Substring(System.Convert.ToInt32(p - pS), System.Convert.ToInt32(pF - p)));
                                        value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_INCLUDE;
                                        this._ParseValues.Add(value);
                                        start = System.Convert.ToInt32(pF - pS) + 1;
                                        break;
                                    }
                                }
                                p = pF;
                            }
                            // {$} 资源
                            else if (*(p + 1) == '$')
                            {
                                // The body becomes a METHOD item, which Parse parses with
                                // ParseMethod once and then runs through the script on each
                                // render.
                                value = new XMLSFormatValue();
                                value.Value = text.Substring(start, System.Convert.ToInt32(p - pS) - start);
                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                this._ParseValues.Add(value);
                                start = System.Convert.ToInt32(p - pS);

                                p += 2;
                                pF = p;
                                for (; pF < pE; pF += 1)
                                {
                                    if (*pF == '}' && *(pF - 1) != '\\')
                                    {
                                        value = new XMLSFormatValue();
                                        value.Value = XMLSFormat.DecodeTagChar(text.Substring(System.Convert.ToInt32(p - pS), System.Convert.ToInt32(pF - p)));
                                        value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_METHOD;
                                        this._ParseValues.Add(value);
                                        start = System.Convert.ToInt32(pF - pS) + 1;
                                        break;
                                    }
                                }
                                p = pF;
                            }
                            // {!} Xml节点
                            else if (*(p + 1) == '!')
                            {
                                // The body becomes an XML item. Parse loads it with
                                // XmlDocument.LoadXml, so a body that is not well-formed XML makes
                                // Parse report E10040.
                                value = new XMLSFormatValue();
                                value.Value = text.Substring(start, System.Convert.ToInt32(p - pS) - start);
                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                this._ParseValues.Add(value);
                                start = System.Convert.ToInt32(p - pS);

                                p += 2;
                                pF = p;

                                for (; pF < pE; pF += 1)
                                {
                                    if (*pF == '}' && *(pF - 1) != '\\')
                                    {
                                        value = new XMLSFormatValue();
                                        value.Value = XMLSFormat.DecodeTagChar(text.Substring(System.Convert.ToInt32(p - pS), System.Convert.ToInt32(pF - p)));
                                        value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_XML;
                                        this._ParseValues.Add(value);
                                        start = System.Convert.ToInt32(pF - pS) + 1;
                                        break;
                                    }
                                }
                                p = pF;
                            }
                            // {%} 私有数据
                            else if (*(p + 1) == '%')
                            {
                                // The body becomes a DATA item. Parse writes nothing for it, while
                                // GetEditData and SetEditData read and rewrite its ';'-separated
                                // settings and its data= part.
                                value = new XMLSFormatValue();
                                value.Value = text.Substring(start, System.Convert.ToInt32(p - pS) - start);
                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                this._ParseValues.Add(value);
                                start = System.Convert.ToInt32(p - pS);
                                p += 2;
                                pF = p;
                                for (; pF < pE; pF += 1)
                                {
                                    if (*pF == '}' && *(pF - 1) != '\\')
                                    {
                                        value = new XMLSFormatValue();
                                        value.Value = XMLSFormat.DecodeTagChar(text.Substring(System.Convert.ToInt32(p - pS), System.Convert.ToInt32(pF - p)));
                                        value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_DATA;
                                        this._ParseValues.Add(value);
                                        start = System.Convert.ToInt32(pF - pS) + 1;
                                        break;
                                    }
                                }
                                p = pF;
                            }
                            // {?} 其它代码
                            else if (*(p + 1) == '?')
                            {
                                // The body becomes a LEXER item, which Parse skips and Rebuild
                                // writes back as {?...}.
                                value = new XMLSFormatValue();
                                value.Value = text.Substring(start, System.Convert.ToInt32(p - pS) - start);
                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                this._ParseValues.Add(value);
                                start = System.Convert.ToInt32(p - pS);

                                p += 2;

                                pF = p;
                                for (; pF < pE; pF += 1)
                                {
                                    if (*pF == '}' && *(pF - 1) != '\\')
                                    {
                                        value = new XMLSFormatValue();
                                        value.Value = XMLSFormat.DecodeTagChar(text.Substring(System.Convert.ToInt32(p - pS), System.Convert.ToInt32(pF - p)));
                                        value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_LEXER;
                                        this._ParseValues.Add(value);
                                        start = System.Convert.ToInt32(pF - pS) + 1;
                                        break;
                                    }
                                }
                                p = pF;
                            }
                        }
                        else if (isHtmlNode)
                        {
                            // The closing '>' ends the tag, so later attribute-like text is
                            // ignored until the next '<'.
                            if (*p == '>')
                            {
                                isHtmlNode = false;
                            }
                            else
                            {
                                // 检查是不是HTML属性
                                pos = IsHtmlAttribute(p, pE);
                                // pos is the distance from the space before the attribute to the
                                // first char of its quoted value: 7 for href, 6 for src and 13 for
                                // background. It is 0 when the attribute does not qualify.
                                if (pos > 0)
                                {
                                    // p now points at the first char of the value. GetConvertType
                                    // picks the rewrite and returns in nCx the number of ../
                                    // segments it met.
                                    p += pos;
                                    //查询路径
                                    type = GetConvertType(p, pE, out pos, out nCx);
                                    // Each case first flushes the pending literal, which is
                                    // everything up to the value start including the tag text. It
                                    // goes into the last item when that item is a STRING,
                                    // otherwise into a new STRING, so tag text and the inserted
                                    // prefix form one literal. Case 0 does nothing and keeps the
                                    // value pending.
                                    switch (type)
                                    {
                                        // The value starts with a backslash. start skips exactly
                                        // that one char, so it is dropped from output:
                                        // href="\a.html" renders as href="a.html".
                                        case 1:
                                            pos = System.Convert.ToInt32(p - pS) - start;
                                            if (this._ParseValues.Count > 0
                                                && this._ParseValues[this._ParseValues.Count - 1].Type == WELVINIA.XMLSFormatType.XML_FORMAT_STRING)
                                            {
                                                value = this._ParseValues[this._ParseValues.Count - 1];
                                                value.Value += text.Substring(start, pos);
                                            }
                                            else
                                            {
                                                value = new XMLSFormatValue();
                                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                                value.Value = text.Substring(start, pos);
                                                this._ParseValues.Add(value);
                                            }
                                            start = start + pos + 1;
                                            break;
                                        // A relative link whose path contains .html or .xmls. The
                                        // leading ../ segments are dropped, and the ROOT value,
                                        // "?xmls=" and GetRelativePath(webPath, nCx) are appended
                                        // instead. So href="../b.html" with nCx 1 becomes ROOT,
                                        // then ?xmls=, then that helper's result, then b.html.
                                        case 2:
                                            pos = System.Convert.ToInt32(p - pS) - start;
                                            if (this._ParseValues.Count > 0
                                                && this._ParseValues[this._ParseValues.Count - 1].Type == WELVINIA.XMLSFormatType.XML_FORMAT_STRING)
                                            {
                                                value = this._ParseValues[this._ParseValues.Count - 1];
                                                value.Value += text.Substring(start, pos);
                                            }
                                            else
                                            {
                                                value = new XMLSFormatValue();
                                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                                value.Value = text.Substring(start, pos);
                                                this._ParseValues.Add(value);
                                            }
                                            // start skips nCx * 3 chars from the value start,
                                            // which is the length of the ../ prefix.
                                            start = start + pos + nCx * 3;
                                            // XMLS
                                            value.Value = value.Value + environ.ROOT + "?xmls=";
                                            value.Value += XMLSHelper.GetRelativePath(webPath, nCx);
                                            // p is set to start, and the loop's p += 1 then moves
                                            // one past it. The chars from start on remain pending
                                            // and are flushed into a later STRING.
                                            p = pS + start;
                                            break;
                                        // The value starts with '?'. The ROOT value is inserted
                                        // before it and the value itself is kept, so
                                        // href="?xmls=x" renders as the ROOT value followed by
                                        // ?xmls=x.
                                        case 3:
                                            pos = System.Convert.ToInt32(p - pS) - start;
                                            if (this._ParseValues.Count > 0
                                                && this._ParseValues[this._ParseValues.Count - 1].Type == WELVINIA.XMLSFormatType.XML_FORMAT_STRING)
                                            {
                                                value = this._ParseValues[this._ParseValues.Count - 1];
                                                value.Value += text.Substring(start, pos);
                                            }
                                            else
                                            {
                                                value = new XMLSFormatValue();
                                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                                value.Value = text.Substring(start, pos);
                                                this._ParseValues.Add(value);
                                            }
                                            // start stays at the value start, so the '?' and the
                                            // rest of the value stay pending after the inserted
                                            // ROOT.
                                            start = start + pos;
                                            value.Value = value.Value + environ.ROOT;
                                            p = pS + start;
                                            break;
                                        // Any other relative path. Its ../ prefix is replaced by
                                        // GetRelativePath(fileDir, nCx), so the path is resolved
                                        // against the page's own directory. For src="img/a.png",
                                        // nCx is 0 and that helper's result for fileDir is placed
                                        // in front of img/a.png.
                                        case 4:
                                            pos = System.Convert.ToInt32(p - pS) - start;
                                            if (this._ParseValues.Count > 0
                                                && this._ParseValues[this._ParseValues.Count - 1].Type == WELVINIA.XMLSFormatType.XML_FORMAT_STRING)
                                            {
                                                value = this._ParseValues[this._ParseValues.Count - 1];
                                                value.Value += text.Substring(start, pos);
                                            }
                                            else
                                            {
                                                value = new XMLSFormatValue();
                                                value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                                                value.Value = text.Substring(start, pos);
                                                this._ParseValues.Add(value);
                                            }
                                            start = start + pos + nCx * 3;
                                            value.Value = value.Value + XMLSHelper.GetRelativePath(fileDir, nCx);
                                            p = pS + start;
                                            break;
                                    }
                                }
                            }
                        }
                        // Advances one char per pass. The marker and attribute branches leave p on
                        // the last char they consumed, so this step never skips unread input.
                        p += 1;
                    } while (p < pE);

                    // The final STRING holds everything from start to the end of the text. It is
                    // empty when the text ends with a marker.
                    value = new XMLSFormatValue();
                    value.Value = text.Substring(start, text.Length - start);
                    value.Type = WELVINIA.XMLSFormatType.XML_FORMAT_STRING;
                    this._ParseValues.Add(value);
                }
            }
        }

        /// <summary>
        /// 判断是不是含有路径的HTML节点属性 空格 开始
        /// </summary>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        /// <returns>返回增量</returns>
        public unsafe int IsHtmlAttribute(char* pStart, char* pEnd)
        {
            // 开始位置不是空格
            if (*pStart != ' ')
            { return 0; }
            // Matching is exact and case-sensitive: one space, the attribute name, '=', then a
            // double quote, with no spaces around '='. Single-quoted or unquoted values, uppercase
            // names such as HREF, and two spaces all give 0.
            pStart += 1;
            // 开始位置是 h
            if (*pStart == 'h')
            {
                // The remaining length must cover the name before its chars are read; a shorter
                // remainder gives 0.
                if (pStart + 5 > pEnd) // h r e f =
                { return 0; }
                pStart += 1;

                if (*pStart == 'r')
                {
                    pStart += 1;
                    if (*pStart == 'e')
                    {
                        pStart += 1;
                        if (*pStart == 'f')
                        {
                            pStart += 1;
                            if (*pStart == '=')
                            {
                                pStart += 1;
                                if (*pStart == '\"')
                                {
                                    // Past the opening quote. A value starting with '{' is refused
                                    // because the constructor handles that brace as a marker
                                    // itself. href is rewritten only when EditMode is 0, and 7
                                    // counts the space, href, '=' and the quote.
                                    pStart += 1;
                                    // 开始位置不能是 {
                                    if (*pStart == '{')
                                    { return 0; }
                                    // 开启编辑
                                    if (this.EditMode > 0)
                                    { return 0; }

                                    return 7;
                                }
                            }
                        }
                    }
                }
            }
            else if (*pStart == 's')
            {
                if (pStart + 4 > pEnd) // s r c =
                { return 0; }
                pStart += 1;

                if (*pStart == 'r')
                {
                    pStart += 1;
                    if (*pStart == 'c')
                    {
                        pStart += 1;
                        if (*pStart == '=')
                        {
                            pStart += 1;
                            if (*pStart == '\"')
                            {
                                // src values are rewritten while EditMode is 0 or 1. The result 6
                                // counts the space, src, '=' and the quote.
                                pStart += 1;
                                // 开始位置不能是 {
                                if (*pStart == '{')
                                { return 0; }
                                // 开启编辑
                                if (this.EditMode > 1)
                                { return 0; }

                                return 6;
                            }
                        }
                    }
                }

            }
            else if (*pStart == 'b')
            {
                if (pStart + 11 > pEnd) // background=
                { return 0; }
                pStart += 1;

                if (*pStart == 'a')
                {
                    pStart += 1;
                    if (*pStart == 'c')
                    {
                        pStart += 1;
                        if (*pStart == 'k')
                        {
                            pStart += 1;
                            if (*pStart == 'g')
                            {
                                pStart += 1;
                                if (*pStart == 'r')
                                {
                                    pStart += 1;
                                    if (*pStart == 'o')
                                    {
                                        pStart += 1;
                                        if (*pStart == 'u')
                                        {
                                            pStart += 1;
                                            if (*pStart == 'n')
                                            {
                                                pStart += 1;
                                                if (*pStart == 'd')
                                                {
                                                    pStart += 1;
                                                    if (*pStart == '=')
                                                    {
                                                        pStart += 1;
                                                        if (*pStart == '\"')
                                                        {
                                                            pStart += 1;
                                                            // 开始位置不能是 {
                                                            if (*pStart == '{')
                                                            { return 0; }
                                                            // 开启编辑
                                                            if (this.EditMode > 1)
                                                            { return 0; }

                                                            // 13 is 1 space, plus the 10 letters of background,
                                                            // plus '=' and the quote. The same EditMode rule as
                                                            // src applies.
                                                            return 6 + 7;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            { return 0; }

            // Reached when a name prefix matched but a later char did not, for example " href=x"
            // without a quote or " sr" followed by other text.
            return 0;
        }
        /// <summary>
        /// 识别路径种类
        /// </summary>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        /// <param name="pos">去锚点位置</param>
        /// <param name="nCx">../ ../ ../ 次数</param>
        /// <returns>
        /// 0  不处理
        /// 1 完成路径
        /// 2 XMLS
        /// 3 系统
        /// 4 相对路径
        /// </returns>
        public unsafe int GetConvertType(char* pStart, char* pEnd, out int pos, out int nCx)
        {
            // tStart keeps the value start for measuring pos, while pStart walks forward.
            // Decisions on the first char: '/' and '#' values stay as they are, '?' values get
            // ROOT, and a leading backslash is dropped by the caller.
            char* tStart = pStart;
            pos = 0;
            nCx = 0;

            // /xx
            if (*pStart == '/')
            { return 0; }

            // ?xmls=
            if (*pStart == '?')
            {
                // For a '?' value, pos becomes the length up to the first quote or '|', or stays 0
                // when neither occurs. The result is 3 either way.
                tStart += 1;
                for (; tStart < pEnd; tStart += 1)
                {
                    if (*tStart == '\"' || *tStart == '|')
                    {
                        pos = System.Convert.ToInt32(tStart - pStart);
                        return 3;
                    }
                }
                return 3;
            }


            //#xx
            if (*pStart == '#')
            { return 0; }

            //\xx
            if (*pStart == '\\')
            { return 1; }

            // Scans up to the closing quote. A ':', as in http: or mailto:, seen before any .html
            // or .xmls gives 0. Finding .html or .xmls gives 2, and reaching the quote or pE gives
            // 4.
            while (pStart < pEnd && *pStart != '"')
            {
                // :
                if (*pStart == ':')
                {
                    return 0;
                }

                // ..
                else if (*pStart == '.')
                {
                    pStart += 1;
                    if (pStart < pEnd)
                    {
                        if (*pStart == '.')
                        {
                            pStart += 1;
                            if (pStart < pEnd && *pStart == '/')
                            {
                                // Counts ../ runs; each ../ directly following adds one. For
                                // example, "../../a.png" gives nCx 2 and "../a.png" gives 1.
                                nCx++;
                                for (; pStart + 3 < pEnd; pStart += 1)
                                {
                                    if (*(pStart + 1) != '.' || *(pStart + 2) != '.' || *(pStart + 3) != '/')
                                    {
                                        break;
                                    }
                                    nCx++;
                                }
                            }
                        }
                        else if (*pStart == 'h')
                        {
                            // .html is recognized from the 'h' right after a '.', so both a.html
                            // and a.htmlx give 2. More than 4 chars must remain for the check to
                            // run.
                            if (pStart + 4 < pEnd)
                            {
                                pStart += 1;
                                if (*pStart == 't')
                                {
                                    pStart += 1;
                                    if (*pStart == 'm')
                                    {
                                        pStart += 1;
                                        if (*pStart == 'l')
                                        {
                                            // pos is the offset from the value start to just past
                                            // the 'l', for example 6 for "a.html".
                                            pos = System.Convert.ToInt32(pStart - tStart) + 1;
                                            return 2;
                                        }
                                    }
                                }
                            }
                        }
                        else if (*pStart == 'x')
                        {
                            if (pStart + 4 < pEnd)
                            {
                                pStart += 1;
                                if (*pStart == 'm')
                                {
                                    pStart += 1;
                                    if (*pStart == 'l')
                                    {
                                        pStart += 1;
                                        if (*pStart == 's')
                                        {
                                            // Same rule for .xmls: pos is just past the 's', for
                                            // example 6 for "a.xmls".
                                            pos = System.Convert.ToInt32(pStart - tStart) + 1;
                                            return 2;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                pStart += 1;
            }
            // No scheme and no page extension was found before the quote, so this is a plain
            // relative path such as img/a.png.
            return 4;
        }

        /// <summary>
        /// 解释过的格式中是不是包含KEY
        /// </summary>
        /// <param name="key">KEY值</param>
        /// <returns>存在返回真</returns>
        public bool Contains(string key)
        {
            // Matches only TEMPLATE items and compares the decoded {@...} body exactly, so case
            // matters. VALUE, DATA or other items with the same text do not count.
            int pCount = this._ParseValues.Count;
            for (int i = 0; i < pCount; i++)
            {
                if (this._ParseValues[i].Type == WELVINIA.XMLSFormatType.XML_FORMAT_TEMPLATE && this._ParseValues[i].Value == key)
                {
                    return true;
                }
            }
            return false;
        }

        public WELVINIA.XMLSReturn Parse(XMLSShell shell, XMLSNode node, StringBuilder buffer)
        {
            // FileNode.Parent is set on every call, before any template, method or XML node is
            // built from FileNode below.
            FileNode.Parent = node;

            int pos;
            string text, rules;
            WELVINIA.XMLSFormatValue value;
            int i;
            // Items are written in list order. Any non-Normal result returns at once, and the
            // output of earlier items stays in buffer.
            for (i = 0; i < this._ParseValues.Count; i++)
            {
                value = this._ParseValues[i];
                switch (value.Type)
                {
                    case WELVINIA.XMLSFormatType.XML_FORMAT_STRING:
                        buffer.Append(value.Value);
                        break;
                    case WELVINIA.XMLSFormatType.XML_FORMAT_VALUE:
                        // A '#' splits the lookup key from test rules: "price#rules" looks up
                        // price and tests its text against rules. A '#' at index 0 does not split,
                        // so the whole value, including the '#', is looked up.
                        pos = value.Value.IndexOf("#");
                        XMLSTest test;
                        if (pos > 0)
                        {
                            text = Convert.ToString(shell.Environ.GetContentObject(value.Value.Substring(0, pos)));
                            rules = value.Value.Substring(pos + 1);
                            // An XMLSTest is built on every render. Rules that fail TryParse give
                            // E10100, and a failed Test returns its warning instead of writing the
                            // value. text is passed by ref, so Test may change what gets written.
                            test = new XMLSTest(shell, node);
                            if (!test.TryParse(rules))
                            {
                                return shell.ThrowError(node, XMLSError.ERROR_E10100, "");
                            }
                            if (!test.Test(ref text))
                            {
                                return test.ThrowWarn();
                            }
                        }
                        else
                        { text = Convert.ToString(shell.Environ.GetContentObject(value.Value)); }

                        buffer.Append(text);
                        break;
                    // Four fixed names write environ fields directly. Any other body is handed to
                    // XMLSInterior; when that yields no InstanceName, nothing is written for the
                    // item.
                    case WELVINIA.XMLSFormatType.XML_FORMAT_INCLUDE:
                        switch (value.Value)
                        {
                            case "root":
                                buffer.Append(shell.Environ.ROOT);
                                break;
                            case "self":
                                buffer.Append(shell.Environ.SELF);
                                break;
                            case "path":
                                buffer.Append(shell.Environ.PATH);
                                break;
                            case "file":
                                buffer.Append(shell.Environ.FILE);
                                break;
                            default:
                                XMLSInterior interior = new XMLSInterior(value.Value);
                                if (interior.InstanceName == null)
                                { break; }
                                buffer.Append(interior.Parse(shell.Environ.GetContentObject(interior.InstanceName)));
                                break;
                        }
                        break;
                    case WELVINIA.XMLSFormatType.XML_FORMAT_TEMPLATE:
                        XMLSNode model;
                        // The parsed model is stored in value.Instance only when its TagCode is
                        // KEY_MODEL, so any other result is parsed again on every render. A parse
                        // failure reports E10080 with the body and the parser's message joined by
                        // " >> ".
                        if (value.Instance == null)
                        {
                            XMLSParse parse = new XMLSParse(shell.Script, shell.Environ, value.Value);

                            model = new XMLSNode(FileNode);
                            if (parse.ParseRef(model))
                            {
                                if (model.TagCode == XMLSKeyword.KEY_MODEL)
                                { value.Instance = model; }
                            }
                            else
                            {
                                return shell.ThrowError(model, XMLSError.ERROR_E10080, value.Value + " >> " + parse.ErrorDescription);
                            }
                        }
                        else
                        { model = (XMLSNode)value.Instance; }

                        // The template's output is read from shell.Return.Value, and only after
                        // Process returns Normal.
                        XMLSReturn templateResult = shell.Script.Process(shell, model);
                        if (templateResult != XMLSReturn.Normal)
                        {
                            return templateResult;
                        }
                        buffer.Append(shell.Return.Value);
                        break;
                    case WELVINIA.XMLSFormatType.XML_FORMAT_METHOD:
                        XMLSNode methodNode;
						// Parsed once with ParseMethod and stored in value.Instance on success, so
						// later renders skip parsing. A failure reports E10080 and stores nothing.
						if (value.Instance == null)
						{
							XMLSParse parse = new XMLSParse(shell.Script, shell.Environ, value.Value);
							methodNode = new XMLSNode(this.FileNode);
							if (parse.ParseMethod(methodNode))
							{
								value.Instance = methodNode;
							}
							else
							{
								return shell.ThrowError(methodNode, XMLSError.ERROR_E10080, string.Concat(value.Value, " >> ", parse.ErrorDescription));
							}
						}
						else
						{
							methodNode = (XMLSNode)value.Instance;
						}
                        XMLSReturn methodResult = shell.Script.Process(shell, methodNode);
                        if (methodResult != XMLSReturn.Normal)
                        {
                            return methodResult;
                        }
                        buffer.Append(shell.Return.Value);
                        break;
                    case WELVINIA.XMLSFormatType.XML_FORMAT_XML:
                        XMLSNode xmlNode;
                        if (value.Instance == null)
                        {
                            xmlNode = new XMLSNode(FileNode);
                            // Setting XmlResolver to null keeps LoadXml from resolving external
                            // DTDs or entities. The document element is wrapped in a node tagged
                            // KEY_XML with MethodCode 0 and stored for reuse.
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            try
                            {
                                doc.LoadXml(value.Value);
                                xmlNode.Instance = doc.DocumentElement;
                            }
                            catch (Exception ex)
                            {
                                // For a malformed body, the exception message is reported as
                                // E10040 and nothing is stored, so the next render parses it
                                // again.
                                return shell.ThrowError(
                                    xmlNode,
                                    XMLSError.ERROR_E10040,
                                    ex.Message
                                    );
                            }
                            xmlNode.TagCode = XMLSKeyword.KEY_XML;
                            xmlNode.MethodCode = 0;
                            value.Instance = xmlNode;
                        }
                        else
                        { xmlNode = (XMLSNode)value.Instance; }

                        XMLSReturn xmlResult = shell.Script.Process(shell, xmlNode);
                        if (xmlResult != XMLSReturn.Normal)
                        {
                            return xmlResult;
                        }
                        buffer.Append(shell.Return.Value);
                        break;
                    // DATA and LEXER items write nothing while rendering.
                    default:
                        break;
                }
            }
            return WELVINIA.XMLSReturn.Normal;
        }

        /// <summary>
        /// 取解析的文本
        /// </summary>
        /// <returns></returns>
        public string Rebuild()
        {
            // Writes STRING items as they are and wraps every other item in its brace marker after
            // EncodeTagChar. Attribute rewrites are already part of the STRING items, so the
            // result shows them. With EditMode 2, no attribute is rewritten.
            XMLSFormatValue v;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _ParseValues.Count; i++)
            {
                v = _ParseValues[i];
                switch (v.Type)
                {
                    case XMLSFormatType.XML_FORMAT_STRING:
                        sb.Append(v.Value);
                        break;
                    case XMLSFormatType.XML_FORMAT_VALUE:
                        sb.Append("{*" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_INCLUDE:
                        sb.Append("{#" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_DATA:
                        sb.Append("{%" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_TEMPLATE:
                        sb.Append("{@" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_METHOD:
                        sb.Append("{$" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_XML:
                        sb.Append("{!" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_LEXER:
                        sb.Append("{?" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 查询类编辑器数据
        /// </summary>
        /// <param name="index">第几个匹配类型</param>
        /// <returns>无查询无返回</returns>
        public string GetEditData(int index)
        {
            // index counts only DATA items, starting at 0, so index 1 is the second {%...} item.
            // When there is no such item, the result is null.
            int count = 0;
            int i;
            int pos = -1;
            for (i = 0; i < _ParseValues.Count; i++)
            {
                if (_ParseValues[i].Type == XMLSFormatType.XML_FORMAT_DATA)
                {
                    if (index == count)
                    {
                        pos = i;
                        break;
                    }
                    else
                    { count++; }
                }
            }
            if (pos < 0)
            { return null; }

            XMLSFormatValue value = _ParseValues[pos];
            // Settings are the ';'-separated key=value pairs before the first "data=", and the
            // data is everything after it. For example, "name=a;goto=b;data=x;y" gives settings
            // name=a and goto=b, with data "x;y". Without data=, the whole body is both split as
            // settings and returned as data.
            pos = value.Value.IndexOf("data=");
            string data = null;
            string gto = null;
            string[] v1;
            string[] sv;
            if (pos >= 0)
            {
                v1 = value.Value.Substring(0, pos).Split(';');
                data = value.Value.Substring(pos + 5);
            }
            else
            {
                v1 = value.Value.Split(';');
                data = value.Value;
            }

            for (i = 0; i < v1.Length; i++)
            {
                // Pairs that do not split into exactly two parts, such as a bare flag or a=b=c,
                // are skipped. Only goto affects the result here.
                sv = v1[i].Split('=');
                if (sv.Length == 2)
                {
                    switch (sv[0])
                    {
                        case "edit":
                            break;
                        case "goto":
                            gto = sv[1]; break;
                        case "title":
                            break;
                        case "name":
                            break;
                    }
                }
            }

            // A non-empty goto redirects to GetEditData(string), so the returned data comes from
            // the DATA item whose name= equals that value, or is null if none has it.
            if (String.IsNullOrEmpty(gto))
            {
                return data;
            }
            else
            {
                return this.GetEditData(gto);
            }
        }

        /// <summary>
        /// 取解析的文本及指定项在文本中的位置
        /// </summary>
        /// <param name="index">项的序号</param>
        /// <param name="text">解析的文本</param>
        /// <param name="pos">项的开始位置</param>
        public void GetTextPosition(int index, out string text, out int pos)
        {
            // Builds the same text as Rebuild and records where item index starts in it. With
            // items STRING "ab" and VALUE "x", index 1 gives pos 2, where "{*" begins. An index
            // outside the list leaves pos at 0.
            XMLSFormatValue v;
            StringBuilder sb = new StringBuilder();
            pos = 0;
            for (int i = 0; i < _ParseValues.Count; i++)
            {
                if (i == index)
                {
                    pos = sb.Length;
                }
                v = _ParseValues[i];
                switch (v.Type)
                {
                    case XMLSFormatType.XML_FORMAT_STRING:
                        sb.Append(v.Value);
                        break;
                    case XMLSFormatType.XML_FORMAT_VALUE:
                        sb.Append("{*" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_INCLUDE:
                        sb.Append("{#" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_DATA:
                        sb.Append("{%" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_TEMPLATE:
                        sb.Append("{@" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_METHOD:
                        sb.Append("{$" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_XML:
                        sb.Append("{!" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                    case XMLSFormatType.XML_FORMAT_LEXER:
                        sb.Append("{?" + XMLSFormat.EncodeTagChar(v.Value) + "}");
                        break;
                }
            }
            text = sb.ToString();
        }

        /// <summary>
        /// 查询类编辑器数据
        /// </summary>
        /// <param name="name">数据名称</param>
        /// <returns>无查询无返回</returns>
        public string GetEditData(string name)
        {
            // Returns the data of the first DATA item whose name= setting equals name, or null if
            // there is none. Settings and data are split the same way as in GetEditData(int).
            XMLSFormatValue value;
            string getName = null;
            string data;

            for (int a = 0; a < _ParseValues.Count; a++)
            {
                value = _ParseValues[a];
                switch (value.Type)
                {
                    case XMLSFormatType.XML_FORMAT_DATA:
                        string[] v1;
                        string[] sv;
                        int pos = value.Value.IndexOf("data=");
                        if (pos >= 0)
                        {
                            v1 = value.Value.Substring(0, pos).Split(';');
                            data = value.Value.Substring(pos + 5);
                        }
                        else
                        {
                            v1 = value.Value.Split(';');
                            data = value.Value;
                        }
                        for (int i = 0; i < v1.Length; i++)
                        {
                            sv = v1[i].Split('=');
                            if (sv.Length == 2)
                            {
                                switch (sv[0])
                                {
                                    case "name":
                                        getName = sv[1];
                                        break;
                                }
                                // The test runs after each two-part setting, and getName keeps its
                                // value across settings and items.
                                if (name == getName)
                                {
                                    return data;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// 属于XML数据编辑
        /// </summary>
        /// <param name="index">第几个匹配类型</param>
        /// <returns>无查询无返回</returns>
        public bool SetEditData(int index, string data)
        {
            // index picks a DATA item the same way as GetEditData(int). When there is no such
            // item, the method returns false and nothing changes.
            int count = 0;
            int i, a;
            int pos = -1;
            for (i = 0; i < _ParseValues.Count; i++)
            {
                if (_ParseValues[i].Type == XMLSFormatType.XML_FORMAT_DATA)
                {
                    if (index == count)
                    {
                        pos = i;
                        break;
                    }
                    else
                    { count++; }
                }
            }
            if (pos < 0)
            { return false; }

            XMLSFormatValue value = _ParseValues[pos];
            pos = value.Value.IndexOf("data=");
            string name = null;
            string gto = null;
            string[] v1;
            string[] sv;

            // Only the settings part is split here, since the old data is replaced. goto decides
            // which item gets rewritten.
            if (pos >= 0)
            {
                v1 = value.Value.Substring(0, pos).Split(';');
            }
            else
            {
                v1 = value.Value.Split(';');
            }

            for (i = 0; i < v1.Length; i++)
            {
                sv = v1[i].Split('=');
                if (sv.Length == 2)
                {
                    switch (sv[0])
                    {
                        case "edit":
                            break;
                        case "goto":
                            gto = sv[1]; break;
                        case "title":
                            break;
                        case "name":
                            name = sv[1];
                            break;
                    }
                }
            }
            // Without goto, the selected item is rewritten in place: "name=a;data=old" becomes
            // "name=a;data=new", and "name=a" becomes "name=a;data=new".
            if (String.IsNullOrEmpty(gto))
            {
                // 没有 data= 项时保留原设置, 在其后加上 data=
                value.Value = (pos < 0 ? value.Value + ";data=" : value.Value.Substring(0, pos + 5)) + data;
                return true;
            }
            else
            {
                // With goto, the target is the first DATA item whose name= equals the goto value,
                // and its data part is replaced the same way. If no item has that name, the method
                // returns false.
                name = null;
                for (a = 0; a < _ParseValues.Count; a++)
                {
                    value = _ParseValues[a];
                    if (value.Type == XMLSFormatType.XML_FORMAT_DATA)
                    {
                        pos = value.Value.IndexOf("data=");
                        if (pos >= 0)
                        {
                            v1 = value.Value.Substring(0, pos).Split(';');
                        }
                        else
                        {
                            v1 = value.Value.Split(';');
                        }
                        for (int k = 0; k < v1.Length; k++)
                        {
                            sv = v1[k].Split('=');
                            if (sv.Length == 2)
                            {
                                switch (sv[0])
                                {
                                    case "name":
                                        name = sv[1];
                                        break;
                                }
                                if (gto == name)
                                {
                                    // The rewritten Value is what Rebuild and GetTextPosition
                                    // write back inside {%...} from then on.
                                    value.Value = (pos < 0 ? value.Value + ";data=" : value.Value.Substring(0, pos + 5)) + data;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
