namespace Ionic.Zip
{
    /// <summary>
    /// In the zip format, 8 is the method number for Deflate, so these numbers must not change.
    /// </summary>
    public enum CompressionMethod
    {
        /// <summary>
        /// No compression at all.  For COM environments, the value is 0 (zero).
        /// </summary>
        None = 0,

        /// <summary>
        /// DEFLATE compression, as described in 
        /// <see href="http://www.ietf.org/rfc/rfc1951.txt">
        /// IETF RFC 1951</see>.   This is the "normal" compression used in zip 
        /// archives. For COM environments, the value is 8.
        /// </summary>
        Deflate = 8,
    }
}
