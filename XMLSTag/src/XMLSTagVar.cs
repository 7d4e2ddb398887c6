/*
 * Evaluates value-producing script nodes and runs the array operations of the script language.
 * XMLSTagVar.Parse chooses a value by node type: plain text, a looked-up variable, a cached
 * XMLSTextFormat (#str, #format, #math), a parsed XML element handed back to the script engine
 * (#xml), a test (#test), or an evaluated first attribute. XMLSTagVar and XMLSTagFormat also map
 * method names to method codes and map those codes to parameter names, and XMLSTagFormat.Parse
 * routes calls by method code to XMLSTagFormatMethod. XMLSTagArrayMethod works on the ArrayList
 * that a node references through TryGetRef, and XMLSTagVarMethod turns an attribute, or the node's
 * own text, into a string, number, date, format or test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using WELVINIA;
using XMLSCore;


namespace XMLSTag
{
    class XMLSTagVar
    {
        /// <summary>
        /// Each branch stores its result with node.SetReturnValue and falls through to the shared
        /// Normal return, unless it returns an error code early or hands off to the script engine.
        /// </summary>
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            XMLSVar vobj = default(XMLSVar);
            if (node.NodeType == XMLSNodeType.Text)
                node.SetReturnValue(shell, node.Value);
            else if (node.NodeType == XMLSNodeType.Variable)
                if (shell.TryGetVar(node.Value, out vobj))
                    node.SetReturnValue(shell, vobj);
                else
                    return shell.ThrowError(node, XMLSError.VariableNotEnough, node.Value);
            else if (node.NodeType == XMLSNodeType.Str)//#str
            {
                XMLSTextFormat format;
                // The parsed format is kept in node.Instance, so the template text is parsed only
                // on the first evaluation and the same object is reused after that; #str returns
                // the format object itself, not rendered text.
                if (node.Instance != null)
                    format = (XMLSTextFormat)node.Instance;
                else
                {
                    format = new XMLSTextFormat(node.Value);
                    node.Instance = format;
                }
                    
                node.SetReturnValue(shell, format);
            }
            else if (node.NodeType == XMLSNodeType.Format)//#format
            {
                XMLSTextFormat format;
                // Same caching of the parsed template as for #str, but here the template is
                // rendered into a fresh builder on every evaluation and the resulting string
                // becomes the value.
                if (node.Instance != null)
                    format = (XMLSTextFormat)node.Instance;
                else
                {
                    format = new XMLSTextFormat(node.Value);
                    node.Instance = format;
                }

                StringBuilder builder = new StringBuilder();
                XMLSReturn result = format.Parse(shell, node, builder);
                // A render failure is passed back unchanged and no return value is set.
                if (result != XMLSReturn.Normal) return result;

                node.SetReturnValue(shell, builder.ToString());
            }
            else if (node.NodeType == XMLSNodeType.Math)//#math
            {
                // The cached template is rendered first, and the rendered text is then used as the
                // expression handed to XMLSMathCompute.
                XMLSTextFormat format;
                if (node.Instance != null)
                    format = (XMLSTextFormat)node.Instance;
                else
                {
                    format = new XMLSTextFormat(node.Value);
                    node.Instance = format;
                }

                StringBuilder builder = new StringBuilder();
                XMLSReturn result = format.Parse(shell, node, builder);
                if (result != XMLSReturn.Normal) return result;

                XMLSMathCompute mc = new XMLSMathCompute(builder.ToString());
                double doub;

                try
                {
                    doub = mc.Compute();
                }
                catch
                {
                    return shell.ThrowError(node, XMLSError.TagRender, builder.ToString());
                }

                node.SetReturnValue(shell, doub);
            }
            else if (node.NodeType == XMLSNodeType.Xml)//#xml
            {
                // Only the first evaluation parses node.Value; it stores the root element in
                // node.Instance and retags the node, and every evaluation then passes the node to
                // shell.Script.Process.
                if (node.Instance == null)
                {
                    XmlDocument document = new XmlDocument();
                    try
                    {
                        document.LoadXml(node.Value);
                        node.Instance = document.DocumentElement;
                    }
                    catch (Exception ex)
                    {
                        return shell.ThrowError(node, XMLSError.TagRender, ex.Message);
                    }
                    node.TagCode = 90;
                    node.MethodCode = 0;
                }
                return shell.Script.Process(shell, node);
            }
            else if (node.NodeType == XMLSNodeType.Test)//#test
            {
                // A new test object is built on every evaluation; unlike XMLSTagVarMethod.Test, a
                // parse failure returns the test's own error result.
                XMLSTest test = new XMLSTest(shell, node);

                if (!test.TryParse(node.Value))
                    return test.ThrowError();

                node.SetReturnValue(shell, test);
            }
            else if (node.ContainsAttribute(0))//$var(value), <var value=""/>
            {
                XMLSVar value;
                if (!node.TryGetAttribute(shell, 0, out value)) return XMLSReturn.Error;
                node.SetReturnValue(shell, value);
            }
            else
                node.SetReturnValue(shell, node.Value);
            return XMLSReturn.Normal;
        }
        /// <summary>
        /// Only the empty name, which is the bare constructor call, maps to a code; any other name
        /// yields null.
        /// </summary>
        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                case "":
                    return new int[] { (int)XMLSVarMethod.New, -1 };
            }

            return null;
        }
        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case (int)XMLSVarMethod.New:
                    return new string[] { "value" };
            }
            return null;
        }
    }
    class XMLSTagFormat
    {
        /// <summary>
        /// A method code that none of the cases match does nothing and reports Normal.
        /// </summary>
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            switch (node.MethodCode)
            {
                case (int)XMLSTextFormatMethod.New:
                    return XMLSTagFormatMethod.New(shell, node);
                case (int)XMLSTextFormatMethod.SetIndex:
                    return XMLSTagFormatMethod.SetIndex(shell, node);
                case (int)XMLSTextFormatMethod.ToString:
                    return XMLSTagFormatMethod.ToString(shell, node);
                case (int)XMLSTextFormatMethod.SetIndexName:
                    return XMLSTagFormatMethod.SetIndexByName(shell, node);
                case (int)XMLSTextFormatMethod.SetIndexId:
                    return XMLSTagFormatMethod.SetIndexById(shell, node);
            }
            return XMLSReturn.Normal;
        }
        /// <summary>
        /// Each result pairs the method code with a second number; the empty name is the
        /// constructor.
        /// </summary>
        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                case "":
                    return new int[] { (int)XMLSTextFormatMethod.New, 360 };
                case "setIndex":
                    return new int[] { (int)XMLSTextFormatMethod.SetIndex, -1 };
                case "toString":
                    return new int[] { (int)XMLSTextFormatMethod.ToString, 270 };
                case "setIndexByName":
                    return new int[] { (int)XMLSTextFormatMethod.SetIndexName, -1 };
                case "setIndexById":
                    return new int[] { (int)XMLSTextFormatMethod.SetIndexId, -1 };
            }

            return null;
        }

        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case (int)XMLSTextFormatMethod.New:
                    return new string[] { "value" };
                case (int)XMLSTextFormatMethod.SetIndex:
                    return new string[] { "index" };
                case (int)XMLSTextFormatMethod.ToString:
                    return new string[] { "value" };
                case (int)XMLSTextFormatMethod.SetIndexName:
                    return new string[] { "name" };
                case (int)XMLSTextFormatMethod.SetIndexId:
                    return new string[] { "id" };
            }
            return null;
        }
    }
    class XMLSTagArrayMethod
    {
        /// <summary>
        /// With no attribute, or with an empty or null one, the result is an empty list; otherwise
        /// the text is split on '|'. For example "a|b||c" becomes four items "a", "b", "" and "c",
        /// because String.Split keeps empty entries.
        /// </summary>
        public static XMLSReturn New(XMLSShell shell, XMLSNode node)
        {
            if (node.ContainsAttribute(0))
            {
                string text;
                if (!node.TryGetAttribute(shell, 0, out text)) return XMLSReturn.ParameterNotEnough;

                if (string.IsNullOrEmpty(text))
                {
                    node.SetReturnValue(shell, new ArrayList());
                }
                else
                {
                    String[] items = text.Split('|');
                    node.SetReturnValue(shell, new ArrayList(items));
                }
            }
            else
            {
                node.SetReturnValue(shell, new ArrayList());
            }
            return XMLSReturn.Normal;
        }
        /// <summary>
        /// Every array method starts the same way: it resolves the referenced object, returns
        /// ParameterNotEnough if there is none, and raises a Type error through ThrowRef if the
        /// object is not an ArrayList.
        /// </summary>
        public static XMLSReturn Get(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            int index;
            if (!node.TryGetAttribute(shell, 0, out index)) return XMLSReturn.ParameterNotEnough;

            ArrayList list = (ArrayList)obj;
            // An index outside 0..Count-1 raises an Index error against argument 0 instead of the
            // list throwing.
            if (index >= 0 && index < list.Count)
            {
                object value = list[index];
                try
                {
                    //getNumber, getDatetime
                    if (value != null && node.MethodCode == 14) value = Convert.ToDouble(value);
                    if (value != null && node.MethodCode == 15) value = Convert.ToDateTime(value);
                }
                catch
                {
                    return shell.ThrowError(node, XMLSError.Type, 0);
                }
                node.SetReturnValue(shell, value);
            }
            else return shell.ThrowError(node, XMLSError.Index, 0);
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Set(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            int index;
            if (!node.TryGetAttribute(shell, 0, out index)) return XMLSReturn.ParameterNotEnough;

            object value;
            if (!node.TryGetAttribute(shell, 1, out value)) return XMLSReturn.ParameterNotEnough;

            ArrayList list = (ArrayList)obj;
            // Set only replaces an existing slot; it never grows the list, so an index equal to
            // Count is rejected with an Index error.
            if (index >= 0 && index < list.Count)
            {
                list[index] = value;
            }
            else return shell.ThrowError(node, XMLSError.Index, 0);
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Remove(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            int index;
            if (!node.TryGetAttribute(shell, 0, out index)) return XMLSReturn.ParameterNotEnough;

            ArrayList list = (ArrayList)obj;
            // Unlike Get and Set, an out-of-range index is ignored here, and Normal is returned
            // with the list unchanged.
            if (index >= 0 && index < list.Count)
            {
                list.RemoveAt(index);
            }
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Count(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            // The count is stored as an int return value; the list itself is not changed.
            node.SetReturnValue(shell, ((ArrayList)obj).Count);
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Clear(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            ((ArrayList)obj).Clear();
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Merge(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            ArrayList curr = (ArrayList)obj;
            object other;
            if (!node.TryGetAttribute(shell, 0, out other)) return XMLSReturn.ParameterNotEnough;
            // The argument must itself be an ArrayList, otherwise a Type error is raised against
            // argument 0; its items are appended in order to the referenced list, and the argument
            // list is not changed.
            if (!(other is ArrayList)) return shell.ThrowError(node, XMLSError.Type, 0);

            ArrayList list = (ArrayList)other;
            for (int a = 0; a < list.Count; a++)
                curr.Add(list[a]);

            return XMLSReturn.Normal;
        }
        public static XMLSReturn Distinct(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            // Removes duplicates in place, keeping the first occurrence of each item; items count
            // as equal when their ToString results match, so the number 1 and the string "1" are
            // duplicates.
            ArrayList list = (ArrayList)obj;
            for (int a = 0; a < list.Count; a++)
            {
                // The inner loop runs from the end down to a+1, so RemoveAt only shifts positions
                // that have already been checked. For example [x,y,x,z,y] becomes [x,y,z,y] when a
                // is 0 and [x,y,z] when a is 1.
                for (int b = list.Count - 1; b > a; b--)
                {
                    if (list[b].ToString() == list[a].ToString())
                        list.RemoveAt(b);
                }
            }
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Add(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            object item;
            if (!node.TryGetAttribute(shell, 0, out item)) return XMLSReturn.ParameterNotEnough;

            ArrayList list = (ArrayList)obj;
            // The item is appended as the object it evaluated to, without conversion.
            list.Add(item);
            return XMLSReturn.Normal;
        }
        public static XMLSReturn IndexOf(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            object value;
            if (!node.TryGetAttribute(shell, 0, out value)) return XMLSReturn.ParameterNotEnough;

            // The search starts at 0 unless attribute 1 gives a start index; ArrayList.IndexOf
            // compares with Equals and yields -1 when nothing matches.
            int index = 0;
            if (node.ContainsAttribute(1))
            {
                if (!node.TryGetAttribute(shell, 1, out index)) return XMLSReturn.ParameterNotEnough;
            }

            ArrayList list = (ArrayList)obj;
            node.SetReturnValue(shell, list.IndexOf(value, index));
            return XMLSReturn.Normal;
        }
        public static XMLSReturn List(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            object objfmt;
            if (!node.TryGetAttribute(shell, 0, out objfmt)) return XMLSReturn.ParameterNotEnough;

            // Attribute 0 may be a ready format object, for example one made by #str, or any value
            // whose string form is parsed as a template on each call.
            XMLSTextFormat format;
            if (objfmt is XMLSTextFormat)
                format = (XMLSTextFormat)objfmt;
            else
                format = new XMLSTextFormat(Convert.ToString(objfmt));

            string varName = null;
            if (node.ContainsAttribute(1))
            {
                if (!node.TryGetAttribute(shell, 1, out varName)) return XMLSReturn.ParameterNotEnough;
            }
            string indexName = null;
            if (node.ContainsAttribute(2))
            {
                if (!node.TryGetAttribute(shell, 2, out indexName)) return XMLSReturn.ParameterNotEnough;
            }
            ArrayList list = (ArrayList)obj;

            XMLSReturn result;
            StringBuilder buffer = new StringBuilder();
            // For each item the index variable and the item variable are set first, then the child
            // script runs, and only then is the format rendered, so the template sees the values
            // for the current item.
            for (int a = 0; a < list.Count; a++)
            {
                if (indexName != null)
                    shell.SetVarObject(indexName, 280, a);
                if (varName != null)
                    shell.SetVarObject(varName, 270, list[a]);

                result = shell.Script.Parse(shell, node);
                // Break ends the loop early but still returns the text built so far; any other
                // non-Normal result is returned at once and no return value is set.
                if (result == XMLSReturn.Break) break;                
                if (result == XMLSReturn.Normal)
                {
                    result = format.Parse(shell, node, buffer);
                    if (result != XMLSReturn.Normal) return result;
                }
                else
                    return result;  
            }
            node.SetReturnValue(shell, buffer.ToString());
            return XMLSReturn.Normal;
        }
        /// <summary>
        /// Same loop as List, minus the template: the body runs once per item with the optional
        /// item and index variables set, and nothing is returned as a value.
        /// </summary>
        public static XMLSReturn Foreach(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj))  return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            string varName = null;
            if (node.ContainsAttribute(0))
            {
                if (!node.TryGetAttribute(shell, 0, out varName)) return XMLSReturn.ParameterNotEnough;
            }
            string indexName = null;           
            if (node.ContainsAttribute(1))
            {
                if (!node.TryGetAttribute(shell, 1, out indexName)) return XMLSReturn.ParameterNotEnough;
            }
            ArrayList list = (ArrayList)obj;

            XMLSReturn result;
            // Count is read again on each pass, so items the body adds or removes change how many
            // passes run.
            for (int a = 0; a < list.Count; a++)
            {
                if (indexName != null)
                    shell.SetVarObject(indexName, 280, a);
                if (varName != null)
                    shell.SetVarObject(varName, 270, list[a]);

                result = shell.Script.Parse(shell, node);
                if (result == XMLSReturn.Break) break;
                if (result != XMLSReturn.Normal) return result;
            }
            return XMLSReturn.Normal;
        }

        public static XMLSReturn Load(XMLSShell shell, XMLSNode node)
        {
            string path;
            if (!node.TryGetAttribute(shell, 0, out path)) return XMLSReturn.ParameterNotEnough;

            ArrayList list = null;
            // The path is made absolute before the cache lookup, so the cache key is the absolute
            // path; in debug mode the cache is skipped and the file is read every time.
            path = shell.Environ.GetAbsoluteFilePath(path);
            if (!XMLSGlobal.Debug)
                list = (ArrayList)HttpRuntime.Cache[path];

            if (list == null)
            {
                list = new ArrayList();
                try
                {
                    using (XmlReader reader = XmlReader.Create(path))
                    {
                        reader.MoveToContent();
                        // Reads the text of the first item element found under the root and of
                        // each sibling item after it; a file with no item elements gives an empty
                        // list.
                        if (reader.ReadToDescendant("item"))
                        do
                        {
                            list.Add(reader.ReadString());
                        } while (reader.ReadToNextSibling("item"));
                    }
                }
                catch (Exception ex)
                {
                    // A missing or malformed file is reported as a File error with the exception
                    // message, and ParameterNotEnough is returned.
                    shell.ThrowError(node, XMLSError.File, ex.Message);
                    return XMLSReturn.ParameterNotEnough;
                }
            }
            node.SetReturnValue(shell, list);
            return XMLSReturn.Normal;
        }
        /// <summary>
        /// Same item reading as Load, but from an XML string given in attribute 0, with no cache.
        /// </summary>
        public static XMLSReturn LoadXml(XMLSShell shell, XMLSNode node)
        {
            string xml;
            if (!node.TryGetAttribute(shell, 0, out xml)) return XMLSReturn.ParameterNotEnough;

            StringReader sr = new StringReader(xml);
            ArrayList list = new ArrayList();
            try
            {
                using (XmlTextReader xmlReader = new XmlTextReader(sr))
                {
                    // A DTD in the text makes the reader throw, and with no resolver no outside
                    // resources are fetched; either failure ends up as the File error below.
                    xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                    xmlReader.XmlResolver = null;
                    xmlReader.MoveToContent();
                    if (xmlReader.ReadToDescendant("item"))
                    do
                    {
                        list.Add(xmlReader.ReadString());
                    } while (xmlReader.ReadToNextSibling("item"));
                }
            }
            catch (Exception ex)
            {
                shell.ThrowError(node, XMLSError.File, ex.Message);
                return XMLSReturn.ParameterNotEnough;
            }
            node.SetReturnValue(shell, list);
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Save(XMLSShell shell, XMLSNode node)
        {
            string path;
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            ArrayList curr = obj as ArrayList;
            if (!node.TryGetAttribute(shell, 0, out path)) return XMLSReturn.ParameterNotEnough;

            path = shell.Environ.GetAbsoluteFilePath(path);
            try
            {
                // A null encoding makes XmlTextWriter write UTF-8; an existing file at the path is
                // overwritten.
                using (XmlTextWriter writer = new XmlTextWriter(path, null))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("array");
                    for (int a = 0; a < curr.Count; a++)
                    {
                        writer.WriteStartElement("item");
                        // Each item is written as its Convert.ToString text, so a null item
                        // becomes an empty element, and numbers or dates lose their type when the
                        // file is loaded again.
                        writer.WriteString(Convert.ToString(curr[a]));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                shell.ThrowError(node, XMLSError.File, ex.Message);
                return XMLSReturn.ParameterNotEnough;
            }

            return XMLSReturn.Normal;
        }
        /// <summary>
        /// Produces the same array/item shape that Save writes, as a single unindented string with
        /// no XML declaration, and sets it as the return value.
        /// </summary>
        public static XMLSReturn ToString(XMLSShell shell, XMLSNode node)
        {
            object obj;
            if (!node.TryGetRef(shell, out obj)) return XMLSReturn.ParameterNotEnough;
            if (!(obj is ArrayList)) return shell.ThrowRef(node, XMLSError.Type);

            ArrayList list = (ArrayList)obj;
            StringBuilder buffer = new StringBuilder();
            buffer.Append("<array>");
            for (int a = 0; a < list.Count; a++)
            {
                // Each item's text goes through XMLSHelper.ToXmlString before it is wrapped in an
                // item element.
                buffer.AppendFormat("<item>{0}</item>", XMLSHelper.ToXmlString(Convert.ToString(list[a])));
            }
            buffer.Append("</array>");
            node.SetReturnValue(shell, buffer.ToString());
            return XMLSReturn.Normal;
        }
    }
    class XMLSTagVarMethod
    {
        /// <summary>
        /// Each method here reads attribute 0 when present and otherwise uses the node's own text;
        /// it returns ParameterNotEnough only when an attribute is present but cannot be read.
        /// </summary>
        public static XMLSReturn String(XMLSShell shell, XMLSNode node)
        {
            string value;
            if (node.ContainsAttribute(0))
            {
                if (!node.TryGetAttribute(shell, 0, out value)) return XMLSReturn.ParameterNotEnough;
            }
            else
                value = node.Value;

            node.SetReturnValue(shell, value);
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Double(XMLSShell shell, XMLSNode node)
        {
            string text;
            if (node.ContainsAttribute(0))
            {
                if (!node.TryGetAttribute(shell, 0, out text)) return XMLSReturn.ParameterNotEnough;
            }
            else
                text = node.Value;

            double doub;
            // Parsing uses the current culture. When parsing fails, a Type error naming the text
            // is raised, but Normal is still returned and no value is set.
            if (double.TryParse(text, out doub))
                node.SetReturnValue(shell, doub);
            else
                shell.ThrowError(node, XMLSError.Type, text);
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Datetime(XMLSShell shell, XMLSNode node)
        {
            string text;
            if (node.ContainsAttribute(0))
            {
                if (!node.TryGetAttribute(shell, 0, out text)) return XMLSReturn.ParameterNotEnough;
            }
            else
                text = node.Value;

            DateTime dt;
            // Same handling as Double: text such as "2020-13-45" raises a Type error, Normal is
            // still returned, and no value is set.
            if (DateTime.TryParse(text, out dt))
                node.SetReturnValue(shell, dt);
            else
                shell.ThrowError(node, XMLSError.Type, text);
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Format(XMLSShell shell, XMLSNode node)
        {
            string text;
            if (node.ContainsAttribute(0))
            {
                if (!node.TryGetAttribute(shell, 0, out text)) return XMLSReturn.ParameterNotEnough;
            }
            else
                text = node.Value;

            // The template is parsed on each call and not cached, unlike the #str path in
            // XMLSTagVar.Parse.
            XMLSTextFormat format = new XMLSTextFormat(text);
            node.SetReturnValue(shell, format);
            return XMLSReturn.Normal;
        }
        public static XMLSReturn Test(XMLSShell shell, XMLSNode node)
        {
            string text;
            if (node.ContainsAttribute(0))
            {
                if (!node.TryGetAttribute(shell, 0, out text)) return XMLSReturn.ParameterNotEnough;
            }
            else
                text = node.Value;

            XMLSTest test = new XMLSTest(shell, node);
            // A test that does not parse returns ParameterNotEnough, with no error raised here.
            if (!test.TryParse(text))
                return XMLSReturn.ParameterNotEnough;

            node.SetReturnValue(shell, test);
            return XMLSReturn.Normal;
        }
    }
}
