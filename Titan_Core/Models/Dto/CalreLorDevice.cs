/*
 * Holds what is known about one discovered network device. Every text field starts non-null, with
 * "Unknown" marking details not yet learned, and Addresses starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace Titan_Core.Models.Dto
{
    public class CalreLorDevice
    {
        public string Name { get; set; } = string.Empty;
        public string Hostname { get; set; } = string.Empty;
        public int Port { get; set; }
        public List<string> Addresses { get; set; } = new List<string>();
        public string Manufacturer { get; set; } = "Unknown";
        public string Model { get; set; } = "Unknown";
        public string DeviceId { get; set; } = "Unknown";
        public string FirmwareVersion { get; set; } = "Unknown";
        public string MacAddress { get; set; } = "Unknown";
        public string IpAddress { get; set; } = "Unknown";
        /// <summary>
        /// Set from the local clock when the object is created, unless a caller overwrites it.
        /// </summary>
        public DateTime DiscoveredAt { get; set; } = DateTime.Now;
    }
}
