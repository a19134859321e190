/*
 * Enumerates equipment connection states, with explicit values from 0 to 4.
 */
namespace Titan_Core.Models.Enums
{
    public enum EquipmentStatus
    {
        EquipmentDiscovered = 0,
        EquipmentConfigCMDSent = 1,
        EquipmentDataReceiving = 2,
        EquipmentConnected = 3,
        EquipmentConfigMismatch = 4
    }
}
