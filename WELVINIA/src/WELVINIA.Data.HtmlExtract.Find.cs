/*
 * Finds HTML elements in a string by tag name and an optional attribute value, scanning from a
 * caller-held position, and reads attribute values out of start tags. FindStartTag does the raw
 * character scan over pinned pointers. FindTagPos builds on it and finds the matching close tag by
 * counting nested tags of the same name. The public Find methods cut the string at the offsets it
 * returns and advance the ref position, so repeated calls walk through successive matches.
 * FindAttribute does all attribute parsing for the wrappers, and GetBlock reuses FindTagPos to
 * split a document's top level into blocks and the text between them.
 */
using System;
using System.Collections;

namespace WELVINIA
{
    /// <summary>
    /// Html提取：节点查找与属性读取
    /// </summary>
    public partial class XMLSHtmlExtract
    {
        #region FindTag
        /// <summary>
        /// 从 pos 起查找符合路径的节点，返回整个节点(带标记)，pos 移到节点之后
        /// </summary>
        public static string FindOutTag(string html, XMLSHtmlTagPath path, ref int pos)
        {
            int start, startEnd, end, endEnd;
            // On success FindTagPos moves pos to endEnd, so the next call starts after this
            // element. On failure pos is left unchanged.
            if (!FindTagPos(html, path, ref pos, out start, out startEnd, out end, out endEnd))
            {
                return null;
            }
            // Cuts from the '<' through the end of the close tag. For self-closing, void or
            // unclosed elements endEnd equals startEnd, so only the start tag is returned.
            return html.Substring(start, endEnd - start);
        }

        /// <summary>
        /// 从 pos 起查找符合路径的节点，返回节点内容(不带本节点标记)，pos 移到节点之后
        /// </summary>
        public static string FindInnerTag(string html, XMLSHtmlTagPath path, ref int pos)
        {
            int start, startEnd, end, endEnd;
            if (!FindTagPos(html, path, ref pos, out start, out startEnd, out end, out endEnd))
            {
                return null;
            }
            // Cuts the content between the start tag and the close tag's '<'. When there is no
            // close tag, end equals startEnd and the result is an empty string.
            return html.Substring(startEnd, end - startEnd);
        }

        /// <summary>
        /// 从 pos 起查找符合路径的节点，只返回开始标记 &lt;tag ...&gt;，pos 移到开始标记之后
        /// </summary>
        public static string FindTag(string html, XMLSHtmlTagPath path, ref int pos)
        {
            int start, startEnd;
            if (!FindStartTag(html, path, ref pos, out start, out startEnd))
            {
                return null;
            }
            // FindStartTag only reads pos, so it is advanced here. Without this, a loop such as
            // the one in GetTagAttribute would return the same tag forever.
            pos = startEnd;
            return html.Substring(start, startEnd - start);
        }

        /// <summary>
        /// 查找开始标记：start 为 '&lt;' 的位置，startEnd 为 '&gt;' 之后
        /// </summary>
        unsafe static bool FindStartTag(string html, XMLSHtmlTagPath path, ref int pos, out int start, out int startEnd)
        {
            start = startEnd = -1;
            // A null argument, or a pos at or past the end, means nothing can be found and the
            // outputs stay -1.
            if (html == null || path == null || pos >= html.Length)
            {
                return false;
            }

            int len = path.TagName.Length;
            // Only the searched name is lowered before pinning; the html text itself is compared
            // unchanged by CompareTo.
            fixed (char* pFind = html, pTag = path.TagName.ToLower())
            {
                char* pEnd = pFind + html.Length;
                char* pHtml = pFind + pos;
                char c;
                // The bound keeps the character just after the name, at pHtml + len + 1, inside
                // the string. For html "<b>" and len 1, the loop body runs at the '<' because
                // index 2 is below the length 3.
                while (pHtml + len + 1 < pEnd)
                {
                    if (*pHtml == '<' && CompareTo(pHtml + 1, pTag, len))
                    {
                        c = *(pHtml + len + 1);
                        // Requiring whitespace, '>' or '/' after the name stops a search for "b"
                        // from matching "<br>" or "<body>".
                        if (c == ' ' || c == '>' || c == '/' || c == '\r' || c == '\n' || c == '\t')
                        {
                            // The attribute scan starts right after the tag name and stops at the
                            // tag's '>'.
                            if (path.TagAttribute == null
                                || IsAttribute(pHtml + len + 1, pEnd, path.TagAttribute.Name, path.TagAttribute.Value))
                            {
                                start = (int)(pHtml - pFind);
                                // startEnd is the '<' index plus the offset that FindChar reports
                                // for '>', plus one. The clamp below keeps Substring from running
                                // past the end.
                                startEnd = start + FindChar(pHtml, pEnd, '>') + 1;
                                if (startEnd > html.Length)
                                {
                                    startEnd = html.Length;
                                }
                                return true;
                            }
                        }
                    }
                    pHtml = pHtml + 1;
                }
            }
            return false;
        }

        /// <summary>
        /// 查找整个节点：同名节点嵌套计数找到对应的结束标记；
        /// 自闭合、无内容节点或找不到结束标记时，节点只有开始标记(end = startEnd)
        /// </summary>
        unsafe static bool FindTagPos(string html, XMLSHtmlTagPath path, ref int pos, out int start, out int startEnd, out int end, out int endEnd)
        {
            end = endEnd = -1;
            if (!FindStartTag(html, path, ref pos, out start, out startEnd))
            {
                return false;
            }

            // By default the element is only its start tag; the code below replaces end and endEnd
            // only when a matching close tag is found.
            end = endEnd = startEnd;
            string tagName = path.TagName.ToLower();
            int len = tagName.Length;
            // && binds tighter than ||, so the test is: the start tag ends in "/>", or the name is
            // a void element. The surrounding '|' characters make "|b|" miss "|br|".
            if (html[startEnd - 1] == '>' && html[startEnd - 2] == '/' || EmptyTags.IndexOf("|" + tagName + "|") >= 0)
            {
                pos = endEnd;
                return true;
            }

            // depth counts same-name elements still open, beginning with the one just found.
            int depth = 1;
            fixed (char* pFind = html, pTag = tagName)
            {
                char* pEnd = pFind + html.Length;
                char* pHtml = pFind + startEnd;
                char* pName;
                char c;
                while (pHtml < pEnd)
                {
                    if (*pHtml == '<')
                    {
                        // For "</name" the name starts two characters after '<'; for "<name" it
                        // starts one after.
                        pName = *(pHtml + 1) == '/' ? pHtml + 2 : pHtml + 1;
                        // The bound guarantees that the character after the name, read on the next
                        // lines, exists.
                        if (pName + len < pEnd && CompareTo(pName, pTag, len))
                        {
                            c = *(pName + len);
                            if (c == ' ' || c == '>' || c == '/' || c == '\r' || c == '\n' || c == '\t')
                            {
                                // tagEnd is the index just past this tag's '>'. It is used both to
                                // close the element and to test for "/>".
                                int tagEnd = (int)(pHtml - pFind) + FindChar(pHtml, pEnd, '>') + 1;
                                if (pName == pHtml + 2)
                                {
                                    depth = depth - 1;
                                    if (depth == 0)
                                    {
                                        end = (int)(pHtml - pFind);
                                        endEnd = tagEnd > html.Length ? html.Length : tagEnd;
                                        break;
                                    }
                                }
                                else if (html[tagEnd - 2] != '/')
                                {
                                    depth = depth + 1;
                                }
                            }
                        }
                    }
                    pHtml = pHtml + 1;
                }
            }
            // If no matching close tag was found, endEnd is still startEnd, so the search resumes
            // just after the start tag.
            pos = endEnd;
            return true;
        }

        //没有结束标记的节点
        const string EmptyTags = "|img|input|br|hr|meta|link|area|base|col|param|embed|";
        #endregion

        #region Attribute
        /// <summary>
        /// 节点(从节点名之后到 '&gt;')中是否有属性 name 且值为 value
        /// </summary>
        public unsafe static bool IsAttribute(char* pHtml, char* pEnd, string name, string value)
        {
            char* pValue;
            int valueLen;
            if (!FindAttribute(pHtml, pEnd, name, out pValue, out valueLen))
            {
                return false;
            }
            // The name is matched case-insensitively inside FindAttribute, but the value
            // comparison is exact and case-sensitive.
            return new string(pValue, 0, valueLen) == value;
        }

        /// <summary>
        /// 取节点(pHtml 指向 '&lt;')中属性值的位置和长度(不含引号)，没有该属性返回 false
        /// </summary>
        public unsafe static bool getAttributePos(char* pHtml, char* pEnd, string attrName, out char* pHtmlAttrStart, out int oldLen)
        {
            // Accepts a pointer at '<' or directly at the name. It then skips the name up to
            // whitespace, '>' or '/' so that FindAttribute starts among the attributes.
            char* p = pHtml;
            if (*p == '<')
            {
                p = p + 1;
            }
            while (p < pEnd && *p != ' ' && *p != '>' && *p != '/' && *p != '\r' && *p != '\n' && *p != '\t')
            {
                p = p + 1;
            }
            return FindAttribute(p, pEnd, attrName, out pHtmlAttrStart, out oldLen);
        }

        /// <summary>
        /// 从节点名之后扫描属性 name=value / name="value" / name='value'，直到 '&gt;'
        /// </summary>
        unsafe static bool FindAttribute(char* p, char* pEnd, string name, out char* pValue, out int valueLen)
        {
            pValue = null;
            valueLen = 0;
            // Both sides are lowered, so "HREF" matches a search for "href".
            string lowerName = name.ToLower();
            char* pName;
            char quote;
            // The scan stops at the first '>' outside a quoted value, so only this start tag is
            // searched.
            while (p < pEnd && *p != '>')
            {
                // '/' is skipped like whitespace, which lets "<img/ src=a>" still yield src.
                if (*p == ' ' || *p == '\r' || *p == '\n' || *p == '\t' || *p == '/')
                {
                    p = p + 1;
                    continue;
                }

                //属性名
                pName = p;
                while (p < pEnd && *p != '=' && *p != ' ' && *p != '>' && *p != '\r' && *p != '\n' && *p != '\t')
                {
                    p = p + 1;
                }
                string attr = new string(pName, 0, (int)(p - pName)).ToLower();
                p = p + SkipBlank(p, pEnd);
                // An attribute without '=', such as "disabled", is dropped. The loop resumes at
                // the current character, which begins the next attribute or is '>'.
                if (p >= pEnd || *p != '=')
                {
                    continue;
                }
                p = p + 1;
                p = p + SkipBlank(p, pEnd);

                //属性值
                char* pStart;
                // A quoted value runs to the matching quote and may contain spaces or '>'. For
                // example, title="a > b" yields "a > b".
                if (p < pEnd && (*p == '"' || *p == '\''))
                {
                    quote = *p;
                    pStart = p + 1;
                    p = pStart + FindChar(pStart, pEnd, quote);
                    if (attr == lowerName)
                    {
                        pValue = pStart;
                        valueLen = (int)(p - pStart);
                        return true;
                    }
                    // Steps past the closing quote before scanning the next attribute.
                    p = p + 1;
                }
                else
                {
                    pStart = p;
                    // An unquoted value ends at whitespace or '>'.
                    while (p < pEnd && *p != ' ' && *p != '>' && *p != '\r' && *p != '\n' && *p != '\t')
                    {
                        p = p + 1;
                    }
                    if (attr == lowerName)
                    {
                        pValue = pStart;
                        valueLen = (int)(p - pStart);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 取第一个节点的属性值，没有返回 null
        /// </summary>
        public unsafe static string GetAttribute(string html, string attName)
        {
            if (string.IsNullOrEmpty(html))
            {
                return null;
            }
            // Only the first tag in the string is examined. The value comes back without quotes,
            // and the result is null for empty input, no '<', or a missing attribute.
            int first = html.IndexOf('<');
            if (first < 0)
            {
                return null;
            }
            fixed (char* pFind = html)
            {
                char* pValue;
                int len;
                if (getAttributePos(pFind + first, pFind + html.Length, attName, out pValue, out len))
                {
                    return new string(pValue, 0, len);
                }
            }
            return null;
        }

        /// <summary>
        /// 取所有符合路径的节点的属性值(与 SetTagAttribute 一一对应，没有该属性的节点为空串)
        /// </summary>
        public static ArrayList GetTagAttribute(string html, string tagPath, string attName)
        {
            ArrayList list = new ArrayList();
            // Only the first entry of the parsed path is used.
            XMLSHtmlTagPath path = GetTagPath(tagPath)[0];
            int pos = 0;
            string tag;
            // FindTag advances only past each start tag, so nested matches are listed as well as
            // top-level ones.
            while ((tag = FindTag(html, path, ref pos)) != null)
            {
                // A missing attribute becomes an empty string, so list index i always corresponds
                // to the i-th matching tag.
                list.Add(GetAttribute(tag, attName) ?? string.Empty);
            }
            return list;
        }

        /// <summary>
        /// 第一个节点的名称(小写)，不以节点开始返回 null
        /// </summary>
        public unsafe static string GetTagName(string html)
        {
            if (html == null)
            {
                return null;
            }
            // Leading whitespace is ignored, but the text must then begin with '<', otherwise the
            // result is null.
            string value = html.TrimStart();
            if (value.Length == 0 || value[0] != '<')
            {
                return null;
            }
            fixed (char* pHtml = value)
            {
                return GetTagName(pHtml, pHtml + value.Length);
            }
        }
        #endregion

        #region GetBlock
        /// <summary>
        /// 按块节点(tags 如 "div|table|")把 html 的最上层分块：块节点整段(带标记)和块之间的内容依次列出，
        /// 只有空白的内容不列出；没有块节点返回 null
        /// </summary>
        public static ArrayList GetBlock(string html, string tags)
        {
            if (string.IsNullOrEmpty(html) || string.IsNullOrEmpty(tags))
            {
                return null;
            }
            // The trailing '|' here and the leading '|' added below let a list such as "div|table"
            // be searched as "|div|table|" for an exact "|name|" match.
            if (!tags.EndsWith("|"))
            {
                tags = tags + "|";
            }

            ArrayList list = new ArrayList();
            bool found = false;
            // copy marks the start of text not yet emitted; pos is where the next '<' search
            // begins.
            int copy = 0;
            int pos = 0;
            while (pos < html.Length)
            {
                int lt = html.IndexOf('<', pos);
                if (lt < 0)
                {
                    break;
                }
                // The name is read from at most 200 characters starting at this '<'.
                string tagName = GetTagName(html.Substring(lt, Math.Min(html.Length - lt, 200)));
                // Close tags, text that is not a tag, and tags not in the list are stepped over
                // one character at a time.
                if (tagName == null || tagName == "" || html[lt + 1] == '/' || ("|" + tags).IndexOf("|" + tagName + "|") < 0)
                {
                    pos = lt + 1;
                    continue;
                }

                XMLSHtmlTagPath path = new XMLSHtmlTagPath();
                path.TagName = tagName;
                // Starting the search at lt makes FindStartTag match this very tag. The path
                // carries no attribute condition.
                int findPos = lt;
                int start, startEnd, end, endEnd;
                FindTagPos(html, path, ref findPos, out start, out startEnd, out end, out endEnd);

                // Text between the previous block and this one is added only when it is not blank.
                // For "a<div>x</div>b" with tags "div", the result is "a", "<div>x</div>", "b".
                if (html.Substring(copy, start - copy).Trim() != "")
                {
                    list.Add(html.Substring(copy, start - copy));
                }
                list.Add(html.Substring(start, endEnd - start));
                found = true;
                copy = endEnd;
                // Jumping past the whole element means blocks nested inside it are not split
                // again, so only the top level is divided.
                pos = endEnd;
            }

            if (!found)
            {
                return null;
            }
            if (html.Substring(copy).Trim() != "")
            {
                list.Add(html.Substring(copy));
            }
            return list;
        }
        #endregion
    }
}
