/*
 * Holds data for one workout inside a training plan, mixing workout metrics, schedule position,
 * favorite flags, ride date and descriptive text. Week and DayOfWeek start at -1 until set, and
 * IsAttentionStr turns the favorite flag into a visibility-style string.
 */
using System;
using System.Collections.Generic;

namespace Rhino.NortaRex.Model
{
    public class TrainingPlanData
    {
        public int id { get; set; }

        public string name { get; set; }

        public string Duration { get; set; }

        public int NP { get; set; }

        public float TSS { get; set; }

        public float IF { get; set; }

        public double KJ { get; set; }

        public double FTP { get; set; }

        public int IsFavorite { get; set; }

        public int TotalTicks { get; set; }

        public string FileLocal { get; set; }

        public string ThumbnailLocal { get; set; }

        /// <summary>
        /// 周数
        /// </summary>
        public int Week
        {
            get { return _week; }
            set { _week = value; }
        }

        /// <summary>
        /// 周几 , 0-6 对应 周日-周六
        /// </summary>
        public int DayOfWeek
        {
            get { return _dayOfWeek; }
            set { _dayOfWeek = value; }
        }

        public int IsAttention { get; set; }

        /// <summary>
        /// Derived from IsFavorite, not IsAttention: 0 gives "Collapsed", and any other value, for
        /// example 1, gives "Visible".
        /// </summary>
        public string IsAttentionStr
        {
            get
            {
                if (IsFavorite == 0)
                {
                    return "Collapsed";
                }
                else
                {
                    return "Visible";
                }
            }
        }

        /// <summary>
        /// Course points for this workout; null until a list is assigned.
        /// </summary>
        public List<CourseData> cdlist { get; set; }

        /// <summary>
        /// -1 marks a slot that was never set, so an unset week or day differs from a real Week 0
        /// or DayOfWeek 0.
        /// </summary>
        private int _week = -1;
        private int _dayOfWeek = -1;

        /// <summary>
        /// 骑行完成日期
        /// </summary>
        public DateTime RiddenOn { get; set; }

        public string ImgSource { get; set; }

        /// <summary>
        /// 详细描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 锻炼目标
        /// </summary>
        public string Goals { get; set; }

        /// <summary>
        /// 简短描述
        /// </summary>
        public string ShortDesc { get; set; }

        public int Total { get; set; }

        public int MyTotal { get; set; }

        public string MemberName { get; set; }

        public double Kcal { get; set; }

        public string ThumbnailImg { get; set; }
    }
}
