using Titan_Core.Helpers;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Master;

namespace Titan_Core.Interfaces
{
    /// <summary>
    /// Interface for equipment repository operations including configuration, validation, and connection management.
    /// </summary>
    public interface IEquipmentRepository
    {
        /// <summary>
        /// Checks if an equipment name already exists in the database (excluding deleted equipments).
        /// </summary>
        /// <param name="name">Equipment name to check</param>
        /// <param name="excludeId">Optional equipment ID to exclude from the check (for updates)</param>
        /// <returns>True if the name exists, false otherwise</returns>
        Task<bool> EquipmentNameExists(string name, int excludeId = 0);

        /// <summary>
        /// Retrieves equipment ID by hardware ID (HWID).
        /// </summary>
        /// <param name="hwid">Hardware identifier of the equipment device</param>
        /// <returns>Equipment ID if found, 0 if not found or on error</returns>
        Task<int> GetEquipmentIDByHWID(string hwid);

        /// <summary>
        /// Retrieves equipment basic information by hardware ID for configuration purposes.
        /// </summary>
        /// <param name="hwid">Hardware identifier of the equipment device</param>
        /// <returns>Equipment DTO with basic information, or null if not found</returns>
        Task<EquipmentDto?> GetEquipmentByHWIDForConfiguration(string hwid);

        /// <summary>
        /// Retrieves configured equipments (HasCredential = false) with optional search and pagination.
        /// </summary>
        /// <param name="searchPagination">Optional search term to filter by name or protocol</param>
        /// <param name="pageNumber">Page number for pagination (default: 1)</param>
        /// <param name="pageSize">Number of records per page (default: 10)</param>
        /// <returns>Paginated list of configured equipment devices</returns>
        Task<PagedList<EquipmentDto>> GetConfiguredEquipments(string? searchPagination = null, int pageNumber = 1, int pageSize = 10);

        /// <summary>
        /// Retrieves auto-discovered equipments (HasCredential = true) that haven't sent data yet.
        /// </summary>
        /// <returns>List of auto-discovered equipment devices</returns>
        Task<List<EquipmentDto>> GetAutoDiscoveredEquipments();

        /// <summary>
        /// Retrieves configured equipments (HasCredential = false) with optional search with no pagination.
        /// </summary>
        /// <param name="searchTerm">Optional search term to filter by name or protocol</param>
        /// <returns>Minimal List of configured equipment devices</returns>
        Task<List<EquipmentDashboardCardDto>> GetEquipmentDashboardCards(string? searchTerm = null);

        /// <summary>
        /// Adds a new equipment device or updates existing equipment.
        /// </summary>
        /// <param name="_equipment">Equipment data transfer object containing device information</param>
        /// <returns>The added or updated equipment master entity, or null on failure</returns>
        Task<EquipmentMaster?> AddUpdateEquipment(EquipmentDto _equipment);

        /// <summary>
        /// Retrieves all configured equipment devices for dropdown selection (excludes auto-discovered devices).
        /// </summary>
        /// <returns>List of equipment devices with basic information, or null if empty/error</returns>
        Task<List<EquipmentDto>?> GetEquipmentDropdown();

        /// <summary>
        /// Connects or registers an equipment device (wrapper for AddUpdateEquipment).
        /// </summary>
        /// <param name="device">Equipment device to connect</param>
        /// <returns>Task representing the connection operation</returns>
        Task<Tuple<bool, string>> ConnectEquipment(EquipmentDto device);

        /// <summary>
        /// Checks if an equipment device has ever sent data (has records in EquipmentDailyData table).
        /// Used during login to determine if equipment is configured to transmit data rather than checking any records.
        /// </summary>
        /// <param name="hwid">Hardware identifier of the equipment device</param>
        /// <returns>True if equipment has sent data before (has daily data records)</returns>
        Task<bool> HasEquipmentSentData(string hwid);

        /// <summary>
        /// Retrieves equipment detailed data including latest updated data, current month data, and available months.
        /// </summary>
        /// <param name="equipmentId">Equipment ID to retrieve data for</param>
        /// <returns>EquipmentDetailedDataDto containing detailed equipment information and data</returns>
        Task<EquipmentDetailedDataDto?> GetEquipmentDetailedData(int equipmentId);
    }
}
