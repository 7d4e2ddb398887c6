/*
 * Maps script array method names to numeric codes and dispatches those codes to XMLSTagArrayMethod
 * handlers. GetMethodCode turns a name into a code pair. GetParameters lists the attribute names
 * for a code by position. Parse later routes a node carrying that code to its handler. The three
 * switches have to agree: a name added to GetMethodCode needs a matching case in Parse and, if it
 * takes attributes, an entry in GetParameters.
 */
using System;
using System.Collections.Generic;
using XMLSCore;
using WELVINIA;

namespace XMLSTag
{
    class XMLSTagArray
    {
        #region Parse
        /// <summary>
        /// Routes node.MethodCode to its handler. Each handler gets the same shell and node, and
        /// its result is passed back unchanged.
        /// </summary>
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            switch (node.MethodCode)
            {
                case 0:
                    return XMLSTagArrayMethod.New(shell, node);

                // Three codes share one handler. Get receives the node itself, so node.MethodCode
                // still tells it whether 1, 14 or 15 was requested.
                case 1://get
                case 14://getNumber
                case 15://getDatetime                    
                    return XMLSTagArrayMethod.Get(shell, node);

                case 2:
                    return XMLSTagArrayMethod.Set(shell, node);

                case 3:
                    return XMLSTagArrayMethod.Add(shell, node);

                case 4:
                    return XMLSTagArrayMethod.Clear(shell, node);

                case 5:
                    return XMLSTagArrayMethod.Count(shell, node);

                case 6:
                    return XMLSTagArrayMethod.Remove(shell, node);

                case 7:
                    return XMLSTagArrayMethod.List(shell, node);

                case 8:
                    return XMLSTagArrayMethod.Foreach(shell, node);

                case 9:
                    return XMLSTagArrayMethod.Merge(shell, node);

                case 10:
                    return XMLSTagArrayMethod.Load(shell, node);

                case 11:
                    return XMLSTagArrayMethod.LoadXml(shell, node);

                case 12:
                    return XMLSTagArrayMethod.Save(shell, node);

                case 13:
                    return XMLSTagArrayMethod.ToString(shell, node);

                case 16:
                    return XMLSTagArrayMethod.Distinct(shell, node);

                case 17:
                    return XMLSTagArrayMethod.IndexOf(shell, node);

            }

            // A code with no case here does nothing and reports Normal rather than an error.
            return XMLSReturn.Normal;
        }
        #endregion

        #region GetMethodCode
        /// <summary>
        /// Returns a two-element array whose first element is the code Parse switches on; the
        /// second is a per-method value kept as given, and it is -1 for several methods. For
        /// example, "count" yields {5, 280}, Parse sends 5 to Count, and GetParameters(5) is null
        /// because count takes no attributes.
        /// </summary>
        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                // The empty name is the bare tag with no method. It maps to code 0, which Parse
                // sends to New.
                case "":
                    return new int[] { 0, 320 };

                case "get":
                    return new int[] { 1, 270 };

                case "set":
                    return new int[] { 2, -1 };

                case "add":
                    return new int[] { 3, -1 };

                case "clear":
                    return new int[] { 4, -1 };

                case "count":
                    return new int[] { 5, 280 };

                case "remove":
                    return new int[] { 6, -1 };

                case "list":
                    return new int[] { 7, 270 };

                case "foreach":
                    return new int[] { 8, -1 };

                case "merge":
                    return new int[] { 9, -1 };

                case "load":
                    return new int[] { 10, 320 };

                // Names are matched case-sensitively, so "loadXml" and "loadxml" are different
                // names.
                case "loadXml":
                    return new int[] { 11, 320 };

                case "save":
                    return new int[] { 12, -1 };

                case "toString":
                    return new int[] { 13, 270 };

                case "getNumber":
                    return new int[] { 14, 280 };

                case "getDatetime":
                    return new int[] { 15, 290 };

                case "distinct":
                    return new int[] { 16, -1 };

                case "indexOf":
                    return new int[] { 17, 280 };

                // Unknown names give null, so a caller reading either element has to handle the
                // null first.
                default:
                    return null;
            }
        }
        #endregion

        #region GetParameters
        /// <summary>
        /// Lists the attribute names of each method code in positional order.
        /// </summary>
        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 0:

                    return new string[] { "value" };

                case 1:

                    return new string[] { "id" };

                case 2:

                    return new string[] { "id", "value" };

                case 3:

                    return new string[] { "value" };

                case 4:

                    // Null marks a code that takes no attributes: clear, count, toString and
                    // distinct return it, and so does any unknown code.
                    return null;

                case 5:

                    return null;

                case 6:

                    return new string[] { "id" };

                case 7:

                    // list takes a format plus the names of the value and id variables; foreach
                    // takes only the two variable names.
                    return new string[] { "format", "varValue", "varId" };

                case 8:

                    return new string[] { "varValue", "varId" };

                case 9:

                    return new string[] { "value" };

                case 10:

                    return new string[] { "path" };

                case 11:

                    return new string[] { "value" };

                case 12:

                    return new string[] { "path" };

                case 13:

                    return null;

                case 14:

                    // getNumber and getDatetime take the same single id as get, matching their
                    // shared handler in Parse.
                    return new string[] { "id" };

                case 15:

                    return new string[] { "id" };

                case 16:

                    return null;

                case 17:

                    return new string[] { "value", "start" };

                default:

                    return null;
            }
        }
        #endregion
    }
}
