/*
 * Keeps a fixed, in-code list of release records and reports the one with the latest RELEASE_DATE
 * as the running version. UpgradeHelper compares that record's date and version string against the
 * remote release data.
 */
namespace Titan_Core.AppVersions
{
    public static class AppVersion
    {
        /// <summary>
        /// Entries are listed newest first, but that order is not relied on because
        /// GetCurrentVersion sorts by RELEASE_DATE. A new release needs an entry dated later than
        /// every other entry to become current.
        /// </summary>
        private static readonly List<VersionInfo> Versions = new List<VersionInfo>
        {
            new VersionInfo
            {
                VERSION = "1.0.3",
                RELEASE_DATE = new DateTime(2026, 1, 8),
                MANDATORY_UPDATE = true
            },
            new VersionInfo
            {
                VERSION = "1.0.2",
                RELEASE_DATE = new DateTime(2026, 1, 2),
                MANDATORY_UPDATE = true
            },
            new VersionInfo
            {
                VERSION = "1.0.1",
                RELEASE_DATE = new DateTime(2025, 12, 29),
                MANDATORY_UPDATE = true
            },
            new VersionInfo
            {
                VERSION = "1.0.0",
                RELEASE_DATE = new DateTime(2025, 12, 15),
                MANDATORY_UPDATE = true
            }
        };

        /// <summary>
        /// Gets the current version, which is the latest version based on the release date.
        /// </summary>
        /// <returns>The VersionInfo of the current version.</returns>
        public static VersionInfo GetCurrentVersion()
        {
            // OrderByDescending is a stable sort, so if two entries share the latest date, the one
            // listed first wins. First would throw on an empty list.
            return Versions.OrderByDescending(v => v.RELEASE_DATE).First();
        }
    }

    public class VersionInfo
    {
        public string VERSION { get; set; }
        public DateTime RELEASE_DATE { get; set; }
        public bool MANDATORY_UPDATE { get; set; }
    }
}
