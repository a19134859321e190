/*
 * Carries a flat snapshot of one piece of equipment for a detail view. It holds identity, a status
 * string, analog input values with tags, digital input and output states, a counter and three
 * run-hour totals.
 */
using System;

namespace Titan_Core.Models.Dto
{
    public class EquipmentDetailedDataDto
    {
        public int EquipmentId { get; set; }
        public string DeviceSKU { get; set; } = string.Empty;
        public string HWID { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// A string defaulting to "Off", unlike the enum used by EquipmentDto.
        /// </summary>
        public string Status { get; set; } = "Off";
        public DateTime LastUpdateTime { get; set; }
        public int AnalogIP_1_Value { get; set; }
        public string AnalogIP_1_Tag { get; set; } = string.Empty;
        public int AnalogIP_2_Value { get; set; }
        public string AnalogIP_2_Tag { get; set; } = string.Empty;
        public int DI_1 { get; set; }
        public int DI_2 { get; set; }
        public int DO_1 { get; set; }
        public int DO_2 { get; set; }
        public uint DI_Counter { get; set; }
        public double Power_On_Run_Hours { get; set; }
        public double Load_Run_Hours { get; set; }
        public double DI_Based_Run_Hours { get; set; }
    }
}
