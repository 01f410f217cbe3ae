namespace Ionic.Zip
{
    public enum EncryptionAlgorithm
    {
        /// <summary>
        /// No encryption at all.
        /// </summary>
        None = 0,

        /// <summary>
        /// Traditional encryption in Zip. Also sometimes called "Zip
        /// 2.0".  This algorithm is not recommended.
        /// </summary>
        PkzipWeak,

        /// <summary>
        /// Pinned at 4, so after PkzipWeak, which is 1, the values 2 and 3 are unused.
        /// </summary>
        Unsupported = 4,
    }
}
