/*
 * Describes one piece of monitored equipment, keyed by EquipmentId and identified in device
 * messages by HWID, with its network configuration, status, ordering and soft-delete flag. Its
 * navigation properties reach the single updated-data record and the raw logs, error logs, daily
 * aggregates and monthly product quantities stored for it.
 */
using Titan_Core.Models.Enums;

namespace Titan_Core.Models.Master

{
    public class EquipmentMaster
    {
        public int EquipmentId { get; set; }
        public string DeviceSKU {  get; set; } = string.Empty;
        /// <summary>
        /// MqttService maps each incoming message to its equipment through this value.
        /// </summary>
        public string HWID {  get; set; } = string.Empty;
        public string Name {  get; set; } = string.Empty;
        public string Description {  get; set; } = string.Empty;

        public EquipmentStatus Status { get; set; }
        public int SequenceNo { get; set; }
        public string ConfiguredIpAddress { get; set; } = string.Empty;
        public string ConfiguredPort { get; set; } = string.Empty;
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public bool IsConfigured { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime LastConfigUpdateDate { get; set; }

        // Navigation properties
        public virtual EquipmentUpdatedData UpdatedData { get; set; }
        public virtual ICollection<EquipmentDataLog> DataLogs { get; set; }
        public virtual ICollection<EquipmentErrorLog> ErrorLogs { get; set; }
        public virtual ICollection<EquipmentDailyData> DailyData { get; set; }
        public virtual ICollection<SECProductData> SECProducts { get; set; }
    }
}
