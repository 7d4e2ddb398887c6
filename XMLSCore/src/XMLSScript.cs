using System.Collections.Generic;
using WELVINIA;

namespace XMLSCore
{
    public abstract class XMLSScript
    {
        public abstract XMLSReturn Process(XMLSShell shell, XMLSNode node);

        public abstract int GetTagCode(string name);

        public abstract int[] GetMethodCode(int tagCode, string name);

        public abstract string[] GetParameters(int tagCode, int methodCode);

        public virtual XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            XMLSReturn ini = XMLSReturn.None;
            List<XMLSNode> children = node.Children;
            if (children == null)
            {
                return ini;
            }
            for (int i = 0; i < children.Count; i++)
            {
                if (ini != XMLSReturn.Thunder || children[i].NodeType != XMLSNodeType.XMLSElement)
                {
                    ini = Process(shell, children[i]);
                    if (ini != XMLSReturn.Thunder && ini != XMLSReturn.None)
                    {
                        if (ini != XMLSReturn.Try)
                        {
                            return ini;
                        }
                        if (!shell.Try)
                        {
                            return ini;
                        }
                    }
                }
            }
            return XMLSReturn.None;
        }

        public virtual string GetParameterName(int tagCode, int methodCode, int parameterCode)
        {
            string[] parameters = this.GetParameters(tagCode, methodCode);
            if (parameters == null)
            {
                return null;
            }
            if (parameterCode >= parameters.Length)
            {
                return null;
            }
            return parameters[parameterCode];
        }
    }
}
