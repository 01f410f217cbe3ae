using System.IO;
using System.Reflection;

namespace BelroNor.PathHelper
{
    // general purpose static class for resolving different paths
    internal static class PathFinder
    {
        // the executing assembly location is used for finding the location of the add-on folder
        internal static string GetAddonsFolder()
        {
            // This returns the folder that holds this DLL, and the Voice subfolders are looked up
            // relative to it.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
