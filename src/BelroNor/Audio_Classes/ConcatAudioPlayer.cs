using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace BelroNor.Audio_Classes
{
    internal class ConcatAudioPlayer : AudioPlayer
    {
        NonClosingStreamWrapper lastMessageStream = null;
        string lastVoiceMessage = null;
        readonly ManualResetEventSlim playerReleased = new ManualResetEventSlim(true);

        protected override bool InternalPlaySound(string preferredAudioDevice, int volume, string voiceFolder, string wavFiles)
        {
            base.InternalPlaySound(preferredAudioDevice, volume, voiceFolder, wavFiles);

            // if it's a new message being sent to the pipe, need to make sure we interrupt the previous one as needed
            if (wavFiles != lastVoiceMessage && wavePlayer != null)
            {
                // Stop raises PlaybackStopped asynchronously, so wait until its handler has released
                // the player, before the stream that it reads is replaced below.
                wavePlayer?.Stop();
                playerReleased.Wait();
            }

            int? deviceId = FindDevice(preferredAudioDevice);
            if (deviceId == null)
            {
                return false;
            }

            try
            {
                selectedDevice = deviceId.Value;

                string voiceFolderFullPath = Path.GetFullPath(voiceFolder);
                string voiceFolderPrefix = voiceFolderFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                    ? voiceFolderFullPath
                    : voiceFolderFullPath + Path.DirectorySeparatorChar;

                var sourceFiles = new List<string>();
                foreach (var wavFile in wavFiles.Split(' '))
                {
                    string sourceFile = Path.GetFullPath(Path.Combine(voiceFolder, wavFile + ".wav"));
                    // The snippet names come from the pipe, so any path that resolves outside the
                    // voice folder, for example via "..", rejects the whole request.
                    if (!sourceFile.StartsWith(voiceFolderPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    sourceFiles.Add(sourceFile);
                }

                if (wavFiles != lastVoiceMessage)
                {
                    try
                    {
                        // The wrapper keeps WaveFileWriter.Dispose from closing the memory stream,
                        // so the joined audio can be replayed. ReallyClose frees it.
                        var tmpStream = new NonClosingStreamWrapper(new MemoryStream());
                        Concatenate(tmpStream, sourceFiles);
                        // The message is cached only after a successful join, so a failed join is
                        // retried on the next request.
                        lastVoiceMessage = wavFiles;

                        if (lastMessageStream != null)
                        {
                            lastMessageStream.ReallyClose();
                            lastMessageStream = null;
                        }

                        lastMessageStream = tmpStream;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                if (wavePlayer != null)
                {
                    return false;
                }

                // Per the condition, a stream position past 1000 adds a 5-second pause before this
                // replay.
                if (lastMessageStream.Position > 1000)
                {
                    Thread.Sleep(5000);
                }

                lastMessageStream.Position = 0; // rewind

                wavePlayer = new WaveOutEvent() { DeviceNumber = selectedDevice };
                wavePlayer.PlaybackStopped += WavePlayerPlaybackStopped;

                var wavFileReader = new AudioFileReader(lastMessageStream) { Volume = currentVolume };

                wavePlayer.Init(wavFileReader);
                playerReleased.Reset();
                wavePlayer.Play();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override void InternalStopPlaying()
        {
            try
            {
                // Stop fires PlaybackStopped, and the handler then disposes the player and clears
                // it.
                WaveOutEvent player = wavePlayer;
                if (player != null && player.PlaybackState != PlaybackState.Stopped)
                {
                    player.Stop();
                }
            }
            catch (ObjectDisposedException)
            {
                // debugger messed up PlaybackState for some reason, and could not stop playing anyway since instance already disposed,
                // so marking it as null
                wavePlayer = null;
            }
        }

        // this function cleans up and disposes the resources used in this class
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (wavePlayer != null)
                {
                    wavePlayer.Stop();
                }

                if (lastMessageStream != null)
                {
                    lastMessageStream.ReallyClose();
                    lastMessageStream = null;
                }

                disposed = true;
            }
        }

        // this function takes several strings (WAV file names) as parameters, and opens them one by one and writes them to the output stream in the correct order
        // which combines whatever particular content is to be spoken to a pilot.
        private static void Concatenate(Stream outputStream, IEnumerable<string> sourceFiles)
        {
            // All files must match the first one's format, because the raw data is copied byte for
            // byte under a single header.
            byte[] buffer = new byte[1024];
            WaveFileWriter waveFileWriter = null;

            try
            {
                foreach (string sourceFile in sourceFiles)
                {
                    // this "using" also disposes the stream
                    using (var reader = new WaveFileReader(sourceFile))
                    {
                        if (waveFileWriter == null)
                        {
                            // first time in! great, figure out the format for the FIRST file in the group, as that should prevail
                            waveFileWriter = new WaveFileWriter(outputStream, reader.WaveFormat);
                        }
                        // validate
                        else if (!reader.WaveFormat.Equals(waveFileWriter.WaveFormat))
                        {
                            throw new InvalidOperationException(
                                "Can't concatenate WAV Files that don't share the same format");
                        }

                        int read;
                        while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            waveFileWriter.Write(buffer, 0, read);
                        }
                    }
                }
            }
            finally
            {
                // Disposing the writer finalizes the WAV header lengths; without it the output
                // would not parse.
                waveFileWriter?.Dispose();
            }
        }

        void WavePlayerPlaybackStopped(object sender, EventArgs e)
        {
            // This runs on NAudio's playback thread, and once it clears wavePlayer the next Play
            // request can start.
            wavePlayer.Dispose();
            wavePlayer = null;
            playerReleased.Set();
        }
    }
}
