/*
 * Keeps a local SQLite copy of training plans in step with the server through PlanApi, and reads
 * plans from that copy. Each plan owns week and workout rows kept by PlanWeekService and
 * PlanWorkoutService, and every write of a plan replaces those rows under the same plan id. Add
 * uploads first and writes locally only after the server succeeds. Async pulls the server's list,
 * drops local plans the server no longer has, and refetches only plans that are new or whose
 * Updated time differs by a second or more. Async and DeleteAndSync remove workouts, then weeks,
 * then the plan row, and each read opens and disposes its own connection.
 */
using Newtonsoft.Json;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Apis;
using Squirrel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services
{
    public class PlanService : ServiceBase<Plan>
    {
        /// <summary>
        /// Server side of plans: Add, Async and DeleteAndSync each call it before writing local
        /// rows.
        /// </summary>
        private readonly PlanApi _planApi;
        private readonly PlanWeekService _planWeekService;
        private readonly PlanWorkoutService _planWorkoutService;

        public PlanService()
        {
            _planApi = new PlanApi();
            _planWeekService = new PlanWeekService();
            _planWorkoutService = new PlanWorkoutService();
        }
        /// <summary>
        /// 获取所有训练计划
        /// </summary>
        /// <returns></returns>
        public List<Plan> GetAll()
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<Plan>("select * from Plan").ToList();
            }
        }

        /// <summary>
        /// Public catalogue page holding only rows with IsPublic set and State equal to 3, newest
        /// Updated first. pageIndex is zero-based, so pageIndex 2 with pageSize 10 skips 20 rows
        /// and returns rows 21 to 30.
        /// </summary>
        public List<Plan> GetList(int pageIndex,int pageSize, string name = "")
        {
            using (var conn = GetSQLiteConnection())
            {
                var query = conn.Table<Plan>().Where(d => d.IsPublic && d.State == 3);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    query = query.Where(d => d.Name.ToUpper().Contains(name));
                }
                return query.OrderByDescending(d => d.Updated).Skip(pageIndex * pageSize).Take(pageSize).ToList();
            }
        }

        /// <summary>
        /// Same paging as the public list, but limited to one member's plans of any visibility or
        /// state.
        /// </summary>
        public List<Plan> GetList(int memberId, int pageIndex, int pageSize, string name = "")
        {
            using (var conn = GetSQLiteConnection())
            {
                var query = conn.Table<Plan>().Where(d => d.MemberId == memberId);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    query = query.Where(d => d.Name.ToUpper().Contains(name));
                }
                return query.OrderByDescending(d => d.Updated).Skip(pageIndex * pageSize).Take(pageSize).ToList();
            }
        }


        public List<Plan> GetList(int categoryId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<Plan>("select * from Plan where categoryId = ? order by SortOrder", categoryId);
            }
        }

        public List<Plan> GetListByParentId(int parentId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<Plan>("select * from Plan where ParentId = ? order by SortOrder", parentId);
            }
        }

        /// <summary>
        /// 计划详细介绍
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Plan GetById(int id)
        {
            using (var conn = GetSQLiteConnection())
            {
                // SingleOrDefault gives null when no row has the id and throws if more than one
                // does.
                var query = conn.Query<Plan>("select * from Plan where Id = ? order by SortOrder", id);
                return query.SingleOrDefault();
            }
        }

        /// <summary>
        /// 添加(上传)计划
        /// </summary>
        /// <param name="model"></param>
        /// <param name="weeks"></param>
        /// <param name="planWorkouts"></param>
        /// <returns></returns>
        public async Task<JsonResult> Add(Plan model, List<PlanWeek> weeks, List<PlanWorkout> planWorkouts)
        {
            // Local rows are written from the server's reply in result.data, not from the
            // arguments, so they carry the ids the server returned.
            var result = await _planApi.Sync(model, weeks, planWorkouts);
            if (result.result == true)
            {
                // Weeks and workouts replace all rows for the plan.
                _planWeekService.Async(result.data.Plan.Id, result.data.Weeks);
                _planWorkoutService.Async(result.data.Plan.Id, result.data.PlanWorkouts);
                // Upsert: a plan already stored under the returned id is updated, otherwise
                // inserted.
                if (GetById(result.data.Plan.Id) != null)
                {
                    Update(result.data.Plan);
                }
                else
                {
                    Add(result.data.Plan);
                }
                return new JsonResult() { result = true, data = result.data.Plan.Id };
            }
            // On failure nothing local is written and the server's errMsg is passed back.
            return new JsonResult() { result = false, errMsg = result.errMsg };
        }

        /// <summary>
        /// 数据同步
        /// </summary>
        /// <returns></returns>
        public async Task Async()
        {
            var apiPlans = await _planApi.GetAll();
            var localPlans = GetAll();
            var needUpdateList = new List<int>();
            foreach (var item in apiPlans)
            {
                var local = localPlans.SingleOrDefault(i => i.Id == item.Id);
                if (local == null)
                {
                    needUpdateList.Add(item.Id);
                }
                else
                {
                    // A difference under one second counts as unchanged: a local Updated 400 ms
                    // away from the server's is skipped, while 1500 ms apart is refetched.
                    if (System.Math.Abs((local.Updated - item.Updated).TotalMilliseconds) < 1000)
                        continue;
                    needUpdateList.Add(item.Id);
                }
            }
            // Plans present locally but absent from the server list are removed together with
            // their workouts and weeks.
            foreach (var item in localPlans)
            {
                if (apiPlans.Any(s => s.Id == item.Id))
                    continue;
                _planWorkoutService.Delete(item.Id);
                _planWeekService.Delete(item.Id);
                Delete(item);
            }
            // With nothing new or changed, no GetPlans request is made.
            if (!needUpdateList.Any())
                return;
            var updatePlanResult = await _planApi.GetPlans(needUpdateList.ToArray());
            // The reply data is turned back into text and parsed into PlanAsyncInfo items, one per
            // requested id.
            List<PlanAsyncInfo> infoList = JsonConvert.DeserializeObject<List<PlanAsyncInfo>>(updatePlanResult.data.ToString());
            foreach (var id in needUpdateList)
            {
                // Single throws if the reply lacks an id or repeats one, which stops the remaining
                // updates.
                var serverPlan = infoList.Single(i => i.Plan.Id == id);
                var local = localPlans.SingleOrDefault(i => i.Id == id);
                // Both branches replace weeks and workouts the same way; only the plan row differs
                // between insert and update.
                if (local == null)
                {
                    _planWeekService.Async(id, serverPlan.Weeks);
                    _planWorkoutService.Async(id, serverPlan.Workouts);
                    Add(serverPlan.Plan);
                }
                else
                {
                    _planWeekService.Async(id, serverPlan.Weeks);
                    _planWorkoutService.Async(id, serverPlan.Workouts);
                    Update(serverPlan.Plan);
                }
            }
        }

        public void Delete(Plan info)
        {
            using (var conn = GetSQLiteConnection())
            {
                conn.Delete(info);
            }
        }

        /// <summary>
        /// Deletes on the server first; local workouts, weeks and the plan row are removed only
        /// when the server reports success, and the server's result is returned either way.
        /// </summary>
        public async Task<JsonResult> DeleteAndSync(Plan info)
        {
            var serviceResult = await _planApi.Delete(info.Id);
            if (serviceResult.result)
            {
                _planWorkoutService.Delete(info.Id);
                _planWeekService.Delete(info.Id);
                Delete(info);
            }
            return serviceResult;
        }


        /// <summary>
        /// Shape of each item in the GetPlans reply, used only to deserialize it.
        /// </summary>
        private class PlanAsyncInfo
        {
            public Plan Plan { get; set; }
            public List<PlanWeek> Weeks { get; set; }
            public List<PlanWorkout> Workouts { get; set; }
        }
    }
}
