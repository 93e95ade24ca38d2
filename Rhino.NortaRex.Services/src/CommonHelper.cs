using System;
using System.Globalization;

namespace Rhino.NortaRex.Services
{
    public static class CommonHelper
    {
        /// <summary>
        /// A CSV field as a whole number; decimals are cut off, and an empty or bad field gives 0.
        /// </summary>
        public static int ConvertToInt(string value)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? (int)result : 0;
        }

        /// <summary>
        /// Removes a trailing suffix, whatever its case: "a Or" less "or" gives "a ".
        /// </summary>
        public static string RemoveLast(string value, string suffix)
        {
            return value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ? value.Substring(0, value.Length - suffix.Length) : value;
        }
    }
}
