/*
 * Links a member to a workout, with a favorite flag, a video path, a sync state and an optional
 * creation time.
 */
using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    public class MemberWorkout : BaseEntity
    {
        /// <summary>
        /// The SQLite mapping assigns this Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public bool IsFavorite { get; set; }

        public int MemberId { get; set; }

        public int WorkoutId { get; set; }

        public string VideoPath { get; set; }

        public int SyncState { get; set; }

        public DateTime? CreateTime { get; set; }
    }
}
