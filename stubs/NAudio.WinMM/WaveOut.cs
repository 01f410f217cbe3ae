// STAND-IN for NAudio's winmm playback (NAudio.WinMM's WaveOutEvent and WaveOut) and the sound card behind it:
// winmm.dll exists only on Windows. Everything else of NAudio is the real NAudio.Core.
// - The devices are the names, comma-separated, in the environment variable NAUDIO_STANDIN_DEVICES
//   (unset: one device).
// - Play pulls the provider on a background thread at the provider's own byte rate, as a sound card
//   would, until Read returns 0 or Stop is called; then PlaybackState is Stopped and PlaybackStopped is
//   raised, on that thread.
// - What it pulled is written as a WAV file, 1.wav, 2.wav... in the order the plays start, into the folder
//   named by NAUDIO_STANDIN_OUT (unset: nothing is written). WaveOut.Volume is the device's volume: it is
//   kept and does not change the samples written.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace NAudio.Wave
{
    public struct WaveOutCapabilities
    {
        public WaveOutCapabilities(string productName)
        {
            ProductName = productName;
        }

        public string ProductName { get; }
    }

    public class WaveOutEvent : IDisposable
    {
        static int playCount;

        IWaveProvider waveProvider;
        volatile bool stopRequested;
        volatile PlaybackState playbackState = PlaybackState.Stopped;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public int DeviceNumber { get; set; }

        public PlaybackState PlaybackState => playbackState;

        public void Init(IWaveProvider waveProvider)
        {
            this.waveProvider = waveProvider;
        }

        public void Play()
        {
            if (playbackState == PlaybackState.Playing)
            {
                return;
            }
            stopRequested = false;
            playbackState = PlaybackState.Playing;
            new Thread(PlaybackThread) { IsBackground = true }.Start();
        }

        // the playback thread sees the request within one buffer, then stops and raises PlaybackStopped
        public void Stop()
        {
            stopRequested = true;
        }

        public void Dispose()
        {
            Stop();
        }

        void PlaybackThread()
        {
            Exception error = null;
            WaveFormat format = waveProvider.WaveFormat;
            string outFolder = Environment.GetEnvironmentVariable("NAUDIO_STANDIN_OUT");
            WaveFileWriter writer = null;
            try
            {
                if (!string.IsNullOrEmpty(outFolder))
                {
                    writer = new WaveFileWriter(Path.Combine(outFolder, Interlocked.Increment(ref playCount) + ".wav"), format);
                }

                // a tenth of a second of whole frames per buffer
                byte[] buffer = new byte[Math.Max(1, format.AverageBytesPerSecond / 10 / format.BlockAlign) * format.BlockAlign];
                Stopwatch clock = Stopwatch.StartNew();
                long bytesPlayed = 0;
                int read;
                while (!stopRequested && (read = waveProvider.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (writer != null)
                    {
                        writer.Write(buffer, 0, read);
                        writer.Flush();
                    }
                    bytesPlayed += read;
                    long aheadMs = bytesPlayed * 1000 / format.AverageBytesPerSecond - clock.ElapsedMilliseconds;
                    if (aheadMs > 0)
                    {
                        Thread.Sleep((int)aheadMs);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            writer?.Dispose();
            playbackState = PlaybackState.Stopped;
            PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
        }
    }

    public class WaveOut : WaveOutEvent
    {
        public float Volume { get; set; } = 1f;

        public static int DeviceCount => DeviceNames().Length;

        public static WaveOutCapabilities GetCapabilities(int devNumber)
        {
            return new WaveOutCapabilities(DeviceNames()[devNumber]);
        }

        static string[] DeviceNames()
        {
            string names = Environment.GetEnvironmentVariable("NAUDIO_STANDIN_DEVICES");
            return string.IsNullOrEmpty(names) ? new[] { "Stand-in sound device" } : names.Split(',');
        }
    }
}
