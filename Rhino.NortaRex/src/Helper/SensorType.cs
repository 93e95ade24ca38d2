/*
 * Kinds of sensor a device can be, with fixed integer values and None as 0.
 */
namespace Rhino.NortaRex.Helper
{
    public enum SensorType
    {
        None = 0,
        Cadence = 1,
        HeartRate = 2,
        Power = 3,
        Speed = 4,
        SpeedCadence = 5,
        Trainer = 6,
        VirtualPower = 7
    }
}
