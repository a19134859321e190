using System.Text.Json;
using Titan_Core.Models.Property;

namespace Titan_Core.Helpers
{
    /// <summary>
    /// Static helper class for managing utility settings securely and providing common utility functions
    /// </summary>
    public static class UtilitySettingHelper
    {
        /// <summary>
        /// This relative path resolves against the current working directory, not the application
        /// folder. The settings location therefore depends on where the process was started.
        /// </summary>
        private static readonly string DATA_DIRECTORY = Path.Join("..", "Data");

        /// <summary>
        /// Saves utility settings to an encrypted file
        /// </summary>
        /// <param name="settings">The settings object to save</param>
        /// <returns>True if save was successful, false otherwise</returns>
        public static bool SaveUtilitySettings(UtilitySettings settings)
        {
            // Any failure, whether in encryption, directory creation or writing, is reported as
            // false plus a console line. It never surfaces as an exception.
            try
            {
                // Encrypt the entire settings object as JSON string
                var encryptedData = Encryption.Encrypt(settings);

                // Ensure data directory exists
                if (!Directory.Exists(DATA_DIRECTORY))
                {
                    Directory.CreateDirectory(DATA_DIRECTORY);
                }

                // Write encrypted data to file
                var keyFilePath = Path.Join(DATA_DIRECTORY, "key.enc");
                // Overwrites the whole file on every save.
                File.WriteAllText(keyFilePath, encryptedData);

                return true;
            }
            catch (Exception ex)
            {
                // Log the exception
                Console.WriteLine($"Error saving utility settings: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Loads and decrypts utility settings from file
        /// </summary>
        /// <returns>The decrypted settings object</returns>
        public static UtilitySettings? GetUtilitySettings()
        {
            // A missing file, a read error and a decryption failure all come back as null.
            // IsUtilityRegistered and IsLicenseKeyExpired treat null as not registered and as
            // expired.
            try
            {
                // Ensure data directory exists
                if (!Directory.Exists(DATA_DIRECTORY))
                {
                    Directory.CreateDirectory(DATA_DIRECTORY);
                }

                // Read encrypted data from file
                var keyFilePath = Path.Join(DATA_DIRECTORY, "key.enc");
                if (!File.Exists(keyFilePath))
                {
                    // Thrown only to reach the catch below, which turns it into null.
                    throw new FileNotFoundException("The settings file was not found.");
                }

                var encryptedData = File.ReadAllText(keyFilePath);

                // Decrypt the data and deserialize back to object
                return Encryption.Decrypt<UtilitySettings>(encryptedData);
            }
            catch (Exception ex)
            {
                // Log the exception
                Console.WriteLine($"Error loading utility settings: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Generates an encrypted expiry license key string.
        /// The generated key is valid for a specified number of months (default is 12) from the current date.
        /// </summary>
        /// <returns>An encrypted license key string</returns>
        public static string GenerateExpiryLicenseKey(int validMonths = 12)
        {
            // The expiry is local time. AddMonths clamps to the month's last day, so Jan 31 plus 1
            // month gives Feb 28 or 29.
            return Encryption.Encrypt(DateTime.Now.AddMonths(validMonths));
        }

        /// <summary>
        /// Decrypts an encrypted expiry license key string.
        /// The retrieved key is decrypted from the provided encrypted key string.
        /// </summary>
        /// <param name="encryptedKey">The encrypted license key string</param>
        /// <returns>A DateTime object representing the decrypted license key</returns>
        public static DateTime? DecryptExpiryLicenseKey(string encryptedKey)
        {
            try
            {
                return Encryption.Decrypt<DateTime>(encryptedKey);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error decrypting license key: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Checks if the license key is expired by retrieving the encrypted expiry date from utility settings.
        /// </summary>
        /// <returns>True if the license key is expired, otherwise false</returns>
        public static bool IsLicenseKeyExpired()
        {
            var settings = GetUtilitySettings();
            if (settings == null)
            {
                return true; // Consider expired if settings cannot be loaded
            }

            var expiryDate = DecryptExpiryLicenseKey(settings.EXPIRY_KEY);
            // Compared in local time, matching how GenerateExpiryLicenseKey builds the expiry
            // date.
            return expiryDate.HasValue && DateTime.Now > expiryDate.Value;
        }

        /// <summary>
        /// Checks if the utility is registered by verifying the existence of the utility settings file.
        /// </summary>
        /// <returns>True if the utility is registered, otherwise false</returns>
        public static bool IsUtilityRegistered()
        {
            var settings = GetUtilitySettings();
            // Registration only requires the settings file to load and decrypt. Expiry is not
            // checked here.
            return settings != null;
        }

        /// <summary>
        /// Gets the storage space information for the specified drive.
        /// Includes total size, free space, used space, and used space percentage.
        /// </summary>
        /// <returns>A dictionary containing storage space information</returns>
        public static Dictionary<string, object>? GetStorageSpaceInfo()
        {
            try
            {
                // Get drive information for the current drive (where Titan_Core is located)
                var driveInfo = new DriveInfo(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory)!);
                
                if (!driveInfo.IsReady)
                {
                    Console.WriteLine($"Drive {driveInfo.Name} is not ready.");
                    return null;
                }

                // Convert bytes to GB (1 GB = 1,073,741,824 bytes)
                double totalSizeGB = Math.Round(driveInfo.TotalSize / (1024.0 * 1024.0 * 1024.0), 2);
                // AvailableFreeSpace is the space available to the current user, which can be less
                // than TotalFreeSpace when quotas apply.
                double freeSpaceGB = Math.Round(driveInfo.AvailableFreeSpace / (1024.0 * 1024.0 * 1024.0), 2);
                // Used space and percentage are derived from the already rounded values. For
                // example, 476.84 total and 120.5 free gives 356.34 used and 74.73 percent.
                double usedSpaceGB = Math.Round(totalSizeGB - freeSpaceGB, 2);
                double usedSpacePercentage = Math.Round((usedSpaceGB / totalSizeGB) * 100, 2);

                return new Dictionary<string, object>
                {
                    { "TotalSizeGB", totalSizeGB },
                    { "FreeSpaceGB", freeSpaceGB },
                    { "UsedSpaceGB", usedSpaceGB },
                    { "UsedSpacePercentage", usedSpacePercentage },
                    { "DriveName", driveInfo.Name }
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error getting storage space info: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Gets the data retention period in days from the cleanup configuration.
        /// </summary>
        /// <returns>The number of days to retain data logs, or 31 if configuration not found/invalid</returns>
        public static int GetDataRetentionDays()
        {
            // The first call creates the Data folder and a default config file, so the retention
            // value can later be edited on disk.
            if (!Directory.Exists(DATA_DIRECTORY))
            {
                Directory.CreateDirectory(DATA_DIRECTORY);
            }

            var cleanupConfigPath = Path.Join(DATA_DIRECTORY, "cleanup_config.json");
            
            if (!File.Exists(cleanupConfigPath))
            {
                var defaultConfig = new { Cleanup = new { DataLogRetentionDays = 31 } };
                
                var defaultContent = JsonSerializer.Serialize(defaultConfig, new JsonSerializerOptions { WriteIndented = true });
                // The default file is written, but 31 is returned directly without reading it
                // back.
                File.WriteAllText(cleanupConfigPath, defaultContent);
                return 31;
            }

            try
            {
                var configContent = File.ReadAllText(cleanupConfigPath);
                // Every value under every key must be an integer. A string or nested object
                // anywhere makes deserialization throw, and 31 is used instead.
                var config = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, int>>>(configContent);
                
                if (config?.ContainsKey("Cleanup") == true && 
                    config["Cleanup"].ContainsKey("DataLogRetentionDays"))
                {
                    // Returned without a range check, so zero or negative values pass through
                    // unchanged.
                    return config["Cleanup"]["DataLogRetentionDays"];
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading cleanup configuration: {ex.Message}");
            }

            return 31; // Default fallback
        }
    }
}
