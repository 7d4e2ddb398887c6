/*
 * Method table and dispatcher for while tags, where the method name is a comparison operator. The
 * names "=", "<>", "<", "<=", ">" and ">=" map to codes 1 to 6, each reading value and compare
 * attributes. Parse passes the code to the matching XMLSTagWhileMethod handler.
 */
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    class XMLSTagWhile
    {
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            switch (node.MethodCode)
            {
                case 1: return XMLSTagWhileMethod.Equal(shell, node);
                case 2: return XMLSTagWhileMethod.NotEqual(shell, node);
                case 3: return XMLSTagWhileMethod.Less(shell, node);
                case 4: return XMLSTagWhileMethod.LessEqual(shell, node);
                case 5: return XMLSTagWhileMethod.Greater(shell, node);
                case 6: return XMLSTagWhileMethod.GreaterEqual(shell, node);
            }

            return XMLSReturn.OK;
        }

        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                // The empty name gets code 0, which has no Parse case and no parameter list, so
                // such a node returns OK without a handler running.
                case "": return new int[] { 0, -1 };
                case "=": return new int[] { 1, -1 };
                case "<>": return new int[] { 2, -1 };
                case "<": return new int[] { 3, -1 };
                case "<=": return new int[] { 4, -1 };
                case ">": return new int[] { 5, -1 };
                case ">=": return new int[] { 6, -1 };
            }
            return null;
        }

        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                // For every operator, value is attribute 0 and compare is attribute 1.
                case 1: return new string[] { "value", "compare" };
                case 2: return new string[] { "value", "compare" };
                case 3: return new string[] { "value", "compare" };
                case 4: return new string[] { "value", "compare" };
                case 5: return new string[] { "value", "compare" };
                case 6: return new string[] { "value", "compare" };
            }
            return null;
        }
    }
}
