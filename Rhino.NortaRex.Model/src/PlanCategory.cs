/*
 * Describes a plan category with names, descriptions, an optional parent, sort order, colour,
 * duration and six integer zone values; unlike Plan it carries no SQLite attributes.
 */
using System;

namespace Rhino.NortaRex.Model
{
    public class PlanCategory : BaseEntity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string Description { get; set; }

        public string ForRidersWho { get; set; }

        /// <summary>
        /// Nullable, so a category can have no parent, whereas Plan.ParentId is a plain int.
        /// </summary>
        public int? ParentId { get; set; }

        public double SortOrder { get; set; }

        public DateTime Updated { get; set; }

        public int EnduranceZone { get; set; }

        public int SustainedPowerZone { get; set; }

        public int ThresholdZone { get; set; }

        public int V02MaxZone { get; set; }

        public int HighPowerZone { get; set; }

        public int BurstPowerZone { get; set; }

        public string Color { get; set; }

        public int Duration { get; set; }
    }
}
