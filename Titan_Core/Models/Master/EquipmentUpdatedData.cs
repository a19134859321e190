/*
 * Holds one nullable string of updated data for an equipment, with entry and last-update times;
 * EquipmentMaster links to it singly.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Titan_Core.Models.Master

{
    public class EquipmentUpdatedData
    {
        public int ID { get; set; }
        public int EquipmentId { get; set; }
        public virtual EquipmentMaster Equipment { get; set; }
        public DateTime EntryDate { get; set; }
        public string? UpdatedData { get; set; }
        public DateTime LastUpdateTime { get; set; }
    }
}
