/*
 * Script tags for debugging and error trapping. GetMethodCode turns a method name into a code and
 * a return type, and GetParameters lists the attribute names for that code by position. Parse
 * sends the node's MethodCode to a handler in XMLSTagDebugMethod. The try handlers only set or
 * read Try and TryMessage on the shell, which later tags in the same shell can see. Default
 * formats a value and hands it to the global AppCommand callback when one is set.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    class XMLSTagDebugMethod
    {
        public static XMLSReturn Default(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetAttribute(shell, 0, out value))
            {
                return XMLSReturn.Error;
            }
            // Output starts with attribute 0's description and "=", then puts each collection item
            // on its own line, indented two spaces; for example, description x and a Hashtable
            // holding a→1 give "x=\r\n  a:1".
            StringBuilder sb = new StringBuilder();
            sb.Append(node.GetAttributeDescription(0) + "=");
            if (value is Hashtable)
            {
                foreach (DictionaryEntry de in (Hashtable)value)
                {
                    sb.AppendFormat("\r\n  {0}:{1}", de.Key, de.Value);
                }
            }
            else if (value is DataRow)
            {
                // A DataRow prints every column as name:value, and Convert.ToString turns DBNull
                // into an empty string.
                for (int i = 0; i < ((DataRow)value).Table.Columns.Count; ++i)
                {
                    sb.AppendFormat("\r\n  {0}:{1}", ((DataRow)value).Table.Columns[i].ColumnName, Convert.ToString(((DataRow)value)[i]));
                }
            }
            else if (value is ArrayList)
            {
                for (int i = 0; i < ((ArrayList)value).Count; ++i)
                {
                    sb.AppendFormat("\r\n  {0}", ((ArrayList)value)[i]);
                }
            }
            else
            {
                sb.Append(value);
            }
            // Without an AppCommand callback the text is built and dropped, and the method still
            // returns OK.
            if (XMLSGlobal.AppCommand != null)
            {
                XMLSGlobal.AppCommand(1, shell.Environ.ROOT + "?xmls=" + shell.Environ.FILE, sb.ToString());
            }
            return XMLSReturn.OK;
        }

        public static XMLSReturn BeginTry(XMLSShell shell, XMLSNode node)
        {
            shell.Try = true;
            return XMLSReturn.OK;
        }
        /// <summary>
        /// EndTry clears both the message and the flag, while ClearTry clears only the message, so
        /// trapping stays on.
        /// </summary>
        public static XMLSReturn EndTry(XMLSShell shell, XMLSNode node)
        {
            shell.TryMessage = null;
            shell.Try = false;
            return XMLSReturn.OK;
        }

        public static XMLSReturn ClearTry(XMLSShell shell, XMLSNode node)
        {
            shell.TryMessage = null;
            return XMLSReturn.OK;
        }

        public static XMLSReturn IsTry(XMLSShell shell, XMLSNode node)
        {
            // IsTry answers 1 whenever any message is stored, even an empty string, and 0 only
            // when it is null.
            if (shell.TryMessage != null)
            {
                node.SetReturnValue(shell, 1);
            }
            else
            {
                node.SetReturnValue(shell, 0);
            }
            return XMLSReturn.OK;
        }

        public static XMLSReturn GetTry(XMLSShell shell, XMLSNode node)
        {
            node.SetReturnValue(shell, shell.TryMessage);
            return XMLSReturn.OK;
        }

        public static XMLSReturn WriteLog(XMLSShell shell, XMLSNode node)
        {
            int level;
            // Attribute 0 is read as an int level and attribute 1 as the message string, matching
            // the order in GetParameters(7); either failed read returns Error before anything is
            // logged.
            if (!node.TryGetAttribute(shell, 0, out level))
            {
                return XMLSReturn.Error;
            }
            string message;
            if (!node.TryGetAttribute(shell, 1, out message))
            {
                return XMLSReturn.Error;
            }

            shell.Environ.WriteCurrentLog(level, message);
            return XMLSReturn.OK;
        }
    }

    class XMLSTagDebug
    {
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            switch (node.MethodCode)
            {
                case 1: return XMLSTagDebugMethod.Default(shell, node);
                case 2: return XMLSTagDebugMethod.BeginTry(shell, node);
                case 3: return XMLSTagDebugMethod.EndTry(shell, node);
                case 4: return XMLSTagDebugMethod.IsTry(shell, node);
                case 5: return XMLSTagDebugMethod.GetTry(shell, node);
                case 6: return XMLSTagDebugMethod.ClearTry(shell, node);
                case 7: return XMLSTagDebugMethod.WriteLog(shell, node);
            }

            // Codes outside 1 to 7 fall through and return OK without calling a handler.
            return XMLSReturn.OK;
        }

        public static int[] GetMethodCode(string name)
        {
            // Each entry is {method code, return type}, with -1 where no XMLSValueType is given;
            // the empty name selects Default.
            switch (name)
            {
                case "": return new int[] { 1, (int)XMLSValueType.Object };
                case "beginTry": return new int[] { 2, -1 };
                case "endTry": return new int[] { 3, -1 };
                case "isTry": return new int[] { 4, (int)XMLSValueType.Boolean };
                case "getTry": return new int[] { 5, (int)XMLSValueType.String };
                case "clearTry": return new int[] { 6, -1 };
                case "writeLog": return new int[] { 7, -1 };
            }
            return null;
        }

        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 1: return new string[] { "value" };
                case 2: return null;
                case 3: return null;
                case 4: return null;
                case 5: return null;
                case 6: return null;
                case 7: return new string[] { "level", "message" };
            }
            return null;
        }
    }
}
