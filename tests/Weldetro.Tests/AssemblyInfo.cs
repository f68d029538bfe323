using Xunit;

// The engine stand-in's state (objects, frame loop, scenes) is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
