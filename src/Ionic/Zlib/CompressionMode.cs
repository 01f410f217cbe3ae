/*
 * Two-way switch selecting whether a stream compresses or decompresses data.
 */
namespace Ionic.Zlib
{
    public enum CompressionMode
    {
        Compress,
        Decompress,
    }
}
