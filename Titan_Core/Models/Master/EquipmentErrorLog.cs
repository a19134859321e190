/*
 * Records an error message with its time and, when there is one, the raw payload.
 */
namespace Titan_Core.Models.Master
{
    public class EquipmentErrorLog
    {
        public int ID { get; set; }
        public DateTime Timestamp { get; set; }
        public string? PayloadString { get; set; }
        public string ErrorMessage { get; set; }
    }
}
