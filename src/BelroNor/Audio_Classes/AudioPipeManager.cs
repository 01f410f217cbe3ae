using BelroNor.Pipes;
using RenviVik.Core.HelperClasses;
using NAudio.Wave;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System;

namespace BelroNor.Audio_Classes
{
    // This class represents a single-instance derived class of the BasePipeMaanger
    // It's mandate is to run a "pipe" instance, sitting idle and waiting to be notified of when it needs to just play a std ATIS phrase
    internal class AudioPipeManager : BasePipeManager
    {
        List<string> validVoiceFolders;
        readonly Random random;
        readonly string dllPath;
        int atisCode;
        string selectedVoiceFolder;
        volatile bool closing;

        volatile bool windShearAlertActive;
        float windShearAlertVolume = 1f;
        Thread pwsThread;
        string pwsFilePath;

        volatile bool hailSoundActive;
        Thread hailSoundThread;
        string[] hailSoundFilePaths;
        WaveOut hailWavePlayer;
        float hailSoundVolume = 1f;
        int precipRate;

        internal AudioPipeManager(string addonFolder, IMessageLogger logger, bool verboseLog): base(logger, verboseLog)
        {
            random = new Random();
            atisCode = -1;

            this.dllPath = addonFolder;

            // If a sound file is missing, its loop thread is never started, so later activate
            // requests only set flags that nothing reads.
            InitPws();
            InitHailSoundPlayer();
        }

        public override void Dispose()
        {
            closing = true;
            base.Dispose();
        }

        private void InitPws()
        {
            pwsFilePath = Path.Combine(dllPath, @"Voice\pwsalert.wav");
            if (!File.Exists(pwsFilePath))
            {
                logger.LogMessage("pwsalert.wav file not found in main voice folder");
                return;
            }
            pwsThread = new Thread(PwsThreadFunc) { Priority = ThreadPriority.Normal, IsBackground = true };
            pwsThread.Start();
        }

        private void PwsThreadFunc()
        {
            int counter = 0;
            while (!closing)
            {
                if (windShearAlertActive)
                {
                    // The loop sleeps 200 ms per tick, so the alert plays at most once every 51
                    // ticks, about 10 s plus the clip length, while the alert stays active.
                    if (counter > 50)
                    {
                        counter = 0;
                    }
                    if (counter == 0)
                    {
                        using (var playWavFile = new WaveOutEventWrapper())
                        using (var wavFile = new AudioFileReader(pwsFilePath))
                        {
                            playWavFile.DeviceNumber = 0;
                            // The volume is read only when a play starts, so a change takes effect
                            // on the next repeat.
                            wavFile.Volume = windShearAlertVolume;
                            try
                            {
                                playWavFile.Init(wavFile);
                                // PlaySync blocks until the clip ends, so the 51-tick count starts
                                // after playback.
                                playWavFile.PlaySync();
                            }
                            catch(Exception ex)
                            {
                                // A device that fails only skips this alert; the next repeat tries again.
                                logger.LogMessage(ex.Message + " " + ex.StackTrace);
                            }
                        }
                    }
                    counter++;
                }
                else
                {
                    counter = 0;
                }
                Thread.Sleep(200);
            }
        }

        private void InitHailSoundPlayer()
        {
            hailSoundFilePaths = new string[3];
            hailSoundFilePaths[0] = Path.Combine(dllPath, @"Voice\hailLight.wav");
            if (!File.Exists(hailSoundFilePaths[0])) 
            {
                logger.LogMessage("hailLight.wav file not found in main voice folder");
                return;
            }
            hailSoundFilePaths[1] = Path.Combine(dllPath, @"Voice\hailModerate.wav");
            if (!File.Exists(hailSoundFilePaths[1])) 
            {
                logger.LogMessage("hailModerate.wav file not found in main voice folder");
                return;
            }
            hailSoundFilePaths[2] = Path.Combine(dllPath, @"Voice\hailHeavy.wav");
            if (!File.Exists(hailSoundFilePaths[2])) 
            {
                logger.LogMessage("hailHeavy.wav file not found in main voice folder");
                return;
            }
            hailSoundThread = new Thread(HailSoundPlayerThreadFunc) { Priority = ThreadPriority.Normal, IsBackground = true };
            hailSoundThread.Start();
        }

        private string GetActiveHailSoundFilePath()
        {
            // The thresholds are rate 0–2 for light, 3 for moderate and 4 or more for heavy. An
            // unparsable digit parses as 0 and so gives light.
            if (precipRate < 3) return hailSoundFilePaths[0];
            if (precipRate > 3) return hailSoundFilePaths[2];
            return hailSoundFilePaths[1];
        }

        private void HailSoundPlayerThreadFunc()
        {
            int lastPrecipRate = 0;
            while (!closing)
            {
                if (hailSoundActive)
                {
                    // When the rate changes, the player is torn down and rebuilt on the same tick
                    // with the new file. A volume change alone is not applied until the next
                    // rebuild.
                    if(precipRate != lastPrecipRate && hailWavePlayer != null)
                    {
                        hailWavePlayer.Stop();
                        hailWavePlayer.Dispose();
                        hailWavePlayer = null;
                        // Setting the rate to 0 makes the rebuild below record the current rate
                        // again.
                        lastPrecipRate = 0;
                    }
                    if(hailWavePlayer == null)
                    {
                        lastPrecipRate = precipRate;
                        var loopStream = new LoopStream(new WaveFileReader(GetActiveHailSoundFilePath()));
                        hailWavePlayer = new WaveOut() { Volume = hailSoundVolume };
                        hailWavePlayer.Init(loopStream);
                        // DeviceNumber is set after Init, when the device is already open, so it
                        // does not change which device this WaveOut uses.
                        hailWavePlayer.DeviceNumber = 0;
                        hailWavePlayer.Play();
                    }
                }
                else if (hailWavePlayer != null)
                {
                    hailWavePlayer.Stop();
                    hailWavePlayer.Dispose();
                    hailWavePlayer = null;
                    lastPrecipRate = 0;
                }
                Thread.Sleep(200);
            }
            // On shutdown the player is released here, on the thread that created it.
            if (hailWavePlayer != null)
            {
                hailWavePlayer.Stop();
                hailWavePlayer.Dispose();
                hailWavePlayer = null;
            }
        }

        bool IsValidVoiceFolder(DirectoryInfo directoryInfo)
        {
            // A voice folder counts as valid only if it contains 0.wav; other files are checked
            // only when they are played.
            if (!File.Exists(Path.Combine(directoryInfo.FullName, "0.wav"))) return false;
            return true;
        }

        // the list includes the number of folders which might not even be included in the App Options
        private void PopulateVoiceFolders(string enabledVoiceFolders)
        {
            // The list is rebuilt on every play request, so a folder that is removed or disabled
            // drops out at once.
            validVoiceFolders = new List<string>();

            if (string.IsNullOrEmpty(dllPath))
            {
                return;
            }

            var directory = new DirectoryInfo(Path.Combine(dllPath, "Voice"));
            var validVoiceFoldersToCheckFor = directory.GetDirectories();

            foreach (var voiceSubFolder in validVoiceFoldersToCheckFor)
            {
                if (IsValidVoiceFolder(voiceSubFolder))
                {
                    // Names match exactly and are case-sensitive, with no trimming, so "A, B" does
                    // not match folder "B".
                    string[] voiceFolders = enabledVoiceFolders.Split(','); // get an array of valid voice folder names

                    bool foundEnabledFolder = false;
                    foreach(string folderName in voiceFolders)
                    {
                        if(voiceSubFolder.Name == folderName) foundEnabledFolder = true; // compare the folder names
                    }
                    if(foundEnabledFolder) validVoiceFolders.Add(voiceSubFolder.FullName); // only add it if the folder is one of the enabled voices
                }
            }
        }

        // get a new voice folder 
        // can be more restrictive in refusing to provide a new folder even though there is more than one folder eligible
        private string GetNewVoiceFolder()
        {
            int numberOfFolders = validVoiceFolders.Count;

            if (numberOfFolders == 0)
            {
                return null;
            }

            // The upper bound of Next is exclusive, so the index is in range 0..count-1.
            int newVoiceFolderIndex = random.Next(0, numberOfFolders);
            return validVoiceFolders[newVoiceFolderIndex];
        }

        protected override string GetPipeName()
        {
            return "AudioManagerPipe";
        }

        // this callback function is invoked by the pipe itself to process any incoming requests, such as "play atis", "get audio device and volume" etc
        public override string HandleRequest(string request)
        {
            // GUI is populating the available audio devices for user selection
            if (request == "GetAudioDevices")
            {
                return AudioPlayer.GetSoundDevicesAsString();
            }

            // GUI wants the audio to stop playing
            // This is actually a bit redundant since GUI already supports this, however as it turns out, for extra safety a "reminder" to stop playing is also sent
            if (request == "StopPlaying")
            {
                AudioPlayer.StopPlaying();
                return "StoppedPlaying";
            }

            // audio to be played for Wind Shear Alert
            if(request.IndexOf("PWSActive", StringComparison.Ordinal) == 0)
            {
                int volume;
                // Substring(9) skips the 9 characters of "PWSActive". For "PWSActive80" the volume
                // is 0.8, and a missing number keeps the previous volume.
                if (int.TryParse(request.Substring(9), out volume))
                {
                    Interlocked.Exchange(ref windShearAlertVolume, AudioPlayer.SetCurrentVolume(volume));
                }
                windShearAlertActive = true;
                return "succeeded";
            }

            // stop ont-going Wind Shear Alert audio playback
            if(request == "PWSInactive")
            {
                windShearAlertActive = false; 
                return "succeeded";
            }

            // play hail sound
            if (request.IndexOf("PlayHailSound", StringComparison.Ordinal) == 1)
            {
                int newRate;
                // Only the first character is parsed, so rates run 0–9, and anything that is not a
                // digit becomes 0.
                int.TryParse(request[0].ToString(), out newRate);
                Interlocked.Exchange(ref precipRate, newRate);
                int volume;
                if (int.TryParse(request.Substring(14), out volume)) // 1 is the precip rate digit, 13 is text("PlayHailSound")
                {
                    Interlocked.Exchange(ref hailSoundVolume, AudioPlayer.SetCurrentVolume(volume));
                }
                hailSoundActive = true;
                return "succeeded";
            }

            // stop playing the hail sound
            if(request == "StopHailSound")
            {
                hailSoundActive = false;
                return "succeeded";
            }

            try
            {
                // verify the request is proper, i.e. has all the necessary elements in it, and has at least 3 request delimiters
                if (!request.Contains("::"))
                {
                    return "failed";
                }

                int from = 0;
                // The request has the form device::volume::voices::atisCode::wavFiles. Each
                // IndexOf result plus 2 points past a delimiter; a missing one gives 1, which
                // makes the Substring throw and return "failed ...".
                int to = request.IndexOf("::", from, StringComparison.Ordinal) + 2;
                string preferredAudioDevice = string.Empty;
                // A request that starts with "::" leaves the device empty, and FindDevice then
                // falls back to device 0.
                if (to > 2)
                {
                    // read Sound Device here - this is a first element in the sequence
                    preferredAudioDevice = request.Substring(from, to - from - 2);
                }

                from = to;
                to = request.IndexOf("::", from, StringComparison.Ordinal) + 2;
                int volume;

                // read Volume here - this is a second element in the sequence
                if (int.TryParse(request.Substring(from, to - from - 2), out volume))
                {
                    // Volume is all good
                }
                else
                {
                    return "failed. Invalid passed volume. Should be a number and it's not";
                }

                from = to;
                to = request.IndexOf("::", from, StringComparison.Ordinal) + 2;

                // read selectedVoiceFolders here - this is first the third element in the sequence
                PopulateVoiceFolders(request.Substring(from, to - from - 2));

                from = to;
                to = request.IndexOf("::", from, StringComparison.Ordinal) + 2;
                int aTisCode;

                // read atisCode here - this is the 4th element in the sequence
                if (int.TryParse(request.Substring(from, to - from - 2), out aTisCode))
                {
                    // A new voice is picked when the ATIS code changes, or when none was found for
                    // it yet, so repeats of the same broadcast keep one voice.
                    if (aTisCode != atisCode || selectedVoiceFolder == null)
                    {
                        // don't neglect, if one is made to fail, the other should fail as well
                        try
                        {
                            atisCode = aTisCode;
                            selectedVoiceFolder = GetNewVoiceFolder();

                            logger.LogMessage(selectedVoiceFolder);
                        }
                        catch (Exception ex)
                        {
                            logger.LogMessage("atisCode=" + atisCode.ToString() + " " + ex.Message);
                        }
                    }
                }
                else
                {
                    return "failed. Invalid ATIS code. Should be a number and it's not";
                }

                //avoid empty voice packs
                if (string.IsNullOrEmpty(selectedVoiceFolder))
                {
                    return "No valid voice folders found!";
                }

                from = to;
                // Everything after the fourth delimiter is the space-separated list of snippet
                // names.
                string wavFiles = request.Substring(from);

                if (AudioPlayer.Play(preferredAudioDevice, volume, selectedVoiceFolder, wavFiles))
                {
                    return "succeeded";
                }
                return "failed";
            }
            catch (Exception ex)
            {
                return "failed " + ex.Message;
            }

        }
    }
}
