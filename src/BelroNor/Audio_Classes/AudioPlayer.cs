using NAudio.Wave;
using System;
using System.Text;

namespace BelroNor.Audio_Classes
{
    // This class is used within the RenviVik.dll process, which runs a background thread (wave) that is responsible for receiving
    // and processing requests for ATIS WAV file playback, one by one. To achieve that, we maintain a single instance of this class here
    // which creates an instance of a wavePlayer when it needs to, but also keeps track of the variable showing that the player is currently
    // playing (via PlaybackStopped event), so that it might possires it's input
    // This is to achieve "request-queue" type of functionality, so that a subsequent request can wait until the current one has finished
    // playing and release the wavePlayer for processing ITS request.
    // Technically, this is not supposed to happen, as the request queue has been eliminated from FlightPlanPanel, as it's really, singled
    // threaded.
    // However, some users are still seeing duplicated playback, so while we can't completely reproduce the issue, we want to keep the same
    // logic in here as in "WaveOutEventWrapper" utility class provided by NAudio.Wave
    internal class AudioPlayer : IDisposable
    {
        protected int selectedDevice = 0;
        protected WaveOutEvent wavePlayer = null; // wavOut
        protected float currentVolume = 0.0f; // default 0% i.e. low

        private static AudioPlayer _instance = null;

        // this function provides a list of devices available through WaveOut API
        // Each device name is devided by "::"
        internal static string GetSoundDevicesAsString()
        {
            // Devices are listed in WaveOut index order, which is the order FindDevice searches.
            var strSoundDevices = new StringBuilder();

            for (int deviceCounter = 0; deviceCounter < WaveOut.DeviceCount; deviceCounter++)
            {
                var capabilities = WaveOut.GetCapabilities(deviceCounter);
                strSoundDevices.Append(capabilities.ProductName);
                strSoundDevices.Append("::");
            }

            // With no devices the result is empty, and otherwise the final "::" is cut off.
            if (strSoundDevices.Length > 1)
            {
                // remove last trailing pair delimiter
                strSoundDevices.Length -= 2;
            }

            return strSoundDevices.ToString();
        }

        internal static bool Play(string preferredAudioDevice, int volume, string voiceFolder, string wavFiles)
        {
            // The instance is created lazily and never locked, so it relies on pipe requests not
            // reaching here at the same moment.
            if(_instance == null)
            {
                _instance = new ConcatAudioPlayer();
            }
            return _instance.InternalPlaySound(preferredAudioDevice, volume, voiceFolder, wavFiles);
        }

        internal static void StopPlaying()
        {
            if(_instance == null)
            {
                _instance = new ConcatAudioPlayer();
            }
            _instance.InternalStopPlaying();
        }

        internal static void Close()
        {
            if(_instance != null)
            {
                _instance.Dispose();
                _instance = null;
            }
        }

        protected bool disposed = false;
        protected virtual bool InternalPlaySound(string preferredAudioDevice, int volume, string voiceFolder, string wavFiles)
        {
            currentVolume = AudioPlayer.SetCurrentVolume(volume);
            return false;
        }

        protected virtual void InternalStopPlaying() { }

        // finds the audio device (e.g. "Speakers"), from the list of valid ones that the system has
        protected static int? FindDevice(string deviceName)
        {
            if (WaveOut.DeviceCount == 0)
            {
                return null;
            }

            for (int deviceCounter = 0; deviceCounter < WaveOut.DeviceCount; deviceCounter++)
            {
                var capabilities = WaveOut.GetCapabilities(deviceCounter);
                if (capabilities.ProductName == deviceName)
                {
                    return deviceCounter;
                }
            }

            // An unknown device name falls back to device 0; null is returned only when there are
            // no devices at all.
            return 0;
        }

        internal static float SetCurrentVolume(int volume)
        {
            // convert it to decimal
            float volumeConverted = volume / 100.00f;

            // bounds check
            if (volumeConverted < 0.0f) volumeConverted = 0.0f;
            if (volumeConverted > 1.0f) volumeConverted = 1.0f;
            return volumeConverted;
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (wavePlayer != null)
                {
                    wavePlayer.Stop();
                    wavePlayer.Dispose();
                    wavePlayer = null;
                }

                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer also runs Dispose(false), which touches the managed player the same way as
        /// Dispose(true).
        /// </summary>
        ~AudioPlayer()
        {
            Dispose(false);
        }
        #endregion
    }
}
