// The UnityEngine stand-in's Host is one per process: tests that run frames must not run in parallel.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
