using Rhino.NortaRex.Model;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.NortaRex.Services
{
    public class PlanWeekService : ServiceBase<PlanWeek>
    {
        public List<PlanWeek> GetList(int planId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<PlanWeek>("select * from PlanWeek where PlanId = ? order by SortOrder Asc", planId).ToList();
            }
        }

        public int Count(int planId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.ExecuteScalar<int>("select count(*) from PlanWeek where PlanId = ?", planId);
            }
        }

        /// <summary>
        /// 上传，并同步到本地
        /// </summary>
        /// <param name="list"></param>
        public void Async(int planId, List<PlanWeek> list)
        {
            // Replaces every week of the plan; all items are assumed to belong to it, and an empty
            // list leaves the plan with no weeks.
            using (var conn = GetSQLiteConnection())
            {
                conn.Execute("delete from PlanWeek where PlanId = ?", planId);
                conn.InsertAll(list);
            }
        }


        /// <summary>
        /// 当用户删除计划后删除
        /// </summary>
        /// <param name="planId"></param>
        public void Delete(int planId)
        {
            using (var conn = GetSQLiteConnection())
            {
                // Called after a plan is deleted so no orphaned weeks remain.
                conn.Execute("delete from PlanWeek where PlanId = ?", planId);
            }
        }
    }
}
