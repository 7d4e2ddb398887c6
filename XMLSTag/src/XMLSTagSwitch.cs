/*
 * Runs a switch tag. Attribute 0 is evaluated as a string and compared with the Value of each
 * child tagged 150, and the first equal child is run through shell.Script.Parse and its result
 * returned. If none matches, a child tagged 151 is run instead; with neither, the tag yields OK.
 * Method code 1 (select) is handed off to XMLSTagTestMethod.Select.
 */
using System.Web;
using System.Xml.Xsl;
using WELVINIA;
using XMLSCore;
using System.Collections.Generic;

namespace XMLSTag
{
    class XMLSTagSwitch
    {

        public static XMLSReturn Parse(
            XMLSShell shell,
            XMLSNode node
        )
        {

            if (node.MethodCode == 1)
                return XMLSTagTestMethod.Select(shell, node);

            string value;
            if (!node.TryGetAttribute(shell, 0, out value))
                return XMLSReturn.Error;

            List<XMLSNode> children = node.Children;

            if (children == null)
                return XMLSReturn.OK;

            XMLSNode nodeDefault = null;

            //Exec nodes.
            for (int cur = 0; cur < children.Count; cur++)
            {

                if(children[cur].TagCode == 150)
                {
                    // This is plain string equality, so "1" and "01" differ, and children after
                    // the first match are never reached.
                    if (children[cur].Value == value)
                        return shell.Script.Parse(shell, children[cur]);
                }
                else if(children[cur].TagCode == 151)
                {
                    // Overwritten on each default child, so with several defaults the last one
                    // wins.
                    nodeDefault = children[cur];
                }

            }


            //Default
            if (nodeDefault != null)
            {
                return shell.Script.Parse(shell, nodeDefault);
            }

            return XMLSReturn.OK;

        }

        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                case "":
                    return new int[] { 0, -1 };
                case "select":
                    // The pair is method code 1 and return code 260, the Unknown constant in
                    // XMLSTagReturn.
                    return new int[] { 1, 260 };
            }
            return null;
        }

        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 0:
                    return new string[] { "value" };
                case 1:
                    return new string[] { "value", "map", "default" };
            }
            return null;
        }

    }

}
