/*
 * Declares a single-method contract for types that run shutdown cleanup.
 */
namespace BelroNor
{
    interface IShutDownCleaner
    {
        void Cleanup();
    }
}
