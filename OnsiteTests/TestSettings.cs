// The tests share the machine's registry (HKLM), event log and forms: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
