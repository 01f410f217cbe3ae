using System;
using System.IO;
using System.Threading;

namespace RenviVik.Core.HelperClasses
{
    // Appends each message, with its time, to a log file. Several pipe threads log at once, so every write
    // holds the lock.
    internal class ServerLogger : IMessageLogger
    {
        private readonly string logFilePath;
        private readonly object fileLocker = new object();

        private ServerLogger(string logFilePath)
        {
            this.logFilePath = logFilePath;
        }

        // a file name without a folder is placed in the add-on folder; the first message creates the file
        internal static IMessageLogger AttemptInit(string addonFolder, string logFilePath)
        {
            return new ServerLogger(Path.Combine(addonFolder, logFilePath));
        }

        public void LogMessage(string message)
        {
            lock (fileLocker)
            {
                File.AppendAllText(logFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }

        public void LogMessage(string message, string fileInfo)
        {
            LogMessage(message + " " + fileInfo);
        }

        public void LogThreadMessage(string message)
        {
            LogMessage("[thread " + Thread.CurrentThread.ManagedThreadId + "] " + message);
        }

        // this program shows no messages, so they only go to the file
        public void LogMessageAlsoToUI(string message)
        {
            LogMessage(message);
        }
    }
}
