/*
 * Ties the Error and Message inherited from XMLSVerify to a shell and node, so ThrowWarn and
 * ThrowError report them through that shell for that node.
 */
using WELVINIA;

namespace XMLSCore
{
    public class XMLSTest : XMLSVerify
    {
        private XMLSNode Node;

        private XMLSShell Shell;

        /// <summary>
        /// Leaves Shell and Node null. The Throw methods dereference Shell, so they need one of the
        /// other constructors.
        /// </summary>
        public XMLSTest()
        {
        }

        public XMLSTest(XMLSShell shell, XMLSNode node)
        {
            this.Shell = shell;
            this.Node = node;
        }

        public XMLSTest(XMLSShell shell, XMLSNode node, XMLSDbType dbType)
        {
            this.Shell = shell;
            this.Node = node;
            this.DbType = dbType;
        }

        public XMLSReturn ThrowWarn()
        {
            return this.Shell.ThrowWarn(this.Node, base.Error, base.Message);
        }

        public XMLSReturn ThrowError()
        {
            return this.Shell.ThrowError(this.Node, base.Error, base.Message);
        }
    }
}
