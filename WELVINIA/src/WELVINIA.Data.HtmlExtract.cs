/*
 * Pulls fragments out of HTML strings by slash-separated tag paths such as "div.class=main/ul/li",
 * and rewrites HTML by removing comments, tags, tag contents or attributes, mostly driven by a
 * '|'-separated list of lower-case tag names. The path methods parse the path once with GetTagPath
 * and then pass the fragment found for each segment into the search for the next, so each segment
 * searches only inside what the previous one returned. The list and "Ex" variants instead step one
 * shared position through the matches of the first segment and descend from each of them. The
 * filters and SetTagAttribute pin the input with fixed and walk it with char pointers, copying
 * kept characters into a buffer sized from the input length. GetTagName, FindChar, SkipBlank and
 * CompareTo measure or compare text between a start pointer and an end pointer inside such a
 * pinned buffer.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace WELVINIA
{
    /// <summary>
    /// Html提取
    /// <pkey>WELVINIA.Data.XMLSHtmlExtract(Html提取)</pkey>
    /// </summary>
    public partial class XMLSHtmlExtract
    {
        #region OuterHtml
        /// <summary>
        /// html 提取(带标记)
        /// </summary>
        /// <param name="html"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string OuterHtml(string html, string path)
        {
            // Narrows html one segment at a time with FindOutTag, so for "table/tr" the result is
            // the first tr found inside the first table found; the result of each step is the
            // input of the next.
            XMLSHtmlTagPath[] tagPathArray = GetTagPath(path);

            int pos = 0;
            string outHtml = html;

            for (int i = 0; i < tagPathArray.Length; i++)
            {
                // pos is reset for every segment because the fragment from the previous step is a
                // new, shorter string, and an offset left over from the larger string would not
                // point into it.
                pos = 0;
                outHtml = FindOutTag(outHtml, tagPathArray[i], ref pos);
            }

            return outHtml;
        }

        /// <summary>
        /// html 提取(不带标记)
        /// </summary>
        /// <param name="html"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        /// 
        public static string GetTag(string html, string path)
        {
            XMLSHtmlTagPath[] tagPathArray = GetTagPath(path);

            string outHtml;

            int pos = 0;
            outHtml = html;
            for (int i = 0; i < tagPathArray.Length; i++)
            {
                pos = 0;
                // Intermediate segments use FindInnerTag, so the next segment searches the content
                // of the matched tag; only the last segment uses FindTag, which makes the final
                // step differ from InnerHtml.
                outHtml = i < tagPathArray.Length - 1 ? FindInnerTag(outHtml, tagPathArray[i], ref pos) : FindTag(outHtml, tagPathArray[i], ref pos);
            }

            return outHtml;
        }

        /// <summary>
        /// html 提取(不带标记)
        /// </summary>
        /// <param name="html"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ArrayList GetTagList(string html, string path)
        {
            // Holds one string per match of the last path segment, in the order FindTag returns
            // them.
            ArrayList list = new ArrayList();
            XMLSHtmlTagPath[] tagPathArray = GetTagPath(path);

            string outHtml;

            int pos = 0;
            // Descends through every segment except the last, reusing html as the narrowed
            // fragment; the last segment is handled by the collecting loop below.
            for (int i = 0; i < tagPathArray.Length - 1; i++)
            {
                pos = 0;
                html = FindInnerTag(html, tagPathArray[i], ref pos);
            }

            pos = 0;
            // pos is not reset between calls, so each FindTag call resumes where the previous one
            // left it, and the loop collects successive matches until FindTag returns null.
            while ((outHtml = FindTag(html, tagPathArray[tagPathArray.Length - 1], ref pos)) != null)
            {
                list.Add(outHtml);
            }

            return list;
        }

        /// <summary>
        /// html 提取(带标记,带查找)
        /// </summary>
        /// <param name="html"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string OuterHtmlEx(string html, string path, string find)
        {
            XMLSHtmlTagPath[] tagPathArray = GetTagPath(path);

            int pos = 0;
            int findPos;
            string outHtml;

            // The outer loop advances pos through the matches of the first segment; each match is
            // then narrowed by the remaining segments from position 0, and the loop repeats until
            // a fully matched fragment contains find, or ends with null once the first segment has
            // no more matches. With find null, the first fragment that matches the whole path is
            // returned.
            do
            {
                outHtml = FindOutTag(html, tagPathArray[0], ref pos);
                if (outHtml == null)
                {
                    break;
                }

                // A break here leaves only this for loop; outHtml is then null, so the while
                // condition sends the outer loop on to the next match of the first segment.
                for (int i = 1; i < tagPathArray.Length; i++)
                {
                    findPos = 0;
                    outHtml = FindOutTag(outHtml, tagPathArray[i], ref findPos);
                    if (outHtml == null)
                    {
                        break;
                    }
                }
            } while (outHtml == null || find != null && outHtml.IndexOf(find) < 0);

            return outHtml;
        }

        /// <summary>
        /// html 提取(带标记,带查找)
        /// </summary>
        /// <param name="html"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ArrayList OuterHtmlList(string html, string path)
        {
            XMLSHtmlTagPath[] tagPathArray = GetTagPath(path);

            ArrayList list = new ArrayList();

            int pos = 0;
            int findPos;
            string outHtml;
            // Each match of the first segment yields at most one list entry, namely the fragment
            // left after all later segments are applied to it.
            while ((outHtml = FindOutTag(html, tagPathArray[0], ref pos)) != null)
            {
                for (int i = 1; i < tagPathArray.Length; i++)
                {
                    findPos = 0;
                    outHtml = FindOutTag(outHtml, tagPathArray[i], ref findPos);
                    if (outHtml == null)
                    {
                        break;
                    }
                }
                // Matches whose descent failed at some later segment are dropped, so the list
                // holds only fragments that satisfied the whole path.
                if (outHtml != null)
                {
                    list.Add(outHtml);
                }
            }
            return list;
        }
        #endregion

        #region InnerHtml
        /// <summary>
        /// Same descent as OuterHtml but with FindInnerTag at every level, and it returns null as
        /// soon as a level yields null instead of passing null on to the next search.
        /// </summary>
        public static string InnerHtml(string html, string path)
        {
            XMLSHtmlTagPath[] tagPathArray = GetTagPath(path);

            int pos = 0;
            string outHtml = html;
            for (int i = 0; i < tagPathArray.Length; i++)
            {
                pos = 0;
                if (outHtml != null)
                {
                    outHtml = FindInnerTag(outHtml, tagPathArray[i], ref pos);
                }
                else
                {
                    return null;
                }
            }
            return outHtml;
        }

        /// <summary>
        /// Same search as OuterHtmlEx using FindInnerTag: walks the first segment's matches through
        /// pos, descends each from position 0, and returns the first full result containing find,
        /// or null when the first segment runs out of matches.
        /// </summary>
        public static string InnerHtmlEx(string html, string path, string find)
        {
            XMLSHtmlTagPath[] tagPathArray = GetTagPath(path);

            int pos = 0;
            int findPos;
            string outHtml = html;

            do
            {
                outHtml = FindInnerTag(html, tagPathArray[0], ref pos);
                if (outHtml == null)
                {
                    break;
                }

                for (int i = 1; i < tagPathArray.Length; i++)
                {
                    findPos = 0;
                    outHtml = FindInnerTag(outHtml, tagPathArray[i], ref findPos);
                    if (outHtml == null)
                    {
                        break;
                    }
                }
            } while (outHtml == null || find != null && outHtml.IndexOf(find) < 0);

            return outHtml;
        }

        /// <summary>
        /// Collects, for each match of the first segment, the fragment left after the remaining
        /// segments are applied with FindInnerTag; a descent that fails at any level adds nothing.
        /// </summary>
        public static ArrayList InnerHtmlList(string html, string path)
        {
            XMLSHtmlTagPath[] tagPathArray = GetTagPath(path);

            ArrayList list = new ArrayList();

            int pos = 0;
            int findPos;
            string outHtml;
            while ((outHtml = FindInnerTag(html, tagPathArray[0], ref pos)) != null)
            {
                for (int i = 1; i < tagPathArray.Length; i++)
                {
                    findPos = 0;
                    outHtml = FindInnerTag(outHtml, tagPathArray[i], ref findPos);
                    if (outHtml == null)
                    {
                        break;
                    }
                }
                if (outHtml != null)
                {
                    list.Add(outHtml);
                }
            }

            return list;
        }
        #endregion

        #region GetTagPath
        /// <summary>
        /// 解析文本为节点路径
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static XMLSHtmlTagPath[] GetTagPath(string value)
        {
            // Path syntax is segments separated by '/', each either "name" or "name.attr=value".
            // Example: "div.class=main/ul/li" gives three entries, div with attribute class=main,
            // then ul and li with no attribute. A leading '/' yields an empty first segment with
            // an empty tag name.
            string[] tags = value.Split('/');

            XMLSHtmlTagPath[] path = new XMLSHtmlTagPath[tags.Length];

            for (int i = 0; i < tags.Length; i++)
            {
                string tag = tags[i];
                // Only the piece right after the first '.' becomes the attribute, so
                // "a.href=x.html" keeps just "x" as the value; a piece without '=' makes
                // nameValue[1] throw IndexOutOfRangeException.
                string[] parts = tag.Split('.');

                XMLSHtmlTagPath nextPath = new XMLSHtmlTagPath();
                nextPath.TagName = parts[0];

                if (parts.Length > 1)
                {
                    string[] nameValue = parts[1].Split('=');

                    XMLSHtmlTagAttribute attrib = new XMLSHtmlTagAttribute();

                    attrib.Name = nameValue[0];
                    attrib.Value = nameValue[1];

                    nextPath.TagAttribute = attrib;
                }
                else
                {
                    nextPath.TagAttribute = null;
                }

                path[i] = nextPath;
            }

            return path;
        }
        #endregion
        #region SetTagAttribute
        /// <summary>
        /// 修改HTML节点属性
        /// </summary>
        /// <param name="html"></param>
        /// <param name="tagPath"></param>
        /// <param name="attrName"></param>
        /// <param name="attr"></param>
        /// <returns></returns>
        public unsafe static string SetTagAttribute(string html, string tagPath, string attrName, ArrayList attr)
        {
            // An empty replacement list returns the input unchanged before any scanning.
            if (attr.Count == 0)
            {
                return html;
            }

            // Only the first path segment is used: the tag name plus its optional attribute filter
            // selects which tags are rewritten.
            XMLSHtmlTagPath path = GetTagPath(tagPath)[0];

            int attrPos = 0;

            // Pins both the html and the tag name so CompareTo can read them through pointers;
            // pCopy marks the start of input not yet appended to buff.
            fixed (char* pFind = html, pTag = path.TagName)
            {
                StringBuilder buff = new StringBuilder();

                //基本扫描画面
                char* pHtml = pFind;
                char* pEnd = pFind + html.Length;
                char* pCopy = pFind;

                char* pHtmlAttrStart;
                int oldLen;
                do
                {
                    //查找属性节点
                    if (*pHtml == '<')
                    {
                        #region 比较属性内容

                        // CompareTo ignores ASCII case, so a path name "td" also matches "<TD".
                        if (CompareTo(pHtml + 1, pTag, path.TagName.Length) == false)
                        {
                            pHtml = pHtml + 1;
                            continue;
                        }

                        // The character after the name must end it, so a path name "td" does not
                        // match "<tdx"; without this check any tag whose name starts with the path
                        // name would be rewritten.
                        if (*(pHtml + path.TagName.Length + 1) != ' '
                            && *(pHtml + path.TagName.Length + 1) != '>'
                            && *(pHtml + path.TagName.Length + 1) != '\r'
                            && *(pHtml + path.TagName.Length + 1) != '\n'
                            && *(pHtml + path.TagName.Length + 1) != '\t')
                        {
                            pHtml = pHtml + 1;
                            continue;
                        }

                        // With an attribute filter, the tag must also carry that attribute with
                        // that value, as judged by IsAttribute from the character after the name.
                        if (path.TagAttribute != null)
                        {
                            if (IsAttribute(pHtml + path.TagName.Length + 1, pEnd, path.TagAttribute.Name, path.TagAttribute.Value) == false)
                            {
                                pHtml = pHtml + 1;
                                continue;
                            }
                        }

                        #endregion

                        #region 注入属性内容
                        // When the matched tag lacks attrName, attrPos still advances, so the n-th
                        // matching tag always pairs with attr[n]. Example: attr = ["a","b"] and
                        // three matching tags where the second lacks the attribute; the first gets
                        // "a", the second uses up index 1, and the third stops the scan because
                        // attrPos 2 reaches Count.
                        if (getAttributePos(pHtml, pEnd, attrName, out pHtmlAttrStart, out oldLen) == false)
                        {
                            attrPos = attrPos + 1;
                            pHtml = pHtml + 1;
                            continue;
                        }

                        // Once every replacement value is used, the scan ends and the rest of the
                        // input is copied unchanged after the loop.
                        if (attrPos >= attr.Count)
                        {
                            break;
                        }

                        // Appends the untouched text up to the attribute span, then the
                        // replacement, and moves pCopy past the old span of oldLen chars so that
                        // span is never copied.
                        buff.Append(new string(pCopy, 0, System.Convert.ToInt32(pHtmlAttrStart - pCopy)));

                        buff.Append(attr[attrPos]);
                        pCopy = pHtmlAttrStart + oldLen;

                        attrPos = attrPos + 1;
                        #endregion
                    }

                    pHtml = pHtml + 1;
                } while (pHtml < pEnd);

                buff.Append(new string(pCopy, 0, System.Convert.ToInt32(pEnd - pCopy)));

                return buff.ToString();
            }
        }

        /// <summary>
        /// Compares maxLen chars without regard to ASCII case: on a mismatch it accepts the pair
        /// when pValue holds a letter and pCompare holds the same letter in the other case.
        /// </summary>
        private unsafe static bool CompareTo(char* pValue, char* pCompare, int maxLen)
        {
            for (int i = 0; i < maxLen; i++)
            {
                if (*pValue != *pCompare)
                {
                    // 65..90 are 'A'..'Z' and 97..122 are 'a'..'z'; adding or subtracting 32
                    // switches case, so 'D' (68) matches 'd' (100).
                    if (*pValue > 64 && *pValue < 91)
                    {
                        if (*pValue + 32 != *pCompare)
                        {
                            return false;
                        }
                    }
                    else if (*pValue > 96 && *pValue < 123)
                    {
                        if (*pValue - 32 != *pCompare)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                pValue = pValue + 1;
                pCompare = pCompare + 1;
            }
            return true;
        }
        #endregion


        #region GetTagName
        /// <summary>
        /// 解析节点名称 返回小写
        /// </summary>
        /// <param name="pHtml"></param>
        /// <param name="pEnd"></param>
        /// <returns></returns>

        public unsafe static string GetTagName(char* pHtml, char* pEnd)
        {
            // Skips a leading '<' and then a '/', reads up to whitespace, '>' or '/', and
            // lower-cases the result: "</TD>" gives "td" and "<br/>" gives "br". Returns null when
            // no terminator occurs before pEnd.
            char* pStart = pHtml;
            char* pHtmlStart = pStart;

            if (*pHtml == '<')
            {
                pHtmlStart = pHtmlStart + 1;
            }

            if (*pHtmlStart == '/')
            {
                pHtmlStart = pHtmlStart + 1;
            }

            pHtml = pHtmlStart;

            //准备
            while (pHtml < pEnd)
            {
                if (*pHtml == ' ' || *pHtml == '\r' || *pHtml == '\n' || *pHtml == '\t' || *pHtml == '>' || *pHtml == '/')
                {
                    return new string(pHtmlStart, 0, System.Convert.ToInt32(pHtml - pHtmlStart)).ToLower();
                }

                pHtml = pHtml + 1;
            }
            return null;
        }
        #endregion

        #region GetSkip
        /// <summary>
        /// 载入过滤列表
        /// </summary>
        /// <param name="html"></param>
        /// <param name="skip"></param>
        /// <returns></returns>

        public unsafe static string GetSkip(string html, string skip)
        {
            // Removes the tags whose names are in skip, keeping the text around them: with skip
            // "img|br", "a<BR>b<img src=x>c" becomes "abc".
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }

            if (string.IsNullOrEmpty(skip))
            {
                return html;
            }

            // Appending '|' lets each lookup search for tagName + "|", so the last entry of the
            // list matches the same way as the others.
            skip = skip + "|";

            // Output can only shrink because characters are dropped and never added, so a buffer
            // of the input length is enough.
            char[] newHtml = new char[html.Length];

            fixed (char* pHtml = html, pValue = newHtml)
            {
                //基本扫描画面
                char* pStart = pHtml;
                char* pEnd = pStart + html.Length;

                //返回值
                char* pSetter = pValue;
                char* pHtmlStart;
                string tagName;

                while (pStart < pEnd)
                {
                    if (*pStart == '<' && skip != null)
                    {
                        pHtmlStart = pStart + 1;

                        if (*pHtmlStart == '/')
                        {
                            pHtmlStart = pHtmlStart + 1;
                        }

                        #region 判断内容
                        char* pTagNameStart = pHtmlStart;

                        while (pHtmlStart < pEnd)
                        {
                            if (*pHtmlStart == ' ' || *pHtmlStart == '>' || *pHtmlStart == '<' || *pHtmlStart == '\r' || *pHtmlStart == '\n' || *pHtmlStart == '\t')
                            {
                                break;
                            }

                            pHtmlStart = pHtmlStart + 1;
                        }

                        // The name runs from after '<' or '</' up to whitespace, '>' or '<', and
                        // is lower-cased while skip is not, so list entries must be lower-case to
                        // match.
                        tagName = new string(pTagNameStart, 0, System.Convert.ToInt32(pHtmlStart - pTagNameStart)).ToLower();

                        // An empty name, as in "<>" or "< ", is not treated as a tag and its '<'
                        // is copied like text.
                        if (tagName != "")
                        {
                            if (skip.IndexOf(tagName + "|") >= 0)
                            {
                                // Jumps past the tag's closing '>'. If no '>' follows, FindChar
                                // returns the remaining length, pStart lands one past pEnd and the
                                // scan ends, dropping the rest of the input.
                                pStart = pStart + FindChar(pStart, pEnd, '>') + 1;
                                continue;
                            }
                        }
                        #endregion
                    }

                    *pSetter = *pStart;

                    pSetter = pSetter + 1;
                    pStart = pStart + 1;
                }

                return new string(pValue, 0, System.Convert.ToInt32(pSetter - pValue));
            }
        }
        #endregion

        #region ClearRemark
        /// <summary>
        /// 清除注释
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>

        public unsafe static string ClearRemark(string html)
        {
            // Copies html while removing comments that open with "<!--" and close at a '>'
            // preceded by "--".
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }

            char[] newHtml = new char[html.Length];

            fixed (char* pHtml = html, pValue = newHtml)
            {
                //基本扫描画面
                char* pStart = pHtml;
                char* pEnd = pStart + html.Length;

                //返回值
                char* pSetter = pValue;

                //临时变量
                char* pRemark;
                bool isRemark;

                while (pStart < pEnd)
                {
                    if (*pStart == '<')
                    {
                        pRemark = pStart + 1;

                        // Only the exact opening "<!--" starts a comment; other '<' sequences,
                        // such as "<!DOCTYPE", are copied unchanged.
                        if (*pRemark == '!' && *(pRemark + 1) == '-' && *(pRemark + 2) == '-')
                        {
                            isRemark = false;

                            while (pRemark < pEnd)
                            {
                                // The search for the end starts at the '!', so "<!-->" already
                                // counts as a complete comment.
                                if (*(pRemark) == '>' && *(pRemark - 1) == '-' && *(pRemark - 2) == '-')
                                {
                                    isRemark = true;
                                    pStart = pRemark + 1;
                                    break;
                                }
                                pRemark = pRemark + 1;
                            }
                            // A comment with no closing "-->" stops the scan, so everything from
                            // "<!--" to the end of the input is dropped.
                            if (isRemark == false)
                            {
                                break;
                            }

                            continue;
                        }
                    }

                    *pSetter = *pStart;

                    pSetter = pSetter + 1;
                    pStart = pStart + 1;
                }

                return new string(pValue, 0, System.Convert.ToInt32(pSetter - pValue));
            }
        }
        #endregion

        #region ClearAttribute
        /// <summary>
        /// 清除属性
        /// </summary>
        /// <param name="html"></param>
        /// <param name="skip"></param>
        /// <returns></returns>

        public unsafe static string ClearAttribute(string html, string skip)
        {
            // Keeps the listed tags but drops their attributes: with skip "a", "<A
            // href='x'>go</A>" becomes "<A>go</A>", the name keeping its original case because it
            // is copied from the input.
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }

            if (string.IsNullOrEmpty(skip))
            {
                return html;
            }

            skip = skip + "|";

            //未闭合的保留标记会补上 '>'，多留一位
            char[] newHtml = new char[html.Length + 1];

            fixed (char* pHtml = html, pValue = newHtml)
            {
                //基本扫描画面
                char* pStart = pHtml;
                char* pEnd = pStart + html.Length;

                //返回值
                char* pSetter = pValue;

                //临时变量
                char* pHtmlStart;
                string tagName;

                while (pStart < pEnd)
                {
                    if (*pStart == '<' && skip != null)
                    {
                        pHtmlStart = pStart + 1;

                        if (*pHtmlStart == '/')
                        {
                            pHtmlStart = pHtmlStart + 1;
                        }

                        #region 判断内容
                        char* pTagNameStart = pHtmlStart;

                        while (pHtmlStart < pEnd)
                        {
                            if (*pHtmlStart == ' ' || *pHtmlStart == '>' || *pHtmlStart == '<' || *pHtmlStart == '\r' || *pHtmlStart == '\n' || *pHtmlStart == '\t')
                            {
                                break;
                            }

                            pHtmlStart = pHtmlStart + 1;
                        }

                        tagName = new string(pTagNameStart, 0, System.Convert.ToInt32(pHtmlStart - pTagNameStart)).ToLower();

                        if (tagName != "")
                        {
                            if (skip.IndexOf(tagName + "|") >= 0)
                            {
                                // Copies '<', an optional '/' and the name, then writes '>' in
                                // place of everything up to the original '>'.
                                while (pStart < pHtmlStart)
                                {
                                    *pSetter = *pStart;
                                    pSetter = pSetter + 1;
                                    pStart = pStart + 1;
                                }

                                *pSetter = '>';
                                pSetter = pSetter + 1;

                                // Moves past the original '>'; an unclosed listed tag at the end,
                                // such as "<a href", becomes "<a>", the case for which the buffer
                                // has one extra slot.
                                pStart = pStart + FindChar(pStart, pEnd, '>') + 1;
                                continue;
                            }
                        }
                        #endregion
                    }

                    *pSetter = *pStart;

                    pSetter = pSetter + 1;
                    pStart = pStart + 1;
                }

                return new string(pValue, 0, System.Convert.ToInt32(pSetter - pValue));
            }
        }
        #endregion

        #region GetClear
        /// <summary>
        /// 简单过滤
        /// </summary>
        /// <param name="html"></param>
        /// <param name="skip"></param>
        /// <returns></returns>
        public static string GetClear(string html, string skip)
        {
            // Plain text removal: every '|'-separated piece is deleted wherever it occurs, with
            // ordinal, case-sensitive matching and no notion of tags.
            if (string.IsNullOrEmpty(html) || string.IsNullOrEmpty(skip))
            {
                return html;
            }

            // The pieces must be non-empty, because String.Replace throws ArgumentException for an
            // empty old value, so skip must contain no "||" and no leading or trailing '|'.
            string[] tags = skip.Split('|');

            for (int i = 0; i < tags.Length; i++)
            {
                // Pieces are removed in list order, and each later piece is searched in the text
                // left by the earlier ones: with skip "<b>|</b>", "<b>x</b>" becomes "x".
                html = html.Replace(tags[i], "");
            }

            return html;
        }
        #endregion

        #region GetKeep
        /// <summary>
        /// 保持列表
        /// </summary>
        /// <param name="html"></param>
        /// <param name="skip"></param>
        /// <returns></returns>

        public unsafe static string GetKeep(string html, string skip)
        {
            // Inverse of GetSkip: drops every tag whose name is not in skip and keeps the listed
            // ones; with skip "p", "<p><b>x</b></p>" becomes "<p>x</p>".
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }

            if (string.IsNullOrEmpty(skip))
            {
                skip = null;
            }
            else
            {
                skip = skip + "|";
            }

            char[] newHtml = new char[html.Length];

            fixed (char* pHtml = html, pValue = newHtml)
            {
                //基本扫描画面
                char* pStart = pHtml;
                char* pEnd = pStart + html.Length;

                //返回值
                char* pSetter = pValue;

                //临时变量
                char* pHtmlTagStart;

                string tagName;

                while (pStart < pEnd)
                {
                    if (*pStart == '<')
                    {
                        // With no list, every tag is removed, leaving only the text between tags.
                        if (skip == null)
                        {
                            pStart = pStart + FindChar(pStart, pEnd, '>') + 1;
                            continue;
                        }

                        pHtmlTagStart = pStart + 1;
                        if (*pHtmlTagStart == '/')
                        {
                            pHtmlTagStart = pHtmlTagStart + 1;
                        }

                        #region 判断内容
                        char* pTagNameStart = pHtmlTagStart;

                        while (pHtmlTagStart < pEnd)
                        {
                            if (*pHtmlTagStart == ' ' || *pHtmlTagStart == '>' || *pHtmlTagStart == '<' || *pHtmlTagStart == '\r' || *pHtmlTagStart == '\n' || *pHtmlTagStart == '\t')
                            {
                                break;
                            }

                            pHtmlTagStart = pHtmlTagStart + 1;
                        }

                        tagName = new string(pTagNameStart, 0, System.Convert.ToInt32(pHtmlTagStart - pTagNameStart)).ToLower();

                        if (tagName != "")
                        {
                            // Names not in the list are removed up to the tag's '>'; empty names
                            // fall through and are copied as text.
                            if (skip.IndexOf(tagName + "|") < 0)
                            {
                                pStart = pStart + FindChar(pStart, pEnd, '>') + 1;
                                continue;
                            }
                        }
                        #endregion
                    }

                    *pSetter = *pStart;

                    pSetter = pSetter + 1;
                    pStart = pStart + 1;
                }

                return new string(pValue, 0, System.Convert.ToInt32(pSetter - pValue));
            }
        }
        #endregion

        #region GetText
        /// <summary>
        /// 载入文本
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>

        public unsafe static string GetText(string html)
        {
            // Converts HTML to plain text: tags are removed, a line break is written before each
            // opening tag unless the output already ends in '\n', CR, LF and tab are dropped from
            // the text, and entities are decoded. Null or empty input is returned as it is.
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }

            // Two extra slots: one for the leading '\n' sentinel and one for a lone '<' at the
            // very end, which consumes one input char but writes CR and LF.
            char[] newHtml = new char[html.Length + 2];


            fixed (char* pHtml = html, pValue = newHtml)
            {
                //基本扫描画面
                char* pStart = pHtml;
                char* pEnd = pStart + html.Length;

                //返回值
                char* pSetter = pValue;

                *pSetter = '\n';
                // The sentinel '\n' at index 0 gives the line-break test a character to read
                // before any output exists and keeps the first tag from adding a break; the final
                // string starts at index 1 to leave it out.
                pSetter = pSetter + 1;

                //临时变量
                char* pHtmlTagStart;

                while (pStart < pEnd)
                {
                    if (*pStart == '<')
                    {
                        pHtmlTagStart = pStart + 1;
                        // Closing tags add no break; an opening tag adds one only after text.
                        // Example: "<p>A</p><p>B</p>" gives "A\r\nB".
                        if (*pHtmlTagStart == '/')
                        {
                            pHtmlTagStart = pHtmlTagStart + 1;
                        }
                        else if (*(pSetter - 1) != '\n')
                        {
                            *pSetter = '\r';
                            pSetter = pSetter + 1;
                            *pSetter = '\n';
                            pSetter = pSetter + 1;
                        }

                        while (pHtmlTagStart < pEnd)
                        {
                            if (*pHtmlTagStart == '>')
                            {
                                break;
                            }

                            pHtmlTagStart = pHtmlTagStart + 1;
                        }

                        pStart = pHtmlTagStart + 1;
                        continue;
                    }

                    // Spaces are kept, so text spacing survives while source line breaks and tabs
                    // disappear.
                    if (*pStart != '\r' && *pStart != '\n' && *pStart != '\t' && *pStart != '\t')
                    {
                        *pSetter = *pStart;
                        pSetter = pSetter + 1;
                    }

                    pStart = pStart + 1;
                }

                // Decodes entities after tags are gone, so "&lt;b&gt;" becomes the literal text
                // "<b>" instead of being treated as a tag.
                return HttpUtility.HtmlDecode(new string(pValue, 1, System.Convert.ToInt32(pSetter - pValue) - 1));
            }
        }
        #endregion

        #region GetStrip
        /// <summary>
        /// 简单条目过滤
        /// </summary>
        /// <param name="html"></param>
        /// <param name="skip"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>

        public unsafe static string GetStrip(string html, string skip, bool recursive)
        {
            // Removes listed tags together with everything between an opening listed tag and its
            // matching close; unlisted tags inside a stripped region go as well, while unlisted
            // tags outside are kept.
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }

            if (string.IsNullOrEmpty(skip))
            {
                return html;
            }

            skip = skip + "|";

            // Stack of open listed tag names; while it is non-empty, ordinary characters are not
            // copied.
            List<string> openTags = new List<string>();

            char[] newHtml = new char[html.Length];

            fixed (char* pHtml = html, pValue = newHtml)
            {
                //基本扫描画面
                char* pStart = pHtml;
                char* pEnd = pStart + html.Length;

                //返回值
                char* pSetter = pValue;

                //临时变量
                char* pHtmlTagStart;
                string tagName;
                bool endtag = false;

                while (pStart < pEnd)
                {
                    if (*pStart == '<')
                    {
                        // Each tag is classified as opening or closing from the '/' right after
                        // '<'.
                        endtag = false;
                        pHtmlTagStart = pStart + 1;

                        if (*pHtmlTagStart == '/')
                        {
                            endtag = true;
                            pHtmlTagStart = pHtmlTagStart + 1;
                        }

                        #region 判断内容
                        char* pTagNameStart = pHtmlTagStart;

                        while (pHtmlTagStart < pEnd)
                        {
                            if (*pHtmlTagStart == ' ' || *pHtmlTagStart == '>' || *pHtmlTagStart == '<' || *pHtmlTagStart == '\r' || *pHtmlTagStart == '\n' || *pHtmlTagStart == '\t')
                            {
                                break;
                            }

                            pHtmlTagStart = pHtmlTagStart + 1;
                        }

                        tagName = new string(pTagNameStart, 0, System.Convert.ToInt32(pHtmlTagStart - pTagNameStart)).ToLower();

                        if (tagName != "")
                        {
                            if (skip.IndexOf(tagName + "|") >= 0)
                            {
                                pStart = pStart + FindChar(pStart, pEnd, '>') + 1;

                                //结束标记
                                if (endtag)
                                {
                                    if (openTags.Count > 0)
                                    {
                                        if (openTags[openTags.Count - 1] == tagName)
                                        {
                                            openTags.RemoveAt(openTags.Count - 1);
                                        }
                                    }
                                }
                                else
                                {
                                    // pStart is now just past '>', so pStart - 2 is the character
                                    // before it; a self-closing tag such as "<br/>" is removed
                                    // without opening a region.
                                    if (*(pStart - 2) == '/')
                                    {
                                        continue;
                                    }

                                    // Recursive mode pushes every opening listed tag; otherwise
                                    // only the outermost is pushed. With skip "script",
                                    // "a<script>x<script>y</script>z</script>b" gives "ab"
                                    // recursively but "azb" otherwise, because the first close
                                    // already empties the stack. A close that does not match the
                                    // top of the stack is removed and leaves the stack as it is.
                                    if (recursive == true)
                                    {
                                        openTags.Add(tagName);
                                    }
                                    else
                                    {
                                        if (openTags.Count == 0)
                                        {
                                            openTags.Add(tagName);
                                        }
                                    }
                                }
                                continue;
                            }
                        }
                        #endregion
                    }

                    // Text is copied only outside every open stripped region.
                    if (openTags.Count == 0)
                    {
                        *pSetter = *pStart;

                        pSetter = pSetter + 1;
                    }

                    pStart = pStart + 1;
                }

                return new string(pValue, 0, System.Convert.ToInt32(pSetter - pValue));
            }
        }
        #endregion

        #region GetBlockHtml
        /// <summary>
        /// 内容标签自动定位
        /// </summary>
        /// <param name="html"></param>
        /// <param name="tags"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetBlockHtml(string html, string tags, string path)
        {
            // path is a '|'-separated list of block indexes, for example "2|0", meaning the third
            // block found by GetBlock and then the first block inside its trimmed content. An
            // empty path returns html unchanged.
            if (string.IsNullOrEmpty(path))
            {
                return html;
            }

            // A trailing '|' is dropped first so it does not become an empty index, which
            // Convert.ToInt32 would reject.
            if (path.EndsWith("|"))
            {
                path = path.Substring(0, path.Length - 1);
            }

            string[] paths = path.Split('|');

            string blockHtml = html;
            for (int i = 0; i < paths.Length; i++)
            {
                try
                {
                    ArrayList block = GetBlock(blockHtml, tags);
                    if (block != null)
                    {
                        // A non-numeric index throws here, and a negative one passes the Count
                        // check and then throws when indexing the list; the catch below turns both
                        // into a null result.
                        int pos = System.Convert.ToInt32(paths[i]);
                        if (pos < block.Count)
                        {
                            if (i == paths.Length - 1)
                            {
                                // TrimTag strips the outer tag of the chosen block and its inner
                                // HTML becomes the input of the next level; on the last level that
                                // inner HTML is returned.
                                TrimTag(block[pos].ToString(), out blockHtml);
                                return blockHtml;
                            }
                            else
                            {
                                TrimTag(block[pos].ToString(), out blockHtml);
                                continue;
                            }
                        }
                        return null;
                    }
                    return null;
                }
                catch
                {
                    // Any exception during a level, including a bad index, yields null instead of
                    // propagating.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// 去切头尾
        /// </summary>
        /// <param name="html"></param>
        /// <param name="innerHtml"></param>
        /// <returns></returns>
        public unsafe static bool TrimTag(string html, out string innerHtml)
        {
            // Returns the content between the first tag and the last '<' when both name the same
            // tag: "<div class=a><p>x</p></div>" gives "<p>x</p>". Names come from GetTagName and
            // are lower-cased, so "<DIV>..</div>" also matches. Otherwise innerHtml is null and
            // the result is false.
            fixed (char* pStart = html)
            {
                char* pHtml = pStart;
                char* pEnd = pStart + html.Length;

                char* pInnerStart, pInnerEnd;

                string topTag = null;
                string endTag = null;

                pInnerStart = pHtml;

                do
                {
                    if (*pInnerStart == '<')
                    {
                        topTag = GetTagName(pInnerStart, pEnd);
                        pInnerStart = pInnerStart + FindChar(pInnerStart, pEnd, '>') + 1;
                        break;
                    }
                    pInnerStart = pInnerStart + 1;
                } while (pInnerStart < pEnd);

                pInnerEnd = pEnd;

                // Scans backward for the last '<'; GetTagName skips its '/', so a closing "</div>"
                // yields "div" for comparison with the opening name.
                do
                {
                    if (*pInnerEnd == '<')
                    {
                        endTag = GetTagName(pInnerEnd, pEnd);
                        break;
                    }
                    pInnerEnd = pInnerEnd - 1;
                } while (pInnerEnd > pStart);

                if (pInnerEnd - pInnerStart > 0)
                {
                    // The inner span must be non-empty and the names equal; "<div>x</span>" fails,
                    // and so does text with no '<', whose two pointers never cross.
                    if (topTag == endTag)
                    {
                        innerHtml = new string(pInnerStart, 0, System.Convert.ToInt32(pInnerEnd - pInnerStart));
                        return true;
                    }
                }

                innerHtml = null;
                return false;
            }
        }
        #endregion

        #region 内部函数
        /// <summary>
        /// 空格移位
        /// </summary>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        /// <returns></returns>
        public unsafe static int SkipBlank(char* pStart, char* pEnd)
        {
            // Counts leading spaces, CR and LF (tab is not included) before pEnd; callers add the
            // count to the pointer to step past the blanks.
            int length = 0;

            while (pStart < pEnd)
            {
                if (*pStart != ' ' && *pStart != '\r' && *pStart != '\n')
                {
                    break;
                }

                length = length + 1;
                pStart = pStart + 1;
            }

            return length;
        }

        /// <summary>
        /// 查找特定字符串
        /// </summary>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public unsafe static int FindChar(char* pStart, char* pEnd, char c)
        {
            // Returns the offset of the first c, or the distance to pEnd when c does not occur;
            // callers adding 1 past a missing '>' land beyond pEnd, which ends their while (pStart
            // < pEnd) scans.
            int length = 0;

            while (pStart < pEnd)
            {
                if (*pStart == c)
                {
                    break;
                }

                length = length + 1;
                pStart = pStart + 1;
            }

            return length;
        }
        #endregion
    }
}
