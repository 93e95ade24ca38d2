/*
 * Base for the SQLite-backed services: each call opens a new connection to ConfigHelper.dbPath
 * with statement tracing on, and callers dispose it with using.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Helper;
using SQLite;
using System.IO;

namespace Rhino.NortaRex.Services
{
    public abstract class ServiceBase<T> where T : BaseEntity
    {
        public static SQLiteConnection GetSQLiteConnection(bool open = true)
        {
            var isExists = File.Exists(ConfigHelper.dbPath);
            return new SQLiteConnection(ConfigHelper.dbPath)
            {
                Trace = true
            };
        }


        public virtual void Add(T info)
        {
            using (var conn = GetSQLiteConnection())
            {
                conn.Insert(info);
            }
        }

        /// <summary>
        /// sqlite-net's Update matches the row by the primary key of info.
        /// </summary>
        public virtual void Update(T info)
        {
            using (var conn = GetSQLiteConnection())
            {
                conn.Update(info);
            }
        }
    }
}
