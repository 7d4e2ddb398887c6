/*
 * Base for a script implementation: subclasses supply Process and the name-to-code lookups. Parse
 * runs a node's children through Process in order, and GetParameterName picks a name from
 * GetParameters.
 */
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

        /// <summary>
        /// Calls Process on each child in order. After a Thunder result, the XMLSElement children
        /// that follow are skipped until a child of another type runs. Any result other than None
        /// or Thunder is returned at once, except Try while shell.Try is set, which carries on. A
        /// finished walk returns None.
        /// </summary>
        public virtual XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            XMLSReturn result = XMLSReturn.None;
            List<XMLSNode> children = node.Children;
            if (children == null)
            {
                return result;
            }
            for (int i = 0; i < children.Count; i++)
            {
                if (result != XMLSReturn.Thunder || children[i].NodeType != XMLSNodeType.XMLSElement)
                {
                    result = Process(shell, children[i]);
                    if (result != XMLSReturn.Thunder && result != XMLSReturn.None)
                    {
                        if (result != XMLSReturn.Try)
                        {
                            return result;
                        }
                        if (!shell.Try)
                        {
                            return result;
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
