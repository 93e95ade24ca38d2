/*
 * Implemented by devices that expose an integer heart-rate reading.
 */
namespace Rhino.NortaRex.Devices.Interfaces
{
    public interface IHeartRateDevice
    {
        int HeartRate { get; set; }
    }
}
