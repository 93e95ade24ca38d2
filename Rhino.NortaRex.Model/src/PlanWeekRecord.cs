using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    /// <summary>
    /// Progress on one plan week within a plan record, with a GUID string key.
    /// </summary>
    public class PlanWeekRecord : BaseEntity
    {
        private string _id;
        [PrimaryKey]
        public string Id
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_id))
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public int PlanWeekId { get; set; }

        public string PlanRecordId { get; set; }

        public int SyncState { get; set; }
    }
}
