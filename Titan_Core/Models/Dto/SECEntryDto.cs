/*
 * Holds one SEC entry for a given year, month and piece of equipment: product name, unit and
 * quantity plus SECValue. Year and Month are plain ints with no range checks here.
 */
using System.ComponentModel.DataAnnotations;
using Titan_Core.Models.Enums;

namespace Titan_Core.Models.Dto
{
    public class SECEntryDto
    {
        public int ID { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int EquipmentId { get; set; }
        public string EquipmentName { get; set; } = string.Empty;
        public int SequenceNo { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public string ProductUOM { get; set; } = string.Empty;
        public int ProductQuantity { get; set; }
        public double SECValue { get; set; }
    }
}
