namespace Ionic
{
    /// <summary>
    /// Describes a logical joining of two arbitrary expressions.
    /// </summary>
    internal enum LogicalConjunction
    {
        /// <summary>
        /// Indicates no logical joining. 
        /// </summary>
        NONE,

        /// <summary>
        /// Indicates a logical AND.
        /// </summary>
        AND,

        /// <summary>
        /// Indicates a logical OR.
        /// </summary>
        OR,

        /// <summary>
        /// Indicates a logical XOR.
        /// </summary>
        XOR,
    }
}
