/*
 * Declares delegates that pick a per-file compression level and open, write or close streams by
 * entry name.
 */
using System.IO;

namespace Ionic.Zip
{
    public delegate Ionic.Zlib.CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);

    public delegate void CloseDelegate(string entryName, Stream stream);

    public delegate Stream OpenDelegate(string entryName);

    public delegate void WriteDelegate(string entryName, Stream stream);
}
