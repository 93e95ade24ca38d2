/*
 * Holds process-wide static state: the current user, plan id, search text and a fixed palette of
 * 30 colours that are handed out one at a time and returned.
 */
using Rhino.NortaRex.Model;

namespace Rhino.NortaRex.Helper
{
  public class PubCommData
  {

    public static t_user CurrentUser;
    public static int PlanId;
    public static string sp = "";
    public static string po = "";
    public static string SearchKeyword = "";
  }
  public static class UserColors
  {
    public static string[] colors = new string[] { "#f391a9", "#ffe600",
      "#41aaed", "#6ad12e", "#c06bf1", "#dc5274", "#ffc20e", "#0097ff", "#b2d235", "#805be8", "#f15b6c", "#e0a700", "#1c89d5", "#0eb83a", "#a77ded", "#ff0097", "#ff8a27", "#8dbee9", "#5d9d37", "#7c5dc2", "#f00056", "#faa755", "#005aff", "#38840c", "#ad37ef", "#bf0505", "#af9e06", "#2154b1", "#375d00", "#7242c3" };
    /// <summary>
    /// Parallel to colors by index. Its fixed size of 30 matches the 30 colours, so adding a colour
    /// needs a larger array.
    /// </summary>
    public static bool[] hasUsed = new bool[30];

    /// <summary>
    /// Hands out the first free colour in list order and marks it used; when all 30 are taken it
    /// returns an empty string.
    /// </summary>
    public static string GetNextUColor()
    {
      for (int i = 0; i < colors.Length; i++)
      {
        if (!hasUsed[i])
        {
          hasUsed[i] = true;
          return colors[i];
        }
      }
      return "";
    }


    /// <summary>
    /// Frees the first matching entry and returns true, even if it was already free; a colour not
    /// in the list gives false.
    /// </summary>
    public static bool Recover(string color)
    {
      for (int i = 0; i < colors.Length; i++)
      {
        if (color == colors[i])
        {
          hasUsed[i] = false;
          return true;
        }
      }

      return false;
    }
  }
}
