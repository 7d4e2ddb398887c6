/*
 * Handlers for conditional tags. Each reads its attributes from the node and decides whether the
 * condition holds, and only then parses the node's own body through shell.Script.Parse. A body
 * that finishes with OK is reported as Jump, and any other code from the body, such as Error,
 * passes up unchanged. A false condition returns OK without touching the body. Default tests one
 * value for truth, Equal and NotEqual compare by type, and the four ordering methods compare as
 * doubles.
 */
using System;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    class XMLSTagIfMethod
    {
        /// <summary>
        /// Truth test on attribute 0: null is false, a string is true unless empty, an int or
        /// double is true unless zero, and any other non-null object is true without its value
        /// being inspected. So the string "0" is true while the number 0 is false.
        /// </summary>
        public static XMLSReturn Default(XMLSShell shell, XMLSNode node)
        {
            object obj;
            bool match = false;
            if (!node.TryGetAttribute(shell, 0, out obj))
            {
                return XMLSReturn.Error;
            }
            if (obj != null)
            {
                if (obj is String)
                {
                    if (obj.ToString() != "")
                    {
                        match = true;
                    }
                }
                else if (obj is int || obj is double)
                {
                    if (Convert.ToDouble(obj) != 0)
                    {
                        match = true;
                    }
                }
                else
                {
                    match = true;
                }
            }

            if (match)
            {
                // The body is parsed with the same shell, not a new one as in a non-Sub call.
                XMLSReturn code = shell.Script.Parse(shell, node);
                if (code == XMLSReturn.OK)
                {
                    return XMLSReturn.Jump;
                }
                return code;
            }
            return XMLSReturn.OK;
        }

        /// <summary>
        /// Equality has three cases. If either side is null, only two nulls match; if both are
        /// double, they compare numerically; otherwise both go through Convert.ToString and compare
        /// as text. An int 1 and a double 1.0 both print as "1" and match, but the strings "1" and
        /// "1.0" do not.
        /// </summary>
        public static XMLSReturn Equal(XMLSShell shell, XMLSNode node)
        {
            bool match = false;
            object obj1, obj2;
            if (!node.TryGetAttribute(shell, 0, out obj1))
            {
                return XMLSReturn.Error;
            }
            if (!node.TryGetAttribute(shell, 1, out obj2))
            {
                return XMLSReturn.Error;
            }
            // The null branch is needed because Convert.ToString(null) gives an empty string,
            // which would otherwise make null equal to "".
            if (obj1 == null || obj2 == null)
            {
                if (obj1 == obj2)
                {
                    match = true;
                }
            }
            else if (obj1 is double && obj2 is double)
            {
                if (Convert.ToDouble(obj1) == Convert.ToDouble(obj2))
                {
                    match = true;
                }
            }
            else
            {
                if (Convert.ToString(obj1) == Convert.ToString(obj2))
                {
                    match = true;
                }
            }
            if (match)
            {
                XMLSReturn code = shell.Script.Parse(shell, node);
                if (code == XMLSReturn.OK)
                {
                    return XMLSReturn.Jump;
                }
                return code;
            }
            return XMLSReturn.OK;
        }

        /// <summary>
        /// NotEqual applies the same three cases with the result inverted, so a null against a
        /// non-null value matches and two nulls do not.
        /// </summary>
        public static XMLSReturn NotEqual(XMLSShell shell, XMLSNode node)
        {
            bool match = false;
            object obj1, obj2;
            if (!node.TryGetAttribute(shell, 0, out obj1))
            {
                return XMLSReturn.Error;
            }
            if (!node.TryGetAttribute(shell, 1, out obj2))
            {
                return XMLSReturn.Error;
            }
            if (obj1 == null || obj2 == null)
            {
                if (obj1 != obj2)
                {
                    match = true;
                }
            }
            else if (obj1 is double && obj2 is double)
            {
                if (Convert.ToDouble(obj1) != Convert.ToDouble(obj2))
                {
                    match = true;
                }
            }
            else
            {
                if (Convert.ToString(obj1) != Convert.ToString(obj2))
                {
                    match = true;
                }
            }

            if (match)
            {
                XMLSReturn code = shell.Script.Parse(shell, node);
                if (code == XMLSReturn.OK)
                {
                    return XMLSReturn.Jump;
                }
                return code;
            }
            return XMLSReturn.OK;
        }

        public static XMLSReturn Less(XMLSShell shell, XMLSNode node)
        {
            object obj1, obj2;
            if (!node.TryGetAttribute(shell, 0, out obj1))
            {
                return XMLSReturn.Error;
            }
            if (!node.TryGetAttribute(shell, 1, out obj2))
            {
                return XMLSReturn.Error;
            }
            double d1;
            double d2;
            // Attribute 0 is converted first, so when both fail the error reports index 0; a
            // failed conversion returns whatever ThrowError gives rather than a fixed Error.
            try
            {
                d1 = Convert.ToDouble(obj1);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.TypeConvert, 0);
            }

            try
            {
                d2 = Convert.ToDouble(obj2);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.TypeConvert, 1);
            }
            if (d1 < d2)
            {
                XMLSReturn code = shell.Script.Parse(shell, node);
                if (code == XMLSReturn.OK)
                {
                    return XMLSReturn.Jump;
                }
                return code;
            }
            return XMLSReturn.OK;
        }

        /// <summary>
        /// Same as Less, but also matches when equal; for example, 3 and "3" both become 3.0 and
        /// the body runs.
        /// </summary>
        public static XMLSReturn LessEqual(XMLSShell shell, XMLSNode node)
        {
            object obj1, obj2;
            if (!node.TryGetAttribute(shell, 0, out obj1))
            {
                return XMLSReturn.Error;
            }
            if (!node.TryGetAttribute(shell, 1, out obj2))
            {
                return XMLSReturn.Error;
            }
            double d1;
            double d2;
            try
            {
                d1 = Convert.ToDouble(obj1);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.TypeConvert, 0);
            }

            try
            {
                d2 = Convert.ToDouble(obj2);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.TypeConvert, 1);
            }

            if (d1 <= d2)
            {
                XMLSReturn code = shell.Script.Parse(shell, node);
                if (code == XMLSReturn.OK)
                {
                    return XMLSReturn.Jump;
                }
                return code;
            }
            return XMLSReturn.OK;
        }

        /// <summary>
        /// Matches only when the first value is strictly larger; any comparison involving NaN is
        /// false, so such a pair never runs the body.
        /// </summary>
        public static XMLSReturn Greater(XMLSShell shell, XMLSNode node)
        {
            object obj1, obj2;
            if (!node.TryGetAttribute(shell, 0, out obj1))
            {
                return XMLSReturn.Error;
            }
            if (!node.TryGetAttribute(shell, 1, out obj2))
            {
                return XMLSReturn.Error;
            }
            double d1;
            double d2;
            try
            {
                d1 = Convert.ToDouble(obj1);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.TypeConvert, 0);
            }

            try
            {
                d2 = Convert.ToDouble(obj2);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.TypeConvert, 1);
            }

            if (d1 > d2)
            {
                XMLSReturn code = shell.Script.Parse(shell, node);
                if (code == XMLSReturn.OK)
                {
                    return XMLSReturn.Jump;
                }
                return code;
            }
            return XMLSReturn.OK;
        }

        /// <summary>
        /// Mirrors LessEqual with the operands' roles swapped: 5 against 5, or 6 against 5, runs
        /// the body.
        /// </summary>
        public static XMLSReturn GreaterEqual(XMLSShell shell, XMLSNode node)
        {
            object obj1, obj2;
            if (!node.TryGetAttribute(shell, 0, out obj1))
            {
                return XMLSReturn.Error;
            }
            if (!node.TryGetAttribute(shell, 1, out obj2))
            {
                return XMLSReturn.Error;
            }
            double d1;
            double d2;
            try
            {
                d1 = Convert.ToDouble(obj1);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.TypeConvert, 0);
            }

            try
            {
                d2 = Convert.ToDouble(obj2);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.TypeConvert, 1);
            }

            if (d1 >= d2)
            {
                XMLSReturn code = shell.Script.Parse(shell, node);
                if (code == XMLSReturn.OK)
                {
                    return XMLSReturn.Jump;
                }
                return code;
            }
            return XMLSReturn.OK;
        }

    }
}
