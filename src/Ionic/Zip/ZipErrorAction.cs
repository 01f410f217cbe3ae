namespace Ionic.Zip
{
    /// <summary>
    /// Throw is 0, which is why it is the default. Members are numbered implicitly, so inserting
    /// one shifts the values of those after it.
    /// </summary>
    public enum ZipErrorAction
    {
        /// <summary>
        /// Throw an exception when an error occurs during zip operations. This is the default
        /// behavior. 
        /// </summary>
        Throw,

        /// <summary>
        /// When an error occurs during zip operations, skip the problematic entry/file and continue processing.
        /// </summary>
        Skip,

        /// <summary>
        /// When an error occurs during zip operations, retry the problematic entry/file.
        /// </summary>
        Retry,

        /// <summary>
        /// Invoke the error event, which allows the caller to 
        /// set the desired ZipErrorAction.
        /// </summary>
        InvokeErrorEvent
    }
}
