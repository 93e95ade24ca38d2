/*
 * Implemented by devices that expose an integer cadence reading.
 */
namespace Rhino.NortaRex.Devices.Interfaces
{
    public interface ICadenceDevice
    {
        int Cadence { get; set; }
    }
}
