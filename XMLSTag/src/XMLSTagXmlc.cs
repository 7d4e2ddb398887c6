/*
 * Runs an xmlc tag whose value attribute holds XML markup. On first use, method code 1 parses the
 * markup, caches the root element in node.Instance and switches the node to method code 0, so
 * later runs skip parsing and go straight to Execute. Execute dispatches on the root element's
 * name to the switch, select or input handler in XMLSTagXmlcMethod; any other name does nothing
 * and yields OK.
 */
using System;
using System.Web;
using System.Xml;
using System.Data;
using System.Xml.Xsl;
using WELVINIA;
using XMLSCore;
using XMLSDb;
using System.Web.SessionState;

namespace XMLSTag
{
    public class XMLSTagXmlc
    {
        public static XMLSReturn Parse(
            XMLSShell shell,
            XMLSNode node
        )
        {
            string xml; // xml
            XmlDocument xdoc;
            switch (node.MethodCode)
            {
                case 0:
                    return Execute(shell, node);
                case 1:
                    // A node that already holds an element is not parsed again even while its code
                    // is still 1.
                    if (node.Instance == null)
                    {
                        if (!node.TryGetAttribute(shell, 0, out xml))
                            return XMLSReturn.Error;
                        xdoc = new XmlDocument();
                        xdoc.XmlResolver = null;
                        try
                        {
                            xdoc.LoadXml(xml);
                            node.Instance = xdoc.DocumentElement;
                        }
                        catch (Exception e)
                        {
                            // Malformed markup is reported as NotXMLFormat with the parser's
                            // message, and Instance and MethodCode stay unchanged, so the next run
                            // tries to parse again.
                            return shell.ThrowError(node, XMLSError.NotXMLFormat, e.Message);
                        }
                        node.MethodCode = 0;
                    }
                    return Execute(shell, node);
                default:
                    return XMLSReturn.OK;
            }
        }


        static public XMLSReturn Execute(
            XMLSShell shell,
            XMLSNode node
        )
        {

            XmlNode xnode = node.Instance as XmlNode;
            switch (xnode.Name)
            {
                case "switch":
                    return XMLSTagXmlcMethod.Switch(shell, node);

                case "select":
                    return XMLSTagXmlcMethod.Select(shell, node);

                case "input":
                    return XMLSTagXmlcMethod.Input(shell, node);

            }
            return XMLSReturn.OK;
        }

        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                case "":
                    // The unnamed method starts at code 1, the parse step, with return code 270
                    // (String).
                    return new int[] { 1, 270 };
            }
            return null;
        }

        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 1:
                    return new string[] { "value" };
            }
            return null;
        }

    }
}
