using Xunit;

// The program keeps its settings in one process-wide store, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
