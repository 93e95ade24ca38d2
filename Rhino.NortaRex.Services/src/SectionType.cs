namespace Rhino.NortaRex.Services
{
    /// <summary>
    /// 压缩方式
    /// </summary>
    public enum CompressionMethod
    {
        /// <summary>
        /// GZip
        /// </summary>
        GZip = 1,
        /// <summary>
        /// Deflate
        /// </summary>
        Deflate = 2
    }
    /// <summary>
    /// 同步状态：0 未同步，1 已同步
    /// </summary>
    public enum SyncState
    {
        Synced = 1
    }
    /// <summary>
    /// The parts a workout file is divided into.
    /// </summary>
    internal enum WorkoutFileSection
    {
        /// <summary>
        /// Zero value, so a default-initialized section is None rather than a real section.
        /// </summary>
        None,
        Header,
        Data,
        Text,
        Interval,
        Mode,
        NoChange,
        PeakPowerPhaseTarget
    }
}
