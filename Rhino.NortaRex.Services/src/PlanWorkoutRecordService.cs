/*
 * Keeps workout records of plan runs in SQLite and pushes them to the server through
 * PlanWorkoutRecordApi. SyncState tracks upload: 0 until the server accepts a row, then 1.
 * UpdateAndSync saves locally before uploading, so a failed upload still keeps the edit. Async
 * first inserts server rows missing locally, marked as synced, and then uploads every unsynced row
 * of the member one at a time.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Apis;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services
{
    /// <summary>
    /// 训练记录
    /// </summary>
    public class PlanWorkoutRecordService : ServiceBase<PlanWorkoutRecord>
    {
        private readonly PlanWorkoutRecordApi _planWorkoutRecordApi;

        public PlanWorkoutRecordService()
        {
            _planWorkoutRecordApi = new PlanWorkoutRecordApi();
        }


        public PlanWorkoutRecord GetById(string id)
        {
            using (var conn = GetSQLiteConnection())
            {
                // SingleOrDefault returns null when the id is absent and throws on duplicate ids.
                var record = conn.Query<PlanWorkoutRecord>("select * from PlanWorkoutRecord where id = ?", id);
                return record.SingleOrDefault();
            }
        }

        public override void Add(PlanWorkoutRecord info)
        {
            using (var conn = GetSQLiteConnection())
            {
                conn.Insert(info);
            }
        }

        /// <summary>
        /// Returns void, so callers cannot await the upload; the local write finishes before the
        /// first await.
        /// </summary>
        public async void UpdateAndSync(PlanWorkoutRecord info)
        {
            base.Update(info);
            await Sync(info);
        }

        public async Task Sync(PlanWorkoutRecord info)
        {
            var result = await _planWorkoutRecordApi.Sync(info);
            // Only a successful upload marks the row synced, and the row is then written a second
            // time.
            if (result)
            {
                info.SyncState = 1;
                base.Update(info);
            }
        }

        public List<PlanWorkoutRecord> GetList(string planRecordId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<PlanWorkoutRecord>("select * from PlanWorkoutRecord where PlanRecordId = ?", planRecordId).ToList();
            }
        }

        /// <summary>
        /// Finds the record for one scheduled workout slot; FirstOrDefault returns one of several
        /// matches instead of throwing.
        /// </summary>
        public PlanWorkoutRecord Get(string planRecordId, int workoutId, int week, int dayOfWeek)
        {
            using (var conn = GetSQLiteConnection())
            {
                var record = conn.Query<PlanWorkoutRecord>(@"select * from PlanWorkoutRecord where PlanRecordId = ?
and WorkoutId = ? and Week = ? and DayOfWeek = ?", planRecordId, workoutId, week, dayOfWeek);
                return record.FirstOrDefault();
            }
        }

        /// <summary>
        /// Unsynced rows are those with SyncState 0 whose PlanRecord belongs to the member.
        /// </summary>
        private List<PlanWorkoutRecord> GetUnsync(int userId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<PlanWorkoutRecord>(@"select w.* from PlanWorkoutRecord w inner join PlanRecord r on w.PlanRecordId = r.Id
where r.MemberId = ? and w.SyncState = 0", userId);
            }
        }

        public async Task Async(int userId)
        {
            var planWorkoutRecords = await _planWorkoutRecordApi.Async();
            foreach (var item in planWorkoutRecords)
            {
                if (GetById(item.Id) == null)
                {
                    item.SyncState = 1;
                    Add(item);
                }
            }

            var unsyncList = GetUnsync(userId);
            // Uploads run one after another; a failure only leaves that row at 0.
            foreach (var item in unsyncList)
            {
                await Sync(item);
            }
        }

        public PlanWorkoutRecord GetByWorkoutRecordId(string workoutRecordId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<PlanWorkoutRecord>(@"select * from PlanWorkoutRecord where WorkoutRecordId = ?", workoutRecordId).SingleOrDefault();
            }
        }
    }
}
