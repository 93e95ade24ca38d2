/*
 * Fetches and syncs PlanWeekRecord objects through ApiBase, returning an empty list when the fetch
 * reports failure.
 */
using Rhino.NortaRex.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
    class PlanWeekRecordApi : ApiBase
    {
        public async Task<List<PlanWeekRecord>> GetAll()
        {
            var result = await GetAsync<JsonResult>("PlanWeekRecord/AsyncAll");
            if (result.result)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<PlanWeekRecord>>(
                    result.data.ToString());
            }
            return new List<PlanWeekRecord>();
        }

        public async Task<bool> Sync(PlanWeekRecord planRecord)
        {
            // Posts the record itself as the JSON body and returns only the server's result flag.
            var result = await PostAsync<JsonResult>("PlanWeekRecord/Sync", planRecord);
            return result.result;
        }
    }
}
