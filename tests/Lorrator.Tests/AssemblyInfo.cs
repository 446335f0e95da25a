using Xunit;

// The processors listen on fixed ports, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
