/*
 * Difference of two ushort counters modulo 65536: current 5, previous 65530 gives 11.
 */
using ANT_Managed_Library;

namespace Rhino.NortaRex.Helper.Extensions
{
  public static class UshortExtensions
  {
    public static ushort GetDifference(this ushort currentVal, ushort previousVal)
    {
      var result = (ushort)(currentVal - previousVal);

      if (previousVal > currentVal)
        result = (ushort)(ushort.MaxValue + result + 1);

      return result;
    }
  }
}
