/*
 * Stores one ride record: FTP, weight, initial max heart rate, power, distance, energy and TSS
 * figures, paths to local data and image files, and a sync state, keyed by a GUID created on first
 * read.
 */
using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    public class WorkoutRecord : BaseEntity
    {
        private string _id;
        [PrimaryKey]
        public string Id
        {
            get
            {
                // A missing or whitespace id is replaced by a new GUID that is kept, so the value
                // read before insert stays the key.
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

        /// <summary>
        /// Nullable metrics may be left unset, whereas MaxPower and TotalTicks are plain doubles
        /// that default to 0.
        /// </summary>
        public double? AveragePower { get; set; }

        public DateTime DateTime { get; set; }

        public double? Distance { get; set; }

        public int Ftp { get; set; }

        public double? IntensityFactor { get; set; }

        public double? Kj { get; set; }

        public int MemberId { get; set; }

        public double? NormalizedPower { get; set; }

        public double? Tss { get; set; }

        public DateTime Updated { get; set; }

        /// <summary>
        /// Nullable, so a record need not point to a workout.
        /// </summary>
        public int? WorkoutId { get; set; }

        public string DataLocal { get; set; }

        public string ImageLocal { get; set; }

        public double TotalTicks { get; set; }

        public double WeightKg { get; set; }

        public double MaxPower { get; set; }

        public int InitMaxHeartRate { get; set; }

        /// <summary>
        /// 同步状态。1  同步中。2 已同步。3 同步出错
        /// </summary>
        public int SyncState { get; set; }
    }
}
