/*
 * Pairs one stored reading with its equipment identity and parses the JSON text into an
 * EnergyMeterModel in the constructor.
 */
using System;
using System.Text.Json;

namespace Titan_Core.Models.Dto
{
    public class HistoryDataDto
    {
        public DateTime DeviceDate { get; set; }  
        public int EquipmentId { get; set; }
        public string HWID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public EnergyMeterModel Data { get; set; }

        public HistoryDataDto(DateTime deviceDate, int equipmentId, string hwid, string name, string description, string data)
        {
            DeviceDate = deviceDate;
            EquipmentId = equipmentId;
            HWID = hwid;
            Name = name;
            Description = description;
            // Unlike the dashboard card, failures here are not caught. Null or malformed data
            // throws to the caller, and the JSON literal null leaves Data null.
            Data = JsonSerializer.Deserialize<EnergyMeterModel>(data);
        }
    }
}
