/*
 * Pairs a runtime value with an integer type code.
 */
using System;
using WELVINIA;

namespace XMLSCore {
    public struct XMLSVar {
        public int Type;
        public object Value;

    }
}
