/*
 * States that a device connection can be in, from connecting to disconnected.
 */
namespace Rhino.NortaRex.Devices {
    public enum DeviceState {
        Connecting,
        Searching,
        Connected,
        Interrupted,
        Disconnecting,
        Disconnected
    }
}
