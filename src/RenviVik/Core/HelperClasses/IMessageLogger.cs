/*
 * Logging contract with plain, file-tagged, thread and UI-echoing message methods.
 */
namespace RenviVik.Core.HelperClasses
{
    interface IMessageLogger
    {
        void LogMessage(string message);
        void LogMessage(string message, string fileInfo);

        void LogThreadMessage(string message);
        void LogMessageAlsoToUI(string message);
    }
}
