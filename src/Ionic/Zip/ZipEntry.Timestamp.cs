using System;

namespace Ionic.Zip
{
    /// <summary>
    /// The set of flags representing which timestamp formats are stored for a <c>ZipEntry</c>.
    /// </summary>
    [Flags]
    public enum ZipEntryTimestamp
    {
        /// <summary>
        /// No timestamps.
        /// </summary>
        None = 0,

        /// <summary>
        /// The DOS-format timestamp.
        /// </summary>
        DOS = 0x1,

        /// <summary>
        /// The Windows-format (NTFS FILETIME) timestamps.
        /// </summary>
        Windows = 0x2,

        /// <summary>
        /// The Unix-format timestamps.
        /// </summary>
        Unix = 0x4,

        /// <summary>
        /// The InfoZip-format timestamp.
        /// </summary>
        InfoZip1 = 0x8
    }
}
