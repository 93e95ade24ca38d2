/*
 * Keeps a member's favourite workouts in the local MemberWorkout table and mirrors them to the
 * server through MemberWorkoutApi. Each write goes to the local table first with SyncState 0. Only
 * a successful server call marks the row Synced, so a favourite added while offline is uploaded by
 * the next Async. Async first pulls the server favourites the device lacks, then pushes the local
 * ones still unsynced.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Apis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services
{
    /// <summary>
    /// 收藏课程：本地保存，并与服务器同步
    /// </summary>
    public class MemberWorkoutService : ServiceBase<MemberWorkout>
    {
        private readonly MemberWorkoutApi _memberWorkoutApi;

        public MemberWorkoutService()
        {
            _memberWorkoutApi = new MemberWorkoutApi();
        }

        public List<MemberWorkout> GetList(int memberId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<MemberWorkout>("select * from MemberWorkout where MemberId = ?", memberId);
            }
        }

        public MemberWorkout Get(int memberId, int workoutId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<MemberWorkout>("select * from MemberWorkout where MemberId = ? and WorkoutId = ?", memberId, workoutId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Saved locally as unsynced first, and marked synced once the server accepts it.
        /// </summary>
        public async Task AddAttention(int memberId, int workoutId)
        {
            // Reusing an existing row means favouriting the same workout again updates that row
            // instead of adding a second one.
            var info = Get(memberId, workoutId) ?? new MemberWorkout { MemberId = memberId, WorkoutId = workoutId };
            info.IsFavorite = true;
            info.CreateTime = DateTime.Now;
            info.SyncState = 0;
            // An Id of 0 means the row has not been inserted yet.
            if (info.Id == 0)
            {
                Add(info);
            }
            else
            {
                Update(info);
            }

            // CreateTime was set just above, so .Value is present, and the server receives the
            // same time as the local row.
            if (await _memberWorkoutApi.Add(workoutId, info.CreateTime.Value))
            {
                info.SyncState = (int)SyncState.Synced;
                Update(info);
            }
        }

        public async Task CancelAttention(int memberId, int workoutId)
        {
            var info = Get(memberId, workoutId);
            if (info != null)
            {
                info.IsFavorite = false;
                Update(info);
            }
            // The server is called even when no local row exists, and its result does not change
            // SyncState.
            await _memberWorkoutApi.Cancel(workoutId);
        }

        /// <summary>
        /// Server favourites missing locally are stored as synced, then local unsynced favourites
        /// are uploaded in one batch.
        /// </summary>
        public async Task Async(int userId)
        {
            var apiList = await _memberWorkoutApi.AsyncAll();
            var localList = GetList(userId);
            // Rows are matched only by WorkoutId within this member's local list.
            foreach (var item in apiList.Where(a => !localList.Any(l => l.WorkoutId == a.WorkoutId)))
            {
                item.MemberId = userId;
                item.SyncState = (int)SyncState.Synced;
                Add(item);
            }

            // localList was read before the server rows were inserted, so those rows are not
            // uploaded again. Unfavourited rows are left out, even when they are unsynced.
            var unsyncList = localList.Where(l => l.IsFavorite && l.SyncState == 0).ToList();
            if (await _memberWorkoutApi.BatchAdd(unsyncList.Select(l => l.WorkoutId)))
            {
                foreach (var info in unsyncList)
                {
                    info.SyncState = (int)SyncState.Synced;
                    Update(info);
                }
            }
        }
    }
}
