/*
 * Stores a member's run through one plan as a SQLite row whose string key is made lazily as a
 * GUID.
 */
using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    /// <summary>
    /// A member's run through one training plan, with a GUID string key.
    /// </summary>
    public class PlanRecord : BaseEntity
    {
        private string _id;
        [PrimaryKey]
        public string Id
        {
            get
            {
                // A null, empty or whitespace key becomes a new GUID that is kept, so later reads
                // return the same key.
                if (string.IsNullOrWhiteSpace(_id))
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
            set
            {
                // Assigning null or whitespace makes the next read create a fresh GUID.
                _id = value;
            }
        }

        public int MemberId { get; set; }

        public int PlanId { get; set; }

        public int SyncState { get; set; }

        public DateTime Updated { get; set; }
    }
}
