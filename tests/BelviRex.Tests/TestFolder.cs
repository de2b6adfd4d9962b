using System;
using System.IO;
using Xunit;

// Settings, Lang and ADH_LAUNCHER_URL are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelviRex.Tests
{
    public static class TestFolder
    {
        // A new empty folder under the temp folder.
        public static string Create()
        {
            // The "N" format gives 32 hex digits with no hyphens, so every call gets a distinct
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "belvirex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
