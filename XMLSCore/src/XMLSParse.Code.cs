/*
 * Turns .xmls source into a tree of XMLSNode statements by moving a shared cursor, Index, over
 * Content up to End. Parse starts ParseBody at the top level. ParseBody skips comments and
 * processing instructions, hands elements to ParseElement (ReadElementName, then ParseElementRest)
 * and text to ParseText, and recurses for each open element until its end tag. Attribute values go
 * through ParseValue, which reads @ and $ references with a second XMLSParse and shifts its
 * positions into this text. A failure returns false after Fail records ErrorPos and a "line N: "
 * message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using WELVINIA;

namespace XMLSCore
{
    /// <summary>
    /// The reading of a whole .xmls file and of @/$ references. A file holds functions
    /// (&lt;function ref="main" value="a,b"&gt;, &lt;sub ref="f"&gt;, optionally inside one root element);
    /// a function body holds element statements &lt;tag.method attr="..."/&gt;, blocks with children and
    /// text statements "name = value;" or "$tag.method(..);" ending at a ';' before a line end.
    /// </summary>
    public partial class XMLSParse
    {
        /// <summary>
        /// Fills root with the file's functions and registers them in Environ.Method.
        /// </summary>
        public bool Parse(XMLSNode root)
        {
            // Parsing starts from the beginning of Content, whatever Index was left at.
            this.Index = 0;
            if (root.Children == null)
            {
                root.Children = new List<XMLSNode>();
            }
            if (!this.ParseBody(root, null, true))
            {
                root.Position = this.ErrorPos;
                return false;
            }
            // Every child of root is a function node with a Ref. At the top, ParseElementRest adds
            // only elements that carry a ref attribute, and it descends into a wrapper element
            // without adding the wrapper.
            for (int i = 0; i < root.Children.Count; i++)
            {
                XMLSNode node = root.Children[i];
                XMLSFunction func = new XMLSFunction();
                func.Node = node;
                if (node.Value != null)
                {
                    // Value holds the parameter names with spaces and tabs already removed, so
                    // value="a, b" gives Parameters {"a","b"}. Without a non-empty value
                    // attribute, Parameters is left unset.
                    func.Parameters = node.Value.Split(',');
                }
                // Any top-level tag other than "function", such as sub, makes the function a sub.
                func.Sub = node.Name != "function";
                if (this.Environ.Method.ContainsKey(node.Ref))
                {
                    // The duplicate is reported at position 0, which is where the function node
                    // itself is placed.
                    this.ErrorPos = 0;
                    this.ErrorDescription = "function '" + node.Ref + "' is defined twice";
                    return false;
                }
                this.Environ.Method.Add(node.Ref, func);
            }
            return true;
        }

        /// <summary>
        /// Parses the whole given text as a reference after any leading white space; ParseValue
        /// calls it on a parser over the text after '@'.
        /// </summary>
        public bool ParseRef(XMLSNode node)
        {
            return this.ParseWhole(node, true);
        }

        /// <summary>
        /// The '$' counterpart of ParseRef: the whole text must be a tag.method call.
        /// </summary>
        public bool ParseMethod(XMLSNode node)
        {
            return this.ParseWhole(node, false);
        }

        /// <summary>
        /// Reads "x" (a variable), "x.m(..)" (a method of the variable x, bound when it runs) or
        /// "f(..)" (a call of the function f) from Index; with whole the text must end there,
        /// otherwise Index stops at the following ',', ')' or ';'.
        /// </summary>
        public bool ParseRef(XMLSNode node, bool whole)
        {
            // Position is relative to this parser's Content; ParseValue shifts it afterwards when
            // this parser reads a single attribute value.
            node.Position = this.Index;
            string name = this.ReadName();
            if (name.Length == 0)
            {
                return this.Fail("name expected after @");
            }
            // In "x.m", Ref is the variable and Value the method name. The method is not checked
            // against any tag here, and TagCode 0 marks the variable method, as in
            // ParseElementRest.
            if (this.Index < this.End && this.Content[this.Index] == '.')
            {
                this.Index++;
                node.NodeType = XMLSNodeType.VariableRef;
                node.TagCode = 0;
                node.Ref = name;
                node.Value = this.ReadName();
                if (!this.ParseArguments(node))
                {
                    return false;
                }
            }
            else if (this.Index < this.End && this.Content[this.Index] == '(')
            {
                // A name followed directly by '(' is a call: TagCode is the "call" tag's code and
                // Ref is the called name.
                node.NodeType = XMLSNodeType.VariableRef;
                node.TagCode = this.Script.GetTagCode("call");
                node.MethodCode = 0;
                node.Ref = name;
                if (!this.ParseArguments(node))
                {
                    return false;
                }
            }
            else
            {
                // A bare name is a variable read, with the name kept in Value under the "var" tag
                // code.
                node.NodeType = XMLSNodeType.Variable;
                node.TagCode = this.Script.GetTagCode("var");
                node.MethodCode = 0;
                node.Value = name;
            }
            return this.EndWhole(whole);
        }

        /// <summary>
        /// Reads "tag.method(..)" or "tag(..)" from Index, with the codes of the script class.
        /// </summary>
        public bool ParseMethod(XMLSNode node, bool whole)
        {
            // Unlike ParseRef, the tag must be known to the script class, and a method, if given,
            // must be one of the tag's methods. Both checks run in SetCodes before any argument is
            // read.
            node.Position = this.Index;
            string tag = this.ReadName();
            string method = string.Empty;
            if (this.Index < this.End && this.Content[this.Index] == '.')
            {
                this.Index++;
                method = this.ReadName();
            }
            node.NodeType = XMLSNodeType.VariableMethod;
            if (!this.SetCodes(node, tag, method))
            {
                return false;
            }
            if (!this.ParseArguments(node))
            {
                return false;
            }
            return this.EndWhole(whole);
        }

        /// <summary>
        /// Builds the node of one attribute value: @ref, $tag.method(..), !xml, #format, %expression,
        /// ^format, ~rules, \escaped literal or a literal.
        /// </summary>
        public bool ParseValue(XMLSNode parent, string text, int position, out XMLSNode node)
        {
            node = new XMLSNode(parent);
            node.Position = position;
            if (text.StartsWith("@") || text.StartsWith("$"))
            {
                // The child parser sees the value without its first character, so its positions
                // start at 0 there. Its error position is mapped back by adding position + 1: for
                // a value at 40 whose inner error is at 3, ErrorPos becomes 44.
                XMLSParse parse = new XMLSParse(this.Script, this.Environ, text.Substring(1));
                bool done = text[0] == '@' ? parse.ParseRef(node) : parse.ParseMethod(node);
                if (!done)
                {
                    this.ErrorPos = position + 1 + Math.Max(parse.ErrorPos, 0);
                    // The message joins this text's line prefix, the value, and the inner message,
                    // which carries its own line prefix counted within the value.
                    this.ErrorDescription = this.GetLine(this.ErrorPos) + text + " >> " + parse.ErrorDescription;
                    return false;
                }
                // On success the reference node and its attribute values are shifted by the same
                // amount, so their positions point into this text.
                XMLSParse.MovePosition(node, position + 1);
                return true;
            }
            // 270 is the return tag code of every remaining kind of value, unless a prefix below
            // sets its own.
            node.ReturnTagCode = 270;
            // An empty value is checked first because the switch reads text[0].
            if (text.Length == 0)
            {
                node.NodeType = XMLSNodeType.Value;
                node.Value = text;
                return true;
            }
            switch (text[0])
            {
                case '!':
                    node.NodeType = XMLSNodeType.Xml;
                    break;
                case '#':
                    node.NodeType = XMLSNodeType.VariableFormat;
                    node.ReturnTagCode = 360;
                    break;
                case '%':
                    node.NodeType = XMLSNodeType.FormatComputer;
                    node.ReturnTagCode = 280;
                    break;
                case '^':
                    node.NodeType = XMLSNodeType.Format;
                    break;
                case '~':
                    node.NodeType = XMLSNodeType.Test;
                    node.ReturnTagCode = 410;
                    break;
                // A leading backslash is only dropped, so "\@x" becomes the literal "@x" instead
                // of a reference.
                case '\\':
                    node.NodeType = XMLSNodeType.Value;
                    break;
                // Text without a known prefix is kept whole.
                default:
                    node.NodeType = XMLSNodeType.Value;
                    node.Value = text;
                    return true;
            }
            // The prefix character is dropped for every prefixed kind, so "%a+b" keeps "a+b" for
            // the expression.
            node.Value = text.Substring(1);
            return true;
        }

        /// <summary>
        /// Adds offset to node.Position and, recursively, to each node in its Attribute list;
        /// Children are not visited.
        /// </summary>
        private static void MovePosition(XMLSNode node, int offset)
        {
            node.Position += offset;
            if (node.Attribute != null)
            {
                for (int i = 0; i < node.Attribute.Count; i++)
                {
                    XMLSParse.MovePosition(node.Attribute[i], offset);
                }
            }
        }

        private bool ParseWhole(XMLSNode node, bool isRef)
        {
            this.SkipSpace();
            return isRef ? this.ParseRef(node, true) : this.ParseMethod(node, true);
        }

        private bool EndWhole(bool whole)
        {
            if (!whole)
            {
                return true;
            }
            this.SkipSpace();
            if (this.Index < this.End)
            {
                return this.Fail("unexpected '" + this.Content[this.Index] + "'");
            }
            return true;
        }

        /// <summary>
        /// A missing '(' means no arguments and is not an error, so "x.m" and "x.m()" parse alike.
        /// Otherwise ParseParameter reads the list and must leave Index on the closing ')'.
        /// </summary>
        private bool ParseArguments(XMLSNode node)
        {
            if (this.Index >= this.End || this.Content[this.Index] != '(')
            {
                return true;
            }
            this.Index++;
            if (this.Index < this.End && this.Content[this.Index] == ')')
            {
                this.Index++;
                return true;
            }
            if (!this.ParseParameter(node))
            {
                // A generic message is recorded only when ParseParameter left no description, so a
                // more specific one is kept.
                if (this.ErrorDescription == null)
                {
                    this.Fail("bad argument");
                }
                return false;
            }
            if (this.Index >= this.End || this.Content[this.Index] != ')')
            {
                return this.Fail("')' expected");
            }
            this.Index++;
            return true;
        }

        /// <summary>
        /// GetMethodCode gives the method code at [0] and the return tag code at [1], or null. A
        /// bare tag with no entry for the empty method still passes, with MethodCode 0 and
        /// ReturnTagCode -1. Errors are reported at the current Index, which ParseElementRest moves
        /// to the tag name beforehand.
        /// </summary>
        private bool SetCodes(XMLSNode node, string tag, string method)
        {
            node.TagCode = this.Script.GetTagCode(tag);
            node.Method = method;
            if (node.TagCode < 0)
            {
                return this.Fail("unknown tag '" + tag + "'");
            }
            int[] codes = this.Script.GetMethodCode(node.TagCode, method);
            if (codes != null)
            {
                node.MethodCode = codes[0];
                node.ReturnTagCode = codes[1];
            }
            else if (method.Length == 0)
            {
                node.MethodCode = 0;
                node.ReturnTagCode = -1;
            }
            else
            {
                return this.Fail("unknown method '" + tag + "." + method + "'");
            }
            return true;
        }

        /// <summary>
        /// Stops at '.', a parenthesis, ',', ';', ']' or white space, and returns an empty string
        /// when one of these is at Index. Other characters are not checked, so "a+b" is read as one
        /// name.
        /// </summary>
        private string ReadName()
        {
            int start = this.Index;
            while (this.Index < this.End)
            {
                char c = this.Content[this.Index];
                if (c == '.' || c == '(' || c == ')' || c == ',' || c == ';' || c == ']' || char.IsWhiteSpace(c))
                {
                    break;
                }
                this.Index++;
            }
            return this.Content.Substring(start, this.Index - start);
        }

        private void SkipSpace()
        {
            while (this.Index < this.End && char.IsWhiteSpace(this.Content[this.Index]))
            {
                this.Index++;
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison of text with Content at Index.
        /// </summary>
        private bool StartsWith(string text)
        {
            return string.CompareOrdinal(this.Content, this.Index, text, 0, text.Length) == 0;
        }

        /// <summary>
        /// Returns false, so callers can write return this.Fail(...). ErrorPos is the current
        /// Index, so a caller moves Index first when the error belongs elsewhere.
        /// </summary>
        private bool Fail(string message)
        {
            this.ErrorPos = this.Index;
            this.ErrorDescription = this.GetLine(this.Index) + message;
            return false;
        }

        private string GetLine(int pos)
        {
            int line = 1;
            for (int i = 0; i < pos && i < this.Content.Length; i++)
            {
                if (this.Content[i] == '\n')
                {
                    line++;
                }
            }
            return "line " + line + ": ";
        }

        /// <summary>
        /// '-' and ':' count as name characters, so "a-b" and "p:x" are single names in element,
        /// attribute and assignment names.
        /// </summary>
        private static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == ':';
        }

        /// <summary>
        /// Reads children of parent up to its end tag (closeName), or to the end of the text.
        /// </summary>
        private bool ParseBody(XMLSNode parent, string closeName, bool top)
        {
            // Each pass consumes one item or returns. Reaching the end of the text succeeds only
            // when no end tag is awaited, and the element's own end tag returns true.
            while (true)
            {
                this.SkipSpace();
                if (this.Index >= this.End)
                {
                    if (closeName != null)
                    {
                        return this.Fail("</" + closeName + "> expected");
                    }
                    return true;
                }
                if (this.StartsWith("<!--"))
                {
                    int end = this.Content.IndexOf("-->", this.Index + 4, StringComparison.Ordinal);
                    if (end < 0)
                    {
                        return this.Fail("--> expected");
                    }
                    this.Index = end + 3;
                }
                else if (this.StartsWith("<?"))
                {
                    int end = this.Content.IndexOf("?>", this.Index + 2, StringComparison.Ordinal);
                    if (end < 0)
                    {
                        return this.Fail("?> expected");
                    }
                    this.Index = end + 2;
                }
                else if (this.StartsWith("<![CDATA["))
                {
                    int end = this.Content.IndexOf("]]>", this.Index + 9, StringComparison.Ordinal);
                    if (end < 0)
                    {
                        return this.Fail("]]> expected");
                    }
                    if (top || parent.NodeType == XMLSNodeType.Function)
                    {
                        return this.Fail("text outside a statement");
                    }
                    // CDATA becomes the raw Value of the enclosing statement; a later CDATA or
                    // body text in the same element replaces it.
                    parent.Value = this.Content.Substring(this.Index + 9, end - this.Index - 9);
                    this.Index = end + 3;
                }
                else if (this.StartsWith("</"))
                {
                    this.Index += 2;
                    string name, method;
                    int tagCode;
                    if (!this.ReadElementName(top, out name, out method, out tagCode))
                    {
                        return false;
                    }
                    // Only the tag part of an end tag is compared; the method part is read only to
                    // skip it, so </while> closes a <while.<> element.
                    if (closeName == null || name != closeName)
                    {
                        return this.Fail("unexpected </" + name + ">");
                    }
                    int nameEnd = this.Index;
                    this.SkipSpace();
                    if ((this.Index >= this.End || this.Content[this.Index] != '>') && this.Content[nameEnd - 1] == '>')
                    {
                        // </while.<> : the last '>' of the operator closes the tag
                        this.Index = nameEnd - 1;
                    }
                    // White space may stand between the end tag's name and its '>'.
                    if (this.Index >= this.End || this.Content[this.Index] != '>')
                    {
                        return this.Fail("> expected");
                    }
                    this.Index++;
                    return true;
                }
                else if (this.Content[this.Index] == '<')
                {
                    if (!this.ParseElement(parent, top))
                    {
                        return false;
                    }
                }
                else if (top)
                {
                    // Only elements, comments and processing instructions may appear between
                    // functions.
                    return this.Fail("text outside a function");
                }
                else if (!this.ParseText(parent))
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A text statement ("name = value;", "$tag.method(..);", "@f(..);"), or else the body
        /// text of a statement, kept as its Value.
        /// </summary>
        private bool ParseText(XMLSNode parent)
        {
            // start is kept so that a non-assignment can be reread as body text and errors can
            // point at the statement.
            int start = this.Index;
            string name = null;
            char first = this.Content[this.Index];
            // Unless the text begins with '$' or '@', it counts as a statement only in the form
            // "name =": a run of name characters, optional spaces or tabs, then '=' not followed
            // by another '=', so "a == b" is not an assignment.
            if (first != '$' && first != '@')
            {
                while (this.Index < this.End && XMLSParse.IsNameChar(this.Content[this.Index]))
                {
                    this.Index++;
                }
                int nameEnd = this.Index;
                while (this.Index < this.End && (this.Content[this.Index] == ' ' || this.Content[this.Index] == '\t'))
                {
                    this.Index++;
                }
                if (nameEnd == start || this.Index >= this.End || this.Content[this.Index] != '='
                    || (this.Index + 1 < this.End && this.Content[this.Index + 1] == '='))
                {
                    // Not an assignment: inside a function body this is an error. Inside any other
                    // statement, the text up to the next '<' (or End), trimmed, becomes that
                    // statement's Value and replaces any earlier one.
                    this.Index = start;
                    if (parent.NodeType == XMLSNodeType.Function)
                    {
                        return this.Fail("statement expected");
                    }
                    int textEnd = this.Content.IndexOf('<', start);
                    if (textEnd < 0 || textEnd > this.End)
                    {
                        textEnd = this.End;
                    }
                    parent.Value = this.Content.Substring(start, textEnd - start).Trim();
                    this.Index = textEnd;
                    return true;
                }
                name = this.Content.Substring(start, nameEnd - start);
                // Index passes the '=' and the spaces or tabs after it, so the value starts at its
                // first non-blank character on that line.
                this.Index++;
                while (this.Index < this.End && (this.Content[this.Index] == ' ' || this.Content[this.Index] == '\t'))
                {
                    this.Index++;
                }
            }
            // The statement ends at the first ';' that a line end, a '<' or the end of the text follows.
            int semi = this.Index;
            // In "s = a;b;" at a line end, the first ';' is followed by 'b' and skipped, so the
            // statement ends at the second. A ';' inside a value is allowed as long as it is not
            // the last thing on its line.
            while (true)
            {
                semi = this.Content.IndexOf(';', semi);
                if (semi < 0 || semi >= this.End)
                {
                    // Index goes back to the statement start so the error points there.
                    this.Index = start;
                    return this.Fail("';' expected at the end of the statement");
                }
                int next = semi + 1;
                while (next < this.End && (this.Content[next] == ' ' || this.Content[next] == '\t'))
                {
                    next++;
                }
                if (next >= this.End || this.Content[next] == '\r' || this.Content[next] == '\n' || this.Content[next] == '<')
                {
                    break;
                }
                semi++;
            }
            XMLSNode node = new XMLSNode(parent);
            node.Position = start;
            node.Name = name;
            // XMLSMethod is a placeholder type: if ParseAssignment leaves it unchanged, the
            // statement is taken to have no value.
            node.NodeType = XMLSNodeType.XMLSMethod;
            int end = this.End;
            // End is narrowed to just past the ';' so that ParseAssignment cannot read into the
            // next statement. It is restored below on success and failure alike, because every
            // other method bounds its scans by End.
            this.End = semi + 1;
            bool done = this.ParseAssignment(node);
            if (done && node.NodeType == XMLSNodeType.XMLSMethod)
            {
                done = this.Fail("value expected");
            }
            // Only white space may remain before the ';' itself.
            if (done && this.Index < semi)
            {
                this.SkipSpace();
                if (this.Index < semi)
                {
                    done = this.Fail("unexpected '" + this.Content[this.Index] + "'");
                }
            }
            this.End = end;
            if (!done)
            {
                if (this.ErrorDescription == null)
                {
                    this.Fail("bad statement");
                }
                return false;
            }
            // Parsing resumes after the ';', whatever ParseAssignment left in Index.
            this.Index = semi + 1;
            if (parent.Children == null)
            {
                parent.Children = new List<XMLSNode>();
            }
            parent.Children.Add(node);
            return true;
        }

        /// <summary>
        /// An element: a function (at the top, with a ref attribute), a root element around the
        /// functions, or a statement &lt;tag.method attr="..."&gt; with its children.
        /// </summary>
        private bool ParseElement(XMLSNode parent, bool top)
        {
            // start keeps the '<' position for the node and for errors that point back at the
            // element.
            int start = this.Index;
            this.Index++;
            string tag, method;
            int tagCode;
            if (!this.ReadElementName(top, out tag, out method, out tagCode))
            {
                return false;
            }
            return this.ParseElementRest(parent, top, start, tag, method, tagCode);
        }

        /// <summary>
        /// Reads "tag" or "tag.method" from Index; a method may be an operator such as ==, &lt;&gt;,
        /// &lt;= or &gt;=, and a '&gt;' closing the element can follow it with no space, so of a run
        /// of operator characters the longest one the tag knows is taken.
        /// </summary>
        private bool ReadElementName(bool top, out string tag, out string method, out int tagCode)
        {
            int nameStart = this.Index;
            while (this.Index < this.End && XMLSParse.IsNameChar(this.Content[this.Index]))
            {
                this.Index++;
            }
            tag = this.Content.Substring(nameStart, this.Index - nameStart);
            method = string.Empty;
            tagCode = -1;
            if (tag.Length == 0)
            {
                return this.Fail("element name expected");
            }
            // At the top, tags are not looked up, so tagCode stays -1 and function names need not
            // be known tags.
            tagCode = top ? -1 : this.Script.GetTagCode(tag);
            if (this.Index < this.End && this.Content[this.Index] == '.')
            {
                this.Index++;
                int methodStart = this.Index;
                if (this.Index < this.End && XMLSParse.IsNameChar(this.Content[this.Index]))
                {
                    while (this.Index < this.End && XMLSParse.IsNameChar(this.Content[this.Index]))
                    {
                        this.Index++;
                    }
                    method = this.Content.Substring(methodStart, this.Index - methodStart);
                }
                else
                {
                    // A method that does not start with a name character is read as a run of '=',
                    // '<', '>' and '!' characters.
                    while (this.Index < this.End && "=<>!".IndexOf(this.Content[this.Index]) >= 0)
                    {
                        this.Index++;
                    }
                    method = this.Content.Substring(methodStart, this.Index - methodStart);
                    // Trailing '>' characters are handed back one at a time while the tag does not
                    // know the method. For "<if.>=>" the run ">=>" shrinks to ">=" when the tag
                    // knows ">=", and the last '>' then closes the element; with tagCode -1 every
                    // trailing '>' is handed back.
                    while (method.Length > 0 && method.EndsWith(">") && (tagCode < 0 || this.Script.GetMethodCode(tagCode, method) == null))
                    {
                        method = method.Substring(0, method.Length - 1);
                        this.Index--;
                    }
                }
            }
            return true;
        }

        private bool ParseElementRest(XMLSNode parent, bool top, int start, string tag, string method, int tagCode)
        {
            // attributes
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            List<int> positions = new List<int>();
            bool close;
            // Reads name="value" pairs until '>' or '/>'; close records whether the element has no
            // body.
            while (true)
            {
                this.SkipSpace();
                if (this.Index >= this.End)
                {
                    return this.Fail("> expected");
                }
                if (this.StartsWith("/>"))
                {
                    this.Index += 2;
                    close = true;
                    break;
                }
                if (this.Content[this.Index] == '>')
                {
                    this.Index++;
                    close = false;
                    break;
                }
                int nameStart = this.Index;
                while (this.Index < this.End && XMLSParse.IsNameChar(this.Content[this.Index]))
                {
                    this.Index++;
                }
                string name = this.Content.Substring(nameStart, this.Index - nameStart);
                this.SkipSpace();
                if (name.Length == 0 || this.Index >= this.End || this.Content[this.Index] != '=')
                {
                    return this.Fail("attribute expected");
                }
                this.Index++;
                this.SkipSpace();
                if (this.Index >= this.End || (this.Content[this.Index] != '"' && this.Content[this.Index] != '\''))
                {
                    return this.Fail("quoted value expected");
                }
                char quote = this.Content[this.Index];
                // The value runs to the next matching quote, so the other quote character may
                // appear inside it. Entities are decoded afterwards, so &quot; yields '"' inside a
                // double-quoted value.
                int valueEnd = this.Content.IndexOf(quote, this.Index + 1);
                if (valueEnd < 0 || valueEnd >= this.End)
                {
                    return this.Fail("closing " + quote + " expected");
                }
                if (names.Contains(name))
                {
                    return this.Fail("attribute '" + name + "' given twice");
                }
                names.Add(name);
                // positions keeps the offset of each value's first character in Content, so errors
                // found inside a value point into the source.
                positions.Add(this.Index + 1);
                values.Add(HttpUtility.HtmlDecode(this.Content.Substring(this.Index + 1, valueEnd - this.Index - 1)));
                this.Index = valueEnd + 1;
            }

            XMLSNode node = new XMLSNode(parent);
            node.Position = start;
            if (top)
            {
                // At the top, ref alone decides between a function and a wrapper, and no other
                // attribute is examined beyond value.
                int refIndex = names.IndexOf("ref");
                if (refIndex < 0)
                {
                    // a root element around the functions
                    if (close)
                    {
                        return true;
                    }
                    // The wrapper is not added. Its functions go straight into parent, and its end
                    // tag finishes this body.
                    return this.ParseBody(parent, tag, true);
                }
                // A function keeps Position 0, so that an error excerpt shows the statement
                // that failed rather than the function's start.
                node.Position = 0;
                node.NodeType = XMLSNodeType.Function;
                node.Name = tag;
                node.Ref = values[refIndex];
                node.TagCode = FunctionCode.Code;
                node.MethodCode = MethodCode.None;
                int valueIndex = names.IndexOf("value");
                if (valueIndex >= 0)
                {
                    // Spaces and tabs are removed from the parameter list, and an empty list
                    // leaves Value unset.
                    string parameters = values[valueIndex].Replace(" ", string.Empty).Replace("\t", string.Empty);
                    if (parameters.Length > 0)
                    {
                        node.Value = parameters;
                    }
                }
                // parent here is the root passed to Parse, which created its Children.
                parent.Children.Add(node);
                node.Children = new List<XMLSNode>();
                if (close)
                {
                    return true;
                }
                // The function body is parsed with top false, so its elements are looked up as
                // tags.
                return this.ParseBody(node, tag, false);
            }

            string[] parameterNames = null;
            // An unknown tag with a method, such as <x.m ...>, is taken as the method m of the
            // variable x.
            if (tagCode < 0)
            {
                // a method of a variable, bound when it runs
                if (method.Length == 0)
                {
                    // Index moves to the tag name so the error points there.
                    this.Index = start + 1;
                    return this.Fail("unknown tag '" + tag + "'");
                }
                node.NodeType = XMLSNodeType.VariableRef;
                node.TagCode = 0;
                node.Ref = tag;
                node.Value = method;
            }
            else
            {
                int after = this.Index;
                // Index moves to the tag name so that SetCodes reports errors there, then returns
                // to just after the tag's '>' or '/>'.
                this.Index = start + 1;
                if (!this.SetCodes(node, tag, method))
                {
                    return false;
                }
                this.Index = after;
                // The ordered parameter names of the method, or null when the tag gives no list.
                parameterNames = this.Script.GetParameters(node.TagCode, node.MethodCode);
                // elseif and else are marked XMLSElement; other statements keep the node's own
                // default type.
                if (tagCode == this.Script.GetTagCode("elseif") || tagCode == this.Script.GetTagCode("else"))
                {
                    node.NodeType = XMLSNodeType.XMLSElement;
                }
            }

            List<XMLSNode> attribute = new List<XMLSNode>();
            // "?" in a parameter list takes the rest of the arguments, in document order
            int rest = parameterNames == null ? -1 : Array.IndexOf(parameterNames, "?");
            for (int i = 0; i < names.Count; i++)
            {
                // Each attribute's slot is its index in parameterNames. Attributes missing from
                // the list are handled in turn: ref and name fill node fields, value fills
                // node.Value, and the rest go to the "?" slots, cause an error or take the next
                // free slot.
                int index = parameterNames == null ? -1 : Array.IndexOf(parameterNames, names[i]);
                if (index < 0)
                {
                    if (names[i] == "ref")
                    {
                        node.Ref = values[i];
                        continue;
                    }
                    if (names[i] == "name")
                    {
                        node.Name = values[i];
                        continue;
                    }
                    // a method with no parameter list yet (a plug-in loaded when it runs) takes value by position
                    if (names[i] == "value" && tagCode >= 0 && (parameterNames != null || method.Length == 0))
                    {
                        node.Value = values[i];
                        continue;
                    }
                    // With parameters a,? and attributes b, c, a in that order, b takes slot
                    // max(1,0)=1, c takes max(1,2)=2, and a takes slot 0, giving [a, b, c].
                    if (rest >= 0)
                    {
                        index = Math.Max(rest, attribute.Count);
                    }
                    else if (parameterNames != null)
                    {
                        // Index moves to the value so the error points into it.
                        this.Index = positions[i];
                        return this.Fail("unknown attribute '" + names[i] + "' of " + tag + (method.Length > 0 ? "." + method : string.Empty));
                    }
                    else
                    {
                        // Without a parameter list, remaining attributes fill slots in document
                        // order.
                        index = attribute.Count;
                    }
                }
                XMLSNode value;
                if (!this.ParseValue(node, values[i], positions[i], out value))
                {
                    return false;
                }
                // The list is padded with nulls up to the slot, because named parameters may
                // arrive out of order.
                while (attribute.Count <= index)
                {
                    attribute.Add(null);
                }
                attribute[index] = value;
                // For known tags the raw text of whatever fills slot 0 is also stored in
                // node.Value; between this and a value attribute, the later one in the element
                // wins.
                if (index == 0 && tagCode >= 0)
                {
                    node.Value = values[i];
                }
            }
            for (int i = 0; i < attribute.Count; i++)
            {
                // Trailing parameters may be left out, but a gap may not: with parameters a,b and
                // only b given, slot 0 stays null and a is reported missing.
                if (attribute[i] == null)
                {
                    this.Index = start;
                    return this.Fail("attribute '" + parameterNames[i] + "' missing before the ones given");
                }
            }
            // Attribute stays unset when no value was placed.
            if (attribute.Count > 0)
            {
                node.Attribute = attribute;
            }
            if (parent.Children == null)
            {
                parent.Children = new List<XMLSNode>();
            }
            parent.Children.Add(node);
            if (close)
            {
                return true;
            }
            // The statement's children are read up to its end tag, which must repeat the tag name.
            return this.ParseBody(node, tag, false);
        }
    }
}
