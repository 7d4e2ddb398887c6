/*
 * Registers one method under the empty name, with code 0, a return type slot of -1 and one "value"
 * attribute; Parse returns OK without reading the node.
 */
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    class XMLSTagCase
    {
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            return XMLSReturn.OK;
        }

        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                case "": return new int[] { 0, -1 };
            }
            return null;
        }

        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 0: return new string[] { "value" };
            }
            return null;
        }

    }
}
