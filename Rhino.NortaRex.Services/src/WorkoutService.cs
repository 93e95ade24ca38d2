/*
 * Serves workout data from two sources: the remote WorkoutApi and the Workout table in the local
 * SQLite store, reached through the base class connection. The filtered list turns UI filter
 * labels into SQL fragments, pages the query and maps each Workout row into a TrainingPlanData
 * view. That view gets favourite flags from MemberWorkoutService and a calorie estimate from the
 * user's FTP. GetNeedSync reconciles the local table with the remote list and deletes rows the
 * server no longer returns. AddAndSync writes remotely first and only then locally. Draw renders a
 * workout's target-power profile into a PNG under the DataFile folder.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Apis;
using Rhino.NortaRex.Services.Helper;
using SQLite;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services
{
    public class WorkoutService : ServiceBase<Workout>
    {
        /// <summary>
        /// Interval types shared by every instance; the interval filter looks entries up by exact
        /// Name, so a UI label must equal one of these names, and the matching ids are compared
        /// against the Type column.
        /// </summary>
        private static List<WorkoutType> Types = new List<WorkoutType>
        {
            new WorkoutType {Id = 1,Name = "一区恢复"},
            new WorkoutType {Id = 2,Name = "二区恢复"},
            new WorkoutType {Id = 3,Name = "三区节奏"},
            new WorkoutType {Id = 4,Name = "四区阈值"},
            new WorkoutType {Id = 5,Name = "五区摄氧"},
            new WorkoutType {Id = 6,Name = "六区无氧"},
            new WorkoutType {Id = 7,Name = "七区冲刺"},
            new WorkoutType {Id = 8,Name = "综合训练"}
        };
        private readonly MemberWorkoutService _memberWorkoutService;
        private readonly WorkoutApi _workoutApi;

        public WorkoutService()
        {
            // Each service instance builds its own member-workout service and API client.
            _memberWorkoutService = new MemberWorkoutService();
            _workoutApi = new WorkoutApi();
        }

        /// <summary>
        /// Pass-through to the API; the filter arrays are forwarded unchanged and interpreted
        /// remotely, not by the local SQL in the method below.
        /// </summary>
        public async Task<PagedList<TrainingPlanData>> GetList(int pageIndex, int pageSize, string name = "", string sort = "", string sortRule = "", string[] times = null, string[] targets = null, string[] tss = null, string[] ifs = null, string[] intervals = null)
        {
            return await _workoutApi.GetList(pageIndex, pageSize, name, sort, sortRule, times, targets, tss, ifs, intervals);

        }

        public async Task<Workout> GetDetail(int id)
        {
            // Fetched from the API, not from the local table.
            return await _workoutApi.GetDetailAsync(id);
        }
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="name"></param>
        /// <param name="sort"></param>
        /// <param name="sortRule"></param>
        /// <param name="times"></param>
        /// <param name="targets"></param>
        /// <param name="tss"></param>
        /// <param name="ifs"></param>
        /// <param name="intervals"></param>
        /// <returns></returns>
        public PagedList<TrainingPlanData> GetAllTrainingPlanDataAndGZ(t_user currentUser, int pageIndex, int pageSize, string name = "", string sort = "", string sortRule = "", string[] times = null, string[] targets = null, string[] tss = null, string[] ifs = null, string[] intervals = null)
        {
            // Positional values for the ? placeholders; only the name filter adds one, every other
            // filter is inlined as literal numbers.
            var args = new List<object> { };
            var result = new PagedList<TrainingPlanData>();
            // The user's favourites are loaded once up front and matched per row below rather than
            // joined in SQL.
            var memberWorkout = _memberWorkoutService.GetList(currentUser.Id);
            var connection = GetSQLiteConnection();
            // Only active rows are listed; each filter below appends an AND clause, and this same
            // WHERE text is reused later for the count query.
            var sql = "select * from Workout where Workout.IsActive = 1 ";
            if (!string.IsNullOrWhiteSpace(name))
            {
                sql = sql + " and Name like ?";
                // Wildcards on both sides make this a substring match, and SQLite's LIKE ignores
                // ASCII case, so "ftp" also matches "FTP".
                args.Add("%" + name + "%");
            }

            // A null or empty array is ignored, and so is a filter whose labels include "不限",
            // whatever else was selected alongside it.
            if (times != null && times.Any() && !times.Contains("不限"))
            {
                var timesSql = "";
                // TotalTicks is compared in seconds: "≤30" means at most 30 * 60 = 1800, and
                // "60-90" becomes 3600 to 5400. Bounds are inclusive on both ends, so a
                // 2700-second workout matches both "30-45" and "45-60"; unlisted labels add
                // nothing.
                foreach (var s in times)
                {
                    switch (s)
                    {
                        case "≤30":
                            timesSql = timesSql + "TotalTicks <= 1800 Or";
                            break;
                        case "30-45":
                            timesSql = timesSql + string.Format("(TotalTicks >= 1800 And TotalTicks <= {0}) Or", 60 * 45);
                            break;
                        case "45-60":
                            timesSql = timesSql + string.Format("(TotalTicks >= {0} And TotalTicks <= {1}) Or", 60 * 45, 60 * 60);
                            break;
                        case "60-90":
                            timesSql = timesSql + string.Format("(TotalTicks >= {0} AND TotalTicks <= {1}) Or", 60 * 60, 60 * 60 * 1.5);
                            break;
                        case "90-120":
                            timesSql = timesSql + string.Format("(TotalTicks >= {0} AND TotalTicks <= {1}) OR", 60 * 60 * 1.5, 60 * 60 * 2);
                            break;
                        case "120-180":
                            timesSql = timesSql + string.Format("(TotalTicks >=  {0} AND TotalTicks <= {1}) OR", 60 * 60 * 2, 60 * 60 * 3);
                            break;
                        case "≥180":
                            timesSql = timesSql + string.Format("(TotalTicks >= {0}) OR", 60 * 60 * 3);
                            break;
                        default:
                            break;
                    }
                }

                // Every fragment ends with an Or connector so fragments can simply be
                // concatenated; the joined text passes through CommonHelper.RemoveLast with "or"
                // and is wrapped in one AND group, making the selected ranges alternatives.
                sql = sql + " AND (" + CommonHelper.RemoveLast(timesSql, "or") + ")";
            }

            if (targets != null && targets.Any() && !targets.Contains("不限"))
            {
                var targetSql = "";
                // Each goal pairs duration bands (up to 3600 s, 3600–7200, 7200–10800, 10800 and
                // over) with an IntensityFactor band that drops 0.05 per longer band; e.g. "挑战自我"
                // needs IF ≥ 0.95 up to 3600 seconds but only ≥ 0.8 beyond 10800. Each later goal
                // shifts the band down by 0.1, and "补偿恢复" keeps only an upper limit.
                foreach (var s in targets)
                {
                    switch (s)
                    {
                        case "挑战自我":
                            targetSql = targetSql + string.Format(@"((TotalTicks <= {0} And IntensityFactor >= 0.95) Or 
                                (TotalTicks >= {1} and TotalTicks <= {2} and IntensityFactor >= 0.9) Or
                                (TotalTicks >= {3} and TotalTicks <= {4} And IntensityFactor >= 0.85) or
                                (TotalTicks >= {5} And IntensityFactor >= 0.8)) or", 60 * 60, 60 * 60, 60 * 60 * 2, 60 * 60 * 2, 60 * 60 * 3, 60 * 60 * 3);
                            break;
                        case "提高能力":
                            targetSql = targetSql + string.Format(@"((TotalTicks <= {0} and IntensityFactor >=0.85 and IntensityFactor <= 0.95) Or
                                (TotalTicks >={1} and TotalTicks <= {2} and IntensityFactor >= 0.8 and IntensityFactor <= 0.9) or
                                (TotalTicks >= {3} and TotalTicks <= {4} and IntensityFactor >= 0.75 and IntensityFactor <= 0.85) or
                                (TotalTicks >= {5} and IntensityFactor >= 0.7 and IntensityFactor <= 0.8)) or", 60 * 60, 60 * 60, 60 * 60 * 2, 60 * 60 * 2, 60 * 60 * 3, 60 * 60 * 3);
                            break;
                        case "保持体能":
                            targetSql = targetSql + string.Format(@"((TotalTicks <= {0} and IntensityFactor >= 0.75 and IntensityFactor <= 0.85) or 
                                (TotalTicks >= {1} and TotalTicks <= {2} and IntensityFactor >= 0.7 and IntensityFactor <= 0.8) or
                                (TotalTicks >= {3} and TotalTicks <= {4} and IntensityFactor >= 0.65 and IntensityFactor <= 0.75) or
                                (TotalTicks >= {5} and IntensityFactor >= 0.6 and IntensityFactor <= 0.7)) or", 60 * 60, 60 * 60, 60 * 60 * 2, 60 * 60 * 2, 60 * 60 * 3, 60 * 60 * 3);

                            break;
                        case "健身减脂":
                            targetSql = targetSql + string.Format(@"((TotalTicks <= {0} and IntensityFactor >= 0.65 and IntensityFactor <= 0.75) or
                                (TotalTicks >= {1} and TotalTicks <= {2} and IntensityFactor >=0.6 and IntensityFactor <= 0.7) or
                                (TotalTicks >= {3} and TotalTicks <= {4} and IntensityFactor >= 0.55 and IntensityFactor <= 0.65) or
                                (TotalTicks >= {5} and IntensityFactor >= 0.5 and IntensityFactor <= 0.6)) or", 60 * 60, 60 * 60, 60 * 60 * 2, 60 * 60 * 2, 60 * 60 * 3, 60 * 60 * 3);
                            break;
                        case "补偿恢复":
                            targetSql = targetSql + string.Format(@"((TotalTicks <= {0} AND IntensityFactor <=0.65) OR
                                (TotalTicks >= {1} AND TotalTicks <= {2} AND IntensityFactor <= 0.6) or
                                (TotalTicks >= {3} AND TotalTicks <= {4} AND IntensityFactor <= 0.55) or
                                (TotalTicks >= {5} AND IntensityFactor <= 0.5)) or", 60 * 60, 60 * 60, 60 * 60 * 2, 60 * 60 * 2, 60 * 60 * 3, 60 * 60 * 3);
                            break;
                        default:
                            break;
                    }
                }

                sql = sql + " AND (" + CommonHelper.RemoveLast(targetSql, "or") + ")";
            }


            if (tss != null && tss.Any() && !tss.Contains("不限"))
            {
                var tssSql = "";
                // TSS bands share their edges, so a Tss of exactly 130 matches both "高" and "中".
                foreach (var s in tss)
                {
                    switch (s)
                    {
                        case "很高（≥180）":
                            tssSql = tssSql + "(Tss >= 180) Or";
                            break;
                        case "高（130-180）":
                            tssSql = tssSql + "(Tss >= 130 And Tss <= 180) Or";
                            break;
                        case "中（80-130）":
                            tssSql = tssSql + "(Tss >=80 and Tss <= 130) Or";
                            break;
                        case "低（30-80）":
                            tssSql = tssSql + "(Tss >= 30 and Tss <= 80) Or";
                            break;
                        case "很低（≤30）":
                            tssSql = tssSql + "(Tss<=30) Or";
                            break;
                        default:
                            break;
                    }
                }

                sql = sql + " AND (" + CommonHelper.RemoveLast(tssSql, "or") + ")";
            }

            if (ifs != null && ifs.Any() && !ifs.Contains("不限"))
            {
                var ifSql = "";
                // IF bands likewise share edges; an IntensityFactor of exactly 0.8 matches both
                // the 0.8-0.9 and 0.7-0.8 labels.
                foreach (var s in ifs)
                {
                    switch (s)
                    {
                        case "很高（≥0.9）":
                            ifSql = ifSql + "(IntensityFactor >= 0.9) Or";
                            break;
                        case "高（0.8-0.9）":
                            ifSql = ifSql + "(IntensityFactor >= 0.8 And IntensityFactor <= 0.9) Or";
                            break;
                        case "中（0.7-0.8）":
                            ifSql = ifSql + "(IntensityFactor >= 0.7 And IntensityFactor <= 0.8) Or";
                            break;
                        case "低（0.6-0.7）":
                            ifSql = ifSql + "(IntensityFactor >= 0.6 And IntensityFactor <= 0.7) or";
                            break;
                        case "很低（≤0.6）":
                            ifSql = ifSql + "(IntensityFactor <= 0.6) Or";
                            break;
                        default:
                            break;
                    }
                }

                sql = sql + "And (" + CommonHelper.RemoveLast(ifSql, "or") + ")";
            }

            if (intervals != null && intervals.Any() && !intervals.Contains("不限"))
            {
                var allTypes = this.GetTypes();
                var typeList = new List<int>();
                foreach (var item in intervals)
                {
                    // Single throws if a label matches no name in Types, or more than one, so an
                    // unknown interval label fails the whole call instead of being skipped as in
                    // the other filters.
                    typeList.Add(allTypes.Single(t => t.Name == item).Id);
                }

                // The ids are ints taken from Types, so they are inlined into the IN list rather
                // than bound as parameters.
                sql = sql + "AND (Type in (" + string.Join(",", typeList) + "))";
            }



            var order = "";
            // The default empty sort and "新课优先" both order by Updated, which with any sortRule
            // other than "asc" means newest first; an unrecognised sort adds no ORDER BY at all.
            switch (sort)
            {
                case "名称":
                    order = "Name";
                    break;
                case "时长":
                    order = "TotalTicks";
                    break;
                case "新课优先":
                case "":
                    order = "Updated";
                    break;
                default:
                    break;
            }


            if (!string.IsNullOrWhiteSpace(order))
            {
                sql = sql + " order by " + order + " " + (sortRule == "asc" ? "asc" : "desc");
            }


            // pageIndex is zero-based: pageIndex 2 with pageSize 20 gives LIMIT 40,20, i.e. rows
            // 41 to 60.
            var datalist = connection.Query<Workout>(sql + string.Format(" LIMIT {0},{1}", pageIndex * pageSize, pageSize), args.ToArray());

            // The count reuses the filtered text without LIMIT by swapping the select list, so
            // TotalCount covers every matching row, not just this page; the same args bind the
            // same placeholders.
            result.TotalCount = connection.ExecuteScalar<int>(sql.Replace("select * from", "select count(*) from"), args.ToArray());
            foreach (var data in datalist)
            {
                var info = new TrainingPlanData();

                info.id = data.Id;
                info.name = data.Name;
                info.TSS = data.Tss;
                info.IF = data.IntensityFactor;
                info.FTP = data.AverageFtpPercent;
                info.FileLocal = data.FileLocal;
                info.ThumbnailLocal = data.ThumbnailLocal;
                info.TotalTicks = data.TotalTicks;
                info.Description = data.Description;
                info.Goals = data.Goals;
                // TotalTicks is read as seconds, e.g. 5400 gives "01:30:00"; Hours excludes whole
                // days, so 24 hours or more would wrap.
                var ts = new TimeSpan(0, 0, info.TotalTicks);
                var duration = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                info.Duration = duration;
                info.ShortDesc = data.ShortDesc;
                info.MemberName = data.MemberName;
                // A row is a favourite only if one of the user's MemberWorkout records for that
                // workout has IsFavorite set.
                info.IsFavorite = memberWorkout.Any(d => d.WorkoutId == data.Id && d.IsFavorite) ? 1 : 0;
                // AverageFtpPercent is a percentage of the user's FTP; e.g. 70% of FTP 200 over
                // 3600 ticks: 70 * 200 * 0.01 = 140, * 3600 = 504000, * 0.005 = 2520, / 4.184 ≈
                // 602.29, rounded to 602.
                info.Kcal = Math.Round(data.AverageFtpPercent * currentUser.FTP * 0.01 * data.TotalTicks * 0.005 / 4.184);
                result.Add(info);
            }

            return result;
        }

        private float CalculateAverageFtpPercent(WorkoutFileReader reader)
        {
            // Sums FtpPercent over every course data entry from the reader and divides by the
            // workout's TotalTicks to get a per-tick average.
            var result = reader.GetCourseDataList().Sum(c => c.FtpPercent) / reader.TotalTicks;

            return result;

        }

        /// <summary>
        /// 获取课程详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TrainingPlanData GetTrainingPlanDataDetail(int id)
        {
            // Looks up by id without the IsActive filter and returns null when no row exists;
            // unlike the list, IsFavorite, MemberName and Kcal are left unset.
            var data = GetSQLiteConnection().Query<Workout>("select * from workout where Id= ?", id).SingleOrDefault();

            if (data != null)
            {
                var info = new TrainingPlanData();
                info.id = data.Id;
                info.name = data.Name;
                info.TSS = data.Tss;
                info.IF = data.IntensityFactor;
                info.FTP = data.AverageFtpPercent;
                info.FileLocal = data.FileLocal;
                info.Description = data.Description;
                info.Goals = data.Goals;
                info.ThumbnailLocal = data.ThumbnailLocal;
                info.TotalTicks = data.TotalTicks;
                var ts = new TimeSpan(0, 0, info.TotalTicks);
                var duration = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                info.Duration = duration;
                info.ShortDesc = data.ShortDesc;
                return info;
            }

            return null;
        }

        /// <summary>
        /// 获取所有课程
        /// </summary>
        /// <returns></returns>
        public List<Workout> GetAll()
        {
            var connection = GetSQLiteConnection();
            // Returns every row, inactive and deleted ones included; GetNeedSync relies on this to
            // see the full local set.
            return connection.Query<Workout>("select * from workout").ToList();
        }

        /// <summary>
        /// 获取单个， 包括已删除的
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Workout GetById(int id)
        {
            var connection = GetSQLiteConnection();
            return connection.Query<Workout>("select * from workout where id= ?", id).SingleOrDefault();
        }

        /// <summary>
        /// 根据会员ID查询课程
        /// </summary>
        /// <param name="memberId"></param>
        /// <returns></returns>
        public List<Workout> GetListByMemberId(int memberId, bool includeDeleted = false)
        {
            var connection = GetSQLiteConnection();
            var sql = "select * from workout where MemberId= ? ORDER BY id DESC";
            // By default rows flagged IsDeleted are left out; either way the highest id comes
            // first.
            if (!includeDeleted)
            {
                sql = "select * from workout where MemberId= ? and IsDeleted = 0 ORDER BY id DESC";
            }
            return connection.Query<Workout>(sql, memberId).ToList();
        }

        /// <summary>
        /// 根据课程ID查询课程详情
        /// </summary>
        /// <param name="workoutIds"></param>
        /// <returns></returns>
        public List<TrainingPlanData> GetTrainingPlanDataS(string[] workoutIds)
        {
            var list = new List<TrainingPlanData>();
            var connection = GetSQLiteConnection();
            // One ? per id keeps the values bound as parameters, e.g. three ids give "Id in
            // (?,?,?)"; rows come back in SQLite's order, not the order of workoutIds.
            var sql = string.Format("select * from workout where Id in ({0});", string.Join(",", workoutIds.Select(w => "?")));
            var datalist = connection.Query<Workout>(sql, workoutIds.Cast<object>().ToArray());

            foreach (var data in datalist)
            {
                var info = new TrainingPlanData();

                info.id = data.Id;
                info.name = data.Name;
                info.TSS = data.Tss;
                info.IF = data.IntensityFactor;
                info.FTP = data.AverageFtpPercent;
                info.FileLocal = data.FileLocal;
                info.Description = data.Description;
                info.Goals = data.Goals;
                info.ThumbnailLocal = data.ThumbnailLocal;
                info.TotalTicks = data.TotalTicks;
                var ts = new TimeSpan(0, 0, info.TotalTicks);
                var duration = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                info.Duration = duration;
                list.Add(info);
            }

            return list;
        }

        /// <summary>
        /// 获取我收藏的训练计划
        /// </summary>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public List<TrainingPlanData> GetAttentionPlan(t_user currentUser)
        {
            var list = new List<TrainingPlanData>();
            var connection = GetSQLiteConnection();
            // The left join gives null Workout columns (Id 0) for favourites whose workout is not
            // cached locally; those are skipped.
            var sql = string.Format("select Workout.* from MemberWorkout left join  Workout on Workout.Id=MemberWorkout.WorkoutId where MemberWorkout.MemberId={0} and MemberWorkout.IsFavorite = 1 ORDER BY MemberWorkout.CreateTime DESC, MemberWorkout.Id DESC", currentUser.Id);
            var datalist = connection.Query<Workout>(sql);

            foreach (var data in datalist.Where(d => d.Id != 0))
            {
                var info = new TrainingPlanData();
                info.id = data.Id;
                info.name = data.Name;
                info.TSS = data.Tss;
                info.IF = data.IntensityFactor;
                info.FTP = data.AverageFtpPercent;
                info.FileLocal = data.FileLocal;
                info.ThumbnailLocal = data.ThumbnailLocal;
                info.TotalTicks = data.TotalTicks;
                info.Description = data.Description;
                info.Goals = data.Goals;
                var ts = new TimeSpan(0, 0, info.TotalTicks);
                var duration = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                info.Duration = duration;
                // Every row here comes from a favourite record, so the flag is set without
                // checking.
                info.IsFavorite = 1;
                info.MemberName = data.MemberName;
                info.ShortDesc = data.ShortDesc;
                // Same calorie estimate as the filtered list.
                info.Kcal = Math.Round(data.AverageFtpPercent * currentUser.FTP * 0.01 * data.TotalTicks * 0.005 / 4.184);
                list.Add(info);
            }
            return list;
        }

        public void Delete(Workout info)
        {
            var connection = GetSQLiteConnection();
            // Removes the row itself rather than flagging it; GetNeedSync uses this for workouts
            // the server no longer returns.
            connection.Delete(info);
        }

        /// <summary>
        /// 同步本地课程，删除远端已不存在的课程，返回需要更新的课程ID
        /// </summary>
        public async Task<List<int>> GetNeedSync()
        {
            // Every remote workout is compared with every local row, inactive and deleted ones
            // included.
            var list = await _workoutApi.GetAll();
            var localList = GetAll();
            List<int> needUpdateList = new List<int>();
            foreach (var item in list)
            {
                // SingleOrDefault throws if the local table holds the same id twice.
                var local = localList.SingleOrDefault(i => i.Id == item.Id);
                if (local == null)
                {
                    needUpdateList.Add(item.Id);
                }
                else
                {
                    // Timestamps within one second count as equal, so small precision differences
                    // between the server and SQLite do not queue a resync: timestamps 800 ms apart
                    // are left alone, 1500 ms apart are queued.
                    if (Math.Abs((local.Updated - item.Updated).TotalMilliseconds) >= 1000)
                    {
                        //更新本地数据
                        needUpdateList.Add(item.Id);
                    }
                }
            }

            // Iterates a copy because matching items are removed from localList inside the loop.
            foreach (var item in localList.ToList())
            {
                var remote = list.SingleOrDefault(s => s.Id == item.Id);
                if (remote == null)
                {
                    localList.Remove(item);
                    Delete(item);
                }
                else
                {
                    // TrainNumber is refreshed in place even when Updated is unchanged, without
                    // queueing a full resync.
                    if (item.TrainNumber != remote.TrainNumber)
                    {
                        item.TrainNumber = remote.TrainNumber;
                        Update(item);
                    }
                }
            }

            if (needUpdateList.Any())
            {
                // Fetches only the queued workouts from the API; the method returns the queued ids
                // whether or not any were queued.
                var syncList = await _workoutApi.GetWorkouts(needUpdateList.ToArray());
                Console.WriteLine("同步课程结束");
            }

            return needUpdateList;
        }

        public async Task<List<Workout>> GetRemoteWorkouts(int[] ids)
        {
            return await _workoutApi.GetWorkouts(ids);
        }

        public async Task<JsonResult<Workout>> AddAndSync(Workout workout)
        {
            // The server assigns the id, so the local insert happens only after a successful
            // remote add; on failure nothing is stored locally and the caller gets the API result
            // to inspect.
            var result = await _workoutApi.Add(workout);
            if (result.result)
            {
                workout.Id = result.data.Id;
                Add(workout);
            }

            return result;
        }

        /// <summary>
        /// 同步
        /// </summary>
        /// <param name="workout"></param>
        public async void Sync(Workout workout)
        {
            // Only pushes to the API; the local table is not changed here.
            var result = await _workoutApi.Sync(workout);
        }

        public void Draw(int id)
        {
            int picHeight = 260;
            int picWidth = 390;
            using (Bitmap map = new Bitmap(picWidth, picHeight))
            {
                using (Graphics graph = Graphics.FromImage(map))
                {
                    // Flipping the y axis and shifting by the height puts the origin at the
                    // bottom-left, so bars grow upward.
                    graph.ScaleTransform(1, -1);
                    graph.TranslateTransform(0, -picHeight);
                    graph.Clear(Color.Black);
                    // heightScale maps 200% of FTP to the full 260 pixels, so this midline at 130
                    // marks 100%.
                    graph.DrawLine(Pens.White, new Point(0, picHeight / 2), new Point(picWidth, picHeight / 2));
                    WorkoutFileReader reader = new WorkoutFileReader(id);
                    double widthScale = (double)picWidth / reader.TotalTicks;
                    double heightScale = (double)picHeight / 200;
                    // One thin vertical bar per tick from 0 to TotalTicks inclusive; e.g. with
                    // TotalTicks 3600, tick 1800 lands at x = floor(1800 * 390 / 3600) = 195, and
                    // a 75% target gives height floor(75 * 1.3) = 97. Several ticks share each
                    // pixel column.
                    using (var pen = new Pen(ColorTranslator.FromHtml("#5097FF"), 0.1f))
                    for (int i = 0; i <= reader.TotalTicks; i++)
                    {
                        // Only the first element of the target array sets the bar height.
                        double[] target = reader.TargetPowerPercent(i);
                        var x = (int)Math.Floor(i * widthScale);
                        var y = (int)Math.Floor(target[0] * heightScale);
                        graph.DrawLine(pen, new Point(x, 0), new Point(x, y));
                    }
                    // The file name is the workout id, e.g. 12.png, inside the DataFile folder.
                    var TargetPath = Path.Combine(FileHelper.GetDataDire("DataFile"), string.Format("{0}.png", id));
                    map.Save(TargetPath, ImageFormat.Png);
                }
            }
        }

        public string GetStateStr(int stateId)
        {
            // Maps status codes 0 to 3 to display text; any other code gives an empty string.
            switch (stateId)
            {
                case 0:
                    return "正常";
                case 1:
                    return "待审核";
                case 2:
                    return "已拒绝";
                case 3:
                    return "已通过";
                default:
                    return "";
            }
        }

        public List<WorkoutType> GetTypes()
        {
            // Returns the shared static list itself, so changes made by one caller are seen by
            // every instance.
            return Types;
        }
    }



}
