using System;

namespace Ionic.Zip
{
    /// <summary>
    /// The type of GUI to produce or consume: console or windows. 
    /// </summary>
    public enum SelfExtractorFlavor
    {
        /// <summary> 
        /// A self-extractor that presents a command-line interface, and will 
        ///   execute in a Windows Console window. 
        /// </summary>
        ConsoleApplication,

        /// <summary> A self-extractor that presents a graphical user interface. </summary>
        WinFormsApplication
    }
}
