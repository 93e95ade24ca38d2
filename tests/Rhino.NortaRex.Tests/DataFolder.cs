using System;
using System.IO;
using System.Runtime.CompilerServices;
using Rhino.NortaRex.Services.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rhino.NortaRex.Tests
{
    /// <summary>
    /// Points the local application-data folder at a new temporary folder and lays it out as the
    /// app's first start does, with the starter database copied in.
    /// </summary>
    internal static class DataFolder
    {
        [ModuleInitializer]
        internal static void Prepare()
        {
            var root = Path.Combine(Path.GetTempPath(), "nortarex-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
            foreach (var dir in new[] { "WorkoutRecords", "Logs", "DataFile" })
            {
                Directory.CreateDirectory(FileHelper.GetDataDire(dir));
            }
            File.Copy(Path.Combine(AppContext.BaseDirectory, "container.sqlite"), ConfigHelper.dbPath);
        }
    }
}
