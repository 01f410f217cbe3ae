using System.Windows.Forms;
using BelroNor.Audio_Classes;
using BelroNor.PathHelper;
using BelroNor.Pipes;
using BelroNor.SimConnect;
using RenviVik.Core.HelperClasses;

namespace BelroNor
{
    // The program's one window. It creates the three pipe managers and sets them going, and it owns the
    // handle that SimConnect posts its messages to, so its WndProc hands them to SimConnectPipe.
    internal class MainForm : Form, IShutDownCleaner
    {
        private readonly AudioPipeManager audioPipeManager;
        private readonly UtilsPipeManager utilsPipeManager;
        private readonly SimConnectPipe simConnectPipe;

        internal MainForm(bool verboseLog)
        {
            Text = StringConstants.UtilsName;

            string addonFolder = PathFinder.GetAddonsFolder();
            IMessageLogger logger = ServerLogger.AttemptInit(addonFolder, StringConstants.UtilsLogFile);

            audioPipeManager = new AudioPipeManager(addonFolder, logger, verboseLog);
            utilsPipeManager = new UtilsPipeManager(logger, verboseLog);
            simConnectPipe = new SimConnectPipe(addonFolder, logger, this, verboseLog);
            simConnectPipe.SetWinHandle(Handle);

            audioPipeManager.Initialize();
            utilsPipeManager.Initialize();
            simConnectPipe.Initialize();
        }

        // called on "DisposeConnection": closes the shared ATIS player
        public void Cleanup()
        {
            AudioPlayer.Close();
        }

        protected override void WndProc(ref Message m)
        {
            if (simConnectPipe == null || !simConnectPipe.HandleSimConnectEvents(ref m))
            {
                base.WndProc(ref m);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            audioPipeManager.Dispose();
            utilsPipeManager.Dispose();
            simConnectPipe.Dispose();
            base.OnFormClosed(e);
        }
    }
}
