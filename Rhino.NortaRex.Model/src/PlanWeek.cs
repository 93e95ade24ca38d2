using SQLite;

namespace Rhino.NortaRex.Model
{
    /// <summary>
    /// One week of a training plan; Id is given by the server.
    /// </summary>
    public class PlanWeek : BaseEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        public int PlanId { get; set; }

        public double SortOrder { get; set; }
    }
}
