/*
 * Places one workout in a plan at a week and day of week; Id is supplied by the caller because it
 * is not auto-incremented.
 */
using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    public class PlanWorkout : BaseEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        public int Week { get; set; }

        public int DayOfWeek { get; set; }

        public int PlanId { get; set; }

        public int WorkoutId { get; set; }

        public DateTime Updated { get; set; }
    }
}
