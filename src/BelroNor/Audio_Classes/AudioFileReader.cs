using NAudio.Wave;
using System.IO;

namespace BelroNor.Audio_Classes
{
    // Reads a WAV file or stream as 32-bit float samples with a Volume. It ends where the clip ends, as
    // PadWithZeroes is off, so a player pulling it stops then.
    internal class AudioFileReader : WaveChannel32
    {
        internal AudioFileReader(string fileName) : base(new WaveFileReader(fileName))
        {
            PadWithZeroes = false;
        }

        internal AudioFileReader(Stream stream) : base(new WaveFileReader(stream))
        {
            PadWithZeroes = false;
        }
    }
}
