/*
 * Records a product name, unit of measure and integer quantity for one equipment in one calendar
 * month, kept as separate Year and Month numbers, with creation and optional update times.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Titan_Core.Models.Master

{
    public class SECProductData
    {
        public int ID { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int EquipmentId { get; set; }
        public string? SECProductName { get; set; }
        public string? SECProductUOM { get; set; }

        public virtual EquipmentMaster Equipment { get; set; }

        public int ProductQuantity { get; set; }

        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
