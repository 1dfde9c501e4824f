using Xunit;

// The engine stand-in keeps its state in statics: tests in this process run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
