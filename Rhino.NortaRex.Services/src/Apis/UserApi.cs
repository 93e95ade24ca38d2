/*
 * Wraps the user-account calls to a remote service: login, settings update, bind QR code, phone
 * captchas, password reset and registration. Each method builds an anonymous parameter object and
 * hands it, with a route, to the Post or PostAsync helpers inherited from ApiBase, returning the
 * JsonResult they produce. Login alone reshapes the reply, copying fields from the untyped
 * response data into a t_user and wrapping it in a typed JsonResult.
 */
using Rhino.NortaRex.Model;
using System;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
    internal class UserApi : ApiBase
    {
        public UserApi()
        {

        }

        /// <summary>
        /// 登陆(无需token)
        /// </summary>
        public async Task<JsonResult<t_user>> Login(string phone, string pwd)
        {
            var param = new
            {
                phone = phone,
                pwd = pwd
            };

            // The reply is read as an untyped JsonResult, so the fields below are looked up by
            // name on data.
            var res = await PostAsync<JsonResult>("NoAuth/Login", param, false);

            if (res.result)
            {
                var user = new t_user();
                user.Id = res.data.Id;
                user.Nickname = res.data.NickName;
                // Phone is cast to string before trimming, so a null Phone in the reply throws
                // here.
                user.Phone = ((string)res.data.Phone).Trim();
                user.Country = res.data.Country;
                user.Province = res.data.Province;
                user.City = res.data.City;
                user.Area = res.data.Area;
                user.Pass = res.data.Pass;
                user.Sex = res.data.Sex;
                user.Unit = res.data.Unit;
                user.Weight = res.data.Weight;
                user.FTP = res.data.FTP;
                user.WheelDiameter = res.data.WheelDiameter;
                // Email and OtherPlatforms are not copied from the reply, and Pass may come back
                // null, so these lines turn a null in any of them into an empty string.
                user.Email = user.Email ?? "";
                user.Pass = user.Pass ?? "";
                user.OtherPlatforms = user.OtherPlatforms ?? "";
                user.WxHeadImg = res.data.WxHeadImg ?? "";
                user.LastLoginTime = res.data.LastLoginTime;

                return new JsonResult<t_user>() { result = true, data = user };
            }
            else
            {
                // On failure the server's errMsg is passed through and data stays null.
                return new JsonResult<t_user>() { result = false, data = null, errMsg = res.errMsg };
            }
        }

        /// <summary>
        /// 更新用户
        /// </summary>
        public async Task<JsonResult> Update(t_user currUser)
        {
            // Only these settings fields are sent, so changes to other t_user fields, such as
            // Phone or Pass, are not sent by this call.
            var param = new
            {
                id = currUser.Id,
                sex = currUser.Sex,
                unit = currUser.Unit,
                weight = currUser.Weight,
                ftp = currUser.FTP,
                WheelDiameter = currUser.WheelDiameter,
                nickName = currUser.Nickname,
                province = currUser.Province,
                city = currUser.City,
                area = currUser.Area,
                AutoPause = currUser.AutoPause,
                MaxHeartRate = currUser.MaxHeartRate,
            };

            return await PostAsync<JsonResult>("User/UpdateUserSetting", param, false);
        }

        /// <summary>
        /// 获得绑定二维码
        /// </summary>
        public async Task<JsonResult> GetBindQrCode()
        {
            // The route takes no parameters, so an empty anonymous object is posted.
            var res = await PostAsync<JsonResult>("User/GetBindQrCode", new { }, false);

            try
            {
                return res;
            }
            catch (Exception ex)
            {
                return new JsonResult() { result = false, errMsg = ex.Message };
            }
        }

        /// <summary>
        /// 获取手机验证码
        /// </summary>
        public async Task<JsonResult> GetCaptcha(string phone)
        {
            var param = new { phone = phone };

            return await PostAsync<JsonResult>("NoAuth/GetCaptcha", param, false);
        }

        /// <summary>
        /// 获取修改密码验证码
        /// </summary>
        public async Task<JsonResult> SendUpdatePwdCaptcha(string phone)
        {
            var param = new { phone = phone };

            return await PostAsync<JsonResult>("NoAuth/SendUpdatePwdCaptcha", param, false);
        }

        /// <summary>
        /// 重设密码
        /// </summary>
        public JsonResult ResetPwd(string phone, string captcha, string newPwd)
        {
            var param = new { phone = phone, captcha = captcha, newPwd = newPwd };

            // Unlike the other methods, this uses the synchronous Post, so the caller's thread
            // waits for the reply.
            var result = Post<JsonResult>("NoAuth/ResetPassword", param);

            return result;
        }

        /// <summary>
        /// 注册(无需token)
        /// </summary>
        public async Task<JsonResult> Register(object param)
        {
            // The caller builds the parameter object, and it is posted exactly as given.
            return await PostAsync<JsonResult>("NoAuth/Register", param, false);
        }
    }
}
