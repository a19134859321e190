/*
 * Builds the data for one dashboard equipment card. The constructor copies identity fields, looks
 * up features for the SKU and marks the card On or Off by how recent its last update is. It then
 * turns a JSON string of readings into display rows that follow the order and keys of the layout
 * in the passed settings, with "N/A" for anything missing. If any part of that step throws, a
 * fixed five-row default layout without values is used instead.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Titan_Core.Models.Enums;
using Titan_Core.Models.Property;
using Titan_Core.TitanSKU;

namespace Titan_Core.Models.Dto
{
    public class EquipmentDashboardCardDto
    {
        
        public int EquipmentId { get; set; } = 0;
        public string DeviceSKU { get; set; } = string.Empty;
        public string HWID { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Status { get; set; } = "Off";
        public DateTime LastUpdateTime { get; set; }
        /// <summary>
        /// This initializer is replaced by the GetSKUFeatures result, because field initializers
        /// run before the constructor body.
        /// </summary>
        public List<SKUFeatures> SKUFeatures { get; set; } = new List<SKUFeatures>();

        /// <summary>
        /// Has no initializer, but every constructor path that completes assigns it, either with
        /// the built rows or with the default layout.
        /// </summary>
        public List<EquipmentCardLayoutItemDto> CardParameterData { get; set; }

        public EquipmentDashboardCardDto(int equipmentId, string deviceSKU, string hwid, string name, string description, DateTime lastUpdateTime, string data, UtilitySettings _settings)
        {
            EquipmentId = equipmentId;
            DeviceSKU = deviceSKU;
            HWID = hwid;
            Name = name;
            Description = description;
            LastUpdateTime = lastUpdateTime;
            SKUFeatures = TitanSKUVersion.GetSKUFeatures(deviceSKU);

            // Compares against the local clock. An update 9 minutes ago gives On and 11 minutes
            // ago gives Off. Exactly 10 minutes still counts as On, and a future time gives a
            // negative difference and so On.
            if ((DateTime.Now - lastUpdateTime).TotalMinutes <= 10)
                Status = "On";
            else
                Status = "Off";

            try
            {
                // Values come back as JsonElement objects, or null for a JSON null. A null or
                // malformed data string throws here and leads to the default layout, while the
                // literal JSON null gives a null dictionary and leaves the row list empty.
                var items = JsonSerializer.Deserialize<Dictionary<string, object>>(data);
                CardParameterData = new List<EquipmentCardLayoutItemDto>();

                if (items != null)
                {
                    // Adds one row per layout item, in layout order, and key lookup is
                    // case-sensitive. A null settings object or layout also throws into the
                    // default layout, which discards any rows already added.
                    foreach (var item in _settings.EQUIPMENT_CARD_LAYOUT.LayoutItems)
                    {
                        if (items.ContainsKey(item.ParameterKey))
                        {
                            var value = items[item.ParameterKey];
                            // Parses the element's text using the current culture. A non-numeric
                            // value fails to parse and leaves 0, so it shows as "0" rather than
                            // "N/A". For example, 229.45678 is shown as 229.457.
                            _ = double.TryParse(value?.ToString(), out double parsedValue);
                            CardParameterData.Add(new EquipmentCardLayoutItemDto
                            {
                                ParameterDisplayName = item.ParameterDisplayName,
                                ParameterKey = item.ParameterKey,
                                ParameterValue = value != null ? Math.Round(parsedValue, 3).ToString() : "N/A",
                                ParameterUnit = item.ParameterUnit
                            });
                        }
                        else
                        {
                            CardParameterData.Add(new EquipmentCardLayoutItemDto
                            {
                                ParameterDisplayName = item.ParameterDisplayName,
                                ParameterKey = item.ParameterKey,
                                ParameterValue = "N/A",
                                ParameterUnit = item.ParameterUnit
                            });
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Return default layout
                CardParameterData = new List<EquipmentCardLayoutItemDto>
                {
                    new EquipmentCardLayoutItemDto
                    {
                        // The fallback rows leave ParameterValue null rather than "N/A", so
                        // consumers receive null values. Their keys match EnergyMeterModel
                        // property names.
                        ParameterDisplayName = "V_{L-L}",
                        ParameterKey = "Voltage_Vphase_phase",
                        ParameterUnit = "V"
                    },
                    new EquipmentCardLayoutItemDto
                    {
                        ParameterDisplayName = "I_Avg",
                        ParameterKey = "Current_I_average",
                        ParameterUnit = "A"
                    },
                    new EquipmentCardLayoutItemDto
                    {
                        ParameterDisplayName = "P_Tot",
                        ParameterKey = "Power_Stot",
                        ParameterUnit = "W"
                    },
                    new EquipmentCardLayoutItemDto
                    {
                        ParameterDisplayName = "PF",
                        ParameterKey = "PF_PFsystem",
                        ParameterUnit = ""
                    },
                    new EquipmentCardLayoutItemDto
                    {
                        ParameterDisplayName = "En",
                        ParameterKey = "Energy_KWHtot",
                        ParameterUnit = "kWh"
                    }
                };
            }
        }
    }
}
