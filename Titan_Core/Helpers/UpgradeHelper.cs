/*
 * Reads a release-history JSON fetched through BlobStorageHelper and checks it against the
 * AppVersion record. It downloads the latest package into an upgrade folder and then launches it.
 * The calls are meant to run in order: IsUpgradeAvailable decides, DownloadLatestUpgradePackage
 * fetches the file named by ReleasePath, and StartUpgradeProcess runs the first .exe in the
 * folder. Each of the two network methods downloads and parses the history by itself. Progress
 * goes to a log file that is capped in size.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Text.Json;
using System.Linq;
using Titan_Core.AppVersions;
using Titan_Core.Models.Property;

namespace Titan_Core.Helpers
{
    /// <summary>
    /// Static helper class for handling application upgrades/updates
    /// </summary>
    public static class UpgradeHelper
    {
        /// <summary>
        /// These paths are relative to the process's current working directory, so they resolve to
        /// folders beside it, not to the executable's location.
        /// </summary>
        private static readonly string UPGRADE_SAVE_DIRECTORY = Path.Join("..", "Upgrade");
        private static readonly string UPGRADE_LOG_FILE_PATH = Path.Join("..", "Logs", "upgrade.log");
        private static readonly string VERSION_HISTORY_BLOB_PATH = "titan-app-releases.json";

        /// <summary>
        /// Extracts the latest release information from the version history data.
        /// </summary>
        /// <param name="versions">The deserialized version history data</param>
        /// <returns>A tuple containing (ReleaseDate, ReleasePath, Version, MandatoryUpgrade, ReleaseType)</returns>
        private static Tuple<DateTime, string, string, bool, string> GetLatestVersionInfo(object versions)
        {
            try
            {
                // The JSON needs a top-level "Latest-Release" object with all five properties. A
                // missing property, a wrong kind (such as MandatoryUpgrade stored as a string) or
                // a non-JsonElement argument throws and falls to the catch.
                var latestVersion = ((JsonElement)versions).GetProperty("Latest-Release");

                // An unparsable date is not treated as an error: releaseDate stays
                // DateTime.MinValue, which is never later than the local date, so no upgrade is
                // reported. The parse follows the current culture.
                DateTime.TryParse(latestVersion.GetProperty("ReleaseDate").GetString(), out DateTime releaseDate);
                var releasePath = latestVersion.GetProperty("ReleasePath").GetString();
                var version = latestVersion.GetProperty("Version").GetString();
                var mandatoryUpgrade = latestVersion.GetProperty("MandatoryUpgrade").GetBoolean();
                var releaseType = latestVersion.GetProperty("ReleaseType").GetString();

                return new Tuple<DateTime, string, string, bool, string>(
                    releaseDate,
                    releasePath,
                    version,
                    mandatoryUpgrade,
                    releaseType
                );
            }
            catch
            {
                // On failure, callers get empty strings and DateTime.MinValue instead of an
                // exception.
                return new Tuple<DateTime, string, string, bool, string>(
                    DateTime.MinValue,
                    string.Empty,
                    string.Empty,
                    false,
                    string.Empty
                );
            }
        }

        /// <summary>
        /// Writes a message to the upgrade log file.
        /// </summary>
        /// <param name="message">The message to log</param>
        private static void WriteUpgradeLog(string message)
        {
            // Only the newest 1000 lines are kept. After each append the whole file is reread, and
            // if it has 1003 lines, the first 3 are skipped and the rest are rewritten.
            int maxLines = 1000;

            // This step runs before the try, so an error creating the Logs folder reaches the
            // caller instead of the console fallback.
            if (!Directory.Exists(Path.GetDirectoryName(UPGRADE_LOG_FILE_PATH)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(UPGRADE_LOG_FILE_PATH)!);
            }
            try
            {
                // The writer is disposed before the reread so that the new line is flushed and the
                // file is no longer held open.
                using (StreamWriter writer = new(UPGRADE_LOG_FILE_PATH, append: true))
                {
                    writer.WriteLine($"{DateTime.Now}: {message}");
                }

                string[] lines = File.ReadAllLines(UPGRADE_LOG_FILE_PATH);
                if (lines.Length > maxLines)
                {
                    string[] remaining = lines.Skip(lines.Length - maxLines).ToArray();
                    File.WriteAllLines(UPGRADE_LOG_FILE_PATH, remaining);
                }
            }
            catch (Exception ex)
            {
                // Log to console as fallback if file logging fails
                Console.WriteLine("UpgradeHelper Error writing to upgrade log: " + ex.Message);
                Console.WriteLine("UpgradeHelper Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears the upgrade directory by removing all files.
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        private static bool ClearUpgradeDirectory()
        {
            try
            {
                if (Directory.Exists(UPGRADE_SAVE_DIRECTORY))
                {
                    // Deleting and recreating the folder removes any earlier package. Errors are
                    // printed and reported as false instead of thrown.
                    Directory.Delete(UPGRADE_SAVE_DIRECTORY, recursive: true);
                }
                Directory.CreateDirectory(UPGRADE_SAVE_DIRECTORY);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpgradeHelper Error clearing upgrade directory: " + ex.Message);
                Console.WriteLine("UpgradeHelper Stack trace: " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Checks if an upgrade is available by comparing the current version with the remote version history.
        /// </summary>
        /// <returns>Tuple indicating (UpgradeAvailable, IsMandatory)</returns>
        public static async Task<Tuple<bool, bool>> IsUpgradeAvailable()
        {
            // A null stream, Stream.Null or an empty stream means there is no history, so the
            // result is (false, false).
            using var versionHistoryStream = await BlobStorageHelper.DownloadAsync(VERSION_HISTORY_BLOB_PATH);

            if (versionHistoryStream == null || versionHistoryStream == Stream.Null || versionHistoryStream.Length == 0)
            {
                return new Tuple<bool, bool>(false, false);
            }

            // Deserializing as object produces a JsonElement, which is the type
            // GetLatestVersionInfo casts to.
            var versionHistory = await JsonSerializer.DeserializeAsync<object>(versionHistoryStream);

            var (releaseDate, releasePath, version, mandatoryUpgrade, releaseType) = GetLatestVersionInfo(versionHistory);

            var utilitySettings = new UtilitySettings();
            // Only a release whose ReleaseType exactly matches this install's APP_MODE is
            // considered; the string comparison is case-sensitive.
            if (releaseType != utilitySettings.APP_MODE)
            {
                return new Tuple<bool, bool>(false, false);
            }

            var currentVersion = AppVersion.GetCurrentVersion();

            // The decision rests on dates only. A remote date later than the newest local entry
            // means an upgrade whatever the version string says, and the result carries its
            // MandatoryUpgrade flag.
            if (currentVersion.RELEASE_DATE < releaseDate)
            {
                return new Tuple<bool, bool>(true, mandatoryUpgrade);
            }
            else if (currentVersion.RELEASE_DATE == releaseDate && currentVersion.VERSION == version)
            {
                // Clear upgrade directory if current version matches the latest release
                ClearUpgradeDirectory();
            }

            // An earlier remote date, or the same date with a different version string, also ends
            // here, and the upgrade folder is left untouched in these cases.
            return new Tuple<bool, bool>(false, false);
        }

        /// <summary>
        /// Downloads the lastest upgrade package if available.
        /// </summary>
        /// <returns>True if download successful, otherwise false</returns>
        public static async Task<bool> DownloadLatestUpgradePackage()
        {
            // Any exception, from the network or the file system, is printed and reported as
            // false.
            try
            {
                using var versionHistoryStream = await BlobStorageHelper.DownloadAsync(VERSION_HISTORY_BLOB_PATH);

                if (versionHistoryStream == null || versionHistoryStream == Stream.Null || versionHistoryStream.Length == 0)
                {
                    return false;
                }

                var versionHistory = await JsonSerializer.DeserializeAsync<object>(versionHistoryStream);

                // Only ReleasePath is read. The release type and date checks in IsUpgradeAvailable
                // are not repeated here.
                var (_, releasePath, _, _, _) = GetLatestVersionInfo(versionHistory);

                // The local name is the last segment of the blob path, so "releases/setup.exe" is
                // saved as "setup.exe".
                var upgradeFileName = Path.GetFileName(releasePath);

                // A file with that name is taken as already downloaded, and its contents are not
                // checked.
                if (File.Exists(Path.Join(UPGRADE_SAVE_DIRECTORY, upgradeFileName)))
                {
                    WriteUpgradeLog($"Upgrade package already downloaded: {upgradeFileName}");
                    return true;
                }

                // Clearing the folder first leaves the new package as the only .exe, which is the
                // file StartUpgradeProcess picks.
                if (!ClearUpgradeDirectory())
                {
                    return false;
                }

                WriteUpgradeLog($"Downloading upgrade package: {upgradeFileName}");

                using var downloadStream = await BlobStorageHelper.DownloadAsync(releasePath);

                // A failed or empty download returns false and leaves the folder empty.
                if (downloadStream == null || downloadStream == Stream.Null || downloadStream.Length == 0)
                {
                    return false;
                }

                WriteUpgradeLog($"Download Successful: {upgradeFileName}");

                WriteUpgradeLog($"Saving upgrade package to {Path.Join(UPGRADE_SAVE_DIRECTORY, upgradeFileName)}");

                // FileMode.Create overwrites any existing file. The file is closed before success
                // is logged.
                using (var fileStream = new FileStream(Path.Join(UPGRADE_SAVE_DIRECTORY, upgradeFileName), FileMode.Create, FileAccess.Write))
                {
                    await downloadStream.CopyToAsync(fileStream);
                }

                WriteUpgradeLog($"Upgrade package saved successfully: {upgradeFileName}");

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpgradeHelper Error downloading upgrade package: " + ex.Message);
                Console.WriteLine("UpgradeHelper Stack trace: " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Starts the upgrade process by launching the upgrade executable.
        /// </summary>
        public static void StartUpgradeProcess()
        {
            // If the folder holds no .exe, indexing the empty array throws
            // IndexOutOfRangeException to the caller, and a missing folder throws
            // DirectoryNotFoundException.
            string upgradeExe = Directory.GetFiles(UPGRADE_SAVE_DIRECTORY, "*.exe", SearchOption.TopDirectoryOnly)[0];
            var upgradeFileName = Path.GetFileName(upgradeExe);
            var upgradeExePath = Path.Join(UPGRADE_SAVE_DIRECTORY, upgradeFileName);

            WriteUpgradeLog("Starting upgrade process with executable: " + upgradeExePath);

            RunUpgradeCMD(upgradeExePath);
        }

        /// <summary>
        /// Executes the upgrade batch file or .exe to perform the upgrade.
        /// </summary>
        private static void RunUpgradeCMD(string upgradeExePath)
        {
            WriteUpgradeLog("Executing upgrade command: " + upgradeExePath + " /UPGRADE");

            // The package is started through the shell with /UPGRADE as its only argument.
            ProcessStartInfo processInfo = new()
            {
                FileName = upgradeExePath,
                Arguments = "/UPGRADE",
                UseShellExecute = true,
                CreateNoWindow = true
            };
            using Process process = Process.Start(processInfo);
            // The calling thread blocks until the launched process exits. Process.Start can return
            // null, hence the null-conditional call.
            process?.WaitForExit(); // Wait for the upgrade process to complete
        }
    }
}
