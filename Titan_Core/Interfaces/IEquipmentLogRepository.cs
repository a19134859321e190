using Titan_Core.Models.Dto;

namespace Titan_Core.Interfaces
{
    /// <summary>
    /// Interface for managing equipment logging and diagnostic operations.
    /// </summary>
    public interface IEquipmentLogRepository
    {
        /// <summary>
        /// Adds a new log entry for equipment communication/data exchange.
        /// </summary>
        /// <param name="_equipment">Equipment device information including HWID and Equipment ID</param>
        /// <param name="deviceDate">Timestamp when the device data was received</param>
        /// <param name="data">Raw data payload received from the device</param>
        /// <returns>Response indicating success or failure of the log creation</returns>
        Task<ResponseStatusDto> AddEquipmentDataLog(EquipmentDto _equipment, DateTime deviceDate, string data);

        /// <summary>
        /// Adds a new error log entry for equipment error tracking.
        /// </summary>
        /// <param name="errorMessage">Description of the error that occurred</param>
        /// <returns>Response indicating success or failure of the log creation</returns>
        Task<ResponseStatusDto> AddEquipmentErrorLog(string errorMessage, string payloadString);

        /// <summary>
        /// Deletes all equipment data logs older than retention period.
        /// </summary>
        /// <param name="daysToKeep">Number of days to retain logs (default: 91 days / 3 months)</param>
        /// <returns>Response indicating success or failure of the cleanup operation</returns>
        Task<ResponseStatusDto> DeleteOldDataLogs(int daysToKeep = 91);

        /// <summary>
        /// Cleanup old error logs from database.
        /// </summary>
        /// <param name="daysToKeep">Number of days to retain logs (default: 5 days)</param>
        /// <returns>Response indicating success or failure of the cleanup operation</returns>
        Task<ResponseStatusDto> DeleteOldErrorLogs(int daysToKeep = 5);
    }
}
