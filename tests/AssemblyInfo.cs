using Xunit;

// Tests share the engine's static state and SDL, which one Game at a time owns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
