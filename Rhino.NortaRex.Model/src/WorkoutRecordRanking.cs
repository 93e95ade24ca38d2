/*
 * Holds peak figures for one workout record, linked by WorkoutRecordId: average and normalized
 * power, cadence and heart rate averages and maxima, and the best average power over 5 s, 10 s, 1
 * min, 5 min and 20 min.
 */
using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    public class WorkoutRecordRanking : BaseEntity
    {
        private string _id;
        [PrimaryKey]
        public string Id
        {
            get
            {
                // Uses the same lazy GUID key as WorkoutRecord: it is generated once when first
                // read while empty, then reused.
                if (string.IsNullOrWhiteSpace(_id))
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string WorkoutRecordId { get; set; }

        public int? WorkoutId { get; set; }

        public double? AveragePower { get; set; }

        public double? NormalizedPower { get; set; }

        public double AverageCadence { get; set; }

        public double MaxCadence { get; set; }

        public double AverageHeartRate { get; set; }

        public double MaxHeartRate { get; set; }

        /// <summary>
        /// Only the twenty-minute peak is nullable; the shorter peaks are plain doubles that
        /// default to 0.
        /// </summary>
        public double? TwentyMinutesMaxAP { get; set; }

        public double FiveSecondsMaxAP { get; set; }

        public double TenSecondsMaxAP { get; set; }

        public double OneMinuteMaxAP { get; set; }

        public double FiveMinutesMaxAp { get; set; }

        public DateTime CreateTime { get; set; }

        public int SyncState { get; set; }

        public int MemberId { get; set; }
    }
}
