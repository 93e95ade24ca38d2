/*
 * Kinds of source that a racer's data can come from.
 */
namespace Rhino.NortaRex.Helper
{
    public enum racerSourceType
    {
        TrackRecord,
        WorldRecordPace,
        FitEquip
    }
}
