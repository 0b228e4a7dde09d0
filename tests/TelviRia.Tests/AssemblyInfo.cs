// The app runs on one phone at a time: MAUI's Application, Shell and Essentials are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
