using System.IO;

namespace Ionic.Zip
{
    /// <summary>
    /// An enum that specifies the source of the ZipEntry.
    /// </summary>
    public enum ZipEntrySource
    {
        /// <summary> The default value of ZipEntrySource.  Not used.</summary>
        None = 0,

        /// <summary> The entry was instantiated by calling AddFile(), AddItem(), or AddDirectory() or a variant on ZipFile. </summary>
        FileSystem,

        /// <summary> The entry was instantiated via ZipFile.AddEntry(name, stream) or a variant.</summary>
        Stream,

        /// <summary> The entry was instantiated by reading an existing zip archive. </summary>
        ZipFile,

        /// <summary> The content for the entry will be provided  by a WriteDelegate.
        /// </summary>
        WriteDelegate,

        /// <summary> The content for the entry will be provided  by an OpenDelegate and CloseDelegate pair.
        /// </summary>
        JitStream,

        /// <summary>
        /// The content is being written through a ZipOutputStream.
        /// </summary>
        ZipOutputStream
    }
}
