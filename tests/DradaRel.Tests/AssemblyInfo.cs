using Xunit;

// Several tests change the shared CSettings instance, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
