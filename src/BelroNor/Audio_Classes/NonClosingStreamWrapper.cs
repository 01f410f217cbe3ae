using NAudio.Utils;
using System.IO;

namespace BelroNor.Audio_Classes
{
    // Keeps WaveFileWriter.Dispose from closing the memory stream, so the joined message stays readable for
    // every replay. ReallyClose frees it.
    internal class NonClosingStreamWrapper : IgnoreDisposeStream
    {
        internal NonClosingStreamWrapper(Stream stream) : base(stream)
        {
        }

        internal void ReallyClose()
        {
            IgnoreDispose = false;
            Dispose();
        }
    }
}
