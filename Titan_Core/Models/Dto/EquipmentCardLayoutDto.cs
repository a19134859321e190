/*
 * Describes which readings a dashboard card shows. Each item pairs a lookup key with a display
 * name and unit, and EquipmentDashboardCardDto fills ParameterValue as text.
 */
using System;
using System.Collections.Generic;

namespace Titan_Core.Models.Dto
{
    public class EquipmentCardLayoutDto
    {
        public DateTime LastUpdated { get; set; }
        public List<EquipmentCardLayoutItemDto> LayoutItems { get; set; }
    }
    public class EquipmentCardLayoutItemDto
    {
        public string ParameterDisplayName { get; set; }
        public string ParameterKey { get; set; }
        public string ParameterValue { get; set; }
        public string ParameterUnit { get; set; }
    }
}
