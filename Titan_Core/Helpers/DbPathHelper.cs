/*
 * Returns the database file path in a Data folder one level above the process's current working
 * directory, creating the folder if needed.
 */
using System.IO;

namespace Titan_Core.Helpers
{
    public static class DbPathHelper
    {
        public static string GetDatabasePath()
        {
            string databaseDirectory = Path.Combine("..", "Data");

            if (!Directory.Exists(databaseDirectory))
            {
                Directory.CreateDirectory(databaseDirectory);
            }

            return Path.Combine(databaseDirectory, "titan_equipments.db");
        }
    }
}
