/*
 * Wraps the server's workout endpoints as async calls built on the request helpers inherited from
 * ApiBase. Each method builds a relative URL, sends a GET or POST through those helpers, and
 * unwraps the JsonResult envelope, turning its data part into Workout or TrainingPlanData objects
 * with Newtonsoft.Json. GetAll, GetWorkouts and Async check the envelope's result flag and fall
 * back to an empty list when it is false, while Add and Sync hand the whole envelope back to the
 * caller. Sync also reads files stored locally for the workout before posting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Helper;

using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
    class WorkoutApi : ApiBase
    {
        public WorkoutApi()
        {

        }
        public async Task<Workout> GetDetailAsync(int id)
        {
            // The response's data part is read dynamically, so the workout member is looked up by
            // name at run time rather than through a typed model.
            dynamic result = (await GetAsync<JsonResult>("/Workout/GetDetail?id=" + id)).data;

            // The workout object is turned back into JSON text and deserialized again, so
            // Newtonsoft maps its fields onto Workout.
            return JsonConvert.DeserializeObject<Workout>((result.workout as JObject).ToString());
        }

        public async Task<PagedList<TrainingPlanData>> GetList(int pageIndex, int pageSize = 10
                                                                , string searchWord = ""
                                                                , string sort = ""
                                                                , string sortRule = ""
                                                                , string[] times = null
                                                                , string[] targets = null
                                                                , string[] tss = null
                                                                , string[] ifs = null
                                                                , string[] intervals = null
                                                                , bool? isFavorite = null
                                                                , bool? isRecommend = null)
        {
            // The search word is escaped, so '&', '=', '#' or spaces in it reach the server as typed.
            string url = string.Format("Workout/GetList?pageIndex={0}&pageSize={1}&searchWord={2}&sort={3}&sortRule={4}",
                                                       pageIndex, pageSize, System.Uri.EscapeDataString(searchWord ?? ""), sort, sortRule);

            // Each filter value becomes its own repeated key, e.g. times {"30","60"} gives
            // "&times=30&times=60"; a null or empty array adds nothing.
            foreach (string time in times ?? new string[0])
                url += "&times=" + time;
            foreach (string target in targets ?? new string[0])
                url += "&targets=" + target;
            foreach (string ts in tss ?? new string[0])
                url += "&tss=" + ts;
            foreach (string @if in ifs ?? new string[0])
                url += "&ifs=" + @if;
            foreach (string interval in intervals ?? new string[0])
                url += "&intervals=" + interval;

            if (isFavorite != null)
            {
                // A nullable bool formats as "True" or "False", so isFavorite true adds
                // "&isFavorite=True"; null leaves the parameter out entirely.
                url += string.Format("&isFavorite={0}", isFavorite);
            }

            if (isRecommend != null)
            {
                url += string.Format("&isRecommend={0}", isRecommend);
            }

            JsonResult jsonResult = await GetAsync<JsonResult>(url);

            PagedList<TrainingPlanData> list = new PagedList<TrainingPlanData>();
            // The list returned here always has only the page items added; a response whose data
            // is not an array gives an empty list.
            JArray data = jsonResult.data as JArray;
            for (int i = 0; i < (data?.Count ?? 0); i++)
            {
                TrainingPlanData item = JsonConvert.DeserializeObject<TrainingPlanData>(data[i].ToString());
                list.Add(item);
            }
            return list;
        }

        public async Task<List<Workout>> GetAll()
        {
            JsonResult jsonResult = await GetAsync<JsonResult>("Workout/GetAll");
            if (jsonResult.result)
            {
                // On a false result the data part is never read and the caller gets an empty list
                // instead of null.
                return JsonConvert.DeserializeObject<List<Workout>>(jsonResult.data.ToString());
            }

            return new List<Workout>();
        }

        public async Task<List<Workout>> GetWorkouts(int[] ids)
        {
            // The id array itself is the request body, not part of the URL.
            JsonResult jsonResult = await PostAsync<JsonResult>("Workout/GetWorkouts", ids);
            if (jsonResult.result)
            {
                return JsonConvert.DeserializeObject<List<Workout>>(jsonResult.data.ToString());
            }

            return new List<Workout>();
        }

        public async Task<List<Workout>> Async()
        {
            JsonResult jsonResult = await GetAsync<JsonResult>("Workout/AsyncAll");
            if (jsonResult.result)
            {
                return JsonConvert.DeserializeObject<List<Workout>>(jsonResult.data.ToString());
            }

            return new List<Workout>();
        }
        
        public async Task<JsonResult<Workout>> Add(Workout workout)
        {
            JsonResult<Workout> result = await PostAsync<JsonResult<Workout>>("Workout/Add", workout);
            // The envelope is returned as is, so the caller must check its result flag and data
            // itself.
            return result;
        }

        public async Task<JsonResult<Workout>> Sync(Workout workout)
        {
            // Both files are looked up by workout id in the DataFile directory; for Id 42 these
            // are "42.txt" and "42.png".
            var dataFilePath = Path.Combine(FileHelper.GetDataDire("DataFile"), string.Format("{0}.txt", workout.Id));
            var imageFilePath = Path.Combine(FileHelper.GetDataDire("DataFile"), string.Format("{0}.png", workout.Id));
            // A missing file leaves its array null, so the post still goes out with only the files
            // that exist.
            byte[] dataFile = null;
            if (File.Exists(dataFilePath))
            {
                dataFile = File.ReadAllBytes(dataFilePath);
            }
            byte[] imageFile = null;
            if (File.Exists(imageFilePath))
            {
                imageFile = File.ReadAllBytes(imageFilePath);
            }           
            // The workout and both file contents travel together in one anonymous body with the
            // fields workout, dataFile and imageFile.
            JsonResult<Workout> result = await PostAsync<JsonResult<Workout>>("Workout/Sync", new { workout = workout, dataFile = dataFile, imageFile = imageFile });
            return result;
        }
    }
}
