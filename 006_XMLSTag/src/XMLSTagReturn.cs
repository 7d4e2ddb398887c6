using System.Web;
using System.Xml.Xsl;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    class XMLSTagReturn
    {
        public static XMLSReturn Parse(
            XMLSShell shell,
            XMLSNode node
        )
        {
            XMLSVar data;

            if (node.ContainsAttribute(0))
            {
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
