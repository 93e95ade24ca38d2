/*
 * Wraps the Plan endpoints. GetAll returns typed plans, while the other calls hand the caller the
 * server's JsonResult to inspect.
 */
using Rhino.NortaRex.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
    class PlanApi : ApiBase
    {
        public async Task<List<Plan>> GetAll()
        {
            var result = await GetAsync<JsonResult>("Plan/GetAll");
            if (result.result)
            {
                // data is dynamic, so ToString gives the JSON text of the parsed token, which is
                // then read as a list of Plan.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Plan>>(
                    result.data.ToString());
            }
            // A failed result gives an empty list rather than null.
            return new List<Plan>();
        }

        public async Task<JsonResult> GetPlans(int[] ids)
        {
            return await PostAsync<JsonResult>("Plan/GetPlans", ids);
        }

        public async Task<JsonResult<UpdatePlanModel>> Sync(Plan model, List<PlanWeek> weeks, List<PlanWorkout> planWorkouts)
        {
            return await PostAsync<JsonResult<UpdatePlanModel>>("Plan/Sync",
                new { Plan = model, Weeks = weeks, PlanWorkouts = planWorkouts });
        }

        public async Task<JsonResult> Delete(int planId)
        {
            return await PostAsync<JsonResult>("Plan/Del", new { planId });
        }

        /// <summary>
        /// Shape of the data that Sync returns; its property names match the anonymous object Sync
        /// posts.
        /// </summary>
        internal class UpdatePlanModel
        {
            public Plan Plan { get; set; }
            public List<PlanWeek> Weeks { get; set; }
            public List<PlanWorkout> PlanWorkouts { get; set; }
        }

    }
}
