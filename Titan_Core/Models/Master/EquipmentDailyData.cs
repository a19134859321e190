/*
 * Stores one aggregate row per equipment and Date: minimum, maximum and total of the active (kWh)
 * and apparent (kVAh) energy readings, plus maximum demand and average power factor.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Titan_Core.Models.Master
{
    public class EquipmentDailyData
    {
        public int ID { get; set; }
        public int EquipmentId { get; set; }
        public virtual EquipmentMaster Equipment { get; set; }
        public DateTime Date { get; set; }
        public double MinKwH { get; set; }
        public double MaxKwH { get; set; }
        /// <summary>
        /// MaxKwH minus MinKwH: the shift's consumption on the cumulative meter reading.
        /// </summary>
        public double TotalKwH { get; set; }
        public double MinKVAH { get; set; }
        public double MaxKVAH { get; set; }
        public double TotalKVAH { get; set; }
        public double MaxDemand { get; set; }
        public double AveragePowerFactor { get; set; }                
    }
}
