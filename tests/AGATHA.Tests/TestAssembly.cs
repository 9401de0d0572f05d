using Xunit;

// The HDF5 library behind stubs/HDF5DotNet is not thread-safe, and several tests share the
// program's application folder: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
