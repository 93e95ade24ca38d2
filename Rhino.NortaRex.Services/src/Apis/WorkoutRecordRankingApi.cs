/*
 * Calls the server's WorkoutRecordRanking endpoints through ApiBase's GET and POST helpers: Sync
 * posts one ranking, and GetList fetches all rankings. Each reads the JsonResult's result flag.
 */
using Newtonsoft.Json;
using Rhino.NortaRex.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
    internal class WorkoutRecordRankingApi:ApiBase
    {
        public async Task<bool> Sync(WorkoutRecordRanking info)
        {
            var result = await PostAsync<JsonResult>("WorkoutRecordRanking/Sync", info, false);
            return result.result;
        }
        public async Task<List<WorkoutRecordRanking>> GetList()
        {
            var result = await GetAsync<JsonResult>("WorkoutRecordRanking/GetList");
            if (result.result)
            {
                // The data payload is turned to text with ToString and parsed as a ranking list.
                return JsonConvert.DeserializeObject<List<WorkoutRecordRanking>>(result.data.ToString());
            }
            // A failed request returns an empty list rather than null.
            return new List<WorkoutRecordRanking>();
        }
    }
}
