namespace Ionic.Zip
{
    /// <summary>
    /// An enum that provides the various options for handling ZIP64 extensions.
    /// </summary>
    public enum Zip64Option
    {
        /// <summary>
        /// A synonym for <c>Never</c>.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Do not use ZIP64 extensions when writing zip archives.
        /// </summary>
        Never = 0,

        /// <summary>
        /// Use ZIP64 extensions when writing zip archives, as necessary.  For example, when a
        /// single entry exceeds 0xFFFFFFFF in size, or when the archive as a whole exceeds
        /// 0xFFFFFFFF in size, or when there are more than 65535 entries in an archive.
        /// </summary>
        AsNecessary = 1,

        /// <summary>
        /// Always use ZIP64 extensions when writing zip archives, even when unnecessary. 
        /// </summary>
        Always = 2
    }
}
