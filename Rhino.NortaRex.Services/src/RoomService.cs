/*
 * Wraps RoomApi for rooms and PvP data, passing most calls straight through. GetRoomUsers turns
 * the users array of a room's detail reply into t_user objects, filling only the fields the reply
 * carries and blanking the rest.
 */
using System;
using System.Collections.Generic;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Apis;
using Rhino.NortaRex.Services.Helper;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Rhino.NortaRex.Services
{
    public class RoomService : ServiceBase<Room>
    {
        private readonly RoomApi roomApi;

        public RoomService()
        {
            roomApi = new RoomApi();
        }

        public async Task<List<Room>> GetMyList()
        {
            return await roomApi.GetMyList();
        }

        /// <summary>
        /// useGZip is forwarded unchanged to RoomApi.
        /// </summary>
        public async Task<JsonResult> PostPvpDataAsync(object info, List<PvpData> data, bool useGZip = false)
        {
            return await roomApi.PostPvpDataAsync(info, data, useGZip);
        }

        public async Task<List<t_user>> GetRoomUsers(int id)
        {
            // The detail reply is read as a JObject; a missing users key makes data null, and the
            // loop then throws on Count.
            var data = (await roomApi.GetDetail(id) as JObject)["users"] as JArray;
            var list = new List<t_user>();
            for (var i = 0; i < data.Count; i++)
            {
                var item = data[i] as JObject;
                // Pass, Phone, Email, Country and City are empty and Unit is 0; Sex maps 女 to 2
                // and any other value to 1.
                var user = new t_user()
                {
                    Id = Convert.ToInt32(item["MemberId"]),
                    Nickname = item["MemberNickName"].ToString(),
                    Pass = "",
                    Sex = item["Sex"].ToString() == "女" ? 2 : 1,
                    Unit = 0,
                    Weight = Convert.ToDouble(item["Weight"]),
                    FTP = Convert.ToInt32(item["FTP"]),
                    WheelDiameter = Convert.ToInt32(item["WheelDiameter"]),
                    Phone = "",
                    Email = "",
                    Country = "",
                    City = "",
                    Area = item["Area"].ToString(),
                    WxHeadImg = item["MemberHeadImg"].ToString(),
                    State = Convert.ToInt32(item["State"])
                };

                list.Add(user);
            }

            return list;
        }
    }
}
