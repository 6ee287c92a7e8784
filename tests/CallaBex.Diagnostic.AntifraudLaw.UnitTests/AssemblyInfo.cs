using Xunit;

// The program keeps its state in statics (settings, business singletons, log status), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
