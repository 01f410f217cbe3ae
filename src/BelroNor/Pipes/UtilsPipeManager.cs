/*
 * Serves a named pipe whose requests rewrite files inside the ASFS community package folders of
 * the flight simulator installs found on the machine. HandleRequest sends a "FILE:" request to
 * FullFilePatch_MSFSUIMod, which replaces one of five known files whole when its text differs. It
 * sends a "host,port" request to Patch_MSFSUIMod_Javascript, which rewrites the address line in
 * ASFSEngine.js. Both get their folders from GetPatchPaths, which reads package paths set in
 * UserCfg.opt through the four GetCustomPackagesPath methods and then probes default locations.
 * Each request returns "succeeded", "nochange" or text starting with "failed".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using RenviVik.Core.HelperClasses;

namespace BelroNor.Pipes
{
    internal class UtilsPipeManager : BasePipeManager
    {
        internal UtilsPipeManager(IMessageLogger logger, bool verboseLog) : base(logger, verboseLog)
        {

        }

        /// <summary>
        /// Shared across calls to GetPatchPaths: it becomes true at the end of every run, and
        /// earlier in a run when a configured folder is found. Once true, folders found at default
        /// locations are still added but no longer logged, so those messages appear at most during
        /// the first lookup.
        /// </summary>
        bool alreadyNotifiedPaths = false;

        /// <summary>
        /// StreamWriter(string) creates the file or truncates an existing one, then writes the
        /// whole text in its default UTF-8 encoding. Any I/O error propagates to the caller's
        /// catch. The result is always true.
        /// </summary>
        private bool MSFSUIMod_Update_File(string jsFileName, string contentsString)
        {
            using (StreamWriter writer = new StreamWriter(jsFileName))
            {
                writer.Write(contentsString);
            }

            return true;
        }

        /// <summary>
        /// Compares the sent text with one target file in every package folder and overwrites each
        /// copy that differs. fileIndexStr picks the file: "1" Engine.js, "2" ScriptLoader.js and
        /// "3" Toolbar.html under html_ui, "4" layout.json and "5" manifest.json at the package
        /// root. Any other index touches nothing and returns "nochange". An exception stops the
        /// loop and returns "failed", but copies already written in earlier folders stay written.
        /// </summary>
        private string FullFilePatch_MSFSUIMod(string fileIndexStr, string contentsString)
        {
            try
            {
                logger.LogMessage("Script file being checked: #" + fileIndexStr);

                // Stays false unless at least one copy was rewritten, so an empty folder list or a
                // file absent everywhere also ends in "nochange".
                bool fileUpdated = false;

                if (fileIndexStr == "1")
                {
                    // Folders are looked up again on every request, so each request sees the
                    // installs present at that moment.
                    List<string> patchPaths = GetPatchPaths();

                    foreach (string patchPath in patchPaths)
                    {
                        // Folders that lack this file are skipped without a message.
                        string jsFileName = Path.Combine(patchPath, @"html_ui\JS\Engine.js");

                        // Check engine file
                        if (File.Exists(jsFileName))
                        {
                            // File exists, check the file
                            bool replaceFile = false;
                            // ReadToEnd consumes the whole stream, so the loop body runs once and
                            // the entire file is compared as one string; a difference in line
                            // endings alone therefore triggers a full rewrite.
                            using (StreamReader reader = new StreamReader(jsFileName))
                            {
                                while (!reader.EndOfStream)
                                {
                                    string data = reader.ReadToEnd();
                                    if (data != contentsString || data.Length != contentsString.Length)
                                    {
                                        replaceFile = true;
                                        break;
                                    }
                                }
                            }

                            // The write happens only after the using block has closed the reader,
                            // so the file is no longer held open when StreamWriter opens the same
                            // path.
                            if (replaceFile == true)
                            {
                                MSFSUIMod_Update_File(jsFileName, contentsString);
                                logger.LogMessage("Script 1 file updated!");
                                fileUpdated = true;
                            }
                        }
                    }
                }
                else if (fileIndexStr == "2")
                {
                    List<string> patchPaths = GetPatchPaths();

                    foreach (string patchPath in patchPaths)
                    {
                        string jsFileName = Path.Combine(patchPath, @"html_ui\JS\ScriptLoader.js");

                        // Check ScriptLoader file
                        if (File.Exists(jsFileName))
                        {
                            // File exists, check the file
                            bool replaceFile = false;
                            using (StreamReader reader = new StreamReader(jsFileName))
                            {
                                while (!reader.EndOfStream)
                                {
                                    string data = reader.ReadToEnd();
                                    if (data != contentsString || data.Length != contentsString.Length)
                                    {
                                        replaceFile = true;
                                        break;
                                    }
                                }
                            }

                            if (replaceFile == true)
                            {
                                MSFSUIMod_Update_File(jsFileName, contentsString);
                                logger.LogMessage("Script 2 file updated!");
                                fileUpdated = true;
                            }
                        }
                    }
                }
                else if (fileIndexStr == "3")
                {
                    List<string> patchPaths = GetPatchPaths();

                    foreach (string patchPath in patchPaths)
                    {
                        string jsFileName = Path.Combine(patchPath, @"html_ui\JS\Pages\Toolbar\Toolbar.html");

                        // Check Toolbar.html file
                        if (File.Exists(jsFileName))
                        {
                            // File exists, check the file
                            bool replaceFile = false;
                            using (StreamReader reader = new StreamReader(jsFileName))
                            {
                                while (!reader.EndOfStream)
                                {
                                    string data = reader.ReadToEnd();
                                    if (data != contentsString || data.Length != contentsString.Length)
                                    {
                                        replaceFile = true;
                                        break;
                                    }
                                }
                            }

                            if (replaceFile == true)
                            {
                                MSFSUIMod_Update_File(jsFileName, contentsString);
                                logger.LogMessage("Script 3 file updated!");
                                fileUpdated = true;
                            }
                        }
                    }
                }
                else if (fileIndexStr == "4")
                {
                    List<string> patchPaths = GetPatchPaths();

                    foreach (string patchPath in patchPaths)
                    {
                        // Unlike indexes 1 to 3, this file sits at the package root and not under
                        // html_ui.
                        string jsFileName = Path.Combine(patchPath, @"layout.json");

                        // Check layout.json file
                        if (File.Exists(jsFileName))
                        {
                            // File exists, check the file
                            bool replaceFile = false;
                            // This file is read line by line and rejoined with "\r\n", so line
                            // endings are normalised before the comparison and a trailing line
                            // break is dropped.
                            using (StreamReader reader = new StreamReader(jsFileName))
                            {
                                string buildup = "";

                                while (!reader.EndOfStream)
                                {
                                    // Example: a file holding "a\nb\n" gives "a", then "\r\n"
                                    // because more remains, then "b" with nothing after it, so
                                    // buildup is "a\r\nb". Sent contents "a\r\nb" then count as
                                    // equal and nothing is written.
                                    buildup = buildup + reader.ReadLine();
                                    if (!reader.EndOfStream)
                                    {
                                        buildup = buildup + "\r\n";
                                    }
                                }

                                // If they differ, the sent text is written exactly as received,
                                // without the normalisation applied to the file's own text.
                                if (buildup != contentsString || buildup.Length != contentsString.Length)
                                {
                                    replaceFile = true;
                                }
                            }

                            if (replaceFile == true)
                            {
                                MSFSUIMod_Update_File(jsFileName, contentsString);
                                logger.LogMessage("Script 4 file updated!");
                                fileUpdated = true;
                            }
                        }
                    }
                }
                else if (fileIndexStr == "5")
                {
                    List<string> patchPaths = GetPatchPaths();

                    foreach (string patchPath in patchPaths)
                    {
                        string jsFileName = Path.Combine(patchPath, @"manifest.json");

                        // Check manifest.json file
                        if (File.Exists(jsFileName))
                        {
                            // File exists, check the file
                            bool replaceFile = false;
                            using (StreamReader reader = new StreamReader(jsFileName))
                            {
                                while (!reader.EndOfStream)
                                {
                                    string data = reader.ReadToEnd();
                                    if (data != contentsString || data.Length != contentsString.Length)
                                    {
                                        replaceFile = true;
                                        break;
                                    }
                                }
                            }

                            if (replaceFile == true)
                            {
                                MSFSUIMod_Update_File(jsFileName, contentsString);
                                logger.LogMessage("Script 5 file updated!");
                                fileUpdated = true;
                            }
                        }
                    }
                }

                // One rewritten copy in any folder is enough for "succeeded", even if other
                // folders already matched.
                if (fileUpdated == true)
                {
                    return "succeeded";
                }

                logger.LogMessage("Script file up to date, no update needed!");

                return "nochange";
            }
            catch (Exception ex)
            {
                // The index is included in the log so the sender can tell which of the five files
                // failed.
                logger.LogMessage("Error updating script file " + fileIndexStr + ": " + ex.Message);
                return "failed";
            }
        }

        /// <summary>
        /// Reads the UserCfg.opt of the 2020 Steam install for a package path and returns its
        /// Community\ASFS subfolder. It returns null when the config file is missing or when no
        /// line yields a base folder and subfolder that both exist. A line whose folders are
        /// missing does not end the search; later lines are still tried.
        /// </summary>
        private string GetCustomPackagesPath2020Steam()
        {
            string configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft Flight Simulator\UserCfg.opt");

            if (File.Exists(configFile))
            {
                using (StreamReader reader = new StreamReader(configFile))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();

                        // InstalledPackagesPath "C:\JSim\Data"
                        if (line != null && line.Length > 22 && line.StartsWith("InstalledPackagesPath") && line.Contains("\""))
                        {
                            // Example: InstalledPackagesPath "D:\Sim\Data" keeps the text after
                            // the first quote, giving D:\Sim\Data followed by a quote, and the
                            // next line cuts at that quote to D:\Sim\Data. If there is no closing
                            // quote, IndexOf returns -1 and Substring throws; the exception passes
                            // through GetPatchPaths to the catch of the calling patch method.
                            string packagePath = line.Substring(line.IndexOf("\"") + 1);
                            packagePath = packagePath.Substring(0, packagePath.IndexOf("\""));

                            if (Directory.Exists(packagePath))
                            {
                                // The configured base must exist first; Community\ASFS is then
                                // appended and must exist as well, e.g.
                                // D:\Sim\Data\Community\ASFS.
                                packagePath = Path.Combine(packagePath, "Community\\ASFS");

                                if (Directory.Exists(packagePath))
                                {
                                    return packagePath;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same parsing as GetCustomPackagesPath2020Steam, reading the UserCfg.opt kept in the
        /// local cache of the 2020 Store install.
        /// </summary>
        private string GetCustomPackagesPath2020Store()
        {
            string configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Packages\Microsoft.FlightSimulator_8wekyb3d8bbwe\LocalCache\UserCfg.opt");

            if (File.Exists(configFile))
            {
                using (StreamReader reader = new StreamReader(configFile))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();

                        // InstalledPackagesPath "C:\JSim\Data"
                        if (line != null && line.Length > 22 && line.StartsWith("InstalledPackagesPath") && line.Contains("\""))
                        {
                            string packagePath = line.Substring(line.IndexOf("\"") + 1);
                            packagePath = packagePath.Substring(0, packagePath.IndexOf("\""));

                            if (Directory.Exists(packagePath))
                            {
                                packagePath = Path.Combine(packagePath, "Community\\ASFS");

                                if (Directory.Exists(packagePath))
                                {
                                    return packagePath;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same parsing as GetCustomPackagesPath2020Steam, reading the UserCfg.opt of the 2024
        /// Steam install.
        /// </summary>
        private string GetCustomPackagesPath2024Steam()
        {
            string configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft Flight Simulator 2024\UserCfg.opt");

            if (File.Exists(configFile))
            {
                using (StreamReader reader = new StreamReader(configFile))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();

                        // InstalledPackagesPath "C:\JSim\Data"
                        if (line != null && line.Length > 22 && line.StartsWith("InstalledPackagesPath") && line.Contains("\""))
                        {
                            string packagePath = line.Substring(line.IndexOf("\"") + 1);
                            packagePath = packagePath.Substring(0, packagePath.IndexOf("\""));

                            if (Directory.Exists(packagePath))
                            {
                                packagePath = Path.Combine(packagePath, "Community\\ASFS");

                                if (Directory.Exists(packagePath))
                                {
                                    return packagePath;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same parsing as GetCustomPackagesPath2020Steam, reading the UserCfg.opt kept in the
        /// local cache of the 2024 Store install.
        /// </summary>
        private string GetCustomPackagesPath2024Store()
        {
            string configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Packages\Microsoft.Limitless_8wekyb3d8bbwe\LocalCache\UserCfg.opt");

            if (File.Exists(configFile))
            {
                using (StreamReader reader = new StreamReader(configFile))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();

                        // InstalledPackagesPath "C:\JSim\Data"
                        if (line != null && line.Length > 22 && line.StartsWith("InstalledPackagesPath") && line.Contains("\""))
                        {
                            string packagePath = line.Substring(line.IndexOf("\"") + 1);
                            packagePath = packagePath.Substring(0, packagePath.IndexOf("\""));

                            if (Directory.Exists(packagePath))
                            {
                                packagePath = Path.Combine(packagePath, "Community\\ASFS");

                                if (Directory.Exists(packagePath))
                                {
                                    return packagePath;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the list of ASFS package folders in a fixed order: the four configured paths from
        /// the UserCfg.opt files come first, then the three 2020 default locations (Store, Steam,
        /// boxed), then the three 2024 ones. Each folder that exists is appended. The patch methods
        /// go through the list in this order, so files in earlier folders are written first.
        /// </summary>
        private List<string> GetPatchPaths()
        {
            List<string> result = new List<string>();

            string customPath = GetCustomPackagesPath2020Steam();
            if (customPath != null)
            {
                result.Add(customPath);
                logger.LogMessage("Custom/User Configured 2020 Steam Community ASFS Package folder found: " + customPath);
                // A configured folder was reported, so later default-location hits in this run are
                // added without their own log line.
                alreadyNotifiedPaths = true;
            }
            customPath = null;

            customPath = GetCustomPackagesPath2020Store();
            if (customPath != null)
            {
                result.Add(customPath);
                logger.LogMessage("Custom/User Configured 2020 Store Community ASFS Package folder found: " + customPath);
                alreadyNotifiedPaths = true;
            }
            customPath = null;

            customPath = GetCustomPackagesPath2024Steam();
            if (customPath != null)
            {
                result.Add(customPath);
                logger.LogMessage("Custom/User Configured 2024 Steam Community ASFS Package folder found: " + customPath);
                alreadyNotifiedPaths = true;
            }
            customPath = null;

            customPath = GetCustomPackagesPath2024Store();
            if (customPath != null)
            {
                result.Add(customPath);
                logger.LogMessage("Custom/User Configured 2024 Store Community ASFS Package folder found: " + customPath);
                alreadyNotifiedPaths = true;
            }

            if (customPath != null)
            {
                return result;
            }

            // Store and boxed defaults are looked up under LocalApplicationData, and Steam
            // defaults under ApplicationData.
            string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Check non-steam first
            string checkPath = Path.Combine(baseFolder, @"Packages\Microsoft.FlightSimulator_8wekyb3d8bbwe\LocalCache\Packages\Community\asfs");

            if (Directory.Exists(checkPath))
            {
                if (alreadyNotifiedPaths == false)
                {
                    logger.LogMessage("Non-Steam version of 2020 ASFS Community Package folder found: ", checkPath);
                }
                result.Add(checkPath);
            }

            // Now we check for a steam version
            checkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft Flight Simulator\Packages\Community\asfs");

            if (Directory.Exists(checkPath))
            {
                if (alreadyNotifiedPaths == false)
                {
                    logger.LogMessage("Steam version of ASFS 2020 Community Package folder found", checkPath);
                }
                result.Add(checkPath);
            }

            checkPath = Path.Combine(baseFolder, @"MSFSPackages\Community\asfs");

            if (Directory.Exists(checkPath))
            {
                if (alreadyNotifiedPaths == false)
                {
                    logger.LogMessage("Boxed version of 2020 ASFS Community Package folder found", checkPath);
                }
                result.Add(checkPath);
            }


            // Check 2024 version now
            string baseFolder2024 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Check non-steam first
            string checkPath2024 = Path.Combine(baseFolder2024, @"Packages\Microsoft.Limitless_8wekyb3d8bbwe\LocalCache\Packages\Community\asfs");

            if (Directory.Exists(checkPath2024))
            {
                if (alreadyNotifiedPaths == false)
                {
                    logger.LogMessage("Non-Steam 2024 version of ASFS Community Package folder found: ", checkPath2024);
                }
                result.Add(checkPath2024);
            }

            // Now we check for a steam version
            checkPath2024 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft Flight Simulator 2024\Packages\Community\asfs");

            if (Directory.Exists(checkPath2024))
            {
                if (alreadyNotifiedPaths == false)
                {
                    logger.LogMessage("Steam 2024 version of ASFS Community Package folder found", checkPath2024);
                }
                result.Add(checkPath2024);
            }

            checkPath2024 = Path.Combine(baseFolder2024, @"MSFS2024Packages\Community\asfs");

            if (Directory.Exists(checkPath2024))
            {
                if (alreadyNotifiedPaths == false)
                {
                    logger.LogMessage("Boxed 2024 version of ASFS Community Package folder found", checkPath2024);
                }
                result.Add(checkPath2024);
            }

            // Set after every run, so later lookups add default folders without logging them
            // again.
            alreadyNotifiedPaths = true;

            return result;
        }

        private string Patch_MSFSUIMod_Javascript(string host, int port)
        {
            try
            {
                List<string> patchPaths = GetPatchPaths();

                bool fileUpdated = false;

                foreach (string patchPath in patchPaths)
                {
                    string jsFileName = Path.Combine(patchPath, @"html_ui\InGamePanels\ASFS\ASFSEngine.js");

                    // Check engine file
                    if (File.Exists(jsFileName))
                    {
                        // Marks this copy for rewriting; it is reset for each folder so one file's
                        // change does not force writes elsewhere.
                        bool dirty = false;

                        // File exists, check the file
                        List<string> fileContentList = new List<string>();
                        // All lines are collected first because the same path is rewritten after
                        // the reader is closed.
                        using (StreamReader reader = new StreamReader(jsFileName))
                        {
                            while (!reader.EndOfStream)
                            {
                                string currentLine = reader.ReadLine();
                                if (currentLine.Contains("http://"))
                                {
                                    string omitPre = currentLine.Substring(currentLine.IndexOf("http://") + "http://".Length);
                                    string fileHost = omitPre.Substring(0, omitPre.IndexOf(":"));
                                    string computedPort = omitPre.Substring(omitPre.IndexOf(":") + 1);
                                    computedPort = computedPort.Substring(0, computedPort.IndexOf("/"));
                                    int fileport = int.Parse(computedPort);

                                    logger.LogMessage("Client-configured host/port: " + host + ":" + port);
                                    logger.LogMessage("Script host/port: " + fileHost + ":" + computedPort);

                                    // The host comparison is ordinal and case-sensitive, so
                                    // "LOCALHOST" against "localhost" counts as a change and
                                    // rewrites the line.
                                    if (fileHost != host || fileport != port)
                                    {
                                        // Patch the line
                                        string newLine = currentLine;
                                        // Replace swaps every match in the line. The port
                                        // replacement includes the colon and slash, so ":8080/"
                                        // becomes ":9000/" and other digits on the line are left
                                        // alone.
                                        newLine = newLine.Replace("http://" + fileHost, "http://" + host);
                                        newLine = newLine.Replace(":" + computedPort + "/", ":" + port + "/");
                                        fileContentList.Add(newLine);
                                        dirty = true;
                                    }
                                    else
                                    {
                                        // Already the same, so no update needed
                                        fileContentList.Add(currentLine);
                                    }

                                    // Copy the rest of the file unchanged
                                    while (!reader.EndOfStream)
                                    {
                                        fileContentList.Add(reader.ReadLine());
                                    }
                                }
                                else
                                {
                                    fileContentList.Add(currentLine);
                                }
                            }
                        }

                        if (dirty == true)
                        {
                            // WriteLine adds Environment.NewLine after every line, so the
                            // rewritten file always ends with a line break.
                            using (StreamWriter writer = new StreamWriter(jsFileName))
                            {
                                foreach (string saveLine in fileContentList)
                                {
                                    writer.WriteLine(saveLine);
                                }
                            }

                            logger.LogMessage("Host/Port configured successfully...");
                            fileUpdated = true;
                        }
                        else
                        {
                            logger.LogMessage("Host/Port configuration unchanged...");
                        }
                    }
                }

                if (fileUpdated == true)
                {
                    return "succeeded";
                }

                return "nochange";
            }
            catch (Exception ex)
            {
                // The catch covers the folder lookup too, so an unreadable UserCfg.opt also yields
                // "failed" here.
                logger.LogMessage("Error during Host/Port configuration: " + ex.Message);
                return "failed";
            }
        }

        protected override string GetPipeName()
        {
            return "UtilsManagerPipe";
        }

        /// <summary>
        /// A request starting with "FILE:" is checked first, so file contents that happen to
        /// contain commas are never taken as a host/port request. Any other request needs a comma;
        /// without one it gets "failed". An exception during parsing returns "failed" followed by
        /// its message.
        /// </summary>
        public override string HandleRequest(string request)
        {
            try
            {
                if (request.StartsWith(@"FILE:"))
                {
                    string contentsString = request.Substring(@"FILE:".Length);
                    // Only the first colon after the prefix is a separator, so the contents may
                    // hold colons. Example: "FILE:4:{\"a\":1}" gives index "4" and contents
                    // {"a":1}. A request with no second colon makes Substring throw and returns
                    // "failed ..." from the catch.
                    string fileIndexStr = contentsString.Substring(0, contentsString.IndexOf(":"));
                    contentsString = contentsString.Substring(contentsString.IndexOf(":") + 1);
                    return FullFilePatch_MSFSUIMod(fileIndexStr, contentsString);
                }
                else if (request.Contains(","))
                {
                    string[] argumentsList = request.Split(',');
                    string host = argumentsList[0];
                    int port = int.Parse(argumentsList[1]);
                    return Patch_MSFSUIMod_Javascript(host, port);

                }
                else
                {
                    return "failed";
                }
            }
            catch (Exception ex)
            {
                return "failed " + ex.Message;
            }
        }
    }
}
