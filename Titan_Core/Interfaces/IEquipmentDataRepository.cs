using Titan_Core.Models.Dto;

namespace Titan_Core.Interfaces
{
    /// <summary>
    /// Interface for equipment data operations including saving and retrieving equipment data.
    /// Consolidates equipment daily and monthly data functionality.
    /// </summary>
    public interface IEquipmentDataRepository
    {
        /// <summary>
        /// Clears the equipment monthly cache.
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        bool ClearCache();

        /// <summary>
        /// Adds or updates equipment daily and monthly data records.
        /// </summary>
        /// <param name="equipmentId">The equipment ID</param>
        /// <param name="data">The data payload containing equipment data</param>
        /// <returns>True if successful, otherwise false</returns>
        Task<bool> AddUpdateEquipmentDailyData(int equipmentId, EnergyMeterModel data);
    }
}
