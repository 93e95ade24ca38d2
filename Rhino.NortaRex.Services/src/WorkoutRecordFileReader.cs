/*
 * Reads the lines of a workout record file, splitting each on commas and sorting it by field count
 * alone. A line with five fields becomes a sample of time, power, target power, cadence and heart
 * rate, and a line with ten becomes an interval summary. Every other line is skipped. Both lists
 * are created empty in the constructor, filled in line order and exposed as settable properties.
 */
using System.Collections.Generic;
using Rhino.NortaRex.Model;

namespace Rhino.NortaRex.Services
{
    /// <summary>
    /// 无主进度文件的读取
    /// </summary>
    public class WorkoutRecordFileReader
    {
        public List<WorkoutRecordItem> WorkoutRecords { get; set; }
        public List<WorkoutRecordIntervalItem> WorkoutRecordIntervals { get; set; }

        public WorkoutRecordFileReader(string[] lines)
        {
            WorkoutRecords = new List<WorkoutRecordItem>();
            WorkoutRecordIntervals = new List<WorkoutRecordIntervalItem>();

            foreach (var line in lines)
            {
                // 刷新折线实际功率曲线：时间，能量，目标能量，转速，心率
                if (line.Split(',').Length == 5)
                {
                    WorkoutRecords.Add(new WorkoutRecordItem
                    {
                        Ticks = CommonHelper.ConvertToInt(line.Split(',')[0]),//刷新数据的时间点：秒钟
                        Power = CommonHelper.ConvertToInt(line.Split(',')[1]),//基于时间点平滑过的能量数值
                        TargetPower = string.IsNullOrWhiteSpace(line.Split(',')[2]) ? 0 : System.Math.Floor(double.Parse(line.Split(',')[2], System.Globalization.CultureInfo.InvariantCulture)),
                        Cadence = string.IsNullOrWhiteSpace(line.Split(',')[3]) ? 0 : System.Math.Floor(double.Parse(line.Split(',')[3], System.Globalization.CultureInfo.InvariantCulture)),
                        HeartRate = CommonHelper.ConvertToInt(line.Split(',')[4])
                    });
                }
                // 课表数据完成测试写进文件：开始时间，结束时间，名称，NP，平均能量，目标能量，平均心率，平均转速，总耗热量，TSS
                if (line.Split(',').Length == 10)
                {
                    WorkoutRecordIntervals.Add(new WorkoutRecordIntervalItem
                    {
                        Start = CommonHelper.ConvertToInt(line.Split(',')[0]),//开始时间，秒数
                        End = CommonHelper.ConvertToInt(line.Split(',')[1]),//结束时间，秒数
                        Name = line.Split(',')[2],//区间名称
                        NP = CommonHelper.ConvertToInt(line.Split(',')[3]),//NP数值
                        Power = CommonHelper.ConvertToInt(line.Split(',')[4]),//平均能量
                        TargetPower = CommonHelper.ConvertToInt(line.Split(',')[5]),//目标能量
                        Heart = CommonHelper.ConvertToInt(line.Split(',')[6]),//平均心率
                        Cadence = CommonHelper.ConvertToInt(line.Split(',')[7]),//平均转速
                        KJ = CommonHelper.ConvertToInt(line.Split(',')[8]),//总耗热量
                        TSS = CommonHelper.ConvertToInt(line.Split(',')[9])//TSS
                    });
                }
            }

        }

        /// <summary>
        /// One sample per five-field line: second, power, target power, cadence and heart rate.
        /// </summary>
        public class WorkoutRecordItem
        {
            public int Ticks { get; set; }
            public double Power { get; set; }
            public double TargetPower { get; set; }
            public double Cadence { get; set; }
            public int HeartRate { get; set; }
        }
        /// <summary>
        /// Public fields rather than properties. The values are filled in the order of the
        /// ten-field line; NP, KJ and TSS are stored as whole numbers.
        /// </summary>
        public class WorkoutRecordIntervalItem
        {
            /// <summary>
            /// 课表数据完成测试写进文件：开始时间，结束时间，名称，NP，平均能量，目标能量，平均心率，平均转速，总耗热量，TSS
            /// </summary>
            public string Name;//名称
            public int Start;//开始时间
            public int End;//结束时间
            public int NP;
            public int Power;
            public int TargetPower;
            public int Heart;
            public int Cadence;
            public int KJ;
            public int TSS;
        }
    }
}
