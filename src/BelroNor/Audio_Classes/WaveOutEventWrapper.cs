/*
 * Plays audio synchronously. PlaySync starts a WaveOutEvent and blocks the caller on an
 * AutoResetEvent, which the PlaybackStopped handler signals. Callers set DeviceNumber and call
 * Init before PlaySync, then dispose the wrapper, which releases both the output device and the
 * wait handle.
 */
using NAudio.Wave;
using System;
using System.Threading;

namespace BelroNor.Audio_Classes
{
    // https://stackoverflow.com/questions/27067623/how-do-i-play-a-wav-audio-file-synchronously-in-c-sharp-with-naudio-dll
    internal class WaveOutEventWrapper : IDisposable
    {
        private readonly WaveOutEvent _waveOutEvent;
        private readonly AutoResetEvent _waitingEvent;

        public WaveOutEventWrapper()
        {
            _waitingEvent = new AutoResetEvent(false);
            _waveOutEvent = new WaveOutEvent();
            _waveOutEvent.PlaybackStopped += _WaveOutEvent_PlaybackStopped;
        }

        public void Init(IWaveProvider waveProvider)
        {
            _waveOutEvent.Init(waveProvider);
        }

        public void PlaySync()
        {
            _waveOutEvent.Play();
            // WaitOne has no timeout, so the thread stays here until PlaybackStopped fires,
            // whether the audio ended or playback was stopped by an error.
            _waitingEvent.WaitOne();
        }

        public int DeviceNumber
        {
            get { return _waveOutEvent.DeviceNumber; }
            set { _waveOutEvent.DeviceNumber = value; }
        }

        private void _WaveOutEvent_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            _waitingEvent.Set();
        }

        public void Dispose()
        {
            _waveOutEvent.Dispose();
            _waitingEvent.Dispose();
        }
    }
}
