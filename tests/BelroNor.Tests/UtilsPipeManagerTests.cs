/*
 * Sends UtilsPipeManager its two kinds of request and checks the files it changes under a private
 * home folder. The constructor points XDG_DATA_HOME and XDG_CONFIG_HOME into the test folder
 * before the manager is made, and Dispose clears them again. A FILE:index:contents request
 * replaces one of five package scripts in the package folders. A host,port request rewrites the
 * URL line of the panel script. Both kinds answer succeeded when a file changed and nochange when
 * the text was already the same.
 */
using System;
using System.IO;
using BelroNor.Pipes;
using RenviVik.Core.HelperClasses;
using Xunit;

namespace BelroNor.Tests
{
    // Mono's LocalApplicationData and ApplicationData follow XDG_DATA_HOME and XDG_CONFIG_HOME, so each test
    // gets its own; the boxed 2020 and 2024 package folders lie under the first.
    public class UtilsPipeManagerTests : IDisposable
    {
        readonly TestFolder home = new TestFolder();
        /// <summary>
        /// Both package folders, relative to the home folder.
        /// </summary>
        readonly string[] packages = { Path.Combine("data", "MSFSPackages", "Community", "asfs"), Path.Combine("data", "MSFS2024Packages", "Community", "asfs") };
        readonly UtilsPipeManager utils;

        public UtilsPipeManagerTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home.Combine("data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home.Combine("config"));
            // Made after the variables are set.
            utils = new UtilsPipeManager(ServerLogger.AttemptInit(home.Root, StringConstants.UtilsLogFile), false);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            home.Dispose();
        }

        [Theory]
        [InlineData(1, "html_ui/JS/Engine.js")]
        [InlineData(2, "html_ui/JS/ScriptLoader.js")]
        [InlineData(3, "html_ui/JS/Pages/Toolbar/Toolbar.html")]
        [InlineData(4, "layout.json")]
        [InlineData(5, "manifest.json")]
        public void File_ReplacesTheScriptInEachPackage(int fileIndex, string script)
        {
            foreach (string package in packages)
            {
                // Both packages start with the same old script.
                home.Write(Path.Combine(package, script), "old script");
            }

            // a comma in the contents still makes it a FILE request
            Assert.Equal("succeeded", utils.HandleRequest("FILE:" + fileIndex + ":new script, version 2"));
            foreach (string package in packages)
            {
                Assert.Equal("new script, version 2", File.ReadAllText(home.Combine(package, script)));
            }
            // Repeating the same contents changes nothing, and the answer says so.
            Assert.Equal("nochange", utils.HandleRequest("FILE:" + fileIndex + ":new script, version 2"));
        }

        [Fact]
        public void File_OfTheSameLengthIsStillWritten()
        {
            string engine = home.Write(Path.Combine(packages[0], "html_ui/JS/Engine.js"), "var a = 1;");

            // The new text is ten characters, the same length as the old, so the write must follow
            // from the contents differing.
            Assert.Equal("succeeded", utils.HandleRequest("FILE:1:var a = 2;"));
            Assert.Equal("var a = 2;", File.ReadAllText(engine));
        }

        [Fact]
        public void File_GoesToThePackagesFolderNamedInUserCfg()
        {
            string packagesPath = home.Combine("elsewhere");
            // The InstalledPackagesPath line of UserCfg.opt, under the config home, names the
            // packages folder to use instead.
            home.Write("config/Microsoft Flight Simulator/UserCfg.opt", "Version 1\nInstalledPackagesPath \"" + packagesPath + "\"\n");
            string engine = home.Write("elsewhere/Community/ASFS/html_ui/JS/Engine.js", "old script");

            Assert.Equal("succeeded", utils.HandleRequest("FILE:1:new"));
            Assert.Equal("new", File.ReadAllText(engine));
        }

        [Fact]
        public void HostAndPort_AreWrittenIntoThePanelScript()
        {
            string script = home.Write(Path.Combine(packages[0], "html_ui/InGamePanels/ASFS/ASFSEngine.js"),
                "var a = 1;\nconst url = \"http://weatherhost:5000/weather\";\nvar b = 2;\n");

            Assert.Equal("succeeded", utils.HandleRequest("localhost,8123"));
            // Only the URL line changes, with localhost:8123 in place of weatherhost:5000; the
            // lines around it are kept.
            Assert.Equal(new[] { "var a = 1;", "const url = \"http://localhost:8123/weather\";", "var b = 2;" }, File.ReadAllLines(script));
            Assert.Equal("nochange", utils.HandleRequest("localhost,8123"));
            // A port that is not a number gives an answer starting with failed and a space.
            Assert.StartsWith("failed ", utils.HandleRequest("localhost,web"));
        }
    }
}
