/*
 * Stores a plan's scheduled workouts in SQLite, each placed by Week and DayOfWeek, and derives an
 * intensity label from how many fall in week 0. Async and Delete both clear the plan's rows, and
 * Async then writes the given list back.
 */
using Rhino.NortaRex.Model;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.NortaRex.Services
{
    public class PlanWorkoutService : ServiceBase<PlanWorkout>
    {
        public List<PlanWorkout> GetList(int PlanId)
        {
            // Ordered by week, then by day within the week, giving the schedule in time order.
            var sql = "select * from planworkout where planid = ? order by week , dayofweek ;";
            using (var conn = GetSQLiteConnection())
            {
                var record = conn.Query<PlanWorkout>(sql, PlanId);
                return record.ToList();
            }
        }

        public string GetIntensity(int planId)
        {
            using (var conn = GetSQLiteConnection())
            {
                // Counts workouts in week 0: 3 gives 低, 4 gives 中, 6 gives 高.
                var count = conn.ExecuteScalar<int>("select count(*) from PlanWorkout where PlanId = ? and Week = 0", planId);
                if (count < 4)
                {
                    return "低";
                }
                if (count == 4)
                {
                    return "中";
                }
                if (count > 4)
                {
                    return "高";
                }
                return "";
            }
        }

        /// <summary>
        /// 上传，并同步到本地
        /// </summary>
        /// <param name="list"></param>
        public void Async(int planId, List<PlanWorkout> list)
        {
            using (var conn = GetSQLiteConnection())
            {
                // Replaces all workouts of the plan; an empty list leaves it with none.
                conn.Execute("delete from PlanWorkout where PlanId = ?", planId);
                // InsertAll writes the list as given, keeping each item's own PlanId.
                conn.InsertAll(list);
            }
        }

        public void Delete(int planId)
        {
            using (var conn = GetSQLiteConnection())
            {
                conn.Execute("delete from PlanWorkout where PlanId = ?", planId);
            }
        }
    }
}
