/*
 * Carries one shift's energy figures for an equipment together with that equipment's name,
 * description, HWID and sequence number, so one object holds what EquipmentDailyData and
 * EquipmentMaster store separately.
 */
namespace Titan_Core.Models.Dto

{
    public class DailyDataDto
    {
        public DateTime ShiftStartTime { get; set; }
        public DateTime ShiftEndTime { get; set; }
        public int SequenceNo { get; set; }
        public int EquipmentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string HWID {  get; set; }
        public double MinKwH { get; set; }
        public double MaxKwH { get; set; }
        public double TotalKwH { get; set; }
        public double MinKVAH { get; set; }
        public double MaxKVAH { get; set; }
        public double TotalKVAH { get; set; }
        public double MaxDemand { get; set; }
        public double AveragePowerFactor { get; set; }        
    }
}
