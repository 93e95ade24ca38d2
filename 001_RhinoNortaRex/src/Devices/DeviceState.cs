namespace Rhino.NortaRex.Devices {
    /// <summary>
    /// Connection lifecycle states of a device.
    /// </summary>
    public enum DeviceState {
        Connecting,
        Connected,
        Interrupted,
        Disconnecting,
        Disconnected
    }
}
