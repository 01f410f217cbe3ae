using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BelroNor.Audio_Classes;
using NAudio.Wave;
using RenviVik.Core.HelperClasses;
using Xunit;

namespace BelroNor.Tests
{
    // An add-on folder with a Voice folder of small clips, each one a steady level so that what the sound
    // device stand-in plays (into NAUDIO_STANDIN_OUT) tells the clips and their volume apart.
    public class AudioPipeManagerTests : IDisposable
    {
        /// <summary>
        /// Every clip and played length is counted in samples at this rate, so 0.5 s is 4000
        /// samples.
        /// </summary>
        const int SampleRate = 8000;

        readonly TestFolder addon = new TestFolder();
        readonly TestFolder played = new TestFolder();
        readonly AudioPipeManager audio;

        public AudioPipeManagerTests()
        {
            Environment.SetEnvironmentVariable("NAUDIO_STANDIN_OUT", played.Root);
            Environment.SetEnvironmentVariable("NAUDIO_STANDIN_DEVICES", "Speakers,Headset");
            MakeClip("pwsalert", 0.2, 0.5f);
            MakeClip("hailLight", 0.2, 0.1f);
            MakeClip("hailModerate", 0.2, 0.2f);
            MakeClip("hailHeavy", 0.2, 0.3f);
            // VoiceA has a clip named 0 besides its word clips, and NoZero below has none; the
            // refusal test expects NoZero to count as no valid voice folder.
            MakeClip("VoiceA/0", 0.1, 0.1f);
            MakeClip("VoiceA/one", 0.3, 0.25f);
            MakeClip("VoiceA/two", 0.2, 0.5f);
            // Three seconds is 24000 samples, long enough to be stopped or replaced while it still
            // plays.
            MakeClip("VoiceA/long", 3, 0.5f);
            MakeClip("NoZero/one", 0.1, 0.25f);
            audio = new AudioPipeManager(addon.Root, ServerLogger.AttemptInit(addon.Root, StringConstants.UtilsLogFile), false);
        }

        public void Dispose()
        {
            // The manager and the static AudioPlayer are shut first, and the folders they read and
            // write are deleted last.
            audio.Dispose();
            AudioPlayer.Close();
            Environment.SetEnvironmentVariable("NAUDIO_STANDIN_OUT", null);
            Environment.SetEnvironmentVariable("NAUDIO_STANDIN_DEVICES", null);
            addon.Dispose();
            played.Dispose();
        }

        [Fact]
        public void GetAudioDevices_NamesTheDevices()
        {
            Assert.Equal("Speakers::Headset", audio.HandleRequest("GetAudioDevices"));
        }

        [Fact]
        public void Atis_PlaysTheNamedClipsJoinedInOrder()
        {
            // a voice enabled after a request that found none is picked for the same ATIS code
            Assert.Equal("No valid voice folders found!", audio.HandleRequest("Headset::80::VoiceB::7::long"));
            Assert.Equal("succeeded", audio.HandleRequest("Headset::80::VoiceA::7::long"));
            // Waiting for the first file makes sure long is playing before it is replaced.
            Wait.Until(() => PlayedFiles().Length == 1);

            // a new message stops the one playing and is played at once
            Assert.Equal("succeeded", audio.HandleRequest("Headset::80::VoiceA::7::one two"));
            float[] message = WaitUntilPlayed(2)[1];
            // The clip one (0.3 s) plus two (0.2 s) is 0.5 s, or 4000 samples, so the 0 clip adds
            // nothing to the played message.
            Assert.Equal((int)(0.5 * SampleRate), message.Length);
            // Volume 80 scales each clip by 0.8: one's level of 0.25 reads 0.2 at the start, and
            // two's 0.5 reads 0.4 at the end.
            Assert.Equal(0.25f * 0.8f, message[0], 3);
            Assert.Equal(0.5f * 0.8f, message[message.Length - 1], 3);
        }

        [Theory]
        [InlineData("Headset", "failed")]
        [InlineData("Headset::loud::VoiceA::7::one", "failed. Invalid passed volume. Should be a number and it's not")]
        [InlineData("Headset::80::VoiceA::seven::one", "failed. Invalid ATIS code. Should be a number and it's not")]
        [InlineData("Headset::80::VoiceB::7::one", "No valid voice folders found!")]
        [InlineData("Headset::80::NoZero::7::one", "No valid voice folders found!")]
        [InlineData("Headset::80::VoiceA::7::one ../NoZero/one", "failed")]
        public void Atis_RefusesABadRequest(string request, string answer)
        {
            // The bare device name and a clip name that steps out with ../ both get the plain
            // failed.
            Assert.Equal(answer, audio.HandleRequest(request));
            Assert.Empty(Directory.GetFiles(played.Root));
        }

        [Fact]
        public void StopPlaying_StopsTheMessage()
        {
            // At volume 100, long would run 3 s, or 24000 samples.
            Assert.Equal("succeeded", audio.HandleRequest("Headset::100::VoiceA::7::long"));
            Wait.Until(() => PlayedFiles().Length == 1);

            Assert.Equal("StoppedPlaying", audio.HandleRequest("StopPlaying"));
            // The stopped sound must hold under 8000 samples, a third of the full clip.
            Assert.True(WaitUntilPlayed(1)[0].Length < 1 * SampleRate);
        }

        [Fact]
        public void WindShearAlert_PlaysUntilInactive()
        {
            // The PWS clip has level 0.5 and volume 50 halves it, so the first sample is 0.25.
            Assert.Equal("succeeded", audio.HandleRequest("PWSActive50"));
            Assert.Equal(0.5f * 0.5f, WaitUntilPlayed(1)[0][0], 3);

            // once off, the alert sounds again at once when it comes back, and not ~10 s after the last one
            Assert.Equal("succeeded", audio.HandleRequest("PWSInactive"));
            Thread.Sleep(600);
            audio.HandleRequest("PWSActive50");
            // The 3000 ms bound is what fails the test if the second alert waits for the usual
            // gap; each WaitUntilPlayed needs two matching polls 500 ms apart.
            WaitUntilPlayed(2, 3000);
        }

        [Fact]
        public void HailSound_LoopsTheClipOfItsRate()
        {
            // The leading digit picks the clip: 2 light, 3 moderate, 4 heavy, as the levels 0.1,
            // 0.2 and 0.3 asserted below show.
            Assert.Equal("succeeded", audio.HandleRequest("2PlayHailSound50"));
            Wait.Until(() => PlayedFiles().Length == 1);
            audio.HandleRequest("3PlayHailSound50");
            Wait.Until(() => PlayedFiles().Length == 2);
            audio.HandleRequest("4PlayHailSound50");
            // Heavy counts as looping once its file passes 4000 samples, more than twice its 0.2 s
            // clip of 1600.
            Wait.Until(() => PlayedFiles().Length == 3 && ReadPlayed(PlayedFiles()[2]).Length > 0.5 * SampleRate);

            Assert.Equal("succeeded", audio.HandleRequest("StopHailSound"));
            List<float[]> hail = WaitUntilPlayed(3);
            // The first samples equal the bare clip levels, so the 50 in these requests leaves
            // hail unscaled.
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, hail.Select(sound => (float)Math.Round(sound[0], 3)));
        }

        void MakeClip(string name, double seconds, float level)
        {
            // A name with a slash, such as VoiceA/one, lands in a subfolder of Voice, which the
            // next line creates.
            string path = addon.Combine("Voice", name + ".wav");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new WaveFileWriter(path, new WaveFormat(SampleRate, 16, 1)))
            {
                // Each sample is the level times 32768 as a 16-bit value, so reading back as
                // floats gives the level again: 0.25 is stored as 8192.
                writer.WriteSamples(Enumerable.Repeat((short)(level * 32768), (int)(seconds * SampleRate)).ToArray(), 0, (int)(seconds * SampleRate));
            }
        }

        string[] PlayedFiles()
        {
            // Files are sorted by the number in the name, so 10 comes after 9 and index 0 is the
            // first sound played.
            return Directory.GetFiles(played.Root, "*.wav").OrderBy(file => int.Parse(Path.GetFileNameWithoutExtension(file))).ToArray();
        }

        // the first channel of what was played, read while the stand-in may still be writing it
        static float[] ReadPlayed(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new WaveFileReader(stream))
            {
                ISampleProvider samples = reader.ToSampleProvider();
                var all = new List<float>();
                var buffer = new float[4096];
                int read;
                while ((read = samples.Read(buffer, 0, buffer.Length)) > 0)
                {
                    all.AddRange(buffer.Take(read));
                }
                // Keeps every Channels-th sample starting at 0, which is the first channel of the
                // interleaved frames.
                return all.Where((sample, index) => index % reader.WaveFormat.Channels == 0).ToArray();
            }
        }

        // waits until that many sounds were played and none of them grows any more
        List<float[]> WaitUntilPlayed(int count, int timeoutMs = 10000)
        {
            // Sizes from the previous poll; this stays null until the first poll, so a single look
            // is never enough.
            long[] sizes = null;
            Wait.Until(() =>
            {
                long[] now = PlayedFiles().Select(file => new FileInfo(file).Length).ToArray();
                // Settled only when the count is right and every size matches the poll made 500 ms
                // earlier.
                bool settled = now.Length == count && sizes != null && now.SequenceEqual(sizes);
                sizes = now;
                return settled;
            }, timeoutMs, 500);
            return PlayedFiles().Select(ReadPlayed).ToList();
        }
    }
}
