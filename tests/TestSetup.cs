using Xunit;

// The engine keeps its settings in statics (XMLSGlobal): test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
