using Xunit;

// The app, the device and the services keep process-wide state (Forms, connectivity, DTO versions): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
