/*
 * Implements a return tag. Parse evaluates attribute 0 when it is present, stores the result in
 * shell.Return and reports XMLSReturn.Return so the caller can stop. Without the attribute it
 * still reports Return but leaves shell.Return unchanged. GetMethodCode and GetParameters map the
 * unnamed method to code 0 with the single parameter value.
 */
using System.Web;
using System.Xml.Xsl;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    public class XMLSTagReturn
    {
        // Return-code constants (the tag code of a method's result) read by the window tags (XMLSTagWin).
        public const int None = -1;
        public const int Unknown = 260;
        public const int String = 270;
        public const int Int = 280;

        public static XMLSReturn Parse(
            XMLSShell shell,
            XMLSNode node
        )
        {
            XMLSVar data;

            if (node.ContainsAttribute(0))
            {
                // A failed evaluation yields Error before shell.Return is touched, so any earlier
                // return value survives.
                if (!node.TryGetAttribute(shell, 0, out data))
                    return XMLSReturn.Error;

                shell.Return = data;
            }


            return XMLSReturn.Return;

        }

        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                case "":
                    // The pair is method code 0 and return code -1, which equals None above.
                    return new int[] { 0, -1 };
            }
            return null;
        }

        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 0:
                    return new string[] { "value" };
            }
            return null;
        }

        public static int GetReturnCode(int methodCode)
        {
            return -1;
        }

    }
}
