/*
 * Keeps WorkoutRecordRanking rows in a local SQLite store in step with a remote API. Async first
 * pulls the server list and inserts, marked Synced, any row whose id is not yet stored locally. It
 * then uploads this user's rows whose SyncState is 0, one at a time, through Sync. Sync marks a
 * row Synced only when the API reports success, so rejected rows keep their state and come up
 * again on the next Async call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Apis;

namespace Rhino.NortaRex.Services
{
    public class WorkoutRecordRankingService : ServiceBase<WorkoutRecordRanking>
    {
        private readonly WorkoutRecordRankingApi _workoutRecordRankingApi;
        public WorkoutRecordRankingService()
        {
            _workoutRecordRankingApi = new WorkoutRecordRankingApi();
        }

        public WorkoutRecordRanking GetById(string id)
        {
            using (var db = GetSQLiteConnection(true))
            {
                return db.Query<WorkoutRecordRanking>("select * from WorkoutRecordRanking where id = ?", id).SingleOrDefault();
            }
        }

        private List<WorkoutRecordRanking> GetUnsync(int userId)
        {
            using (var db = GetSQLiteConnection(true))
            {
                // Filters on both the member and a SyncState value of 0; rows of other members are
                // never uploaded here.
                return db.Query<WorkoutRecordRanking>("select * from WorkoutRecordRanking where MemberId = ? and SyncState = 0", userId);
            }
        }
        
        

        public async Task Async(int userId)
        {
            var list = await _workoutRecordRankingApi.GetList();
            foreach (var info in list)
            {
                var local = GetById(info.Id);
                if (local == null)
                {
                    info.SyncState = (int)SyncState.Synced;
                    Add(info);
                }
            }

            var uploadList = GetUnsync(userId);
            foreach (var info in uploadList)
            {
                // Uploads are awaited one after another, and an exception from any upload stops
                // the rows after it.
                await Sync(info);
            }
        }

        public async Task Sync(WorkoutRecordRanking info)
        {
            var synced = await _workoutRecordRankingApi.Sync(info);
            if (synced)
            {
                info.SyncState = (int)SyncState.Synced;
                Update(info);
            }
        }

        private WorkoutRecordRanking GetByWorkoutRecordId(string workoutRecordId)
        {
            var sql = "select * from WorkoutRecordRanking where WorkoutRecordId = ?";
            using (var db = GetSQLiteConnection(true))
            {
                return db.Query<WorkoutRecordRanking>(sql, workoutRecordId).SingleOrDefault();
            }
        }

        /// <summary>
        /// Removes every row carrying this record id; no match is not an error.
        /// </summary>
        public void Delete(string workoutRecordId)
        {
            var sql = $"DELETE FROM WorkoutRecordRanking where WorkoutRecordId = ?";
            using (var db = GetSQLiteConnection(true))
            {
                db.Execute(sql, workoutRecordId);
            }
        }
    }
}
