/*
 * Internal contract for devices that hold a settable rider weight value.
 */
namespace Rhino.NortaRex.Devices.Interfaces
{
    internal interface IRequiresRiderWeight
    {
        double RiderWeight { get; set; }
    }
}
