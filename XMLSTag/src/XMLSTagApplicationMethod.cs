/*
 * Get copies the entry that XMLSGlobal.Application holds under the key in attribute 0 into the
 * node's return value, and Set writes attribute 1 under that key.
 */
using XMLSCore;
using WELVINIA;

namespace XMLSTag
{
    class XMLSTagApplicationMethod
    {
        #region Get
        public static XMLSReturn Get(XMLSShell shell, XMLSNode node)
        {
            string key;
            // If the key can't be read, the tag returns Error and no return value is set.
            if (!node.TryGetAttribute(shell, 0, out key)) { return XMLSReturn.Error; }

            node.SetReturnValue(shell, XMLSGlobal.Application[key]);

            return XMLSReturn.Normal;
        }
        #endregion

        #region Set
        public static XMLSReturn Set(XMLSShell shell, XMLSNode node)
        {
            string key;
            if (!node.TryGetAttribute(shell, 0, out key)) { return XMLSReturn.Error; }

            object value;
            // Both attributes are read before any write, so a failed read leaves the store
            // unchanged.
            if (!node.TryGetAttribute(shell, 1, out value)) { return XMLSReturn.Error; }

            XMLSGlobal.Application[key] = value;

            return XMLSReturn.Normal;
        }
        #endregion
    }
}
