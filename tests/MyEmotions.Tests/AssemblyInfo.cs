// The Harmony patches, the detector and the game's singletons are static, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
