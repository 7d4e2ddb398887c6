/*
 * Compiles a text template into typed segments and renders them against a Hashtable, a DataRow or
 * each row of a DataTable. The one-argument constructor splits the text at {=name} markers into
 * named sections kept in FormatList. SetIndex points _ParseValues at one section, so it must be
 * called before Parse to render any section but the first. The two-argument constructor instead
 * builds one segment list from HTML while rebasing relative href, src and background paths. Parse
 * writes literal segments directly, looks symbols up in the map, hands {#...} tokens to
 * XMLSInterior and sends other segment types to the Process callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;


namespace WELVINIA
{
    /// <summary>
    /// A template is built once from text by one of the constructors and can then be rendered any
    /// number of times with Parse.
    /// </summary>
    public class XMLSFormat
    {
        /// <summary>
        /// Sections of the template in order. Entry 0 holds the text before the first {=name}
        /// marker, and each marker opens a new named entry. Only the one-argument constructor adds
        /// to it.
        /// </summary>
        readonly List<XMLSFormatObject> FormatList = new List<XMLSFormatObject>();
        /// <summary>
        /// Segment list that Parse walks. While the first constructor runs, it is the list being
        /// filled; afterwards it is whichever section SetIndex chose. The HTML constructor gives it
        /// a list of its own that is never added to FormatList.
        /// </summary>
        List<XMLSFormatValue> _ParseValues;
        public XMLSFormatProcess Process;

        /// <summary>
        /// Scans the text once with a pointer. startPos marks the first character not yet emitted;
        /// each marker flushes text from startPos up to the marker as a Value segment, then moves
        /// startPos past the marker's closing brace.
        /// </summary>
        public unsafe XMLSFormat(string text)
        {
            // The unnamed first section is created up front, so text before any {= marker has a
            // list to land in.
            _ParseValues = new List<XMLSFormatValue>();
            XMLSFormatObject parseObject = new XMLSFormatObject();
            parseObject.Value = _ParseValues;
            FormatList.Add(parseObject);

            fixed (char* pChar = text)
            {
                char* pStart = pChar;
                char* pEnd = pStart + text.Length;
                XMLSFormatValue tvalue;
                int startPos = 0;
                char* p;

                do
                {
                    // A backslash emits the pending text plus the escaped character as one
                    // literal. For "a\{b", at index 1 the segment becomes "a{", startPos moves to
                    // 3 and the tail "b" is added at the end. Stepping one here, plus the loop's
                    // own step, skips the escaped character so it is never read as a marker.
                    if (*pStart == '\\')
                    {
                        tvalue = new XMLSFormatValue();
                        tvalue.Value = text.Substring(startPos, (int)(pStart - pChar) - startPos) + *(pStart + 1);
                        tvalue.Type = XMLSFormatType.Value;
                        _ParseValues.Add(tvalue);

                        startPos = (int)(pStart - pChar) + 2;
                        pStart += 1;
                    }
                    else if (*pStart == '{')
                    {
                        // {=name} switches sections. The pending literal goes into the current
                        // section, then the text up to the first '}' not preceded by a backslash
                        // names a new FormatList entry, whose list receives everything that
                        // follows.
                        if (*(pStart + 1) == '=')
                        {
                            // The flush is skipped only when the marker sits at offset 0.
                            // Elsewhere an empty literal is added if nothing is pending.
                            if (pStart - pChar != 0)
                            {
                                tvalue = new XMLSFormatValue();
                                tvalue.Value = text.Substring(startPos, (((int)(pStart - pChar)) - startPos));
                                tvalue.Type = XMLSFormatType.Value;
                                _ParseValues.Add(tvalue);
                            }
                            pStart += 2;
                            p = pStart;
                            while (p < pEnd)
                            {
                                if ((*p == '}') && (*(p - 1) != '\\'))
                                {
                                    string instanceName = null;
                                    // An empty marker "{=}" leaves instanceName null.
                                    if (p - pStart > 0)
                                    {
                                        instanceName = text.Substring((int)(pStart - pChar), (int)(p - pStart));
                                    }

                                    if ((pStart - p) != 2)
                                    {
                                        _ParseValues = new List<XMLSFormatValue>();
                                        parseObject = new XMLSFormatObject();
                                        parseObject.Name = instanceName;
                                        parseObject.Value = _ParseValues;
                                        FormatList.Add(parseObject);
                                    }
                                    // startPos lands just after the closing brace. If no brace is
                                    // found, p reaches pEnd, the outer loop ends and the unclosed
                                    // marker text stays in the tail literal.
                                    startPos = (int)(p - pChar) + 1;
                                    break;
                                }

                                p += 1;
                            }
                            // Parking pStart on the closing brace lets the loop's increment step
                            // past it.
                            pStart = p;
                        }
                        else if (*(pStart + 1) == '*')
                        {
                            // {*key} becomes a Symbol segment holding the raw key text, which
                            // Parse looks up in the map. An escaped "\}" inside the key is kept
                            // together with its backslash.
                            tvalue = new XMLSFormatValue();
                            tvalue.Value = text.Substring(startPos, (int)(pStart - pChar) - startPos);
                            tvalue.Type = XMLSFormatType.Value;
                            _ParseValues.Add(tvalue);

                            pStart += 2;
                            p = pStart;
                            while (p < pEnd)
                            {
                                if ((*p == '}') && (*(p - 1) != '\\'))
                                {
                                    tvalue = new XMLSFormatValue();
                                    tvalue.Value = text.Substring((int)(pStart - pChar), (int)(p - pStart));
                                    tvalue.Type = XMLSFormatType.Symbol;
                                    _ParseValues.Add(tvalue);
                                    startPos = (int)(p - pChar) + 1;
                                    break;
                                }

                                p += 1;
                            }
                            pStart = p;
                        }
                        else if (*(pStart + 1) == '@')
                        {
                            // {@name} becomes a Variable segment, which only the Process callback
                            // renders.
                            tvalue = new XMLSFormatValue();
                            tvalue.Value = text.Substring(startPos, (int)(pStart - pChar) - startPos);
                            tvalue.Type = XMLSFormatType.Value;
                            _ParseValues.Add(tvalue);

                            pStart += 2;
                            p = pStart;
                            while (p < pEnd)
                            {
                                if ((*p == '}') && (*(p - 1) != '\\'))
                                {
                                    tvalue = new XMLSFormatValue();
                                    tvalue.Value = text.Substring((int)(pStart - pChar), (int)(p - pStart));
                                    tvalue.Type = XMLSFormatType.Variable;
                                    _ParseValues.Add(tvalue);
                                    startPos = (int)(p - pChar) + 1;
                                    break;
                                }

                                p += 1;
                            }
                            pStart = p;
                        }
                        else if (*(pStart + 1) == '#')
                        {
                            // {#method(args)} becomes an Interior segment. XMLSInterior parses its
                            // text each time Parse meets it.
                            tvalue = new XMLSFormatValue();
                            tvalue.Value = text.Substring(startPos, (int)(pStart - pChar) - startPos);
                            tvalue.Type = XMLSFormatType.Value;
                            _ParseValues.Add(tvalue);

                            pStart += 2;
                            p = pStart;
                            while (p < pEnd)
                            {
                                if ((*p == '}') && (*(p - 1) != '\\'))
                                {
                                    tvalue = new XMLSFormatValue();
                                    tvalue.Value = text.Substring((int)(pStart - pChar), (int)(p - pStart));
                                    tvalue.Type = XMLSFormatType.Interior;
                                    _ParseValues.Add(tvalue);
                                    startPos = (int)(p - pChar) + 1;
                                    break;
                                }

                                p += 1;
                            }
                            pStart = p;
                        }
                    }
                    // Token branches leave pStart on the closing brace, or at pEnd when there is
                    // none, and this step moves past it.
                    pStart += 1;
                } while (pStart < pEnd);

                // Whatever follows the last marker is appended to the section being filled, so an
                // empty text still yields one empty literal.
                tvalue = new XMLSFormatValue();
                tvalue.Value = text.Substring(startPos, text.Length - startPos);
                tvalue.Type = XMLSFormatType.Value;
                _ParseValues.Add(tvalue);
            }

            // Rendering starts on the unnamed first section, and SetIndex can select another.
            _ParseValues = FormatList[0].Value;
        }

        /// <summary>
        /// Builds a single segment list from HTML. It expands {*, {@ and {# tokens as the
        /// one-argument constructor does, but handles no {= sections or backslash escapes, and it
        /// rewrites relative paths in tag attributes. idx is the first character not yet emitted.
        /// </summary>
        public unsafe XMLSFormat(string webPath, string text)
        {
            _ParseValues = new List<XMLSFormatValue>();
            // oldRoot keeps the combined root and webPath up to and including the last '/'. A
            // combined path ending in /news/list.aspx is cut to end at /news/. When the only slash
            // is at position 0, or there is none, the root is empty.
            string oldRoot = XMLSHelper.GetRoot() + webPath;
            int idx = oldRoot.LastIndexOf("/");
            if (idx > 0)
            {
                oldRoot = oldRoot.Substring(0, idx + 1);
            }
            else
            {
                oldRoot = string.Empty;
            }

            fixed (char* pChar = text)
            {
                char* pStart = pChar;
                char* pEnd = pStart + text.Length;
                char* p;
                // True between a '<' and the next '>'; attributes are examined only in that span.
                bool isHtmlNode = false;
                idx = 0;

                int pathLength;
                int convertType, nHelpType;
                int nCX;
                XMLSFormatValue tvalue;
                for (; ; )
                {
                    if (*pStart == '<')
                    {
                        isHtmlNode = true;
                    }
                    else if (*pStart == '{')
                    {
                        // Tokens are tested before the tag state, so they are extracted both
                        // inside and outside tags.
                        if (*(pStart + 1) == '*')
                        {
                            tvalue = new XMLSFormatValue();
                            tvalue.Value = text.Substring(idx, (int)(pStart - pChar) - idx);
                            tvalue.Type = XMLSFormatType.Value;
                            _ParseValues.Add(tvalue);

                            pStart += 2;
                            p = pStart;
                            while (p < pEnd)
                            {
                                if ((*p == '}') && (*(p - 1) != '\\'))
                                {
                                    tvalue = new XMLSFormatValue();
                                    tvalue.Value = text.Substring((int)(pStart - pChar), (int)(p - pStart));
                                    tvalue.Type = XMLSFormatType.Symbol;
                                    _ParseValues.Add(tvalue);
                                    idx = (int)(p - pChar) + 1;
                                    break;
                                }

                                p += 1;
                            }
                            pStart = p;
                        }
                        else if (*(pStart + 1) == '@')
                        {
                            tvalue = new XMLSFormatValue();
                            tvalue.Value = text.Substring(idx, (int)(pStart - pChar) - idx);
                            tvalue.Type = XMLSFormatType.Value;
                            _ParseValues.Add(tvalue);

                            pStart += 2;
                            p = pStart;
                            while (p < pEnd)
                            {
                                if ((*p == '}') && (*(p - 1) != '\\'))
                                {
                                    tvalue = new XMLSFormatValue();
                                    tvalue.Value = text.Substring((int)(pStart - pChar), (int)(p - pStart));
                                    tvalue.Type = XMLSFormatType.Variable;
                                    _ParseValues.Add(tvalue);
                                    idx = (int)(p - pChar) + 1;
                                    break;
                                }
                                p += 1;
                            }
                            pStart = p;
                        }
                        else if (*(pStart + 1) == '#')
                        {
                            tvalue = new XMLSFormatValue();
                            tvalue.Value = text.Substring(idx, (int)(pStart - pChar) - idx);
                            tvalue.Type = XMLSFormatType.Value;
                            _ParseValues.Add(tvalue);

                            pStart += 2;
                            p = pStart;
                            while (p < pEnd)
                            {
                                if ((*p == '}') && (*(p - 1) != '\\'))
                                {
                                    tvalue = new XMLSFormatValue();
                                    tvalue.Value = text.Substring((int)(pStart - pChar), (int)(p - pStart));
                                    tvalue.Type = XMLSFormatType.Interior;
                                    _ParseValues.Add(tvalue);
                                    idx = (int)(p - pChar) + 1;
                                    break;
                                }

                                p += 1;
                            }
                            pStart = p;
                        }
                    }
                    else if (isHtmlNode)
                    {
                        if (*pStart == '>')
                        {
                            isHtmlNode = false;
                        }
                        else
                        {
                            // Returns the length of a recognised attribute prefix, such as 6 for '
                            // src="', which leaves pStart on the first character of the value.
                            pathLength = IsHtmlAttribute(pStart, pEnd);
                            if (pathLength > 0)
                            {
                                pStart += pathLength;

                                // Type 0 leaves the value in the pending literal unchanged; types
                                // 1 and 4 are handled below.
                                convertType = GetConvertType(pStart, pEnd, out nHelpType, out nCX);
                                switch (convertType)
                                {
                                    // The value starts with a backslash. The text up to the value
                                    // is flushed and idx skips one more character, so the
                                    // backslash is dropped: href="\a.htm" renders as href="a.htm".
                                    case 1:
                                        pathLength = ((int)(pStart - pChar)) - idx;
                                        // Merging with a trailing literal keeps consecutive plain
                                        // text in one segment instead of splitting it at every
                                        // rewritten attribute.
                                        if (_ParseValues.Count > 0 && _ParseValues[(_ParseValues.Count - 1)].Type == XMLSFormatType.Value)
                                        {
                                            tvalue = _ParseValues[(_ParseValues.Count - 1)];
                                            tvalue.Value = tvalue.Value + text.Substring(idx, pathLength);
                                        }
                                        else
                                        {
                                            tvalue = new XMLSFormatValue();
                                            tvalue.Type = XMLSFormatType.Value;
                                            tvalue.Value = text.Substring(idx, pathLength);
                                            _ParseValues.Add(tvalue);
                                        }
                                        idx = idx + pathLength + 1;
                                        break;
                                    // Relative path. The text up to the value is flushed and idx
                                    // skips nCx*3 characters, which for a value starting with
                                    // ../../ are exactly those two prefixes.
                                    // XMLSHelper.GetRelativePath(oldRoot, nCx) is appended in
                                    // their place, and the rest of the path stays pending until
                                    // the next flush.
                                    case 4:
                                        pathLength = ((int)(pStart - pChar)) - idx;
                                        if (_ParseValues.Count > 0 && _ParseValues[(_ParseValues.Count - 1)].Type == XMLSFormatType.Value)
                                        {
                                            tvalue = _ParseValues[(_ParseValues.Count - 1)];
                                            tvalue.Value = tvalue.Value + text.Substring(idx, pathLength);
                                        }
                                        else
                                        {
                                            tvalue = new XMLSFormatValue();
                                            tvalue.Type = XMLSFormatType.Value;
                                            tvalue.Value = text.Substring(idx, (int)(pStart - pChar) - idx);
                                            _ParseValues.Add(tvalue);
                                        }
                                        idx += pathLength + nCX*3;
                                        // tvalue is either the merged last segment or the one just
                                        // added, so the base text lands directly before the
                                        // remaining value.
                                        tvalue.Value = tvalue.Value + XMLSHelper.GetRelativePath(oldRoot, nCX);
                                        break;
                                }
                            }
                        }
                    }

                    // The bound is checked after advancing, so the first character is examined
                    // before any test against pEnd.
                    pStart += 1;
                    if (pStart >= pEnd)
                    {
                        break;
                    }
                }

                // The text after the last token or rewrite becomes the final literal.
                tvalue = new XMLSFormatValue();
                tvalue.Value = text.Substring(idx, text.Length - idx);
                tvalue.Type = XMLSFormatType.Value;
                _ParseValues.Add(tvalue);
            }
        }

        /// <summary>
        /// Matches a space followed by lowercase href=", src=" or background=" and returns the
        /// prefix length, counting the space and quote: 7, 6 or 13. The match is case-sensitive and
        /// needs double quotes. It returns 0 when the value starts with '{', so template tokens
        /// inside attributes are left to the token branches. For ' src="a.png"' it returns 6.
        /// </summary>
        public unsafe int IsHtmlAttribute(char* pStart, char* pEnd)
        {
            if (*pStart != ' ')
            {
                return (0);
            }
            pStart += 1;
            if (*pStart == 'h')
            {
                // Rejects a candidate too close to the end of the text before reading more
                // characters.
                if (pStart + 5 > pEnd)
                {
                    return (0);
                }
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
                                if (*pStart == '"')
                                {
                                    pStart += 1;
                                    if (*pStart != '{')
                                    {
                                        return (7);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (*pStart == 's')
            {
                if (pStart + 4 > pEnd)
                {
                    return (0);
                }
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
                            if (*pStart == '"')
                            {
                                pStart += 1;
                                if (*pStart != '{')
                                {
                                    return (6);
                                }
                            }
                        }
                    }
                }
            }
            else if (*pStart == 'b')
            {
                if (pStart + 11 > pEnd)
                {
                    return (0);
                }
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
                                                        if (*pStart == '"')
                                                        {
                                                            pStart += 1;
                                                            if (*pStart != '{')
                                                            {
                                                                return (13);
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
            }
            return (0);
        }

        /// <summary>
        /// Classifies the attribute value at pStart, scanning up to its closing quote. A result of
        /// 0 keeps the value as is, 1 marks a leading backslash, and 4 marks a path whose count of
        /// ../ steps is returned in nCx. pos is set to 0 and not changed.
        /// </summary>
        public unsafe int GetConvertType(char* pStart, char* pEnd, out int pos, out int nCx)
        {
            pos = 0;
            nCx = 0;
            // Root-relative paths, query strings and fragments are not rebased.
            if (*pStart == '/')
            {
                return (0);
            }
            if (*pStart == '?')
            {
                return (0);
            }
            if (*pStart == '#')
            {
                return (0);
            }
            if (*pStart == '\\')
            {
                return (1);
            }
            while (pStart < pEnd && *pStart != '"')
            {
                // A ':' before the closing quote marks a scheme such as http: or mailto:, so
                // absolute URLs keep their form.
                if (*pStart == ':')
                {
                    return (0);
                }
                else if (*pStart == '.')
                {
                    // Each "../" adds one to nCx, and the inner loop consumes directly following
                    // "../" groups, so ../../img/a.png gives nCx = 2. An empty value meets the
                    // quote at once and returns 4 with nCx = 0.
                    pStart += 1;
                    if (pStart < pEnd && *pStart == '.')
                    {
                        pStart += 1;
                        if (pStart < pEnd && *pStart == '/')
                        {
                            nCx++;
                            while (pStart + 3 < pEnd)
                            {
                                if (*(pStart + 1) != '.')
                                {
                                    break;
                                }
                                else if (*(pStart + 2) != '.')
                                {
                                    break;
                                }
                                if (*(pStart + 3) != '/')
                                {
                                    break;
                                }
                                nCx++;
                                pStart += 3;
                            }
                        }
                    }
                }
                pStart += 1;
            }
            return (4);
        }

        /// <summary>
        /// Points Parse at the section at this position in FormatList, where 0 is the text before
        /// the first {= marker. When index is past the end it returns false and the current section
        /// stays selected.
        /// </summary>
        public bool SetIndex(int index)
        {
            if (index < FormatList.Count)
            {
                _ParseValues = FormatList[index].Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selects the first section whose Name equals name by ordinal string comparison. When
        /// nothing matches, the current section stays selected.
        /// </summary>
        public bool SetIndex(string name)
        {
            for (int i = 0; i < FormatList.Count; i++)
            {
                if (FormatList[i].Name == name)
                {
                    _ParseValues = FormatList[i].Value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Renders the selected section once, appending each segment in order.
        /// </summary>
        public string Parse(Hashtable map)
        {
            StringBuilder resultString = new StringBuilder();
            XMLSFormatValue value;
            for (int i = 0; i < _ParseValues.Count; i++)
            {
                value = _ParseValues[i];

                switch (value.Type)
                {
                    case XMLSFormatType.Value:
                        resultString.Append(value.Value);
                        break;
                    case XMLSFormatType.Symbol:
                        // A key missing from the Hashtable yields null, which StringBuilder.Append
                        // writes as nothing.
                        resultString.Append(map[value.Value]);
                        break;
                    // The token text is reparsed on every call. A token with no terminated
                    // argument has a null InstanceName and is skipped without output.
                    case XMLSFormatType.Interior:
                        XMLSInterior interior = new XMLSInterior(value.Value);
                        if (interior.InstanceName == null)
                        {
                            continue;
                        }

                        resultString.Append(interior.Parse(map[interior.InstanceName]));
                        break;
                    // Variables and any other segment type go to the Process callback together
                    // with the same map.
                    default:
                        if (Process != null)
                        {
                            resultString.Append(Process(value, map));
                        }
                        break;
                }
            }

            return resultString.ToString();
        }

        /// <summary>
        /// Parser dataRow
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public string Parse(DataRow map)
        {
            // Renders the selected section against one row, using column names as symbol and
            // instance keys.
            StringBuilder resultString = new StringBuilder();

            DataColumnCollection columns = map.Table.Columns;
            XMLSFormatValue value;
            for (int i = 0; i < this._ParseValues.Count; i++)
            {
                value = this._ParseValues[i];

                switch (value.Type)
                {
                    case XMLSFormatType.Value:
                        resultString.Append(value.Value);
                        break;
                    // A symbol naming no column makes the DataRow indexer throw, and the catch
                    // turns that into no output. The Interior lookup below has no such guard.
                    case XMLSFormatType.Symbol:
                        try
                        {
                            resultString.Append(map[value.Value]);
                        }
                        catch
                        {
                            // ignore
                        }
                        break;
                    case XMLSFormatType.Interior:
                        XMLSInterior interior = new XMLSInterior(value.Value);
                        if (interior.InstanceName == null)
                        {
                            continue;
                        }

                        resultString.Append(interior.Parse(map[interior.InstanceName]));
                        break;
                    default:
                        if (Process != null)
                        {
                            resultString.Append(Process(value, map));
                        }
                        break;
                }
            }

            return resultString.ToString();
        }

        /// <summary>
        /// Renders the selected section once per row and joins the results in row order. An empty
        /// table gives an empty string.
        /// </summary>
        public string Parse(DataTable dataTable)
        {
            StringBuilder result = new StringBuilder(300);
            int rowCount = dataTable.Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                result.Append(Parse(dataTable.Rows[i]));
            }

            return result.ToString();
        }

        /// <summary>
        /// 解析字符
        /// \a -> a
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static unsafe string DecodeChar(string value)
        {
            // Null or empty input returns an empty string. Otherwise each backslash is dropped and
            // the character after it is kept, so "a\{b" becomes "a{b" and a doubled backslash
            // becomes one. len drops by one per escape and becomes the result length inside a
            // buffer sized to the input.
            if (value == null)
            {
                return string.Empty;
            }
            int len = value.Length;
            if (len == 0)
            {
                return string.Empty;
            }

            char[] resultChars = new char[len];

            fixed (char* pValue = value)
            fixed (char* r = resultChars)
            {
                char* p = pValue;
                char* end = p + value.Length;
                char* q = r;

                while (p < end)
                {
                    if (*p == '\\')
                    {
                        p += 1;
                        *q = *p;
                        len -= 1;
                    }
                    else
                    {
                        *q = *p;
                    }
                    q += 1;
                    p += 1;
                }
            }
            return new string(resultChars, 0, len);
        }

        /// <summary>
        /// Unescapes only "\}"; any other backslash, including one at the very end, is copied
        /// through, so "{a\}b\c" becomes "{a}b\c".
        /// </summary>
        public static unsafe string DecodeTagChar(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            int len = value.Length;
            if (len == 0)
            {
                return string.Empty;
            }

            char[] resultChars = new char[len];

            fixed (char* pValue = value)
            fixed (char* r = resultChars)
            {
                char* p = pValue;
                char* end = p + value.Length;
                char* q = r;

                while (p < end)
                {
                    if ((*p == '\\') && ((p + 1) < end))
                    {
                        if (*(p + 1) == '}')
                        {
                            p += 1;
                            *q = *p;
                            len -= 1;
                        }
                        else
                        {
                            *q = *p;
                        }
                    }
                    else
                    {
                        *q = *p;
                    }

                    p += 1;
                    q += 1;
                }
            }
            return new string(resultChars, 0, len);
        }

        /// <summary>
        /// Puts a backslash before each backslash, '{' and '}', so "{x}" becomes "\{x\}" and
        /// DecodeChar restores it. The buffer is twice the input length, enough if every character
        /// is escaped, and the result is cut to the characters written.
        /// </summary>
        public static unsafe string EncodeChar(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            int len = value.Length;
            if (len == 0)
            {
                return string.Empty;
            }

            char[] resultChars = new char[len * 2];
            fixed (char* pValue = value)
            fixed (char* r = resultChars)
            {
                char* p = pValue;
                char* end = p + value.Length;
                char* q = r;

                while (p < end)
                {
                    if (*p == '\\' || *p == '}' || *p == '{')
                    {
                        *q = '\\';
                        q += 1;
                        *q = *p;
                    }
                    else
                    {
                        *q = *p;
                    }
                    q += 1;
                    p += 1;
                }                

                return new string(resultChars, 0, (int)(q - r));
            }
        }

        /// <summary>
        /// Escapes only '}', so the text can sit inside a {*...}, {@...} or {#...} token, whose end
        /// is the first '}' not preceded by a backslash. DecodeTagChar turns each "\}" back into
        /// "}".
        /// </summary>
        public static unsafe string EncodeTagChar(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            int len = value.Length;
            if (len == 0)
            {
                return string.Empty;
            }

            char[] resultChars = new char[len * 2];
            fixed (char* pValue = value)
            fixed (char* r = resultChars)
            {
                char* p = pValue;
                char* end = p + value.Length;
                char* q = r;

                while (p < end)
                {
                    if (*p == '}')
                    {
                        *q = '\\';
                        q += 1;
                        *q = *p;
                    }
                    else
                    {
                        *q = *p;
                    }
                    q += 1;
                    p += 1;
                }

                return new string(resultChars, 0, (int)(q - r));
            }
        }
    }

    /// <summary>
    /// 多重中括号表达式，主要用于格式化输出及转字段
    /// CommandName
    /// Parameter(s)
    /// 
    ///  \a -> a           // 表示a
    ///  {*Symbol}         // 转换成Map[Symbol]
    ///  {=InstanceName}   // 表示该部分属于InstanceName实例体      
    ///  
    /// {#left(InstanceName,10,，)}    // 表示显示指向实例体的前10个字符
    /// {#leftw(InstanceName,10,，)}   // 表示显示指向实例体的前10个字符最大占用的宽度为10字节      
    /// {#date(InstanceName,format)}  // 表示将指向的实例体内容按parameter[1]该日期格式解析
    /// {#html(InstanceName)}         // 表示将指向的实例体内容进行HTML字符串编码
    /// {#url(InstanceName)}          // 表示将指向的实例体内容进行URL字符串编码
    /// {#xml(InstanceName)}          // 表示将指向的实例体内容进行XML字符串编码
    /// </summary>   
    public class XMLSInterior
    {
        /// <summary>
        /// Raw argument slices in order, with Parameter[0] naming the map entry. The array length
        /// is its capacity, at least 3, not the argument count, so unused slots are null.
        /// </summary>
        string[] Parameter;
        /// <summary>
        /// Argument count plus one, set by the constructor.
        /// </summary>
        int Length;
        /// <summary>
        /// Text before the first '('. It stays null when the token has no '('.
        /// </summary>
        string Method;

        /// <summary>
        /// Null when no argument was ended by ',' or ')', which the Parse callers in XMLSFormat
        /// treat as a token to skip.
        /// </summary>
        public string InstanceName
        {
            get { return Parameter[0]; }
        }

        /// <summary>
        /// Default Construction
        /// </summary>
        /// <param name="function"></param>
        public unsafe XMLSInterior(string function)
        {            
            // Parses text such as "left(Title,10,..)" into Method "left" and Parameter "Title",
            // "10", "..".
            int preIndex = 0;
            int parameterCapacity = 3;
            int parameterLength = 0;

            Parameter = new string[parameterCapacity];
            fixed (char* pChar = function)
            {
                char* pStart = pChar;
                char* pEnd = pStart + function.Length;
                while (pStart < pEnd)
                {
                    if (*pStart == '(')
                    {
                        // The method name is the text before the first '(', and scanning resumes
                        // just after it.
                        Method = new string(pChar, preIndex, (int)(pStart - pChar) - preIndex);
                        pStart += 1;
                        preIndex = (int)(pStart - pChar);
                        break;
                    }
                    pStart += 1;
                }

                // Arguments end at ',' or ')'. A backslash skips the next character, so "\," stays
                // inside an argument with the backslash kept in the slice. Text after the last
                // separator is not stored.
                while (pStart < pEnd)
                {
                    if (*pStart == '\\')
                    {
                        pStart += 1;
                    }
                    else if (*pStart == ',' || *pStart == ')')
                    {
                        // Once the fourth argument arrives, the array is grown by doubling through
                        // XMLSHelper.Redim.
                        if (parameterLength >= parameterCapacity)
                        {
                            parameterCapacity *= 2;
                            Parameter = (string[])XMLSHelper.Redim(Parameter, parameterCapacity);
                        }
                        // Each argument is the raw slice between separators, so spaces are kept.
                        // "left(Title, 10)" stores " 10", which int.TryParse still accepts.
                        Parameter[parameterLength] = new string(pChar, preIndex, (int)(pStart - pChar) - preIndex);
                        preIndex = (int)(pStart - pChar) + 1;
                        parameterLength++;
                    }
                    pStart += 1;
                }
            }
            Length = parameterLength + 1;
        }

        /// <summary>
        /// Applies Method to the looked-up value; Convert.ToString turns a null or missing entry
        /// into an empty string. Unknown methods and failed conversions return an empty string.
        /// </summary>
        public string Parse(object value)
        {
            int width;
            string strInstance;
            int nWidth;
            string fInstance;
            DateTime dateTime;
            string hString;
            switch (Method)
            {
                // For left(name,width,suffix), "abcdef" with width 3 and suffix ".." gives
                // "abc..", and a width of 6 or more returns the text unchanged. A missing or
                // non-numeric width returns an empty string.
                case "left":
                    width = 0;
                    strInstance = Convert.ToString(value);
                    if (!int.TryParse(Parameter[1], out width))
                    {
                        return string.Empty;
                    }

                    if (width >= strInstance.Length)
                    {
                        return strInstance;
                    }
                    else if (Parameter.Length > 2)
                    {
                        // Parameter.Length is the array capacity, so this branch is taken whenever
                        // text is cut. With no third argument, Parameter[2] is null and adds
                        // nothing.
                        return strInstance.Substring(0, width) + Parameter[2];
                    }
                    else
                    {
                        return strInstance.Substring(0, width);
                    }                    
                // XMLSHelper.GetCharWidth receives the text by ref together with the width, and
                // its result is used as the number of characters to keep. A non-numeric width
                // falls through to an empty result.
                case "leftw":                                        
                    nWidth = 0;
                    fInstance = Convert.ToString(value);
                    if (int.TryParse(Parameter[1], out nWidth))
                    {
                        nWidth = XMLSHelper.GetCharWidth(ref fInstance, nWidth);

                        if (nWidth > fInstance.Length)
                        {
                            return fInstance;
                        }
                        else if (Parameter.Length > 2)
                        {
                            return fInstance.Substring(0, nWidth) + Parameter[2];
                        }
                        else
                        {
                            return fInstance.Substring(0, nWidth);
                        }
                    }
                    break;
                // The value's text is parsed with DateTime.TryParse and rewritten with the format
                // in the second argument. A value that does not parse gives empty output.
                case "date":
                    if (DateTime.TryParse(Convert.ToString(value),out dateTime))
                    {
                        return dateTime.ToString(Parameter[1]);
                    }
                    break;                    
                case "html":
                    return HttpUtility.HtmlEncode(Convert.ToString(value));
                case "url":
                    return HttpUtility.UrlEncode(Convert.ToString(value));
                // '&' is replaced first so the ampersands in entities added afterwards are not
                // escaped again: "a<b&c" becomes "a&lt;b&amp;c".
                case "xml":
                    hString = Convert.ToString(value);
                    hString = hString.Replace("&","&amp;");
                    hString = hString.Replace(">","&gt;");
                    hString = hString.Replace("<","&lt;");
                    hString = hString.Replace("'","&apos;");
                    hString = hString.Replace("\"","&quot;");
                    return hString;
                default:
                    break;
            }

            return string.Empty;
        }
    }
}
