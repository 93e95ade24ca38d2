/*
 * Keeps workout records in a local SQLite table and mirrors them with a remote service through
 * WorkoutRecordApi. Local inserts skip ids that already exist, and a record is marked synced only
 * after the remote call reports success. Async first pulls remote records that are missing
 * locally, downloading their data and image files, then pushes local rows whose SyncState is 0.
 * Deletion goes remote first, then removes the local row and its files.
 */
namespace Rhino.NortaRex.Services
{
    using Model;
    using Apis;
    using Helper;
    using System;
    using System.IO;
    using SQLite;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    public class WorkoutRecordService : ServiceBase<WorkoutRecord>
    {
        private readonly WorkoutRecordApi _workoutRecordApi;

        public WorkoutRecordService()
        {
            _workoutRecordApi = new WorkoutRecordApi();
        }

        public override void Add(WorkoutRecord info)
        {
            // The lock is static, so the existence check and insert run as one step across every
            // instance, and a duplicate id is silently ignored.
            lock (_lock)
            {
                if (GetById(info.Id) == null)
                    base.Add(info);
            }
        }

        /// <summary>
        /// Callers cannot await this method, so they see the local insert finish but not the
        /// upload.
        /// </summary>
        public async void AddAndSync(WorkoutRecord info)
        {
            Add(info);
            await Sync(info);
        }

        public async Task Sync(WorkoutRecord info)
        {
            // When the upload reports failure, SyncState is left as it was, so a row at 0 is
            // picked up again by the next Async.
            if (await _workoutRecordApi.Add(info))
            {
                info.SyncState = (int) SyncState.Synced;
                Update(info);
            }
        }

        public List<WorkoutRecord> GetWorkoutRecordModels(int userId)
        {
            using (SQLiteConnection connection = GetSQLiteConnection(true))
                return connection.Query<WorkoutRecord>("select * from WorkoutRecord where MemberId = ? order by DateTime desc limit 0, 200", userId).ToList();
        }

        public WorkoutRecord GetById(string id)
        {
            using (SQLiteConnection connection = GetSQLiteConnection(true))
                return connection.Query<WorkoutRecord>("select * from WorkoutRecord where id = ?", id).SingleOrDefault();
        }

        public int Count(int userId, int workoutId)
        {
            using (SQLiteConnection connection = GetSQLiteConnection(true))
                return connection.ExecuteScalar<int>("select count(*) from WorkoutRecord where MemberId = ? and WorkoutId = ?", userId, workoutId);
        }

        public async Task<List<object>> GetCount()
        {
            return await _workoutRecordApi.GetCount();
        }

        private List<WorkoutRecord> GetUnsync(int userId)
        {
            using (SQLiteConnection connection = GetSQLiteConnection(true))
                return connection.Query<WorkoutRecord>("select * from WorkoutRecord where MemberId = ? and SyncState = 0", userId);
        }

        public async Task Async(int userId)
        {
            //将远程数据同步到本地
            List<WorkoutRecord> models = await _workoutRecordApi.GetList();
            foreach (WorkoutRecord model in models)
            {
                if (GetById(model.Id) == null)
                {
                    //获取数据文件
                    var downData =
                        await _workoutRecordApi.SyncRecordDataFile(model.DataLocal);
                    //获取图片文件
                    var downImage =
                        await _workoutRecordApi.SyncRecordDataFile(model.ImageLocal);

                    // A record is inserted only when both file downloads succeed; otherwise it
                    // stays absent locally and is retried on the next call.
                    if (downData && downImage)
                    {
                        // Downloaded records are stored as synced, so the push step below does not
                        // send them back.
                        model.SyncState = (int) SyncState.Synced;
                        Add(model);
                    }
                }
            }

            //将本地未同步到数据同步到远程
            List<WorkoutRecord> unsyncModels = GetUnsync(userId);
            foreach (WorkoutRecord info in unsyncModels)
            {
                await Sync(info);
            }
        }

        public async Task DeleteAndSync(WorkoutRecord info)
        {
            // The local row and files are removed only after the remote delete succeeds.
            if(await _workoutRecordApi.Delete(info.Id))
            {
                using (SQLiteConnection connection = GetSQLiteConnection(true))
                {
                    connection.Delete(info);
                    DeleteRecordFile(info.DataLocal);
                    DeleteRecordFile(info.ImageLocal);
                }
            }
        }

        private static void DeleteRecordFile(string fileName)
        {
            string baseDir = Path.GetFullPath(FileHelper.GetDataDire("WorkoutRecords"));
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            // The trailing separator stops a sibling such as "WorkoutRecords2" from matching. For
            // example, "../x.bin" resolves outside the base directory and is skipped without
            // deleting anything.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDir
                : baseDir + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return;
            FileHelper.Delete(fullPath);
        }

        private static readonly object _lock = new object();
    }
}
