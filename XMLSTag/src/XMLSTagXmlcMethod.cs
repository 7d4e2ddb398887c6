/*
 * Turns XML form markup into HTML text in a StringBuilder, and picks a branch for a switch tag.
 * ReadFormXml walks a node's children and sends input, select, img and a elements to their own
 * renderers; other nodes are copied through. Each renderer passes attribute values through
 * node.TryParseValue and HTML-encodes the results. Any result other than Normal stops rendering at
 * once and is returned up the call chain, so the buffer may hold half-written markup. The
 * two-argument Input and Select take their XmlNode from node.Instance and store the HTML with
 * SetReturnValue only on success.
 */
using System;
using System.Text;
using XMLSCore;
using WELVINIA;
using System.Xml;
using System.Collections;
using System.Web;
using System.Data;

namespace XMLSTag
{
    class XMLSTagXmlcMethod
    {
        #region ReadFormXml
        /// <summary>
        /// Rebuilds each element that has children as an open tag with encoded attributes, renders
        /// its children recursively, then closes it. Those attributes are encoded but not passed
        /// through TryParseValue. Nodes without children, including text nodes and empty elements,
        /// are appended as their OuterXml.
        /// </summary>
        static XMLSReturn ReadFormXml(XMLSShell shell, XMLSNode node, XmlNode xmlNode, StringBuilder buffer)
        {
            XMLSReturn xReturn;
            foreach (XmlNode tag in xmlNode)
            {
                switch (tag.Name)
                {
                    case "input":
                        xReturn = Input(shell, node, tag, buffer);
                        if (xReturn != XMLSReturn.Normal) { return xReturn; }
                        // continue skips the generic copy below, so a rendered element is not
                        // written a second time.
                        continue;

                    case "select":
                        xReturn = Select(shell, node, tag, buffer);
                        if (xReturn != XMLSReturn.Normal) { return xReturn; }
                        continue;

                    case "img":
                        xReturn = Img(shell, node, tag, buffer);
                        if (xReturn != XMLSReturn.Normal) { return xReturn; }
                        continue;

                    case "a":
                        xReturn = Link(shell, node, tag, buffer);
                        if (xReturn != XMLSReturn.Normal) { return xReturn; }
                        continue;
                }

                if (tag.HasChildNodes)
                {
                    buffer.Append("<" + tag.Name);

                    foreach (XmlAttribute atts in tag.Attributes)
                    {
                        buffer.Append(" " + atts.Name + "=\"" + HttpUtility.HtmlEncode(atts.Value) + "\"");
                    }

                    buffer.Append(">");
                    // The recursion runs between the open and close tags, so the output of nested
                    // renderers lands inside this element.
                    xReturn = ReadFormXml(shell, node, tag, buffer);
                    if (xReturn != XMLSReturn.Normal) { return xReturn; }
                    buffer.Append("</" + tag.Name + ">");
                }
                else
                {
                    buffer.Append(tag.OuterXml);
                }
            }
            return XMLSReturn.Normal;
        }
        #endregion

        #region Img
        /// <summary>
        /// Writes src first and then every other attribute, each one resolved and encoded. src is
        /// also turned into a web path by GetAbsoluteWebPath, relative to node.GetNodePath(). The
        /// tag is self-closed and the element's children are not rendered.
        /// </summary>
        public static XMLSReturn Img(XMLSShell shell, XMLSNode node, XmlNode xmlNode, StringBuilder buffer)
        {
            string value="";

            buffer.Append("<img ");
            XmlAttributeCollection atts = xmlNode.Attributes;
            // The cast assumes the node is an element. GetAttribute returns an empty string when
            // src is absent, and that empty string still goes through TryParseValue and
            // GetAbsoluteWebPath.
            string src = ((XmlElement)xmlNode).GetAttribute("src");
            if (!node.TryParseValue(shell, src, out src)) { return XMLSReturn.Error; }
            src = shell.Environ.GetAbsoluteWebPath(node.GetNodePath(), src);
            buffer.Append("src=\"" + HttpUtility.HtmlEncode(src) + "\" ");

            foreach (XmlAttribute att in atts)
            {
                switch (att.Name)
                {
                    case "src":
                        // src was already written above, so it is skipped here to avoid a
                        // duplicate attribute.
                        continue;
                }

                if (!node.TryParseValue(shell, att.Value, out value)) { return XMLSReturn.Error; }
                buffer.Append(att.Name + "=\"" + HttpUtility.HtmlEncode(value) + "\" ");
            }

            buffer.Append("/>");
            return XMLSReturn.Normal;
        }
        #endregion

        #region Link
        /// <summary>
        /// Works like Img but with href, and it writes a closing tag. Only direct img children are
        /// rendered through Img. Every other child, including text and nested elements, is appended
        /// as raw OuterXml without resolving values.
        /// </summary>
        public static XMLSReturn Link(XMLSShell shell, XMLSNode node, XmlNode xmlNode, StringBuilder buffer)
        {
            string value="";

            buffer.Append("<a ");
            XmlAttributeCollection atts = xmlNode.Attributes;

            string src = ((XmlElement)xmlNode).GetAttribute("href");
            if (!node.TryParseValue(shell, src, out src)) { return XMLSReturn.Error; }
            src = shell.Environ.GetAbsoluteWebPath(node.GetNodePath(), src);
            buffer.Append("href=\"" + HttpUtility.HtmlEncode(src) + "\" ");

            foreach (XmlAttribute att in atts)
            {
                switch (att.Name)
                {
                    case "href":
                        continue;
                }

                if (!node.TryParseValue(shell, att.Value, out value)) { return XMLSReturn.Error; }
                buffer.Append(att.Name + "=\"" + HttpUtility.HtmlEncode(value) + "\" ");
            }

            buffer.Append(">");

            if (xmlNode.HasChildNodes)
            {
                foreach (XmlNode tag in xmlNode)
                {
                    switch (tag.Name)
                    {
                        case "img":
                            XMLSReturn xReturn = Img(shell, node, tag, buffer);
                            if (xReturn != XMLSReturn.Normal) { return xReturn; }

                            continue;
                    }

                    buffer.Append(tag.OuterXml);
                }
            }

            buffer.Append("</a>");
            return XMLSReturn.Normal;
        }
        #endregion

        #region Select
        /// <summary>
        /// Entry point for a select tag used on its own. It renders into a fresh buffer and stores
        /// the HTML as the node's return value; on error nothing is stored.
        /// </summary>
        public static XMLSReturn Select(XMLSShell shell, XMLSNode node)
        {
            StringBuilder buffer = new StringBuilder();
            XmlNode xmlNode = node.Instance as XmlNode;

            XMLSReturn xReturn = Select(shell, node, xmlNode, buffer);

            if (xReturn == XMLSReturn.Normal) { node.SetReturnValue(shell,buffer.ToString()); }

            return xReturn;
        }

        public static XMLSReturn Input(XMLSShell shell, XMLSNode node)
        {
            StringBuilder buffer = new StringBuilder();
            XmlNode xmlNode = node.Instance as XmlNode;

            XMLSReturn xReturn = Input(shell, node, xmlNode, buffer);

            if (xReturn == XMLSReturn.Normal) { node.SetReturnValue(shell, buffer.ToString()); }

            return xReturn;
        }

        /// <summary>
        /// The type attribute chooses the output. radio and checkbox give kind 1, textarea gives
        /// kind 2, and any other or missing type gives kind 0, a plain input. The value attribute
        /// is resolved once and used for the value, the checked test or the textarea body. value,
        /// checked, test, field and ondo are not copied, but type is, so a textarea also carries
        /// type="textarea".
        /// </summary>
        public static XMLSReturn Input(XMLSShell shell, XMLSNode node, XmlNode xmlNode, StringBuilder buffer)
        {
            string type = ((XmlElement)xmlNode).GetAttribute("type");

            int inputKind = 0;

            switch (type)
            {
                case "radio":
                case "checkbox":
                    inputKind = 1;
                    break;

                case "textarea":
                    inputKind = 2;
                    break;
            }

            string value = string.Empty;
            string tvalue = string.Empty;


            // For example, type="textarea" with value "a<b" writes a textarea element whose body
            // is the encoded text "a&lt;b", while type="text" writes a self-closed input with a
            // value attribute.
            if (inputKind < 2) { buffer.Append("<input "); } else { buffer.Append("<textarea "); }

            value = ((XmlElement)xmlNode).GetAttribute("value");

            if (!node.TryParseValue(shell, value, out value)) { return XMLSReturn.Error; }

            XmlAttributeCollection atts = xmlNode.Attributes;

            foreach (XmlAttribute att in atts)
            {
                switch (att.Name)
                {
                    case "value":
                    case "checked":
                    case "test":
                    case "field":
                    case "ondo":
                        continue;
                }

                if (!node.TryParseValue(shell, att.Value, out tvalue)) { return XMLSReturn.Error; }
                buffer.Append(" " + att.Name + "=\"" + HttpUtility.HtmlEncode(tvalue) + "\" ");
            }

            switch (inputKind)
            {
                case 0:
                    buffer.Append(" value=\"" + HttpUtility.HtmlEncode(value) + "\" />");
                    break;

                case 1:

                    // checked is resolved the same way and compared to the resolved value with
                    // exact, case-sensitive string equality. Resolving both to "m" adds
                    // checked="checked"; "m" against "M" does not.
                    string chvalue = ((XmlElement)xmlNode).GetAttribute("checked");

                    if (!node.TryParseValue(shell, chvalue, out chvalue)) { return XMLSReturn.Error; }

                    if (chvalue == value)
                    {
                        buffer.Append(" checked=\"checked\" ");
                    }

                    buffer.Append(" value=\"" + HttpUtility.HtmlEncode(value) + "\" />");
                    break;

                case 2:
                    buffer.Append(">");
                    buffer.Append(HttpUtility.HtmlEncode(value));
                    buffer.Append("</textarea>");
                    break;
            }

            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Renders a select element. Unlike Input, value is not in the skip list, so it is also
        /// written as an attribute of the select element. Children named option, optionTable,
        /// optionMap and optionArray produce options, and other children are ignored. An option is
        /// marked selected when its string equals the resolved value exactly, so duplicate values
        /// can mark more than one option.
        /// </summary>
        public static XMLSReturn Select(XMLSShell shell, XMLSNode node, XmlNode xmlNode,StringBuilder sb)
        {
            object var = null;

            string value = string.Empty;
            string tvalue = string.Empty;
            string optionValue;
            string optionText;

            sb.Append("<select ");

            XmlAttributeCollection atts = xmlNode.Attributes;

            value = ((XmlElement)xmlNode).GetAttribute("value");
            if (!node.TryParseValue(shell, value, out value)) { return XMLSReturn.Error; }

            foreach (XmlAttribute att in atts)
            {
                switch (att.Name)
                {
                    case "checked":
                    case "test":
                    case "field":
                    case "ondo":
                        continue;
                }

                if (!node.TryParseValue(shell, att.Value, out tvalue)) { return XMLSReturn.Error; }
                sb.Append(" " + att.Name + "=\"" + HttpUtility.HtmlEncode(tvalue) + "\" ");
            }

            sb.Append(">");

            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "option":
                        optionValue = ((XmlElement)childNode).GetAttribute("value");
                        if (!node.TryParseValue(shell, optionValue, out optionValue)) { return XMLSReturn.Error; }

                        optionText = ((XmlElement)childNode).GetAttribute("text");
                        if (!node.TryParseValue(shell, optionText, out optionText)) { return XMLSReturn.Error; }

                        if (value == optionValue)
                        {
                            sb.AppendFormat("<option value=\"{0}\" selected=\"selected\">{1}</option>", HttpUtility.HtmlEncode(optionValue), HttpUtility.HtmlEncode(optionText));
                        }
                        else
                        {
                            sb.AppendFormat("<option value=\"{0}\">{1}</option>", HttpUtility.HtmlEncode(optionValue), HttpUtility.HtmlEncode(optionText));
                        }
                        break;

                    case "optionTable":

                        optionValue = ((XmlElement)childNode).GetAttribute("value");
                        if (!node.TryParseValue(shell, optionValue, out optionValue)) { return XMLSReturn.Error; }

                        optionText = ((XmlElement)childNode).GetAttribute("text");
                        if (!node.TryParseValue(shell, optionText, out optionText)) { return XMLSReturn.Error; }

                        tvalue = ((XmlElement)childNode).GetAttribute("data");
                        // The data attribute resolves to an object rather than a string. tvalue
                        // still holds the unresolved attribute text, and that text is passed to
                        // ThrowError with OutOfMatch when the object is not a DataTable.
                        if (!node.TryParseValue(shell, tvalue, out var)) { return XMLSReturn.Error; }

                        if (!(var is DataTable)) { return shell.ThrowError(node, XMLSError.OutOfMatch, tvalue); }

                        {
                            DataTable tab = var as DataTable;
                            for (int i = 0; i < tab.Rows.Count; i++)
                            {
                                // Here optionValue and optionText are column names. Each row takes
                                // its option value from one column and its text from the other.
                                // Convert.ToString turns DBNull into an empty string, so a null
                                // cell can match an empty select value.
                                tvalue = Convert.ToString(tab.Rows[i][optionValue]);
                                if (value == tvalue)
                                {
                                    sb.AppendFormat("<option value=\"{0}\" selected=\"selected\">{1}</option>", HttpUtility.HtmlEncode(tvalue), HttpUtility.HtmlEncode(Convert.ToString(tab.Rows[i][optionText])));
                                }
                                else
                                {
                                    sb.AppendFormat("<option value=\"{0}\">{1}</option>", HttpUtility.HtmlEncode(tvalue), HttpUtility.HtmlEncode(Convert.ToString(tab.Rows[i][optionText])));
                                }
                            }
                
                        }

                        break;


                    case "optionMap":
                        tvalue = ((XmlElement)childNode).GetAttribute("data");
                        if (!node.TryParseValue(shell, tvalue, out var)) { return XMLSReturn.Error; }

                        if (!(var is Hashtable)) { return shell.ThrowError(node, XMLSError.OutOfMatch, tvalue); }

                        {
                            Hashtable datas = var as Hashtable;
                            // The entry's value becomes the option value and its key becomes the
                            // displayed text. Hashtable enumeration order is not defined, so the
                            // options need not follow insertion order.
                            foreach (DictionaryEntry data in datas)
                            {
                                tvalue = Convert.ToString(data.Value);
                                if (value == tvalue)
                                {
                                    sb.AppendFormat("<option value=\"{0}\" selected=\"selected\">{1}</option>", HttpUtility.HtmlEncode(tvalue), HttpUtility.HtmlEncode(Convert.ToString(data.Key)));
                                }
                                else
                                {
                                    sb.AppendFormat("<option value=\"{0}\">{1}</option>", HttpUtility.HtmlEncode(tvalue), HttpUtility.HtmlEncode(Convert.ToString(data.Key)));
                                }
                            }
                        }

                        break;

                    case "optionArray":
                        tvalue = ((XmlElement)childNode).GetAttribute("data");
                        if (!node.TryParseValue(shell, tvalue, out var)) { return XMLSReturn.Error; }

                        if (!(var is ArrayList)) { return shell.ThrowError(node, XMLSError.OutOfMatch, tvalue); }

                        {
                            ArrayList datas = var as ArrayList;

                            // Each list item serves as both the value and the text, which is why
                            // the format string uses {0} twice.
                            for (int i = 0; i < datas.Count; i++)
                            {
                                tvalue = Convert.ToString(datas[i]);
                                if (value == tvalue)
                                {
                                    sb.AppendFormat("<option value=\"{0}\" selected=\"selected\">{0}</option>", HttpUtility.HtmlEncode(tvalue));
                                }
                                else
                                {
                                    sb.AppendFormat("<option value=\"{0}\">{0}</option>", HttpUtility.HtmlEncode(tvalue));
                                }
                            }
                        }

                        break;
                }

            }

            sb.Append("</select>");

            return XMLSReturn.Normal;
        }
        #endregion

        #region Switch
        /// <summary>
        /// Resolves the value attribute, then scans the children. The first case whose value
        /// attribute equals the resolved value wins and ends the scan; case values are compared raw
        /// and are not passed through TryParseValue. With no match, the default child is used, and
        /// with neither, null is stored. For example, a value of "2" with cases "1" and "2" and a
        /// default returns the second case's InnerText, while "3" returns the default's InnerText.
        /// </summary>
        public static XMLSReturn Switch(XMLSShell shell, XMLSNode node)
        {
            XmlNode xmlNode = node.Instance as XmlNode;

            string tvalue = ((XmlElement)xmlNode).GetAttribute("value");

            if (!node.TryParseValue(shell, tvalue, out tvalue)) { return XMLSReturn.Error; }

            XmlNode caseNode = null;
            XmlNode caseDefault = null;

            foreach (XmlNode childNode in xmlNode)
            {
                if (childNode.Name == "case")
                {
                    if (((XmlElement)childNode).GetAttribute("value") == tvalue)
                    {
                        caseNode = childNode;
                        break;
                    }
                    continue;
                }

                if (childNode.Name == "default")
                {
                    // A later default replaces an earlier one. Defaults after the matching case
                    // are never reached, but a match is used instead anyway.
                    caseDefault = childNode;
                }
            }

            if (caseNode == null)
            {
                caseNode = caseDefault;
            }

            if (caseNode != null)
            {
                // InnerText joins the text of all descendants, so markup inside the chosen branch
                // is dropped and only its text is returned.
                node.SetReturnValue(shell,caseNode.InnerText);
            }
            else
            {
                node.SetReturnValue(shell,null);
            }

            return XMLSReturn.Normal;
        }
        #endregion

    }
}
