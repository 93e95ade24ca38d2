/*
 * Tracks one scheduled plan workout: the plan and week records and the workout it belongs to, its
 * completed, skipped or outdoor state, and a sync state, under a string key created lazily as a
 * GUID.
 */
using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    public class PlanWorkoutRecord : BaseEntity
    {
        private string _id;
        [PrimaryKey]
        public string Id
        {
            get
            {
                // The first read with a null, empty or whitespace id creates a GUID and keeps it,
                // so later reads and the inserted key agree; setting such a value again makes the
                // next read generate a new one.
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

        public string PlanRecordId { get; set; }

        public string PlanWeekRecordId { get; set; }

        public int PlanWorkoutId { get; set; }

        public int WorkoutId { get; set; }

        public string WorkoutRecordId { get; set; }

        public int Week { get; set; }

        public int DayOfWeek { get; set; }

        public DateTime? Completed { get; set; }

        public bool Skipped { get; set; }

        public bool OutdoorRide { get; set; }

        public bool IsNew { get; set; }

        /// <summary>
        /// 同步状态。1  同步中。2 已同步。3 同步出错
        /// </summary>
        public int SyncState { get; set; }

        public DateTime Updated { get; set; }
    }
}
