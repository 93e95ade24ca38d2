/*
 * Key-value setting row; the string Id is the primary key, so each key holds exactly one value.
 */
using SQLite;

namespace Rhino.NortaRex.Model
{
    public class GlobalSetting : BaseEntity
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Value { get; set; }
    }
}
