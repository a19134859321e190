/*
 * Holds one month's summary row for one piece of equipment. It has the month as a date and a name,
 * minimum, maximum and total figures for two energy counters, a maximum demand and an average
 * power factor.
 */
using System;

namespace Titan_Core.Models.Dto
{
    public class MonthlyDataDto
    {
        public int SequenceNo { get; set; }
        public DateTime Month { get; set; }
        public string MonthName { get; set; }
        public int EquipmentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string HWID { get; set; }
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
