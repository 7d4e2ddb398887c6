/*
 * Routes an elseif tag to one of seven checks. GetMethodCode turns the operator text into an array
 * whose first element is the code Parse switches on, and GetParameters names the inputs that code
 * reads. The empty name selects code 0, Default, which reads only a value. Each comparison
 * operator reads both a value and a compare operand.
 */
using XMLSCore;
using WELVINIA;

namespace XMLSTag
{
    class XMLSTagElseif
    {
        #region Run
        /// <summary>
        /// The shell and node pass straight to the chosen XMLSTagElseifMethod call; this method
        /// adds no checks of its own.
        /// </summary>
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            switch (node.MethodCode)
            {
                case 0:
                    return XMLSTagElseifMethod.Default(shell,node);

                case 1:
                    return XMLSTagElseifMethod.Equal(shell, node);

                case 2:
                    return XMLSTagElseifMethod.NotEqual(shell, node);

                case 3:
                    return XMLSTagElseifMethod.Less(shell, node);

                case 4:
                    return XMLSTagElseifMethod.LessEqual(shell, node);

                case 5:
                    return XMLSTagElseifMethod.Greater(shell, node);

                case 6:
                    return XMLSTagElseifMethod.GreaterEqual(shell, node);

            }

            // Codes outside 0 to 6 fall through the switch and return Normal without running any
            // check.
            return XMLSReturn.Normal;
        }
        #endregion

        #region GetMethodCode
        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                // An empty operator name maps to code 0, so an elseif with no operator uses
                // Default rather than a comparison.
                case "":
                    return new int[] { 0, -1 };

                case "==":
                    return new int[] { 1, -1 };

                // Not-equal is written "<>" here; a name such as "!=" matches no case and gets
                // null.
                case "<>":
                    return new int[] { 2, -1 };

                case "<":
                    return new int[] { 3, -1 };

                case "<=":
                    return new int[] { 4, -1 };

                case ">":
                    return new int[] { 5, -1 };

                case ">=":
                    return new int[] { 6, -1 };

                // A null result means the name is not a method of this tag.
                default:
                    return null;
            }
        }
        #endregion

        #region GetParameters
        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 0:

                    // Code 0 takes only "value"; codes 1 to 6 add "compare" as the second operand.
                    return new string[] { "value" };

                case 1:

                    return new string[] { "value", "compare" };

                case 2:

                    return new string[] { "value", "compare" };

                case 3:

                    return new string[] { "value", "compare" };

                case 4:

                    return new string[] { "value", "compare" };

                case 5:

                    return new string[] { "value", "compare" };

                case 6:

                    return new string[] { "value", "compare" };

                default:

                    return null;
            }
        }
        #endregion
    }
}
