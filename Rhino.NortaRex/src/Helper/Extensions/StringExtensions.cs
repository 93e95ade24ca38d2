/*
 * Round-trips text through UTF-8 bytes and Base64.
 */
using System;

namespace Rhino.NortaRex.Helper.Extensions
{
  public static class StringExtensions
  {
    public static string ToBase64String(this string source)
    {
      return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(source));
    }

    public static string FromBase64String(this string encodedString)
    {
      // Null, empty or whitespace-only input gives an empty string; other invalid Base64 throws
      // FormatException.
      if (string.IsNullOrWhiteSpace(encodedString))
      {
        return "";
      }
      var byteArray = Convert.FromBase64String(encodedString);
      return System.Text.Encoding.UTF8.GetString(byteArray);
    }
  }
}
