/*
 * Wraps room-related server calls built on the shared GET and POST helpers, each reading a
 * JsonResult response: listing the caller's rooms, fetching one room's detail by id, and uploading
 * PVP workout data with its info object.
 */
using Newtonsoft.Json;
using Rhino.NortaRex.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
   internal class RoomApi:ApiBase
    {
        /// <summary>
        /// 获取房间列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<Room>> GetMyList() {
            // Only page index 0 is requested; no later pages are fetched.
            var data = await GetAsync<JsonResult>("/Room/GetMyList?pageIndex=0");

            // The data payload is cast to a JArray, turned back into JSON text and then
            // deserialized into Room objects.
            return JsonConvert.DeserializeObject<List<Room>>((data.data as Newtonsoft.Json.Linq.JArray).ToString());
        }

        /// <summary>
        /// 获取房间详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<object> GetDetail(int id) {
            // The anonymous object makes the body a JSON object with a single id property; the raw
            // data payload is returned without deserializing.
            var data = await PostAsync<JsonResult>("/Room/GetDetail", new { id });
            return data.data;
        }

        /// <summary>
        /// PVP上传数据
        /// </summary>
        /// <param name="info"></param>
        /// <param name="data"></param>
        /// <param name="useGZip"></param>
        /// <returns></returns>
        public async Task<JsonResult> PostPvpDataAsync(object info, List<PvpData> data,bool useGZip=false)
        {
            // The info object and the PVP samples travel in one body under the data and dataList
            // property names, and useGZip is passed on to PostAsync.
            var postData = new
            {
                data = info,
                dataList = data
            };
            
            return await PostAsync<JsonResult>("/workoutRecord/PvpAdd", postData, useGZip);
        }


    }
}
