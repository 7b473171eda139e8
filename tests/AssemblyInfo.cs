using Xunit;

// The program keeps its context, state and timers in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
