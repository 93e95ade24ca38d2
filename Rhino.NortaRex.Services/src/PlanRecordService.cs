/*
 * Keeps plan records in SQLite and syncs them with the server through PlanRecordApi. Async first
 * downloads every server record and inserts, marked synced, those whose string Id is not stored
 * yet. It then uploads the member's local records that are still unsynced.
 */
using Newtonsoft.Json;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Apis;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services
{
    /// <summary>
    /// 计划记录
    /// </summary>
    public class PlanRecordService : ServiceBase<PlanRecord>
    {
        private readonly PlanRecordApi _planRecordApi;

        public PlanRecordService()
        {
            _planRecordApi = new PlanRecordApi();
        }

        public PlanRecord GetById(string id)
        {
            using (var conn = GetSQLiteConnection())
            {
                // SingleOrDefault returns null when no row matches and throws when more than one
                // row matches.
                return conn.Query<PlanRecord>("select * from PlanRecord where id = ?", id).SingleOrDefault();
            }
        }

        private List<PlanRecord> GetUnsync(int userId)
        {
            using (var conn = GetSQLiteConnection())
            {
                return conn.Query<PlanRecord>("select * from PlanRecord where MemberId = ? and SyncState = 0", userId);
            }
        }

        /// <summary>
        /// Server records missing locally are stored as synced, then local unsynced records are
        /// uploaded one at a time.
        /// </summary>
        public async Task Async(int userId)
        {
            var result = await _planRecordApi.GetAll();
            if (result.result)
            {
                // The data payload is turned back into JSON text and parsed as a list of records.
                foreach (var item in JsonConvert.DeserializeObject<List<PlanRecord>>(result.data.ToString()))
                {
                    // A record that already exists locally is never overwritten by the server
                    // copy.
                    if (GetById(item.Id) == null)
                    {
                        item.SyncState = (int)SyncState.Synced;
                        Add(item);
                    }
                }
            }

            foreach (var info in GetUnsync(userId))
            {
                // Records are sent one request at a time. A record the server rejects keeps
                // SyncState 0 and is retried on the next call, while the loop goes on to the next
                // record.
                if (await _planRecordApi.Sync(info))
                {
                    info.SyncState = (int)SyncState.Synced;
                    Update(info);
                }
            }
        }
    }
}
