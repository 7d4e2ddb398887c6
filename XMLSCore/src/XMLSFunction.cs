/*
 * Bundles parameter names, a body node and a Sub flag.
 */
using WELVINIA;

namespace XMLSCore {
    public struct XMLSFunction {
        public string[] Parameters;
        public XMLSNode Node;
        public bool Sub;
    }
}
