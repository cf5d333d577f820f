using Xunit;

// The engine stand-in keeps its scenes, objects and clock in static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
