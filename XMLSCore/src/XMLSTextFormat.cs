/*
 * Compiles a template string once into lists of typed pieces, then renders them many times into a
 * StringBuilder from a data row, a hashtable, shell variables, or as SQL text. The constructor
 * finds backslash escapes and tags of the form {c...}, where the character after '{' picks the
 * piece kind. It also splits the pieces into named groups at {=name} markers. SetIndex chooses the
 * group that the row, map and shell Parse overloads read through the shared _ParseValues field.
 * The SQL overload walks every group itself and leaves the last one active. The row, map and shell
 * overloads cache each script piece's parsed node on the piece, so later renders skip parsing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using System.Data;

using WELVINIA;
using System.Xml;

namespace XMLSCore
{
    public class XMLSTextFormat
    {
        /// <summary>
        /// The active group's pieces. While the constructor scans, it is the list being filled.
        /// Afterwards it is the group chosen by SetIndex or the one the SQL overload of Parse
        /// visited last. Contains, GetTextPosition and the row, map and shell overloads of Parse
        /// all read whatever list it points to.
        /// </summary>
        private List<XMLSFormatValue> _ParseValues;
        /// <summary>
        /// All groups in text order. Entry 0 is created for every input, null text included. It
        /// holds the pieces before the first {=name} marker, or after it when the marker opens the
        /// text. Each later marker appends one more group, named by the marker's body.
        /// </summary>
        private List<WELVINIA.XMLSFormatObject> FormatList = new List<WELVINIA.XMLSFormatObject>();

        /// <summary>
        /// Scans the text with a raw pointer, keeping lastTextCaret as the start of literal text
        /// not yet emitted. Each tag first flushes that text as a Text piece. The tag body, up to
        /// the next '}' not preceded by a backslash, then becomes a typed piece. Example: "a{*x}b"
        /// gives Text "a", Var "x", Text "b". A tag with no closing brace stays verbatim in the
        /// trailing text, because lastTextCaret still points at its '{'.
        /// </summary>
        public XMLSTextFormat(string text)
        {
            _ParseValues = new List<XMLSFormatValue>();

            // Group 0 is added before the null check, so SetIndex(0) and the Parse overloads
            // always find a list.
            XMLSFormatObject formatObject = new XMLSFormatObject();
            formatObject.Value = _ParseValues;
            FormatList.Add(formatObject);

            // Null text leaves one unnamed, empty group; rendering it appends nothing.
            if (text == null)
            {
                return;
            }

            XMLSFormatValue Value;
            unsafe
            {
                fixed (char* pText = text)
                {
                    char* p = pText;
                    char* pEnd = p + text.Length;
                    char* pEndMax;

                    int lastTextCaret = 0;
                    while (true)
                    {
                        // A backslash followed by another character emits the literal text so far
                        // plus that character, then resumes after both. So "a\{b" yields Text "a{"
                        // and later Text "b". A backslash as the very last character is not an
                        // escape and stays in the trailing text.
                        if (*p == '\\' && p + 1 < pEnd)
                        {
                            Value = new XMLSFormatValue();
                            // The substring runs from lastTextCaret up to the backslash; the
                            // character after the backslash is concatenated as its literal value.
                            Value.Value = text.Substring(lastTextCaret, Convert.ToInt32(p - pText) - lastTextCaret) + *(p + 1);
                            Value.Type = XMLSFormatType.Text;
                            _ParseValues.Add(Value);

                            // Adding 2 skips both the backslash and the escaped character.
                            lastTextCaret = Convert.ToInt32(p - pText) + 2;
                            // Steps only onto the escaped character; the shared increment at the
                            // loop bottom moves past it, so an escaped '{' never reaches the tag
                            // branches.
                            p = p + 1;
                        }
                        else if (*p == '{')
                        {
                            // At the last character this reads the pinned string's terminating
                            // null char, which matches no tag kind, so a trailing '{' stays
                            // literal.
                            if (*(p + 1) == '=')
                            {
                                // Text before a group marker belongs to the current group. At
                                // offset 0 there is nothing to flush, so no empty piece is added.
                                if ((p - pText) != 0)
                                {
                                    Value = new XMLSFormatValue();
                                    Value.Value = text.Substring(lastTextCaret, Convert.ToInt32(p - pText) - lastTextCaret);
                                    Value.Type = XMLSFormatType.Text;
                                    _ParseValues.Add(Value);
                                }
                                // Points back at '{' so that an unterminated marker ends up as
                                // literal text in the final piece.
                                lastTextCaret = Convert.ToInt32(p - pText);

                                p = p + 2;
                                pEndMax = p;
                                for (; pEndMax < pEnd; pEndMax = pEndMax + 1)
                                {
                                    // The first '}' whose previous character is not a backslash
                                    // closes the tag; an escaped brace stays inside the body.
                                    if (*pEndMax == '}' && *(pEndMax - 1) != '\\')
                                    {
                                        string indexName = null;
                                        // An empty marker {=} leaves the name null.
                                        if (pEndMax - p > 0)
                                        {
                                            // The group name is taken as written, without
                                            // DecodeTagChar.
                                            indexName = text.Substring(Convert.ToInt32(p - pText), Convert.ToInt32(pEndMax - p));
                                        }

                                        // After skipping "{=", an offset of 2 means the marker
                                        // opened the text, so it names group 0 instead of starting
                                        // a new group. Example: "{=ins}A{=upd}B" gives group 0
                                        // named "ins" holding Text "A", and group 1 named "upd"
                                        // holding Text "B".
                                        if ((p - pText) != 2)
                                        {
                                            // Pieces from here on go into the new group; the text
                                            // flushed above stays in the previous one.
                                            _ParseValues = new List<XMLSFormatValue>();

                                            formatObject = new XMLSFormatObject();
                                            formatObject.Name = indexName;
                                            formatObject.Value = _ParseValues;
                                            FormatList.Add(formatObject);
                                        }
                                        else
                                        {
                                            FormatList[0].Name = indexName;
                                        }

                                        // Literal text resumes just after the closing brace.
                                        lastTextCaret = Convert.ToInt32(pEndMax - pText) + 1;

                                        break;
                                    }
                                }
                                // Leaves p on the closing brace, or at pEnd if none was found. The
                                // increment at the loop bottom then moves past it.
                                p = pEndMax;
                            }
                            else if (*(p + 1) == '*')
                            {
                                // {*name} becomes a Var piece whose body is stored as written,
                                // without DecodeTagChar. Unlike the marker branch, this and the
                                // branches below flush the preceding text even when it is empty,
                                // so a group can hold empty Text pieces.
                                Value = new XMLSFormatValue();
                                Value.Value = text.Substring(lastTextCaret, Convert.ToInt32(p - pText) - lastTextCaret);
                                Value.Type = XMLSFormatType.Text;
                                _ParseValues.Add(Value);
                                lastTextCaret = Convert.ToInt32(p - pText);

                                p = p + 2;
                                pEndMax = p;
                                for (; pEndMax < pEnd; pEndMax = pEndMax + 1)
                                {
                                    if (*pEndMax == '}' && *(pEndMax - 1) != '\\')
                                    {
                                        Value = new XMLSFormatValue();
                                        Value.Value = text.Substring(Convert.ToInt32(p - pText), Convert.ToInt32(pEndMax - p));
                                        Value.Type = XMLSFormatType.Var;
                                        _ParseValues.Add(Value);

                                        lastTextCaret = Convert.ToInt32(pEndMax - pText) + 1;
                                        break;
                                    }
                                }
                                p = pEndMax;
                            }
                            else if (*(p + 1) == '@')
                            {
                                // {@...} becomes a Variable piece, later parsed with ParseRef. Its
                                // body goes through DecodeTagChar before being stored, as do the
                                // #, $, !, % and ? bodies below.
                                Value = new XMLSFormatValue();
                                Value.Value = text.Substring(lastTextCaret, Convert.ToInt32(p - pText) - lastTextCaret);
                                Value.Type = XMLSFormatType.Text;
                                _ParseValues.Add(Value);
                                lastTextCaret = Convert.ToInt32(p - pText);

                                p = p + 2;
                                pEndMax = p;
                                for (; pEndMax < pEnd; pEndMax = pEndMax + 1)
                                {
                                    if (*pEndMax == '}' && *(pEndMax - 1) != '\\')
                                    {
                                        Value = new XMLSFormatValue();
                                        Value.Value = XMLSFormat.DecodeTagChar(text.Substring(Convert.ToInt32(p - pText), Convert.ToInt32(pEndMax - p)));
                                        Value.Type = XMLSFormatType.Variable;
                                        _ParseValues.Add(Value);

                                        lastTextCaret = Convert.ToInt32(pEndMax - pText) + 1;
                                        break;
                                    }
                                }
                                p = pEndMax;
                            }
                            else if (*(p + 1) == '#')
                            {
                                // Env
                                Value = new XMLSFormatValue();
                                // {#...} becomes an Env piece. At render time it is either one of
                                // four built-in environment names or a spec handed to
                                // XMLSInterior.
                                Value.Value = text.Substring(lastTextCaret, Convert.ToInt32(p - pText) - lastTextCaret);
                                Value.Type = XMLSFormatType.Text;
                                _ParseValues.Add(Value);
                                lastTextCaret = Convert.ToInt32(p - pText);

                                p = p + 2;
                                pEndMax = p;
                                for (; pEndMax < pEnd; pEndMax = pEndMax + 1)
                                {
                                    if (*pEndMax == '}' && *(pEndMax - 1) != '\\')
                                    {
                                        Value = new XMLSFormatValue();
                                        Value.Value = XMLSFormat.DecodeTagChar(text.Substring(Convert.ToInt32(p - pText), Convert.ToInt32(pEndMax - p)));
                                        Value.Type = XMLSFormatType.Env;
                                        _ParseValues.Add(Value);

                                        lastTextCaret = Convert.ToInt32(pEndMax - pText) + 1;
                                        break;
                                    }
                                }
                                p = pEndMax;
                            }
                            else if (*(p + 1) == '$')
                            {
                                // {$...} becomes a Method piece, parsed later with ParseMethod.
                                Value = new XMLSFormatValue();
                                Value.Value = text.Substring(lastTextCaret, Convert.ToInt32(p - pText) - lastTextCaret);
                                Value.Type = XMLSFormatType.Text;
                                _ParseValues.Add(Value);
                                lastTextCaret = Convert.ToInt32(p - pText);

                                p = p + 2;
                                pEndMax = p;
                                for (; pEndMax < pEnd; pEndMax = pEndMax + 1)
                                {
                                    if (*pEndMax == '}' && *(pEndMax - 1) != '\\')
                                    {
                                        Value = new XMLSFormatValue();
                                        Value.Value = XMLSFormat.DecodeTagChar(text.Substring(Convert.ToInt32(p - pText), Convert.ToInt32(pEndMax - p)));
                                        Value.Type = XMLSFormatType.Method;
                                        _ParseValues.Add(Value);

                                        lastTextCaret = Convert.ToInt32(pEndMax - pText) + 1;
                                        break;
                                    }
                                }
                                p = pEndMax;
                            }
                            else if (*(p + 1) == '!')
                            {
                                // {!...} becomes a Shll piece. When a Parse overload that handles
                                // it runs, its decoded body is loaded as an XML document.
                                Value = new XMLSFormatValue();
                                Value.Value = text.Substring(lastTextCaret, Convert.ToInt32(p - pText) - lastTextCaret);
                                Value.Type = XMLSFormatType.Text;
                                _ParseValues.Add(Value);
                                lastTextCaret = Convert.ToInt32(p - pText);

                                p = p + 2;
                                pEndMax = p;
                                for (; pEndMax < pEnd; pEndMax = pEndMax + 1)
                                {
                                    if (*pEndMax == '}' && *(pEndMax - 1) != '\\')
                                    {
                                        Value = new XMLSFormatValue();
                                        Value.Value = XMLSFormat.DecodeTagChar(text.Substring(Convert.ToInt32(p - pText), Convert.ToInt32(pEndMax - p)));
                                        Value.Type = XMLSFormatType.Shll;
                                        _ParseValues.Add(Value);

                                        lastTextCaret = Convert.ToInt32(pEndMax - pText) + 1;
                                        break;
                                    }
                                }
                                p = pEndMax;
                            }
                            else if (*(p + 1) == '%')
                            {
                                // {%...} becomes a Nop piece. No Parse overload has a case for it,
                                // so it renders as nothing, though GetTextPosition still writes it
                                // back.
                                Value = new XMLSFormatValue();
                                Value.Value = text.Substring(lastTextCaret, Convert.ToInt32(p - pText) - lastTextCaret);
                                Value.Type = XMLSFormatType.Text;
                                _ParseValues.Add(Value);
                                lastTextCaret = Convert.ToInt32(p - pText);

                                p = p + 2;
                                pEndMax = p;
                                for (; pEndMax < pEnd; pEndMax = pEndMax + 1)
                                {
                                    if (*pEndMax == '}' && *(pEndMax - 1) != '\\')
                                    {
                                        Value = new XMLSFormatValue();
                                        Value.Value = XMLSFormat.DecodeTagChar(text.Substring(Convert.ToInt32(p - pText), Convert.ToInt32(pEndMax - p)));
                                        Value.Type = XMLSFormatType.Nop;
                                        _ParseValues.Add(Value);

                                        lastTextCaret = Convert.ToInt32(pEndMax - pText) + 1;
                                        break;
                                    }
                                }
                                p = pEndMax;
                            }
                            else if (*(p + 1) == '?')
                            {
                                // {?...} becomes a Warn piece, which every Parse overload skips.
                                Value = new XMLSFormatValue();
                                Value.Value = text.Substring(lastTextCaret, Convert.ToInt32(p - pText) - lastTextCaret);
                                Value.Type = XMLSFormatType.Text;
                                _ParseValues.Add(Value);
                                lastTextCaret = Convert.ToInt32(p - pText);

                                p = p + 2;
                                pEndMax = p;
                                for (; pEndMax < pEnd; pEndMax = pEndMax + 1)
                                {
                                    if (*pEndMax == '}' && *(pEndMax - 1) != '\\')
                                    {
                                        Value = new XMLSFormatValue();
                                        Value.Value = XMLSFormat.DecodeTagChar(text.Substring(Convert.ToInt32(p - pText), Convert.ToInt32(pEndMax - p)));
                                        Value.Type = XMLSFormatType.Warn;
                                        _ParseValues.Add(Value);

                                        lastTextCaret = Convert.ToInt32(pEndMax - pText) + 1;
                                        break;
                                    }
                                }
                                p = pEndMax;
                            }
                        }

                        // A '{' followed by any other character falls through to here and remains
                        // part of the literal text. Handled tags left p on their closing brace, so
                        // this step lands just after them.
                        p = p + 1;
                        if (p >= pEnd)
                        {
                            break;
                        }
                    }

                    // The tail from lastTextCaret to the end is added even when empty, so for
                    // non-null text the last group always ends with a Text piece.
                    Value = new XMLSFormatValue();
                    Value.Value = text.Substring(lastTextCaret, text.Length - lastTextCaret);
                    Value.Type = XMLSFormatType.Text;
                    _ParseValues.Add(Value);
                }
            }

            // _ParseValues still points at the last group created; resetting it makes group 0 the
            // active group after construction.
            _ParseValues = FormatList[0].Value;
        }

        /// <summary>
        /// Makes group index active for later Parse, Contains and GetTextPosition calls and returns
        /// true. An index at or past the group count changes nothing and returns false. Only the
        /// upper bound is tested, so callers must pass a non-negative index.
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
        /// Activates the first group whose name equals the argument, so with duplicate names the
        /// earliest group wins. When none matches it returns false and keeps the current group.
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
        /// True only when some Text piece of the active group equals key as a whole string. Tag
        /// bodies, and substrings of longer text, do not count.
        /// </summary>
        public bool Contains(string key)
        {
            for (int i = 0; i < _ParseValues.Count; i++)
            {
                if (_ParseValues[i].Type == XMLSFormatType.Text && _ParseValues[i].Value == key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Renders the active group into buffer, taking each {*name} value from the row's column of
        /// that name. Script pieces run through shell.Script.Process. Any result other than
        /// XMLSReturn.None is returned at once, leaving what was already appended in buffer.
        /// </summary>
        public XMLSReturn Parse(XMLSShell shell, XMLSNode node, DataRow row, StringBuilder buffer)
        {
            DataColumnCollection cols = row.Table.Columns;

            XMLSFormatValue Value;
            XMLSInterior ClassInterior;
            XMLSNode refNode;
            XMLSParse refParse;
            XMLSNode funcNode;
            XMLSParse funcParse;

            XMLSReturn rt;

            for (int i = 0; i < _ParseValues.Count; i++)
            {
                Value = _ParseValues[i];
                switch (Value.Type)
                {
                    case XMLSFormatType.Warn:

                        continue;

                    case XMLSFormatType.Text:

                        // Text pieces are appended verbatim; escapes were already resolved by the
                        // constructor.
                        buffer.Append(Value.Value);

                        continue;

                    case XMLSFormatType.Var:

                        try
                        {
                            // A lookup that throws, such as for a column the table lacks, is
                            // swallowed and appends nothing.
                            buffer.Append(row[Value.Value]);
                        }
                        catch
                        {
                        }

                        continue;

                    case XMLSFormatType.Env:

                        // The four built-in names read from shell.Environ. The continue statements
                        // inside this inner switch resume the outer for loop.
                        switch (Value.Value)
                        {
                            case "root":
                                buffer.Append(shell.Environ.ROOT);
                                continue;

                            case "self":
                                buffer.Append(shell.Environ.SELF);
                                continue;

                            case "path":
                                buffer.Append(shell.Environ.PATH);
                                continue;

                            case "file":
                                buffer.Append(shell.Environ.FILE);
                                continue;
                        }

                        // Any other Env body goes to XMLSInterior, whose InstanceName picks the
                        // column passed to its Parse. A null InstanceName, or a lookup that
                        // throws, appends nothing.
                        ClassInterior = new XMLSInterior(Value.Value);
                        if (ClassInterior.InstanceName != null)
                        {
                            try
                            {
                                buffer.Append(ClassInterior.Parse(row[ClassInterior.InstanceName]));
                            }
                            catch
                            {
                            }
                        }

                        continue;

                    case XMLSFormatType.Variable:

                        // Reference
                        if (Value.Instance == null)
                        {
                            // The reference is parsed on first use, and the node is stored on the
                            // piece, so later renders of this instance skip parsing. A parse
                            // failure returns the result of shell.ThrowError, with the body and
                            // the parser's description.
                            refParse = new XMLSParse(shell.Script, shell.Environ, Value.Value);

                            // The new node is built from the calling node; ParseRef then fills it
                            // in.
                            refNode = new XMLSNode(node);
                            if (refParse.ParseRef(refNode))
                            {
                                Value.Instance = refNode;
                            }
                            else
                            {
                                return shell.ThrowError(node, XMLSError.System, Value.Value + " >> " + refParse.ErrorDescription);
                            }
                        }
                        else
                        {
                            refNode = (XMLSNode)Value.Instance;
                        }

                        // Runs the reference node; its value comes back through shell.Return.
                        rt = shell.Script.Process(shell, refNode);
                        if (rt != XMLSReturn.None)
                        {
                            return rt;
                        }

                        // shell.Return is replaced right after its value is appended, so the next
                        // script piece does not see this value.
                        buffer.Append(shell.Return.Value);
                        shell.Return = new XMLSVar();

                        continue;

                    case XMLSFormatType.Method:

                        // Reference
                        if (Value.Instance == null)
                        {
                            // Method pieces follow the same parse-once-and-cache pattern, using
                            // ParseMethod.
                            funcParse = new XMLSParse(shell.Script, shell.Environ, Value.Value);

                            funcNode = new XMLSNode(node);
                            if (funcParse.ParseMethod(funcNode))
                            {
                                Value.Instance = funcNode;
                            }
                            else
                            {
                                return shell.ThrowError(node, XMLSError.System, Value.Value + " >> " + funcParse.ErrorDescription);
                            }
                        }
                        else
                        {
                            funcNode = (XMLSNode)Value.Instance;
                        }

                        rt = shell.Script.Process(shell, funcNode);
                        if (rt != XMLSReturn.None)
                        {
                            return rt;
                        }

                        buffer.Append(shell.Return.Value);
                        shell.Return = new XMLSVar();

                        continue;

                    case XMLSFormatType.Shll:

                        // Reference
                        if (Value.Instance == null)
                        {
                            // The body is loaded as XML, and its root element is wrapped in a node
                            // tagged KEY_XML with method code 0. That node is cached on the piece
                            // like the other script pieces.
                            funcNode = new XMLSNode(node);

                            XmlDocument doc = new XmlDocument();
                            try
                            {
                                doc.LoadXml(Value.Value);
                                funcNode.Instance = doc.DocumentElement;
                            }
                            catch (Exception ex)
                            {
                                // Malformed XML is reported as XMLSError.Xml with the XML parser's
                                // message, and nothing is cached, so the next render tries again.
                                return shell.ThrowError(node, XMLSError.Xml, ex.Message);
                            }

                            funcNode.TagCode = XMLSKeyword.KEY_XML;
                            funcNode.MethodCode = 0;

                            Value.Instance = funcNode;
                        }
                        else
                        {
                            funcNode = (XMLSNode)Value.Instance;
                        }

                        // Process runs the wrapped XML; as with references, its output is read
                        // from shell.Return and then cleared.
                        rt = shell.Script.Process(shell, funcNode);
                        if (rt != XMLSReturn.None)
                        {
                            return rt;
                        }

                        buffer.Append(shell.Return.Value);
                        shell.Return = new XMLSVar();

                        continue;
                }
            }

            return XMLSReturn.None;
        }

        /// <summary>
        /// Renders like the row overload, but {*name} values and XMLSInterior instance names are
        /// looked up in the hashtable. Hashtable returns null for a missing key, and appending a
        /// null object adds nothing, so absent keys render empty.
        /// </summary>
        public XMLSReturn Parse(XMLSShell shell, XMLSNode node, Hashtable map, StringBuilder buffer)
        {
            XMLSFormatValue Value;
            XMLSInterior ClassInterior;
            XMLSNode refNode;
            XMLSParse refParse;
            XMLSNode funcNode;
            XMLSParse funcParse;

            XMLSReturn rt;

            for (int i = 0; i < _ParseValues.Count; i++)
            {
                Value = _ParseValues[i];
                switch (Value.Type)
                {
                    case XMLSFormatType.Warn:

                        continue;

                    case XMLSFormatType.Text:

                        buffer.Append(Value.Value);

                        continue;

                    case XMLSFormatType.Var:

                        // No try block is needed here because a missing key yields null rather
                        // than an exception.
                        buffer.Append(map[Value.Value]);

                        continue;

                    case XMLSFormatType.Env:

                        switch (Value.Value)
                        {
                            case "root":
                                buffer.Append(shell.Environ.ROOT);
                                continue;

                            case "self":
                                buffer.Append(shell.Environ.SELF);
                                continue;

                            case "path":
                                buffer.Append(shell.Environ.PATH);
                                continue;

                            case "file":
                                buffer.Append(shell.Environ.FILE);
                                continue;
                        }

                        ClassInterior = new XMLSInterior(Value.Value);
                        if (ClassInterior.InstanceName != null)
                        {
                            // Unlike the row overload, an exception thrown by XMLSInterior.Parse
                            // is not caught here and propagates to the caller.
                            buffer.Append(ClassInterior.Parse(map[ClassInterior.InstanceName]));
                        }

                        continue;

                    case XMLSFormatType.Variable:

                        // Reference
                        if (Value.Instance == null)
                        {
                            // Parsed once and cached on the piece, as in the row overload.
                            refParse = new XMLSParse(shell.Script, shell.Environ, Value.Value);

                            refNode = new XMLSNode(node);
                            if (refParse.ParseRef(refNode))
                            {
                                Value.Instance = refNode;
                            }
                            else
                            {
                                return shell.ThrowError(node, XMLSError.System, Value.Value + " >> " + refParse.ErrorDescription);
                            }
                        }
                        else
                        {
                            refNode = (XMLSNode)Value.Instance;
                        }

                        // A non-None result stops rendering and is handed back, with earlier
                        // output kept in buffer.
                        rt = shell.Script.Process(shell, refNode);
                        if (rt != XMLSReturn.None)
                        {
                            return rt;
                        }

                        buffer.Append(shell.Return.Value);
                        shell.Return = new XMLSVar();

                        continue;

                    case XMLSFormatType.Method:

                        // Reference
                        if (Value.Instance == null)
                        {
                            funcParse = new XMLSParse(shell.Script, shell.Environ, Value.Value);

                            funcNode = new XMLSNode(node);
                            if (funcParse.ParseMethod(funcNode))
                            {
                                Value.Instance = funcNode;
                            }
                            else
                            {
                                return shell.ThrowError(node, XMLSError.System, Value.Value + " >> " + funcParse.ErrorDescription);
                            }
                        }
                        else
                        {
                            funcNode = (XMLSNode)Value.Instance;
                        }

                        rt = shell.Script.Process(shell, funcNode);
                        if (rt != XMLSReturn.None)
                        {
                            return rt;
                        }

                        buffer.Append(shell.Return.Value);
                        shell.Return = new XMLSVar();

                        continue;

                    case XMLSFormatType.Shll:

                        // Reference
                        if (Value.Instance == null)
                        {
                            funcNode = new XMLSNode(node);

                            XmlDocument doc = new XmlDocument();
                            try
                            {
                                doc.LoadXml(Value.Value);
                                funcNode.Instance = doc.DocumentElement;
                            }
                            catch (Exception ex)
                            {
                                return shell.ThrowError(node, XMLSError.Xml, ex.Message);
                            }

                            funcNode.TagCode = XMLSKeyword.KEY_XML;
                            funcNode.MethodCode = 0;

                            Value.Instance = funcNode;
                        }
                        else
                        {
                            funcNode = (XMLSNode)Value.Instance;
                        }

                        rt = shell.Script.Process(shell, funcNode);
                        if (rt != XMLSReturn.None)
                        {
                            return rt;
                        }

                        buffer.Append(shell.Return.Value);
                        shell.Return = new XMLSVar();

                        continue;
                }
            }

            return XMLSReturn.None;
        }

        /// <summary>
        /// Renders the active group using shell variables for {*...} pieces. A piece may carry a
        /// filter expression that checks or transforms the value before it is appended.
        /// </summary>
        public XMLSReturn Parse(XMLSShell shell, XMLSNode node, StringBuilder buffer)
        {
            XMLSFormatValue Value;
            int valueEndIndex;
            string name, exp;
            int valueFormatIndex;

            XMLSVar varSplit;
            XMLSTest Filter;
            XMLSInterior ClassInterior;
            XMLSNode refNode;
            XMLSParse refParse;
            XMLSNode funcNode;
            XMLSParse funcParse;

            XMLSReturn rt;

            for (valueFormatIndex = 0; valueFormatIndex < _ParseValues.Count; valueFormatIndex++)
            {
                Value = _ParseValues[valueFormatIndex];
                switch (Value.Type)
                {
                    case XMLSFormatType.Warn:

                        continue;

                    case XMLSFormatType.Text:

                        buffer.Append(Value.Value);

                        continue;

                    case XMLSFormatType.Var:

                        // A '#' after the first character splits the body into a variable name and
                        // a filter expression. For example "age#int" reads variable age and
                        // filters it with "int". A '#' at index 0, or no '#', uses the whole body
                        // as the variable name.
                        valueEndIndex = Value.Value.IndexOf("#");
                        if (valueEndIndex > 0)
                        {
                            // A variable that TryGetVar cannot find becomes an empty string, which
                            // is still passed through the filter.
                            if (shell.TryGetVar(Value.Value.Substring(0, valueEndIndex), out varSplit))
                            {
                                name = Convert.ToString(varSplit.Value);
                            }
                            else
                            {
                                name = string.Empty;
                            }

                            exp = Value.Value.Substring(valueEndIndex + 1);

                            // A new filter is built and parsed for every such piece on every call.
                            Filter = new XMLSTest(shell, node);
                            // An expression that fails to parse returns XMLSReturn.Warn without
                            // raising a warning, while a failed test raises one through ThrowWarn.
                            // Either way rendering stops.
                            if (!Filter.TryParse(exp))
                            {
                                return XMLSReturn.Warn;
                            }

                            // Test receives the value by ref and may replace it with the text that
                            // is then appended.
                            if (!Filter.Test(ref name))
                            {
                                return Filter.ThrowWarn();
                            }
                        }
                        else
                        {
                            // Without a filter the value comes from GetVarObject; Convert.ToString
                            // turns a null object into an empty string.
                            name = Convert.ToString(shell.GetVarObject(Value.Value));
                        }

                        buffer.Append(name);

                        continue;

                    case XMLSFormatType.Env:

                        switch (Value.Value)
                        {
                            case "root":
                                buffer.Append(shell.Environ.ROOT);
                                continue;

                            case "self":
                                buffer.Append(shell.Environ.SELF);
                                continue;

                            case "path":
                                buffer.Append(shell.Environ.PATH);
                                continue;

                            case "file":
                                buffer.Append(shell.Environ.FILE);
                                continue;
                        }

                        ClassInterior = new XMLSInterior(Value.Value);
                        if (ClassInterior.InstanceName != null)
                        {
                            // XMLSInterior here takes its instance from shell variables instead of
                            // a row or map.
                            buffer.Append(ClassInterior.Parse(shell.GetVarObject(ClassInterior.InstanceName)));
                        }

                        continue;

                    case XMLSFormatType.Variable:

                        // Reference
                        if (Value.Instance == null)
                        {
                            refParse = new XMLSParse(shell.Script, shell.Environ, Value.Value);

                            refNode = new XMLSNode(node);
                            if (refParse.ParseRef(refNode))
                            {
                                Value.Instance = refNode;
                            }
                            else
                            {
                                return shell.ThrowError(node, XMLSError.System, Value.Value + " >> " + refParse.ErrorDescription);
                            }
                        }
                        else
                        {
                            refNode = (XMLSNode)Value.Instance;
                        }

                        rt = shell.Script.Process(shell, refNode);
                        if (rt != XMLSReturn.None)
                        {
                            return rt;
                        }

                        buffer.Append(shell.Return.Value);
                        shell.Return = new XMLSVar();

                        continue;

                    case XMLSFormatType.Method:

                        if (Value.Instance == null)
                        {
                            funcParse = new XMLSParse(shell.Script, shell.Environ, Value.Value);

                            funcNode = new XMLSNode(node);
                            if (funcParse.ParseMethod(funcNode))
                            {
                                Value.Instance = funcNode;
                            }
                            else
                            {
                                // A failed method parse in this overload reports only the tag
                                // body, without the parser's error description.
                                return shell.ThrowError(node, XMLSError.System, Value.Value);
                            }
                        }
                        else
                        {
                            funcNode = (XMLSNode)Value.Instance;
                        }

                        rt = shell.Script.Process(shell, funcNode);
                        if (rt != XMLSReturn.None)
                        {
                            return rt;
                        }

                        buffer.Append(shell.Return.Value);
                        shell.Return = new XMLSVar();

                        continue;

                    case XMLSFormatType.Shll:

                        // Shll bodies are loaded and cached exactly as in the row overload.
                        if (Value.Instance == null)
                        {
                            funcNode = new XMLSNode(node);

                            XmlDocument doc = new XmlDocument();
                            try
                            {
                                doc.LoadXml(Value.Value);
                                funcNode.Instance = doc.DocumentElement;
                            }
                            catch (Exception ex)
                            {
                                return shell.ThrowError(node, XMLSError.Xml, ex.Message);
                            }

                            funcNode.TagCode = XMLSKeyword.KEY_XML;
                            funcNode.MethodCode = 0;

                            Value.Instance = funcNode;
                        }
                        else
                        {
                            funcNode = (XMLSNode)Value.Instance;
                        }

                        rt = shell.Script.Process(shell, funcNode);
                        if (rt != XMLSReturn.None)
                        {
                            return rt;
                        }

                        buffer.Append(shell.Return.Value);
                        shell.Return = new XMLSVar();

                        continue;
                }
            }

            return XMLSReturn.None;
        }

        /// <summary>
        /// Builds SQL text from every group in order, escaping single quotes in values. Each group
        /// renders into its own buffer and is copied into bufferSql only if it qualifies. Script
        /// pieces are parsed afresh on each call instead of cached, and Shll and Nop pieces have no
        /// case here, so they add nothing.
        /// </summary>
        public XMLSReturn Parse(XMLSShell shell, XMLSNode node, WELVINIA.XMLSDbType dbType, StringBuilder bufferSql)
        {
            {
                XMLSFormatValue Value;
                XMLSInterior ClassInterior;
                XMLSNode refNode;
                XMLSParse refParse;
                XMLSNode funcNode;
                XMLSParse funcParse;
                XMLSTest Filter;
                int IndexEnd;
                string name, exp;
                int setI;
                bool isSetValue;

                XMLSReturn rt;

                for (setI = 0; setI < FormatList.Count; setI++)
                {

                    // Rebinds the shared active group, so after this method returns the last group
                    // stays active for Contains, GetTextPosition and the other overloads until
                    // SetIndex is called.
                    _ParseValues = FormatList[setI].Value;

                    StringBuilder buffer = new StringBuilder();
                    // isSetValue records that some value in this group came out null; it decides
                    // below whether a multi-group template keeps the group.
                    isSetValue = false;

                    for (int i = 0; i < _ParseValues.Count; i++)
                    {
                        Value = _ParseValues[i];
                        switch (Value.Type)
                        {
                            case XMLSFormatType.Warn:

                                break;

                            case XMLSFormatType.Text:

                                buffer.Append(Value.Value);

                                break;

                            case XMLSFormatType.Var:

                                // Filtered values use the same name#expression split as the shell
                                // overload, but the filter is built for dbType. A missing variable
                                // is read through GetVarObject here instead of TryGetVar.
                                IndexEnd = Value.Value.IndexOf("#");
                                if (IndexEnd > 0)
                                {
                                    name = Convert.ToString(shell.GetVarObject(Value.Value.Substring(0, IndexEnd)));

                                    exp = Value.Value.Substring(IndexEnd + 1);

                                    Filter = new XMLSTest(shell, node, dbType);
                                    if (!Filter.TryParse(exp))
                                    {
                                        // A parse failure or failed test stops the whole build;
                                        // groups already copied stay in bufferSql.
                                        return XMLSReturn.Warn;
                                    }

                                    if (!Filter.Test(ref name))
                                    {
                                        return Filter.ThrowWarn();
                                    }

                                    // A filter that leaves the value null marks the group. break
                                    // leaves only the switch, so the remaining pieces of the group
                                    // are still rendered into its buffer.
                                    if (name == null)
                                    {
                                        isSetValue = true;
                                        break;
                                    }

                                    // GetDbValue turns the filtered value into its SQL literal
                                    // form for dbType.
                                    name = Filter.GetDbValue(name);
                                }
                                else
                                {
                                    // Unfiltered values are wrapped in quotes with inner quotes
                                    // doubled: O'Neil becomes 'O''Neil'. A null variable becomes
                                    // ''.
                                    name = "'" + Convert.ToString(shell.GetVarObject(Value.Value)).Replace("'", "''") + "'";
                                }

                                buffer.Append(name);

                                break;

                            case XMLSFormatType.Env:

                                switch (Value.Value)
                                {
                                    // Built-in environment values are appended as they are,
                                    // without quote doubling. continue moves to the next piece of
                                    // the same group.
                                    case "root":
                                        buffer.Append(shell.Environ.ROOT);
                                        continue;

                                    case "self":
                                        buffer.Append(shell.Environ.SELF);
                                        continue;

                                    case "path":
                                        buffer.Append(shell.Environ.PATH);
                                        continue;

                                    case "file":
                                        buffer.Append(shell.Environ.FILE);
                                        continue;
                                }

                                ClassInterior = new XMLSInterior(Value.Value);
                                if (ClassInterior.InstanceName != null)
                                {
                                    // XMLSInterior output has its quotes doubled but is not
                                    // wrapped in quotes, so the template supplies any surrounding
                                    // quotes.
                                    buffer.Append(ClassInterior.Parse(shell.GetVarObject(ClassInterior.InstanceName)).Replace("'", "''"));
                                }

                                break;

                            case XMLSFormatType.Variable:

                                // Reference
                                {
                                    // References are parsed and run on every call; Value.Instance
                                    // is not consulted or set here.
                                    refParse = new XMLSParse(shell.Script, shell.Environ, Value.Value);

                                    refNode = new XMLSNode(node);
                                    if (refParse.ParseRef(refNode))
                                    {
                                        rt = shell.Script.Process(shell, refNode);
                                        if (rt != XMLSReturn.None)
                                        {
                                            // A Warn result also reports the tag body through
                                            // shell.ThrowError before the result is returned.
                                            if (rt == XMLSReturn.Warn)
                                            {
                                                shell.ThrowError(Value.Value);
                                            }

                                            return rt;
                                        }
                                        // A non-null return value is appended with quotes doubled
                                        // and shell.Return is reset. A null one marks the group
                                        // instead, and shell.Return is left as it is.
                                        if (shell.Return.Value != null)
                                        {
                                            buffer.Append(Convert.ToString(shell.Return.Value).Replace("'", "''"));

                                            shell.Return = new XMLSVar();
                                        }
                                        else
                                        {
                                            isSetValue = true;
                                        }
                                    }
                                    else
                                    {
                                        return shell.ThrowError(node, XMLSError.System, Value.Value + " >> " + refParse.ErrorDescription);
                                    }
                                }

                                break;

                            case XMLSFormatType.Method:

                                // Method pieces mirror the reference handling, parsed with
                                // ParseMethod and escaped the same way.
                                funcParse = new XMLSParse(shell.Script, shell.Environ, Value.Value);

                                funcNode = new XMLSNode(node);
                                if (funcParse.ParseMethod(funcNode))
                                {
                                    rt = shell.Script.Process(shell, funcNode);
                                    if (rt != XMLSReturn.None)
                                    {
                                        if (rt == XMLSReturn.Warn)
                                        {
                                            shell.ThrowError(Value.Value);
                                        }

                                        return rt;
                                    }
                                    if (shell.Return.Value != null)
                                    {
                                        buffer.Append(Convert.ToString(shell.Return.Value).Replace("'", "''"));

                                        shell.Return = new XMLSVar();
                                    }
                                    else
                                    {
                                        isSetValue = true;
                                    }
                                }
                                else
                                {
                                    return shell.ThrowError(node, XMLSError.System, Value.Value + " >> " + funcParse.ErrorDescription);
                                }

                                break;
                        }
                    }

                    // 因次SQL方法依次為INSERT, UPDATE, WHERE，需要支援當路徑下沒有值跳過INSERT WHERE打包，依次可以達到以下要求
                    // 1: 直接使用INSERT 及 UPDATE，略過WHERE。
                    // 2: 直接使用INSERT 及 WHERE，使用WHERE。
                    // 3: 直接使用UPDATE 及 WHERE，使用WHERE。
                    if (FormatList.Count == 1)
                    {
                        // A single-group template is always copied, even if one of its values came
                        // out null.
                        bufferSql.Append(buffer);
                    }
                    else if (isSetValue == false)
                    {
                        // With several groups, a group is dropped when any of its values came out
                        // null, so optional clauses vanish when their values are absent.
                        bufferSql.Append(buffer);
                    }
                }
            }

            return XMLSReturn.None;
        }

        /// <summary>
        /// Writes the active group back into template form, wrapping each tag body in its prefix
        /// and EncodeTagChar. It also reports, in pos, where the index-th piece starts, counting
        /// from 1. Example: pieces Text "a", Var "x", Text "b" with index 2 give pos 1. An index of
        /// 0, or one past the piece count, leaves pos at 0. Group markers and other groups are not
        /// written.
        /// </summary>
        public void GetTextPosition(int index, out string text, out int pos)
        {
            // Converts the 1-based index into the 0-based position of the piece.
            index--;

            XMLSFormatValue Value;
            StringBuilder buffer = new StringBuilder();

            pos = 0;
            for (int i = 0; i < _ParseValues.Count; i++)
            {
                if (i == index)
                {
                    // Captured before the piece is appended, so pos is the offset in text where
                    // that piece begins.
                    pos = buffer.Length;
                }
                Value = _ParseValues[i];
                switch (Value.Type)
                {
                    case XMLSFormatType.Text:
                        // Text pieces are written back unescaped, so any character that an escape
                        // consumed appears bare.
                        buffer.Append(Value.Value);
                        continue;

                    case XMLSFormatType.Var:
                        // Var bodies were stored without decoding but are encoded here, so the
                        // written-back body can differ from the source.
                        buffer.Append("{*" + XMLSFormat.EncodeTagChar(Value.Value) + "}");
                        continue;

                    case XMLSFormatType.Env:
                        buffer.Append("{#" + XMLSFormat.EncodeTagChar(Value.Value) + "}");
                        continue;

                    case XMLSFormatType.Nop:
                        buffer.Append("{%" + XMLSFormat.EncodeTagChar(Value.Value) + "}");
                        continue;

                    case XMLSFormatType.Variable:
                        buffer.Append("{@" + XMLSFormat.EncodeTagChar(Value.Value) + "}");
                        continue;

                    case XMLSFormatType.Method:
                        buffer.Append("{$" + XMLSFormat.EncodeTagChar(Value.Value) + "}");
                        continue;

                    case XMLSFormatType.Shll:
                        buffer.Append("{!" + XMLSFormat.EncodeTagChar(Value.Value) + "}");
                        continue;

                    case XMLSFormatType.Warn:
                        buffer.Append("{?" + XMLSFormat.EncodeTagChar(Value.Value) + "}");
                        continue;
                }
            }

            text = buffer.ToString();

            return;
        }
    }
}
