/*
 * Stores one sensor device per row for a member, with reported and custom names, network and
 * sensor type codes, pairing state and a last-connected value.
 */
using SQLite;

namespace Rhino.NortaRex.Model
{
    public class Device : BaseEntity
    {
        /// <summary>
        /// AutoIncrement lets the SQLite mapping fill Id in when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int MemberId { get; set; }

        public string ReportedName { get; set; }

        public string CustomName { get; set; }

        public string DeviceId { get; set; }

        public int NetworkType { get; set; }

        public int SensorType { get; set; }

        public bool Paired { get; set; }

        public long LastConnected { get; set; }

        public bool OnlyOutputCadence { get; set; }
    }
}
