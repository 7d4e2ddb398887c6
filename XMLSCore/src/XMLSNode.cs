/*
 * Represents one node of a parsed script tree, with its kind, tag and method codes, optional
 * result name, raw text, attribute nodes, children and a parent link. Attribute values are
 * evaluated only when asked for: each TryGetAttribute overload takes the attribute node at an
 * index and acts by its NodeType. It returns a literal, reads a shell variable, expands a text
 * format, computes a math expression, runs embedded XML or a nested method or ref through the
 * script, or parses a test. Parsed nodes and built formatters are kept in Environ.TempNode and
 * node.Instance for reuse, typed overloads convert the object result, and SetReturnValue routes a
 * result to shell.Return or a named variable.
 */
using System;
using WELVINIA;
using System.Text;
using System.Collections.Generic;

namespace XMLSCore {
    public class XMLSNode {
        /// <summary>
        /// New nodes start as Method; the parser or caller sets other kinds.
        /// </summary>
        public XMLSNodeType NodeType = XMLSNodeType.Method;
        /// <summary>
        /// When set, SetReturnValue stores the result in the shell variable of this name instead of
        /// shell.Return.
        /// </summary>
        public string Name;
        /// <summary>
        /// Variable name read by TryGetRef; also printed by the shell's error messages when no
        /// parameter names are known.
        /// </summary>
        public string Ref;
        /// <summary>
        /// Together with MethodCode, passed to Script.GetParameters to get parameter names for
        /// error text; Xml attribute nodes are retagged on first evaluation.
        /// </summary>
        public int TagCode;
        /// <summary>
        /// Type code stamped onto the XMLSVar built by SetReturnValue(object).
        /// </summary>
        public int ReturnTagCode;
        public int MethodCode;
        public string Method;
        public int Position;
        /// <summary>
        /// Raw text whose meaning depends on NodeType: literal, variable name, format source, XML
        /// text or test expression; GetNodePath also returns it.
        /// </summary>
        public string Value;
        /// <summary>
        /// Per-node cache of a built object: an XMLSTextFormat for the format kinds or an XML root
        /// element for the Xml kind.
        /// </summary>
        public object Instance;
        /// <summary>
        /// May be null; ContainsAttribute, GetAttributeCount and GetAttributeDescription treat null
        /// as an empty list.
        /// </summary>
        public List<XMLSNode> Attribute;
        public List<XMLSNode> Children;
        public XMLSNode Parent;
        public XMLSNode() {
        }
        /// <summary>
        /// Inherits the parent's Position and links back to it, but does not add itself to the
        /// parent's Children.
        /// </summary>
        public XMLSNode(XMLSNode parent) {
            this.Position = parent.Position;
            this.Parent = parent;
        }
        /// <summary>
        /// Indexes at or past the count give null instead of throwing.
        /// </summary>
        public XMLSNode GetAttribute(int index) {
            if (index < Attribute.Count) {
                return Attribute[index];
            } else {
                return null;
            }
        }
        /// <summary>
        /// True only when index is below the count, so index 2 with two attributes gives false.
        /// </summary>
        public bool ContainsAttribute(int index) {
            if (Attribute == null) {
                return false;
            }
            if (index < Attribute.Count) {
                return true;
            } else {
                return false;
            }
        }
        public int GetAttributeCount() {
            if (Attribute == null) {
                return 0;
            }
            return Attribute.Count;
        }
        /// <summary>
        /// Fails with a NotFound report naming "ref" when no Ref is set, or naming the Ref when the
        /// shell has no such variable; value stays null then.
        /// </summary>
        public bool TryGetRef(XMLSShell shell, out object value) {
            value = null;
            if (Ref == null) {
                shell.ThrowError(this, XMLSError.NotFound, "ref");
                return false;
            }
            XMLSVar v;
            if (!shell.TryGetVar(Ref, out v)) {
                shell.ThrowError(this, XMLSError.NotFound, Ref);
                return false;
            }
            value = v.Value;
            return true;
        }
        /// <summary>
        /// Delegates to the object overload and turns the result into text with Convert.ToString,
        /// so a null result becomes an empty string.
        /// </summary>
        public bool TryParseValue(XMLSShell shell, string text, out string value) {
            object v;
            if (TryParseValue(shell, text, out v)) {
                value = Convert.ToString(v);
                return true;
            } else {
                value = null;
                return false;
            }
        }
        public bool TryParseValue(XMLSShell shell, string text, out object value) {
            if (text.StartsWith("@")) {
                XMLSNode node;
                XMLSParse parse;
                // The cache key keeps the prefix, so "@a" and "$a" are separate entries.
                if (!shell.Environ.TempNode.TryGetValue(text, out node)) {
                    parse = new XMLSParse(shell.Script, shell.Environ, text.Substring(1));
                    // The temporary node becomes a child of this node so it inherits Position and
                    // Parent.
                    node = new XMLSNode(this);
                    if (!parse.ParseRef(node)) {
                        shell.ThrowError(this, XMLSError.Parse, text + " >> " + parse.ErrorDescription);
                        value = null;
                        return false;
                    }
                    // Stored only after a successful parse, so a text that fails to parse is
                    // parsed and reported again on every call.
                    shell.Environ.TempNode[text] = node;
                }
                XMLSReturn r = shell.Script.Process(shell, node);
                // A Null result counts as failure and the whole text, prefix included, is
                // reported.
                if (r == XMLSReturn.Null) {
                    shell.ThrowError(text);
                    value = null;
                    return false;
                }
                value = shell.Return.Value;
            } else if (text.StartsWith("$")) {
                XMLSNode node;
                XMLSParse parse;
                if (!shell.Environ.TempNode.TryGetValue(text, out node)) {
                    parse = new XMLSParse(shell.Script, shell.Environ, text.Substring(1));
                    node = new XMLSNode(this);
                    if (!parse.ParseMethod(node)) {
                        shell.ThrowError(this, XMLSError.Parse, text + " >> " + parse.ErrorDescription);
                        value = null;
                        return false;
                    }
                    shell.Environ.TempNode[text] = node;
                }
                XMLSReturn r = shell.Script.Process(shell, node);
                if (r == XMLSReturn.Null) {
                    shell.ThrowError(text);
                    value = null;
                    return false;
                }
                value = shell.Return.Value;
            } else if (text.StartsWith("\\")) {
                value = text.Substring(1);
            } else {
                value = text;
            }
            return true;
        }
        public string GetAttributeDescription(int index) {
            if (Attribute != null && index < Attribute.Count) {
                XMLSNode node = Attribute[index];
                switch (node.NodeType) {
                    case XMLSNodeType.Value: return node.Value;
                    case XMLSNodeType.Variable: return "@" + node.Value;
                    case XMLSNodeType.Format: return "^" + node.Value;
                    case XMLSNodeType.VariableFormat: return "#" + node.Value;
                    case XMLSNodeType.FormatComputer: return "%" + node.Value;
                    case XMLSNodeType.Xml: return "!" + node.Value;
                    case XMLSNodeType.VariableMethod: return "$";
                    case XMLSNodeType.VariableRef: return "@";
                }
            }
            return "";

        }
        /// <summary>
        /// Central evaluator the typed overloads build on; each case returns true with a value or
        /// false after a report.
        /// </summary>
        public bool TryGetAttribute(XMLSShell shell, int index, out object value) {
            value = null;
            if (Attribute == null) {
                shell.ThrowError(this, XMLSError.NotFound, index);
                return false;
            }
            if (index < Attribute.Count) {
                XMLSNode node = Attribute[index];
                switch (node.NodeType) {
                    // Literal text is returned as is.
                    case XMLSNodeType.Value:
                        value = node.Value;
                        return true;
                    case XMLSNodeType.Variable:
                        // Value holds the variable name; the stored XMLSVar's Value is returned,
                        // not its type.
                        XMLSVar tmpVar;
                        if (!shell.TryGetVar(node.Value, out tmpVar)) {
                            shell.ThrowError(this, XMLSError.NotFound, node.Value);
                            return false;
                        }
                        value = tmpVar.Value;
                        return true;
                    // The formatter is built once and cached in Instance, then expanded against
                    // this owning node; a non-Normal result fails without another report here.
                    case XMLSNodeType.Format:
                        XMLSTextFormat format;
                        if (node.Instance != null) {
                            format = (XMLSTextFormat)node.Instance;
                        } else {
                            format = new XMLSTextFormat(node.Value);
                            node.Instance = format;
                        }
                        StringBuilder builderFormat = new StringBuilder();
                        XMLSReturn formatResult = format.Parse(shell, this, builderFormat);
                        if (formatResult != XMLSReturn.Normal) {
                            return false;
                        }
                        value = builderFormat.ToString();
                        return true;
                    // Returns the formatter itself without expanding it, leaving expansion to the
                    // caller.
                    case XMLSNodeType.VariableFormat:
                        XMLSTextFormat formatx;
                        if (node.Instance != null) {
                            formatx = (XMLSTextFormat)node.Instance;
                        } else {
                            formatx = new XMLSTextFormat(node.Value);
                            node.Instance = formatx;
                        }
                        value = formatx;
                        return true;
                    // Unlike Format, expansion runs against the attribute node itself; the
                    // expanded text is then computed by XMLSMathCompute and returned as a boxed
                    // double.
                    case XMLSNodeType.FormatComputer:
                        XMLSTextFormat formatComputer;
                        if (node.Instance != null) {
                            formatComputer = (XMLSTextFormat)node.Instance;
                        } else {
                            formatComputer = new XMLSTextFormat(node.Value);
                            node.Instance = formatComputer;
                        }
                        StringBuilder builderFormat2 = new StringBuilder();
                        XMLSReturn formatResult2 = formatComputer.Parse(shell, node, builderFormat2);
                        if (formatResult2 != XMLSReturn.Normal) {
                            return false;
                        }
                        XMLSMathCompute computer = new XMLSMathCompute(builderFormat2.ToString());
                        double computerValue;
                        try {
                            computerValue = computer.Compute();
                        } catch {
                            shell.ThrowError(this, XMLSError.Operate, builderFormat2.ToString());
                            return false;
                        }
                        value = computerValue;
                        return true;
                    // On first use the XML text is loaded and its root element cached in Instance,
                    // and the node is retagged as KEY_XML with MethodCode 0. A load error leaves
                    // Instance null, so the next call tries again. The node is then run by
                    // Script.Process and the result read from shell.Return.
                    case XMLSNodeType.Xml:
                        if (node.Instance == null) {
                            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                            try {
                                doc.LoadXml(node.Value);
                                node.Instance = doc.DocumentElement;
                            } catch (Exception ex) {
                                shell.ThrowError(this, XMLSError.Operate, ex.Message);
                                return false;
                            }
                            node.TagCode = XMLSKeyword.KEY_XML;
                            node.MethodCode = 0;
                        }
                        if (shell.Script.Process(shell, node) == XMLSReturn.Normal) {
                            value = shell.Return.Value;
                            return true;
                        }
                        return false;

                    // These nodes arrive already parsed; they are processed and the result is read
                    // from shell.Return.
                    case XMLSNodeType.VariableMethod:
                    case XMLSNodeType.VariableRef:
                        if (shell.Script.Process(shell, node) == XMLSReturn.Normal) {
                            value = shell.Return.Value;
                            return true;
                        }
                        return false;
                    case XMLSNodeType.Test:
                        // A new XMLSTest is built on each call and parses node.Value; the test
                        // object itself is the value.
                        XMLSTest test = new XMLSTest(shell, this);
                        if (!test.TryParse(node.Value)) {
                            test.ThrowError();
                            return false;
                        }
                        value = test;
                        return true;
                    default:
                        shell.ThrowError(this, XMLSError.Generic, index);
                        return false;
                }
            }
            // An index at or past the count reaches here and is reported.
            shell.ThrowError(this, XMLSError.NotFound, index);
            shell.ThrowError(this, XMLSError.Generic, index);
            return false;
        }
        /// <summary>
        /// Same dispatch as the object overload, but returns an XMLSVar with a type code: 270 for
        /// text, literal, XML and test results, 280 for computed doubles and 360 for formatter
        /// objects. Variable and method or ref results keep the type already stored with them. A
        /// null list is reported as ParameterCount, and unknown kinds return false without a
        /// report.
        /// </summary>
        public bool TryGetAttribute(XMLSShell shell, int index, out XMLSVar value) {
            // Starts from an empty XMLSVar so every failure path hands back a default value.
            value = new XMLSVar();
            if (Attribute == null) {
                shell.ThrowError(this, XMLSError.ParameterCount, index);
                return false;
            }
            if (index < Attribute.Count) {
                XMLSNode node = Attribute[index];
                switch (node.NodeType) {
                    case XMLSNodeType.Value:
                        value.Value = node.Value;
                        value.Type = 270;
                        return true;
                    case XMLSNodeType.Variable:
                        // TryGetVar overwrites value directly; on a miss the dictionary lookup
                        // leaves it default.
                        if (!shell.TryGetVar(node.Value, out value)) {
                            shell.ThrowError(this, XMLSError.NotFound, node.Value);
                            return false;
                        }
                        return true;
                    case XMLSNodeType.Format:
                        XMLSTextFormat format;
                        if (node.Instance != null) {
                            format = (XMLSTextFormat)node.Instance;
                        } else {
                            format = new XMLSTextFormat(node.Value);
                        }
                        StringBuilder builderFormat = new StringBuilder();
                        XMLSReturn formatResult = format.Parse(shell, this, builderFormat);
                        if (formatResult != XMLSReturn.Normal) {
                            return false;
                        }
                        value.Value = builderFormat.ToString();
                        value.Type = 270;
                        return true;
                    case XMLSNodeType.VariableFormat:
                        XMLSTextFormat formatx;
                        if (node.Instance != null) {
                            formatx = (XMLSTextFormat)node.Instance;
                        } else {
                            formatx = new XMLSTextFormat(node.Value);
                        }
                        value.Value = formatx;
                        value.Type = 360;
                        return true;
                    case XMLSNodeType.FormatComputer:
                        XMLSTextFormat formatComputer;
                        if (node.Instance != null) {
                            formatComputer = (XMLSTextFormat)node.Instance;
                        } else {
                            formatComputer = new XMLSTextFormat(node.Value);
                            node.Instance = formatComputer;
                        }
                        StringBuilder builderFormat2 = new StringBuilder();
                        XMLSReturn formatResult2 = formatComputer.Parse(shell, node, builderFormat2);
                        if (formatResult2 != XMLSReturn.Normal) {
                            return false;
                        }
                        XMLSMathCompute computer = new XMLSMathCompute(builderFormat2.ToString());
                        double computerValue;
                        try {
                            computerValue = computer.Compute();
                        } catch {
                            shell.ThrowError(this, XMLSError.Operate, computer.Value);
                            return false;
                        }
                        value.Value = computerValue;
                        value.Type = 280;
                        return true;
                    case XMLSNodeType.Xml:
                        if (node.Instance == null) {
                            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                            try {
                                doc.LoadXml(node.Value);
                                node.Instance = doc.DocumentElement;
                            } catch (Exception ex) {
                                shell.ThrowError(this, XMLSError.Operate, ex.Message);
                                return false;
                            }
                            node.TagCode = XMLSKeyword.KEY_XML;
                            node.MethodCode = 0;
                        }
                        if (shell.Script.Process(shell, node) == XMLSReturn.Normal) {
                            value.Value = shell.Return.Value;
                            value.Type = 270;
                            return true;
                        }
                        return false;
                    case XMLSNodeType.Test:
                        XMLSTest test = new XMLSTest(shell, this);
                        if (!test.TryParse(node.Value)) {
                            test.ThrowError();
                            return false;
                        }
                        value.Value=test;
                        value.Type = 270;
                        return true;
                    case XMLSNodeType.VariableMethod:
                    case XMLSNodeType.VariableRef:
                        if (shell.Script.Process(shell, node) == XMLSReturn.Normal) {
                            // The whole shell.Return is copied, keeping the type code the
                            // processed node set.
                            value = shell.Return;
                            return true;
                        }
                        return false;
                    default:
                        return false;
                }
            }
            shell.ThrowError(this, XMLSError.NotFound, index);
            return false;
        }
        /// <summary>
        /// Strings pass through unchanged and other values go through Convert.ToString.
        /// </summary>
        public bool TryGetAttribute(XMLSShell shell, int index, out string value) {
            object v = null;
            if (TryGetAttribute(shell, index, out v)) {
                if (v is string) {
                    value = v as string;
                } else {
                    value = Convert.ToString(v);
                }
                return true;
            }
            value = null;
            return false;
        }
        /// <summary>
        /// Convert.ToBoolean accepts "true"/"false" in any case and maps nonzero numbers to true;
        /// text like "yes" throws and is reported as Value.
        /// </summary>
        public bool TryGetAttribute(XMLSShell shell, int index, out bool value) {
            object v = null;
            if (TryGetAttribute(shell, index, out v)) {
                if (v is bool) {
                    value = (bool)v;
                } else {
                    try {
                        value = Convert.ToBoolean(v);
                    } catch {
                        shell.ThrowError(this, XMLSError.Value, index);
                        value = false;
                        return false;
                    }
                }
                return true;
            }
            value = false;
            return false;
        }
        /// <summary>
        /// Convert.ToInt32 turns "12" into 12 and the double 2.5 into 2 by banker's rounding, but
        /// throws on the string "2.5". A failed conversion is reported as Value and falls through
        /// to return 0 and false.
        /// </summary>
        public bool TryGetAttribute(XMLSShell shell, int index, out int value) {
            object v = null;
            if (TryGetAttribute(shell, index, out v)) {
                if (v is int) {
                    value = (int)v;
                    return true;
                }
                try {
                    value = Convert.ToInt32(v);
                    return true;
                } catch {
                    shell.ThrowError(this, XMLSError.Value, index);
                }
            }
            value = 0;
            return false;
        }
        /// <summary>
        /// String input is parsed with the current culture, so "1,5" and "1.5" depend on locale
        /// settings.
        /// </summary>
        public bool TryGetAttribute(XMLSShell shell, int index, out double value) {
            object v = null;
            if (TryGetAttribute(shell, index, out v)) {
                if (v is double) {
                    value = (double)v;
                    return true;
                }
                try {
                    value = Convert.ToDouble(v);
                    return true;
                } catch {
                    shell.ThrowError(this, XMLSError.Value, index);
                }
            }
            value = 0;
            return false;
        }
        /// <summary>
        /// On failure the out value is DateTime.Now, not a minimum date, while false is returned.
        /// </summary>
        public bool TryGetAttribute(XMLSShell shell, int index, out DateTime value) {
            object v = null;
            if (TryGetAttribute(shell, index, out v)) {
                if (v is DateTime) {
                    value = (DateTime)v;
                    return true;
                }
                try {
                    value = Convert.ToDateTime(v);
                    return true;
                } catch {
                    shell.ThrowError(this, XMLSError.Value, index);
                }
            }
            value = DateTime.Now;
            return false;
        }
        /// <summary>
        /// Wraps the value with this node's ReturnTagCode. A named node writes its variable and
        /// leaves shell.Return untouched, so callers reading shell.Return after Process see the
        /// earlier value.
        /// </summary>
        public void SetReturnValue(XMLSShell shell, object value) {
            XMLSVar tmp = new XMLSVar();
            tmp.Value = value;
            tmp.Type = this.ReturnTagCode;
            if (Name == null) {
                shell.Return = tmp;
            } else {
                shell.SetVar(Name, tmp);
            }
        }
        /// <summary>
        /// Same routing as the object overload, but keeps the type code already on the given
        /// XMLSVar.
        /// </summary>
        public void SetReturnValue(XMLSShell shell, XMLSVar value) {
            if (Name == null) {
                shell.Return = value;
            } else {
                shell.SetVar(Name, value);
            }
        }
        /// <summary>
        /// Walks up from this node and returns the Value of the first Pages, XmlData or Data node
        /// met. If none is found, it returns the root's Value, so a node three levels under a Data
        /// node yields that Data node's Value.
        /// </summary>
        public string GetNodePath() {
            XMLSNode tmp = this;
            while (tmp.Parent != null) {
                switch (tmp.NodeType) {
                    case XMLSNodeType.Pages:
                    case XMLSNodeType.XmlData:
                    case XMLSNodeType.Data:
                        return tmp.Value;
                }
                tmp = tmp.Parent;
            }
            return tmp.Value;
        }
    }
}
