using Xunit;

// The tests share serial pseudo-terminals, WinForms message loops and environment variables: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
