namespace Ionic
{
    /// <summary>
    /// An enum denoting which timestamp of a file to compare, in a selection criterion.
    /// </summary>
    internal enum WhichTime
    {
        /// <summary>
        /// Denotes the last accessed time of the file.
        /// </summary>
        atime,

        /// <summary>
        /// Denotes the last modified time of the file.
        /// </summary>
        mtime,

        /// <summary>
        /// Denotes the created time of the file.
        /// </summary>
        ctime,
    }
}
