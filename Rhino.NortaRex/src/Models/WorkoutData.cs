using System.Globalization;

namespace Rhino.NortaRex.Models
{
    /// <summary>
    /// One second of a rider's ride; Distance is in km since the start.
    /// </summary>
    public class WorkoutData
    {
        public int Ticks { get; set; }

        public double Power { get; set; }

        public int? HeartRate { get; set; }

        public double? Cadence { get; set; }

        public double TargetPower { get; set; }

        public double Speed { get; set; }

        public double Distance { get; set; }

        /// <summary>
        /// 记录文件的一行：时间，功率，目标功率，踏频，心率
        /// </summary>
        public string Write()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", Ticks, Power, TargetPower, Cadence, HeartRate);
        }
    }
}
