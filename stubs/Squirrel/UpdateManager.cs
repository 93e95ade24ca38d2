// Stand-in for the Squirrel.Windows update library (not served here), with only the members the
// project calls. UpdateApp really reads the RELEASES list at the given address and reports a newer
// release; downloading and installing it is out of this stand-in's reach, so nothing is installed.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    /// <summary>
    /// One line of a RELEASES list: "SHA1 file-name size".
    /// </summary>
    public class ReleaseEntry
    {
        public string Filename { get; set; }

        public Version Version { get; set; }
    }

    public class UpdateManager : IDisposable
    {
        private static readonly Regex FileVersion = new Regex(@"-(\d+(\.\d+){1,3})-(full|delta)\.nupkg$", RegexOptions.IgnoreCase);
        private readonly string _urlOrPath;
        private readonly HttpClient _client = new HttpClient();

        public UpdateManager(string urlOrPath)
        {
            _urlOrPath = urlOrPath;
        }

        /// <summary>
        /// The newest release in the feed when it is newer than the running program, else null.
        /// </summary>
        public async Task<ReleaseEntry> UpdateApp()
        {
            var text = await _client.GetStringAsync(_urlOrPath.TrimEnd('/') + "/RELEASES");
            var current = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            var newest = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim().Split(' '))
                .Where(parts => parts.Length >= 2 && FileVersion.IsMatch(parts[1]))
                .Select(parts => new ReleaseEntry { Filename = parts[1], Version = new Version(FileVersion.Match(parts[1]).Groups[1].Value) })
                .OrderByDescending(r => r.Version)
                .FirstOrDefault();
            return newest != null && Normalise(newest.Version) > Normalise(current) ? newest : null;
        }

        private static Version Normalise(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        /// <summary>
        /// Starts the running program again and ends this one.
        /// </summary>
        public static void RestartApp()
        {
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
            Environment.Exit(0);
        }

        /// <summary>
        /// The user's local application-data folder.
        /// </summary>
        public static string GetLocalAppDataDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
