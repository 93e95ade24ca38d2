/*
 * Stores week records of plan runs in SQLite and syncs them with the server through
 * PlanWeekRecordApi in two passes: it downloads rows the device lacks, then uploads the member's
 * rows still marked unsynced. SyncState 0 means the server has not yet accepted a row and 1 means
 * it is in step. Rows fetched from the server start at 1, so the upload pass skips them.
 */
using Newtonsoft.Json;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Apis;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services
{
    public class PlanWeekRecordService : ServiceBase<PlanWeekRecord>
    {
        private readonly PlanWeekRecordApi _planWeekRecordApi;

        public PlanWeekRecordService()
        {
            _planWeekRecordApi = new PlanWeekRecordApi();
        }

        public PlanRecord GetById(string id)
        {
            using (var conn = GetSQLiteConnection())
            {
                var record = conn.Query<PlanRecord>("select * from PlanWeekRecord where id = ?", id);
                return record.SingleOrDefault();
            }
        }

        public override void Add(PlanWeekRecord info)
        {
            using (var conn = GetSQLiteConnection())
            {
                conn.Insert(info);
            }
        }
        public PlanWeekRecord Get(int planWeekId, string planRecordId)
        {
            using (var conn = GetSQLiteConnection())
            {
                var records = conn.Query<PlanWeekRecord>("select * from PlanWeekRecord where PlanWeekId = ? and PlanRecordId = ?", planWeekId, planRecordId);
                // FirstOrDefault, so a duplicated pair of week id and record id returns one row
                // instead of throwing.
                return records.FirstOrDefault();
            }
        }

        private List<PlanWeekRecord> GetUnsync(int userId)
        {
            using (var conn = GetSQLiteConnection())
            {
                // Ownership comes from the joined PlanRecord's MemberId, so week records whose
                // plan record is not stored locally are not picked up.
                return conn.Query<PlanWeekRecord>(@"select w.* from PlanWeekRecord w inner join PlanRecord r on w.PlanRecordId = r.Id
where r.MemberId = ? and w.SyncState = 0", userId);
            }
        }

        public async Task Async(int userId)
        {
            var apiWeekRecords = await _planWeekRecordApi.GetAll();
            foreach (var item in apiWeekRecords)
            {
                if(GetById(item.Id) == null)
                {
                    item.SyncState = 1;
                    Add(item);
                }
            }
            var unsyncList = GetUnsync(userId);
            foreach (var info in unsyncList)
            {
                var result = await _planWeekRecordApi.Sync(info);
                // A failed upload leaves SyncState at 0, so the next Async call retries it.
                if (result)
                {
                    info.SyncState = 1;
                    Update(info);
                }
            }
        }
    }
}
