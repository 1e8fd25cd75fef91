using Xunit;

// WinForms windows and the shared registry keys are used one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
