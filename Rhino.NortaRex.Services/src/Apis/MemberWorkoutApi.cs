/*
 * Calls the server's MemberWorkout endpoints through ApiBase. The list fetch turns the loosely
 * typed data field into MemberWorkout objects, and the write calls reduce the server's JsonResult
 * to its result flag.
 */
using Rhino.NortaRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
    class MemberWorkoutApi : ApiBase
    {
        public async Task<List<MemberWorkout>> AsyncAll()
        {
            var result = await GetAsync<JsonResult>("MemberWorkout/AsyncAll");
            // Serializes data back to JSON and parses it as a list; result.result is not checked
            // first.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<MemberWorkout>>(Newtonsoft.Json.JsonConvert.SerializeObject(result.data));
        }

        public async Task<bool> BatchAdd(IEnumerable<int> workoutIds)
        {
            // An empty sequence counts as success and sends no request; otherwise workoutIds is
            // enumerated a second time when it is serialized.
            if (!workoutIds.Any())
            {
                return await Task.FromResult(true);
            }

            var result = await PostAsync<JsonResult>("MemberWorkout/BatchAdd", new
            {
                workoutIds = workoutIds
            });
            if (result.result) { return true; }
            return false;
        }

        public async Task<bool> Add(int workoutId, DateTime createTime)
        {
            var result = await PostAsync<JsonResult>("MemberWorkout/Add", new
            {
                workoutId = workoutId,
                createTime = createTime
            });
            if (result.result) { return true; }
            return false;
        }

        public async Task<bool> Cancel(int workoutId)
        {
            var result = await PostAsync<JsonResult>("MemberWorkout/Cancel", new { 
                workoutId= workoutId
            });
            return result.result;
        }

    }

}
