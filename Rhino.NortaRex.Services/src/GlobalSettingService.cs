/*
 * Stores settings as text rows keyed by string, and converts them to the requested type on read.
 */
using System;
using Rhino.NortaRex.Model;

namespace Rhino.NortaRex.Services
{
    /// <summary>
    /// 全局设置：键值以文本保存
    /// </summary>
    public class GlobalSettingService : ServiceBase<GlobalSetting>
    {
        /// <summary>
        /// An absent key gives default(T).
        /// </summary>
        public T GetValue<T>(string key)
        {
            using (var conn = GetSQLiteConnection())
            {
                var setting = conn.Find<GlobalSetting>(key);
                // Convert.ChangeType parses the stored text: with T as int, "42" gives 42, and
                // text that does not parse throws.
                return setting == null ? default(T) : (T)Convert.ChangeType(setting.Value, typeof(T));
            }
        }

        public void Update(string key, string value)
        {
            using (var conn = GetSQLiteConnection())
            {
                // InsertOrReplace lets a repeated key overwrite the existing row.
                conn.InsertOrReplace(new GlobalSetting { Id = key, Value = value });
            }
        }
    }
}
