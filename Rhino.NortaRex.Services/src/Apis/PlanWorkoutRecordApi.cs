/*
 * Wraps two server calls for plan workout records. One posts a single record to the sync endpoint
 * and returns the server's result flag. The other fetches all records and deserializes them from
 * the response's data payload.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Rhino.NortaRex.Model;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace Rhino.NortaRex.Services.Apis
{
    class PlanWorkoutRecordApi : ApiBase
    {
        public PlanWorkoutRecordApi()
        {

        }

        /// <summary>
        /// 计划课程记录
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task<bool> Sync(PlanWorkoutRecord info)
        {
            var data = await PostAsync<JsonResult>("PlanWorkoutRecord/Sync", info);
            return data.result;
        }

        public async Task<List<PlanWorkoutRecord>> Async() {
            var data = await GetAsync<JsonResult>("PlanWorkoutRecord/AsyncAll");
            if (data.result)
            {
                return JsonConvert.DeserializeObject<List<PlanWorkoutRecord>>(data.data.ToString());
            }
            else {
                // A false result flag yields an empty list rather than null, so callers can
                // iterate without a null check.
                return new List<PlanWorkoutRecord>();
            }
        }
    }
}
