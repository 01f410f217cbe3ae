namespace Ionic.Zip
{
    /// <summary>
    /// Throw is 0, so an unset action throws on overwrite. Members are numbered implicitly from 0
    /// to 3, so inserting one shifts every member after it.
    /// </summary>
    public enum ExtractExistingFileAction
    {
        /// <summary>
        /// Throw an exception when extracting an entry would overwrite an existing file.  (For
        /// example, when a file with the same name already exists in the file system). 
        /// </summary>
        Throw,

        /// <summary>
        /// When extracting an entry would overwrite an existing file, silently overwrite the
        /// existing file.
        /// </summary>
        OverwriteSilently,

        /// <summary>
        /// When extracting an entry would overwrite an existing file, silently do not extract
        /// the entry.  The file will not be extracted, and no error will be thrown.
        /// </summary>
        DoNotOverwrite,

        /// <summary>
        /// In cases where extraction would overwrite an existing file, callback to the
        /// extract progress event handler.
        /// </summary>
        InvokeExtractProgressEvent,
    }
}
