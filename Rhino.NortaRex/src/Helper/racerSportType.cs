/*
 * Byte-backed sport types with Unknown pinned at 255, plus target units of seconds or meters.
 */
namespace Rhino.NortaRex.Helper
{
    public enum racerSportType : byte
    {
        Biking,
        Running,
        Rowing,
        Skiing,
        Unknown = 255
    }
    public enum targetType
    {
        Seconds,
        Meters
    }
}
