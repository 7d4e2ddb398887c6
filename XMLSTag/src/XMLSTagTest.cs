/*
 * Method table and dispatcher for test tags. GetMethodCode maps a method name to a code and a
 * return value type, and GetParameters names the attributes each code reads by position. Parse
 * routes the node's MethodCode to the handler in XMLSTagTestMethod. The code numbers are the only
 * link between the three switches, so they must be changed together.
 */
using System;
using System.Data;
using WELVINIA;
using XMLSCore;
using XMLSDb;

namespace XMLSTag
{
    class XMLSTagTest
    {
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            // Unlike the while table, code 0, chosen by the empty name, has a handler here, New;
            // codes outside 0 to 15 return OK with no handler run.
            switch (node.MethodCode)
            {
                case 0: return XMLSTagTestMethod.New(shell, node);
                case 1: return XMLSTagTestMethod.IsNumber(shell, node);
                case 2: return XMLSTagTestMethod.IsDatetime(shell, node);
                case 3: return XMLSTagTestMethod.IsMatch(shell, node);
                case 4: return XMLSTagTestMethod.NotNumber(shell, node);
                case 5: return XMLSTagTestMethod.NotDatetime(shell, node);
                case 6: return XMLSTagTestMethod.NotMatch(shell, node);
                case 7: return XMLSTagTestMethod.Equal(shell, node);
                case 8: return XMLSTagTestMethod.NotEqual(shell, node);
                case 9: return XMLSTagTestMethod.Less(shell, node);
                case 10: return XMLSTagTestMethod.LessEqual(shell, node);
                case 11: return XMLSTagTestMethod.Greater(shell, node);
                case 12: return XMLSTagTestMethod.GreaterEqual(shell, node);
                case 13: return XMLSTagTestMethod.Select(shell, node);
                case 14: return XMLSTagTestMethod.Verify(shell, node);
                case 15: return XMLSTagTestMethod.GetErrorMessage(shell, node);
            }

            return XMLSReturn.OK;
        }

        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                // The empty name's return type is written as the literal 410, not as an
                // XMLSValueType member.
                case "": return new int[] { 0, 410 };
                // The is and not methods and verify return Boolean, the comparison methods and
                // select return Object, and getErrorMessage returns String.
                case "isNumber": return new int[] { 1, (int)XMLSValueType.Boolean };
                case "isDatetime": return new int[] { 2, (int)XMLSValueType.Boolean };
                case "isMatch": return new int[] { 3, (int)XMLSValueType.Boolean };
                case "notNumber": return new int[] { 4, (int)XMLSValueType.Boolean };
                case "notDatetime": return new int[] { 5, (int)XMLSValueType.Boolean };
                case "notMatch": return new int[] { 6, (int)XMLSValueType.Boolean };
                case "equal": return new int[] { 7, (int)XMLSValueType.Object };
                case "notEqual": return new int[] { 8, (int)XMLSValueType.Object };
                case "less": return new int[] { 9, (int)XMLSValueType.Object };
                case "lessEqual": return new int[] { 10, (int)XMLSValueType.Object };
                case "gerater": return new int[] { 11, (int)XMLSValueType.Object };
                case "geraterEqual": return new int[] { 12, (int)XMLSValueType.Object };
                case "select": return new int[] { 13, (int)XMLSValueType.Object };
                case "verify": return new int[] { 14, (int)XMLSValueType.Boolean };
                case "getErrorMessage": return new int[] { 15, (int)XMLSValueType.String };
            }
            return null;
        }

        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 0: return new string[] { "value" };
                case 1: return new string[] { "value" };
                case 2: return new string[] { "value" };
                // Only the match pair, codes 3 and 6, take a pattern as attribute 1.
                case 3: return new string[] { "value", "pattern" };
                case 4: return new string[] { "value" };
                case 5: return new string[] { "value" };
                case 6: return new string[] { "value", "pattern" };
                // Codes 7 to 12 all take the same four attributes: value at 0, compare at 1, and
                // trueValue and falseValue at 2 and 3.
                case 7: return new string[] { "value", "compare", "trueValue", "falseValue" };
                case 8: return new string[] { "value", "compare", "trueValue", "falseValue" };
                case 9: return new string[] { "value", "compare", "trueValue", "falseValue" };
                case 10: return new string[] { "value", "compare", "trueValue", "falseValue" };
                case 11: return new string[] { "value", "compare", "trueValue", "falseValue" };
                case 12: return new string[] { "value", "compare", "trueValue", "falseValue" };
                // select takes value, map and default; verify takes value and key.
                case 13: return new string[] { "value", "map", "default" };
                case 14: return new string[] { "value", "key" };
                // getErrorMessage takes no attributes, shown by null, the same value returned for
                // an unknown code.
                case 15: return null;
            }
            return null;
        }
    }
}
