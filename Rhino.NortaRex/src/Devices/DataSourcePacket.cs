/*
 * Immutable record of one sensor reading (distance, cadence, speed, heart rate and power), fixed
 * at construction; the constructor takes speed before cadence.
 */
namespace Rhino.NortaRex.Devices
{
  public class DataSourcePacket
  {
    public readonly double distance;
    public readonly double cadence;
    public readonly double speed_ms;
    public readonly byte heartRate;
    public readonly ushort power;

    public DataSourcePacket(double dist, double spdMs, double cad, byte hr, ushort pwr)
    {
      distance = dist;
      cadence = cad;
      speed_ms = spdMs;
      heartRate = hr;
      power = pwr;
    }
  }
}
