/*
 * Enumerates the report kinds, with explicit values from 1 to 6.
 */
namespace Titan_Core.Models.Enums
{
    public enum ReportType
    {
        Live = 1,
        Daily = 2,
        Monthly = 3,
        Hourly = 4,
        Trend = 5,
        SEC = 6
    }
}
