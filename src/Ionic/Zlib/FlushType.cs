/*
 * Flush kinds in declared order, from None at zero through Finish at four.
 */
namespace Ionic.Zlib
{
    public enum FlushType
    {
        None,
        Partial,
        Sync,
        Full,
        Finish
    }
}
