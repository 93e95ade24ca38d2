/*
 * Byte helpers for wrap-around counter differences, comparing arrays by content, and bit tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.NortaRex.Helper.Extensions
{
  public static class ByteExtensions
  {
    public static byte GetDifference(this byte currentVal, byte previousVal)
    {
      // The cast already wraps modulo 256, and the branch adds 256, which the cast cancels:
      // current 3, previous 250 gives 9 either way.
      var result = (byte)(currentVal - previousVal);

      if (previousVal > currentVal)
        result = (byte)(byte.MaxValue + result + 1);

      return result;
    }

    public static bool Contains(this IEnumerable<byte[]> enumerable, byte[] bytes)
    {
      // Compares element by element, so a separate array holding the same bytes counts as
      // contained.
      return enumerable.Any(x => x.SequenceEqual(bytes));
    }

    public static bool IsFlagSet(this byte value, byte flag)
    {
      return (value & flag) != 0;
    }

    public static bool IsFlagSetAtPosition(this byte value, byte position)
    {
      // Position 0 is the lowest bit.
      return (value & (1 << position)) != 0;
    }
  }
}
