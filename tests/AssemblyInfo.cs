// The darts sequence source and the tie-break camera flag are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
