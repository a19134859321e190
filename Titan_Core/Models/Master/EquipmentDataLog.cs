/*
 * One stored record per equipment payload, linked to EquipmentMaster by EquipmentId, with the
 * payload kept as a string and two separate timestamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Titan_Core.Models.Master

{
    public class EquipmentDataLog
    {
        public int ID { get; set; }
        public DateTime EntryDate { get; set; }
        public DateTime DeviceDate {get ;set;}
        public int EquipmentId { get; set; }
        public virtual EquipmentMaster Equipment { get; set; }
        public string EquipmentData { get; set; }
    }
}
