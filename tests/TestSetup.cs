using Xunit;

// LocalClient works on one MasterDataSet and one database connection for the whole process, so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
