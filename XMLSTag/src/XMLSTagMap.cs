/*
 * Turns a map tag's method name into a numeric code, lists the parameter names for each code, and
 * sends a node by code to the matching XMLSTagMapMethod handler. GetMethodCode assigns codes 0–21,
 * Parse switches on those same codes and GetParameters is keyed on them, so a renumbering must be
 * applied to all three switches together. Codes 1, 12 and 13 all reach the single Get handler.
 * Because that handler receives the whole node, including its MethodCode, it can still tell the
 * three apart.
 */
using System;
using System.Collections.Generic;
using XMLSCore;
using WELVINIA;

namespace XMLSTag
{
    class XMLSTagMap
    {
        #region Run
        /// <summary>
        /// Every listed case returns at once, so no case falls through into another.
        /// </summary>
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            switch (node.MethodCode)
            {
                case 0:
                    return XMLSTagMapMethod.New(shell, node);

                // The three codes reach Get the same way. They differ only in the second element
                // GetMethodCode pairs with them: 270 for get, 280 for getNumber and 290 for
                // getDatetime.
                case 1:
                //get
                case 12:
                //getNumber
                case 13:
                    //getDatetime
                    return XMLSTagMapMethod.Get(shell, node);

                case 2:
                    return XMLSTagMapMethod.Set(shell, node);

                case 3:
                    return XMLSTagMapMethod.Add(shell, node);

                case 4:
                    return XMLSTagMapMethod.Clear(shell, node);

                case 5:
                    return XMLSTagMapMethod.Count(shell, node);

                case 6:
                    return XMLSTagMapMethod.List(shell, node);

                case 7:
                    return XMLSTagMapMethod.HtmlEncode(shell, node);

                case 8:
                    return XMLSTagMapMethod.HtmlDecode(shell, node);

                case 9:
                    return XMLSTagMapMethod.Md5(shell, node);

                case 10:
                    return XMLSTagMapMethod.Load(shell, node);

                case 11:
                    return XMLSTagMapMethod.Save(shell, node);

                case 14:
                    return XMLSTagMapMethod.Remove(shell, node);

                case 15:
                    return XMLSTagMapMethod.Merge(shell, node);

                case 16:
                    return XMLSTagMapMethod.LoadXml(shell, node);

                case 17:
                    // Called with (shell, node), so this is a static member of XMLSTagMapMethod
                    // rather than object.ToString, which takes no arguments.
                    return XMLSTagMapMethod.ToString(shell, node);

                case 18:
                    return XMLSTagMapMethod.GetGlobal(shell, node);

                case 19:
                    return XMLSTagMapMethod.SetGlobal(shell, node);

                case 20:
                    return XMLSTagMapMethod.LoadGlobal(shell, node);

                case 21:
                    return XMLSTagMapMethod.SaveGlobal(shell, node);

            }

            // Reached only for codes with no case above, for example 22 or -1.
            return XMLSReturn.Normal;
        }
        #endregion

        #region GetMethodCode
        /// <summary>
        /// Returns {code, second value}. The second value is -1 for set, add, clear, htmlEncode,
        /// htmlDecode, md5, save, remove, merge, setGlobal and saveGlobal, and is one of 270, 280,
        /// 290 or 310 for the rest. Matching is case-sensitive, so "Get" or "GET" returns null just
        /// like an unknown name.
        /// </summary>
        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                // An empty name selects code 0, which Parse sends to New; GetParameters gives it a
                // single "value" parameter.
                case "":
                    return new int[] { 0, 310 };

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

                case "list":
                    return new int[] { 6, 270 };

                case "htmlEncode":
                    return new int[] { 7, -1 };

                case "htmlDecode":
                    return new int[] { 8, -1 };

                case "md5":
                    return new int[] { 9, -1 };

                case "load":
                    return new int[] { 10, 310 };

                case "save":
                    return new int[] { 11, -1 };

                // These are numbered after save, yet Parse handles them with the same case as get
                // (code 1).
                case "getNumber":
                    return new int[] { 12, 280 };

                case "getDatetime":
                    return new int[] { 13, 290 };

                case "remove":
                    return new int[] { 14, -1 };

                case "merge":
                    return new int[] { 15, -1 };

                case "loadXml":
                    return new int[] { 16, 310 };

                case "toString":
                    return new int[] { 17, 270 };

                case "getGlobal":
                    return new int[] { 18, 270 };

                case "setGlobal":
                    return new int[] { 19, -1 };

                case "loadGlobal":
                    return new int[] { 20, 310 };

                case "saveGlobal":
                    return new int[] { 21, -1 };

                default:
                    return null;
            }
        }
        #endregion

        #region GetParameters
        /// <summary>
        /// Returns null both for codes that take no parameters (clear, count, toString, loadGlobal,
        /// saveGlobal) and for any unknown code. A null result alone therefore does not show which
        /// of the two applies.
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

                    return new string[] { "id", "value" };

                case 4:

                    return null;

                case 5:

                    return null;

                case 6:

                    // The list method takes four named parameters, the most of any map method.
                    return new string[] { "format", "range", "varValue", "varId" };

                case 7:

                    return new string[] { "value" };

                case 8:

                    return new string[] { "value" };

                case 9:

                    return new string[] { "id" };

                case 10:

                    return new string[] { "path" };

                case 11:

                    return new string[] { "path" };

                case 12:

                    return new string[] { "id" };

                case 13:

                    return new string[] { "id" };

                case 14:

                    return new string[] { "id" };

                case 15:

                    // The merge method takes a "reset" parameter in addition to the "value" to
                    // merge.
                    return new string[] { "value", "reset" };

                case 16:

                    return new string[] { "value" };

                case 17:

                    return null;

                case 18:

                    return new string[] { "id" };

                case 19:

                    return new string[] { "id", "value" };

                // The loadGlobal method takes no parameters, unlike load (code 10), which takes
                // "path".
                case 20:

                    return null;

                // Likewise, saveGlobal takes none, while save (code 11) takes "path".
                case 21:

                    return null;

                default:

                    return null;
            }
        }
        #endregion
    }
}
