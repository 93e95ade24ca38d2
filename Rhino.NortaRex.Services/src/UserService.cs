/*
 * Keeps local t_user rows in step with a remote user API. Login calls the API and then inserts or
 * refreshes the local row from the user it returns, while the other async methods pass requests
 * straight to UserApi and hand back its result. Local reads open a connection through
 * GetSQLiteConnection from the base class. Add will not insert a user whose phone number already
 * has a row, and UpdateAndSync writes locally before pushing the same object to the API.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Apis;

namespace Rhino.NortaRex.Services
{
	/// <summary>
	/// 【用户管理】服务
	/// </summary>
    public class UserService : ServiceBase<t_user>
    {
		private readonly UserApi _userApi;
		public UserService()
		{
			_userApi = new UserApi();
		}

		/// <summary>
		/// The lock is static, so every UserService instance in the process shares it, and the
		/// phone lookup and the insert in Add run as one step.
		/// </summary>
		private static readonly object _lock = new object();
		public override void Add(t_user info)
        {
			lock (_lock)
			{
				// A user whose phone already exists is dropped without notice, and Add gives the
				// caller no sign of whether the insert happened.
				if (GetByPhone(info.Phone) == null)
				{
					base.Add(info);
				}
			}
        }

        public async Task<JsonResult> UpdateAndSync(t_user info)
        {
            // The local row is updated before the remote call and stays updated whatever the API
            // answers; only the returned JsonResult shows the remote outcome.
            Update(info);
            return await _userApi.Update(info);
        }     
		
		public t_user GetById(int id)
        {
            var sql = $"select * from t_user where Id={id}";
            using (var db = GetSQLiteConnection(true))
            {
                // SingleOrDefault gives null when no row matches and throws when more than one
                // does.
                return db.Query<t_user>(sql).SingleOrDefault();
            }
        }
		public t_user GetByPhone(string phone)
        {
            var sql = "select * from t_user where Phone=?";
            using (var db = GetSQLiteConnection(true))
            {
                return db.Query<t_user>(sql, phone).SingleOrDefault();
            }
        }

		/// <summary>
		/// Returns an empty string on success and the API's error message on failure, so callers
		/// test the text rather than a flag.
		/// </summary>
		public async Task<string> Login(string phone, string pwd)
		{
			var result = await _userApi.Login(phone, pwd);
			if (!result.result)
			{
				return result.errMsg;
			}

			var user = result.data;
			// The local row is matched by the server's Id, not by phone.
			var localUser = GetById(user.Id);
			if (localUser == null)
			{
				// A new Id is still skipped by Add if another local row already holds the same
				// phone.
				Add(user);
			}
			else
			{
				localUser.Nickname = user.Nickname;
				// The phone is trimmed only on this update path; a new user goes to Add exactly as
				// received.
				localUser.Phone = user.Phone.Trim();
				localUser.Province = user.Province;
				localUser.City = user.City;
				localUser.Area = user.Area;
				localUser.Pass = user.Pass;
				localUser.Sex = user.Sex;
				localUser.WxHeadImg = user.WxHeadImg ?? "";
				localUser.LastLoginTime = user.LastLoginTime;
				Update(localUser);
			}

			return "";
		}

        public async Task<JsonResult> Register(object param)
        {
            var result = await _userApi.Register(param);
            return result;
        }
                
        public async Task<JsonResult> GetCaptcha(string phone)
        {
            var result = await _userApi.GetCaptcha(phone);
            return result;
        }

		public async Task<JsonResult> GetBindQrCode()
		{
			var result = await _userApi.GetBindQrCode();
			return result;
		}

		public async Task<JsonResult> SendUpdatePwdCaptcha(string phone)
        {
            var result = await _userApi.SendUpdatePwdCaptcha(phone);
            return result;
        }

        public JsonResult ResetPwd(string phone, string captcha,string newPwd)
        {
            var result = _userApi.ResetPwd(phone, captcha, newPwd);
            return result;
        }

    }
}
