/*
 * Persisted workout definition: identity and owner, metrics such as average FTP percent, intensity
 * factor, TSS and total ticks, text and video fields, integer type flags, boolean visibility flags
 * and a raw byte payload.
 */
using System;
using SQLite;

namespace Rhino.NortaRex.Model
{
    public class Workout : BaseEntity
    {
        /// <summary>
        /// There is no AutoIncrement, so Id comes from the caller, not from the database.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public int MemberId { get; set; }

        public float AverageFtpPercent { get; set; }

        public DateTime Created { get; set; }

        public string Description { get; set; }

        public float FtpMultiplier { get; set; }

        public string FileLocal { get; set; }

        public string Goals { get; set; }

        public int HasText { get; set; }

        public int HasVideo { get; set; }

        public float IntensityFactor { get; set; }

        /// <summary>
        /// IsActive and the type markers through IsVO2Max are ints, while IsDeleted, IsPublic,
        /// IsRecommend and IsRoom are bools.
        /// </summary>
        public int IsActive { get; set; }

        public int IsAnaerobic { get; set; }

        public int IsEndurance { get; set; }

        public int IsSprint { get; set; }

        public int IsSweetSpot { get; set; }

        public int IsTempo { get; set; }

        public int IsThreshold { get; set; }

        public int IsVO2Max { get; set; }

        /// <summary>
        /// Nullable, unlike FtpMultiplier, so a workout can have no LTHR multiplier.
        /// </summary>
        public float? LthrMultiplier { get; set; }

        public string Name { get; set; }

        public string ThumbnailLocal { get; set; }

        public int TotalTicks { get; set; }

        public float Tss { get; set; }

        public int Type { get; set; }

        public DateTime Updated { get; set; }

        public int VideoPublisherId { get; set; }

        public string VideoInstructionLink { get; set; }

        public string VideoPreviewLink { get; set; }

        public string ShortDesc { get; set; }

        public string MemberName { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsPublic { get; set; }

        public int TrainNumber { get; set; }

        public bool IsRecommend { get; set; }

        public bool IsRoom { get; set; }

        /// <summary>
        /// The SQLite mapping stores a byte array as a blob column.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
