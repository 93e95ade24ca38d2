/*
 * Persisted plan row with category, parent, owner, visibility and a numeric State; StateStr turns
 * State into a display label and is not stored.
 */
using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    public class Plan : BaseEntity
    {
        /// <summary>
        /// There is no AutoIncrement, so the caller must supply Id before inserting.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string Description { get; set; }

        public DateTime Updated { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        public int CategoryId { get; set; }

        public string ShortName { get; set; }

        public double SortOrder { get; set; }

        public int ParentId { get; set; }

        public int MemberId { get; set; }

        public bool IsPublic { get; set; }

        public int State { get; set; }

        /// <summary>
        /// Ignore keeps this computed label out of the table; only State 1, 2 and 3 have labels,
        /// and any other value, including the default 0, yields an empty string.
        /// </summary>
        [Ignore]
        public string StateStr
        {
            get
            {
                switch (State)
                {
                    case 1:
                        return "提交审核";
                    case 2:
                        return "已拒绝";
                    case 3:
                        return "通过";
                    default:
                        return "";
                }
            }
        }
    }
}
