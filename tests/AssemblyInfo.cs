using Xunit;

// Each test starts copies of the program and servers that share the machine's CPU and, for Photon, a relay port:
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
