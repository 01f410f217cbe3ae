/*
 * Stream framing kinds with explicit values, so casts must use these numbers.
 */
namespace Ionic.Zlib
{
    internal enum ZlibStreamFlavor
    {
        ZLIB = 1950,
        DEFLATE = 1951,
        GZIP = 1952,
    }
}
