// The host's registries are static: tests that publish into them run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
