using System;
using System.IO;
using System.Threading;
using Xunit;

// The tests share the process's environment variables, its console and the one ATIS player, so they run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelroNor.Tests
{
    // A new folder under the temp folder, deleted after the test.
    public sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
            Root = Path.Combine(Path.GetTempPath(), "BelroNor.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string Combine(params string[] parts)
        {
            return Path.Combine(Root, Path.Combine(parts));
        }

        // writes the file, with its folders, and returns its full path
        public string Write(string relativePath, string contents)
        {
            string path = Combine(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, contents);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    public static class Wait
    {
        // polls the condition until it holds, and fails the test when the time runs out first
        public static void Until(Func<bool> condition, int timeoutMs = 10000, int pollMs = 50)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting");
                Thread.Sleep(pollMs);
            }
        }
    }
}
