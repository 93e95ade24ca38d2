/*
 * Wraps the PlanRecord endpoints and passes the server's JsonResult through, except in Sync, which
 * keeps only the result flag.
 */
using Rhino.NortaRex.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
    class PlanRecordApi : ApiBase
    {
        public async Task<JsonResult> Add(Model.PlanRecord info,
            List<PlanWeekRecord> planWeekRecords,
            List<PlanWorkoutRecord> planWorkoutRecords)
        {
            // Sends the record with its week and workout records in one body, under the keys
            // record, weeks and workouts.
            return await PostAsync<JsonResult>("PlanRecord/Add", new
            {
                record = info,
                weeks = planWeekRecords,
                workouts = planWorkoutRecords
            });
        }

        public async Task<bool> Sync(Model.PlanRecord planRecord)
        {
            var result = await PostAsync<JsonResult>("PlanRecord/Sync", planRecord);
            return result.result;
        }

        public async Task<JsonResult> GetAll()
        {
            // data is returned as received, not converted into PlanRecord objects.
            return await GetAsync<JsonResult>("PlanRecord/AsyncAll");
        }
    }
}
