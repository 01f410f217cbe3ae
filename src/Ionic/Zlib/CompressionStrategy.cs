/*
 * Strategy codes with explicit values zero through two, Default being zero.
 */
namespace Ionic.Zlib
{
    public enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2,
    }
}
