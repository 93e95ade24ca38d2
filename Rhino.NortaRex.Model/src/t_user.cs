/*
 * Holds a member's or room rider's stored profile as plain SQLite-mapped properties, keyed by the
 * integer Id the server assigns.
 */
using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    /// <summary>
    /// The signed-in member or a room rider, stored locally; Id is given by the server.
    /// </summary>
    public class t_user : BaseEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// The rider picker matches riders by a case-sensitive substring of this value.
        /// </summary>
        public string Nickname { get; set; }

        public string Phone { get; set; }

        public string Pass { get; set; }

        public int Sex { get; set; }

        public int Unit { get; set; }

        /// <summary>
        /// Rider cards pass this to any trainer that needs the rider's weight.
        /// </summary>
        public double Weight { get; set; }

        public int FTP { get; set; }

        public int WheelDiameter { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// The rider picker's temporary rider is the one with the value "temp".
        /// </summary>
        public string Country { get; set; }

        public string Province { get; set; }

        public string City { get; set; }

        public string Area { get; set; }

        public string OtherPlatforms { get; set; }

        public string WxHeadImg { get; set; }

        public DateTime? LastLoginTime { get; set; }

        public int State { get; set; }

        public bool AutoPause { get; set; }

        public int MaxHeartRate { get; set; }
    }
}
