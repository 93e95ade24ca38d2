/*
 * Wraps the server's workout record endpoints on top of ApiBase: reading records back, uploading
 * new ones with their files, fetching a record's data file to local storage, counting and deleting
 * by id. Local record files live in the WorkoutRecords data directory, which both Add and
 * SyncRecordDataFile resolve through FileHelper.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Helper;
using System.Net.Http;
using System.Net.Http.Headers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Rhino.NortaRex.Services.Apis
{
    class WorkoutRecordApi : ApiBase
    {
        public WorkoutRecordApi()
        {

        }

        public  async Task<bool> Add(WorkoutRecord info)
        {
            FileInfo imageFile = new FileInfo(FileHelper.GetDataDire("WorkoutRecords") + "/" + info.ImageLocal);
            FileInfo dataFile = new FileInfo(FileHelper.GetDataDire("WorkoutRecords") + "/" + info.DataLocal);
            List<string> files = new List<string>();
            // The image path goes first and the data path second, both built from the record's
            // local file names.
            files.Add(FileHelper.GetDataDire("WorkoutRecords") + "/" + info.ImageLocal);
            files.Add(FileHelper.GetDataDire("WorkoutRecords") + "/" + info.DataLocal);
            string result = await Upload("WorkoutRecord/Add", info, files);
            // Upload returns raw text, so it is parsed here and only its "result" boolean is kept.
            JObject xx = JObject.Parse(result);
            return xx.Value<bool>("result");
        }

        public async Task<List<WorkoutRecord>> GetList()
        {
            JsonResult jsonResult = await GetAsync<JsonResult>("WorkoutRecord/AsyncAll");
            if (jsonResult.result)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<WorkoutRecord>>(jsonResult.data.ToString());
            }
            return new List<WorkoutRecord>();
        }

        public async Task<bool> SyncRecordDataFile(string fileName) 
        {
            string savePath= Path.Combine(FileHelper.GetDataDire("WorkoutRecords"),fileName);
            // An existing local copy counts as success and skips the download, so a file already
            // on disk is not fetched again.
            if (File.Exists(savePath))
            {
                return true;
            }

            return await GetAsFileSync("WorkoutRecord/GetRecordDataFile?fileName="+ fileName, savePath);
        }

        public async Task<List<object>> GetCount()
        {
            JsonResult jsonResult = await GetAsync<JsonResult>("WorkoutRecord/Count");
            if (jsonResult.result)
            {
               return Newtonsoft.Json.JsonConvert.DeserializeObject<List<object>>(jsonResult.data.ToString());
            }
            // Unlike the other reads, a false result yields null rather than an empty list, so
            // callers must check for it.
            return null;
        }

        public async Task<bool> Delete(string id)
        {
            JsonResult result = await PostAsync<JsonResult>("WorkoutRecord/Delete", new { id = id });
            return result.result;
        }
    }
}
