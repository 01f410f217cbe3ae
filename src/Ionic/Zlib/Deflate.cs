namespace Ionic.Zlib
{
    /// <summary>
    /// NeedMore is 0, so an unset BlockState reads as needing more input.
    /// </summary>
    internal enum BlockState
    {
        NeedMore = 0,     // block not completed, need more input
        BlockDone,        // block flush performed
        FinishStarted,    // finish started, need only more output at next deflate
        FinishDone        // finish done, accept no more input or output
    }

    /// <summary>
    /// Store is 0 and therefore the default flavor.
    /// </summary>
    internal enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }
}
