/*
 * Implements the script methods of a table reference. Each method first resolves the node's
 * reference, rejects anything that is not a DataTable, then reads its attributes by position. Get,
 * GetValue and Count return a row, a cell or the row count, while GetMap and GetArray parse a cell
 * as XML and collect its item elements. List and Foreach walk the rows, optionally binding the row
 * and its index to script variables and running the node's children once per row. List also
 * appends each row's output through a text format.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using WELVINIA;
using XMLSCore;
using XMLSDb;

namespace XMLSTag
{
    class XMLSTagTableMethod
    {

        //<method name="get" xrefReq="true">
        //    <param name="index"/>
        //</method>
        public static XMLSReturn Get(XMLSShell shell, XMLSNode node)
        {
            object refValue;
            if (!node.TryGetRef(shell, out refValue))
                return XMLSReturn.Error;
            if (!(refValue is DataTable))
                return shell.ThrowRef(node, XMLSError.NotDataTable);
            int index;
            if (!node.TryGetAttribute(shell, 0, out index))
                return XMLSReturn.Error;
            DataTable table = (DataTable)refValue;
            try
            {
                // An index outside the rows makes Rows[index] throw, and the catch turns any
                // exception into a StateFaliure error with argument 0; for a 3-row table, index 3
                // or -1 fails this way.
                node.SetReturnValue(shell, table.Rows[index]);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.StateFaliure, 0);
            }
            return XMLSReturn.OK;
        }

        //<method name="get-value" xrefReq="true">
        //    <param name="index"/>
        //    <param name="column"/>
        //</method>
        public static XMLSReturn GetValue(XMLSShell shell, XMLSNode node)
        {
            object refValue;
            if (!node.TryGetRef(shell, out refValue))
                return XMLSReturn.Error;
            if (!(refValue is DataTable))
                return shell.ThrowRef(node, XMLSError.NotDataTable);
            int index;
            if (!node.TryGetAttribute(shell, 0, out index))
                return XMLSReturn.Error;
            string column;
            if (!node.TryGetAttribute(shell, 1, out column))
                return XMLSReturn.Error;
            DataTable table = (DataTable)refValue;
            try
            {
                // The column is looked up by name, so an unknown name fails just like a bad index
                // and is reported as StateFaliure.
                node.SetReturnValue(shell, table.Rows[index][column]);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.StateFaliure, 0);
            }
            return XMLSReturn.OK;
        }

        //<method name="get-map" xrefReq="true">
        //    <param name="index"/>
        //    <param name="column"/>
        //</method>
        public static XMLSReturn GetMap(XMLSShell shell, XMLSNode node)
        {
            object refValue;
            if (!node.TryGetRef(shell, out refValue))
                return XMLSReturn.Error;
            if (!(refValue is DataTable))
                return shell.ThrowRef(node, XMLSError.NotDataTable);
            int index;
            if (!node.TryGetAttribute(shell, 0, out index)) // row
                return XMLSReturn.Error;
            string column;
            if (!node.TryGetAttribute(shell, 1, out column)) // column
                return XMLSReturn.Error;

            // Maps each item's name attribute to its text; a repeated name keeps the later text
            // because the indexer overwrites.
            Hashtable table = new Hashtable();
            try
            {
                DataTable dtable = refValue as DataTable;
                // Any failure in this block (bad row, bad column, text that is not well-formed
                // XML) is swallowed by the catch, which sets a null return and still reports OK
                // instead of an error.
                string data = Convert.ToString(dtable.Rows[index][column]);
                StringReader reader = new StringReader(data);
                XmlTextReader xreader = new XmlTextReader(reader);
                // A null resolver keeps the reader from resolving external references such as a
                // DTD.
                xreader.XmlResolver = null;
                // MoveToContent positions on the root element so the search runs beneath it; with
                // no item descendant the loop is skipped and an empty table is returned. Example:
                // <map><item name="a">1</item><item name="b">2</item></map> gives a mapped to "1"
                // and b to "2".
                xreader.MoveToContent();
                if (xreader.ReadToDescendant("item"))
                do
                {
                    table[xreader.GetAttribute("name")] =
                        xreader.ReadString();
                }
                while (xreader.ReadToNextSibling("item"));
                node.SetReturnValue(shell, table);
            }
            catch
            {
                node.SetReturnValue(shell, null);
            }
            return XMLSReturn.OK;
        }

        //<method name="get-array" xrefReq="true">
        //    <param name="index"/>
        //    <param name="column"/>
        //</method>
        public static XMLSReturn GetArray(XMLSShell shell, XMLSNode node)
        {
            object refValue;
            if (!node.TryGetRef(shell, out refValue))
                return XMLSReturn.Error;
            if (!(refValue is DataTable))
                return shell.ThrowRef(node, XMLSError.NotDataTable);
            int index;
            if (!node.TryGetAttribute(shell, 0, out index)) // row
                return XMLSReturn.Error;
            string column;
            if (!node.TryGetAttribute(shell, 1, out column)) // column
                return XMLSReturn.Error;

            ArrayList array = new ArrayList();
            try
            {
                DataTable dtable = refValue as DataTable;
                string data = Convert.ToString(dtable.Rows[index][column]);
                StringReader reader = new StringReader(data);
                XmlTextReader xreader = new XmlTextReader(reader);
                xreader.XmlResolver = null;
                xreader.MoveToContent();
                // The loop walks sibling item elements at the depth of the first one found.
                if (xreader.ReadToDescendant("item"))
                do
                {
                    // Only item texts are kept, in document order, and name attributes are
                    // ignored; the example above gives ["1", "2"].
                    array.Add(
                        xreader.ReadString());
                }
                while (xreader.ReadToNextSibling("item"));
                node.SetReturnValue(shell, array);
            }
            catch
            {
                node.SetReturnValue(shell, null);
            }
            return XMLSReturn.OK;
        }

        //<method name="list" xrefReq="true">
        //    <param name="format"/>
        //    <param name="var"/>
        //    <param name="pos"/>
        //</method>
        public static XMLSReturn List(XMLSShell shell, XMLSNode node)
        {
            object refValue;
            if (!node.TryGetRef(shell, out refValue))
                return XMLSReturn.Error;
            if (!(refValue is DataTable))
                return shell.ThrowRef(node, XMLSError.NotDataTable);
            object objFormat;
            if (!node.TryGetAttribute(shell, 0, out objFormat)) // format
                return XMLSReturn.Error;
            XMLSTextFormat format;

            // A prebuilt XMLSTextFormat is used as is; any other value is turned into a string and
            // passed to the XMLSTextFormat constructor.
            if (objFormat is XMLSTextFormat)
            {
                format = (XMLSTextFormat)objFormat;
            }
            else
            {
                format = new XMLSTextFormat(Convert.ToString(objFormat));
            }

            string var = null;
            if (node.ContainsAttribute(1))
                if (!node.TryGetAttribute(shell, 1, out var)) // var
                    return XMLSReturn.Error;

            string pos = null;
            if (node.ContainsAttribute(2))
                if (!node.TryGetAttribute(shell, 2, out pos)) // pos
                    return XMLSReturn.Error;

            DataTable table = (DataTable)refValue;
            XMLSReturn ret = XMLSReturn.OK;
            StringBuilder buf = new StringBuilder();
            // max is read once, so rows added by the children during the loop are not visited.
            for (int cur = 0, max = table.Rows.Count; cur < max; cur++)
            {

                if (pos != null)
                {
                    // 280 equals XMLSTagReturn.Int, so pos holds the zero-based row index: 0, 1, 2
                    // for a 3-row table.
                    shell.SetVarObject(pos, 280, cur);
                }

                if (var != null)
                {
                    shell.SetVarObject(var, 340, table.Rows[cur]);
                }

                if (node.Children != null)
                {
                    // Runs the children once per row. With no children ret stays OK from its
                    // start, so every row is formatted.
                    ret = shell.Script.Parse(shell, node);
                }

                // Break stops the loop but still returns the text gathered so far. Any result
                // other than OK or Break, such as an error or a Return from a nested return tag,
                // leaves at once without setting a return value.
                if (ret == XMLSReturn.Break)
                    break;
                else if (ret == XMLSReturn.OK)
                {
                    // The row is formatted after its children have run, and its output is appended
                    // to the shared buffer.
                    ret = format.Parse(shell, node, table.Rows[cur], buf);
                    if (ret != XMLSReturn.OK)
                        return ret;
                }
                else
                {
                    return ret;
                }

            }

            // For an empty table the return value is the empty string.
            node.SetReturnValue(shell, buf.ToString());

            return XMLSReturn.OK;

        }

        //<method name="foreach" xrefReq="true">
        //    <param name="var"/>
        //    <param name="pos"/>
        //</method>
        public static XMLSReturn Foreach(XMLSShell shell, XMLSNode node)
        {
            object refValue;
            if (!node.TryGetRef(shell, out refValue))
                return XMLSReturn.Error;
            if (!(refValue is DataTable))
                return shell.ThrowRef(node, XMLSError.NotDataTable);

            string var = null;
            if (node.ContainsAttribute(0))
                if (!node.TryGetAttribute(shell, 0, out var)) // var
                    return XMLSReturn.Error;

            string pos = null;
            if (node.ContainsAttribute(1))
                if (!node.TryGetAttribute(shell, 1, out pos)) // pos
                    return XMLSReturn.Error;

            DataTable table = (DataTable)refValue;
            XMLSReturn ret = XMLSReturn.OK;
            StringBuilder buf = new StringBuilder();
            for (int cur = 0, max = table.Rows.Count; cur < max; cur++)
            {
                // Without children no variables are set and ret stays OK, so the loop simply runs
                // through and the method yields OK.
                if(node.Children != null)
                {

                    if (pos != null)
                    {
                        shell.SetVarObject(pos, 280, cur);
                    }
                    if (var != null)
                    {
                        shell.SetVarObject(var, 340, table.Rows[cur]);
                    }

                    ret = shell.Script.Parse(shell, node);
                }

                // Break ends the loop normally with OK; any other non-OK result is passed straight
                // back to the caller.
                if (ret == XMLSReturn.Break)
                    break;
                if (ret != XMLSReturn.OK)
                    return ret;

            }

            return XMLSReturn.OK;

        }

        //<method name="count">
        //</method>
        public static XMLSReturn Count(XMLSShell shell, XMLSNode node)
        {
            object refValue;
            if (!node.TryGetRef(shell, out refValue))
                return XMLSReturn.Error;
            if (!(refValue is DataTable))
                return shell.ThrowRef(node, XMLSError.NotDataTable);
            node.SetReturnValue(shell, ((DataTable)refValue).Rows.Count);
            return XMLSReturn.OK;
        }

    }

}
