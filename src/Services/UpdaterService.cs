/*
 * Checks whether a newer build is published at a configured URL and launches a separate updater
 * program to install it. NeedUpdate reads the running executable's file version and downloads
 * version.txt from the URL. It parses both into BuildVersion and compares them by build date
 * first, then by revision. StartUpdater passes the same URL and the process's friendly name to
 * Updater.exe. If Updater.exe is absent from the base directory, neither method does anything, and
 * their exceptions are caught, so NeedUpdate returns false and StartUpdater does nothing.
 */
using CalriTia.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CalriTia.Services;
internal class UpdaterService : IUpdaterService
{
    private CancellationTokenSource _cancellation;
    private const string BuildDateFormat = "ddMM.yyyy";
    /// <summary>
    /// Static, so every instance shares the URL set by whichever constructor ran last.
    /// </summary>
    private static string UrlStorage;
    private static string UrlVersion => UrlStorage + "/version.txt";

    public UpdaterService(string updateUrl)
    {
        UrlStorage = updateUrl;
    }

    public async Task<bool> NeedUpdate()
    {
        try
        {
            if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "Updater.exe")))
                return false;

            _cancellation = new CancellationTokenSource();
            BuildVersion currentBuildVersion = null;
            try
            {
                // When the local version cannot be parsed, such as the "-" fallback, this stays
                // null and any server version that parses counts as newer.
                currentBuildVersion = BuildVersion.FromString(Version);
            }
            catch
            {
            }
            using (var client = new HttpClient())
            {
                // A failed download or an unparsable server string ends in the outer catch, so the
                // result is false.
                var serverBuildVersion = BuildVersion.FromString(await client.GetStringAsync(UrlVersion, _cancellation.Token));

                if (currentBuildVersion == null || serverBuildVersion > currentBuildVersion)
                    return true;
            }
        }
        catch (Exception)
        {
        }

        return false;
    }

    public void StartUpdater()
    {
        // The updater is looked for and started in the base directory, whatever the working
        // directory.
        if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "Updater.exe")))
            return;

        try
        {
            Process.Start(Path.Combine(AppContext.BaseDirectory, "Updater.exe"), new string[]
            {
                UrlStorage,
                AppDomain.CurrentDomain.FriendlyName
            });
        }
        catch
        {
        }
    }

    public string GetVersion()
    {
        return Version;
    }

    private string Version
    {
        get
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.FriendlyName + ".exe").FileVersion;
            }
            catch (Exception)
            {

            }
            return "-";
        }
    }

    public class BuildVersion
    {
        public string BuildNumber { get; private init; }

        public DateTime BuildDate { get; private init; }

        public int BuildRevision { get; private init; }

        public static BuildVersion FromString(string version)
        {
            // For "3.1505.2024", the first dot is at index 1, so the nine characters from index 2
            // ("1505.2024") parse as 15 May 2024, and the text before the dot gives revision 3.
            var date = DateTime.ParseExact(version.Trim().Substring(version.IndexOf('.') + 1, 9), BuildDateFormat, null);
            var revision = int.Parse(version.Trim().Substring(0, version.IndexOf('.')));
            return new BuildVersion
            {
                BuildNumber = version.Trim(),
                BuildDate = date,
                BuildRevision = revision
            };
        }

        public override string ToString()
        {
            return $"{nameof(BuildDate)}: {BuildDate}, {nameof(BuildRevision)}: {BuildRevision}";
        }

        public static bool operator <(BuildVersion l, BuildVersion r)
        {
            // The date decides, and the revision breaks ties on the same date; equal versions are
            // neither less nor greater.
            return ((l.BuildDate == r.BuildDate) && (l.BuildRevision < r.BuildRevision)) || l.BuildDate < r.BuildDate;
        }

        public static bool operator >(BuildVersion l, BuildVersion r)
        {
            return ((l.BuildDate == r.BuildDate) && (l.BuildRevision > r.BuildRevision)) || l.BuildDate > r.BuildDate;
        }
    }
}
