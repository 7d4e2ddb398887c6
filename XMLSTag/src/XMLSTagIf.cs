/*
 * Maps a comparison operator name to a numeric method code, lists the parameter names each code
 * expects, and sends a node to the matching XMLSTagIfMethod handler by that code. All three
 * methods share the same numbering from 0 to 6. GetMethodCode produces the code, Parse switches on
 * it and GetParameters is keyed on it, so adding an operator means adding a case to all three
 * switches.
 */
using XMLSCore;
using WELVINIA;

namespace XMLSTag
{
    class XMLSTagIf
    {
        /// <summary>
        /// Codes outside 0–6 call no handler and return XMLSReturn.Normal.
        /// </summary>
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            switch (node.MethodCode)
            {
                case 0:
                    return XMLSTagIfMethod.Default(shell, node);
                case 1:
                    return XMLSTagIfMethod.Equal(shell, node);
                case 2:
                    return XMLSTagIfMethod.NotEqual(shell, node);
                case 3:
                    return XMLSTagIfMethod.Less(shell, node);
                case 4:
                    return XMLSTagIfMethod.LessEqual(shell, node);
                case 5:
                    return XMLSTagIfMethod.Greater(shell, node);
                case 6:
                    return XMLSTagIfMethod.GreaterEqual(shell,node);
                default: return XMLSReturn.Normal;
            }
        }

        /// <summary>
        /// The first element of the result is the method code, and the second is -1 for every
        /// operator here. Unknown names give null, so "!=" is not recognized; only "&lt;&gt;" is.
        /// </summary>
        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                case "": return new int[] { 0, -1 };
                case "==": return new int[] { 1, -1 };
                case "<>": return new int[] { 2, -1 };
                case "<": return new int[] { 3, -1 };
                case "<=": return new int[] { 4, -1 };
                case ">": return new int[] { 5, -1 };
                case ">=": return new int[] { 6, -1 };
                default: return null;
            }
        }

        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                // Code 0, chosen by an empty name, takes only "value", while codes 1–6 also take
                // "compare".
                case 0: return new string[] { "value" };
                case 1: return new string[] { "value", "compare" };
                case 2: return new string[] { "value", "compare" };
                case 3: return new string[] { "value", "compare" };
                case 4: return new string[] { "value", "compare" };
                case 5: return new string[] { "value", "compare" };
                case 6: return new string[] { "value", "compare" };
                default: return null;
            }
        } 
    }
}
