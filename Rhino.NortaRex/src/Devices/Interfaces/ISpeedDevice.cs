/*
 * Implemented by devices that expose a speed reading as a double.
 */
namespace Rhino.NortaRex.Devices.Interfaces
{
    public interface ISpeedDevice
    {
        double Speed { get; set; }
    }
}
