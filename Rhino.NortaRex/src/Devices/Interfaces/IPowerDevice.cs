/*
 * Implemented by devices that expose a power reading as a double.
 */
namespace Rhino.NortaRex.Devices.Interfaces
{
    public interface IPowerDevice
    {
        double Power { get; set; }
    }
}
