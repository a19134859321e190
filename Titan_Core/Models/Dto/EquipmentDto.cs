/*
 * Carries one equipment record with its identity, configuration and network details, status and
 * three timestamps; no logic runs here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Titan_Core.Models.Enums;

namespace Titan_Core.Models.Dto
{
    public class EquipmentDto
    {
        public int EquipmentId { get; set; }
        public bool IsConfigured { get; set; }
        public int SequenceNo { get; set; }
        public string DeviceSKU { get; set; } = string.Empty;
        public string HWID { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// An enum here, whereas the dashboard and detail DTOs hold status as strings.
        /// </summary>
        public EquipmentStatus Status { get; set; }
        public string DeviceIPAddress { get; set; } = string.Empty;
        public string ConfiguredIpAddress { get; set; } = string.Empty;
        /// <summary>
        /// Held as text rather than a number, so it is not range-checked here.
        /// </summary>
        public string ConfiguredPort { get; set; } = string.Empty;
        public string DeviceMacAddress { get; set; } = string.Empty;
        /// <summary>
        /// These dates have no initializer and default to DateTime.MinValue.
        /// </summary>
        public DateTime LastEntryDate { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public DateTime LastConfigUpdateDate { get; set; }
    }
}
