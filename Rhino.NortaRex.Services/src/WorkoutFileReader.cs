/*
 * Parses a sectioned workout file into a list of power points and a list of named intervals, then
 * answers queries by time. Read walks the lines in order, DetermineSection switches the current
 * section on bracketed marker lines, and only data and interval lines are stored. Building from an
 * id reads "{id}.txt" from the data directory; a file still in plain text is first encrypted in
 * place, then decrypted and split on CRLF. TargetPowerPercent interpolates the percent at a given
 * second, GetCourseDataList samples it once per second, and TimeToNextInterval measures the time
 * to the next change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services.Helper;

namespace Rhino.NortaRex.Services
{
	public class WorkoutFileReader
    {
        /// <summary>
        /// Each data line overwrites this value, so it ends as the seconds of the last data line,
        /// not of the largest one; a last line of "45.5\t80" gives 2730.
        /// </summary>
        public int TotalTicks { get; private set; }

        /// <summary>
        /// Power points kept in file order; two points at the same second mark a step change, which
        /// TargetPowerPercent reports as two values.
        /// </summary>
        private readonly List<CourseData> _courseDataList = new List<CourseData>();
        private readonly List<CourseIntervalData> _actualIntervalDataList = new List<CourseIntervalData>();

		// Regex to identify a new section
        private static readonly Regex HeaderBegin = new Regex(@"\[COURSE HEADER\]");
        private static readonly Regex DataBegin = new Regex(@"\[COURSE DATA\]");
        private static readonly Regex TextBegin = new Regex(@"\[COURSE TEXT\]");
        private static readonly Regex IntervalBegin = new Regex(@"\[INTERVAL DATA\]");
        private static readonly Regex PeakPowerPhaseTargetsBegin = new Regex(@"\[PEAK POWER PHASE TARGETS\]");
        private static readonly Regex ModeBegin = new Regex(@"\[MODE DATA\]");

        // Regex to identify end of a section
        private static readonly Regex SectionEnd = new Regex(@"\[END.+\]");

        // Regex to parse fields in the header
        private static readonly Regex VersionRegex = new Regex(@"VERSION = (.+)");
        private static readonly Regex UnitsRegex = new Regex(@"UNITS = (.+)");
        private static readonly Regex DescriptionRegex = new Regex(@"DESCRIPTION = (.+)");

        public WorkoutFileReader(int id)
        {
	        // When the file is missing, lines stays empty, so both lists stay empty and TotalTicks
	        // stays 0.
	        var filePath = Path.Combine(FileHelper.GetDataDire("DataFile"), $"{id}.txt");

            string[] lines = new string[0];
            if (File.Exists(filePath))
	        {
		        var text = File.ReadAllText(filePath);
                if (text.Contains("[COURSE HEADER]"))
                {
                    // A file that still holds the header marker as plain text is replaced by its
                    // encrypted form, so both this load and later ones go through Decrypt.
                    var memory = new MemoryStream(WorkoutEncryptService.Encrypt(text));
                    using (var file = File.Create(filePath))
                    {
                        memory.CopyTo(file);
                    }
                }

                // Lines are split only on CRLF; text with bare LF endings stays as one long line.
                lines = WorkoutEncryptService.Decrypt(File.ReadAllBytes(filePath)).Split(new string[] { "\r\n" }, StringSplitOptions.None);
		    }

			Read(lines);
        }

        public WorkoutFileReader(string[] lines)
        {
	        Read(lines);
        }


        public List<CourseDataVerbose> GetCourseDataList()
        {
	        var courseDataList = new List<CourseDataVerbose>();
            if (_courseDataList.Count > 0)
            {
                // Gives one entry per second from 0 to TotalTicks - 1; where a step returns two
                // values, the first one is used.
                for (int i = 0; i < TotalTicks; i++)
                {
                    var dataItem = new CourseDataVerbose();
                    dataItem.Seconds = i;
                    dataItem.FtpPercent = (float)TargetPowerPercent(i)[0];
                    courseDataList.Add(dataItem);
                }
            }
            return courseDataList;
        }

        /// <summary>
        /// 强制锻炼课表数据列表
        /// </summary>
        /// <returns></returns>
        public List<CourseData> CourseData()
        {
            return _courseDataList;
        }
        /// <summary>
        /// 课表数据列表
        /// </summary>
        /// <returns></returns>
        public List<CourseIntervalData> IntervalData()
        {
            return _actualIntervalDataList;
        }

        private void Read(IEnumerable<string> lines)
        {
	        // Lines before any marker, and lines in the Mode, PeakPowerPhaseTarget or None
	        // sections, match no case in the switch and are ignored.
	        var currentSection = WorkoutFileSection.None;

            foreach (var line in lines)
            {
                var section = DetermineSection(line);
                if (section != WorkoutFileSection.NoChange)
                {
                    currentSection = section;
                    // Marker lines only change the section and are never parsed as content.
                    continue;
                }

                switch (currentSection)
                {
                    case WorkoutFileSection.Header:
                        ParseHeaderLine(line);
                        break;
                    case WorkoutFileSection.Data:
                        ParseDataLine(line);
                        break;
                    case WorkoutFileSection.Text:
                        ParseTextLine(line);
                        break;
                    case WorkoutFileSection.Interval:
                        ParseIntervalLine(line);
                        break;
                }
            }
	        
        }

        private void ParseHeaderLine(string line)
        {
            // 此处没有解析头部数据
        }

        /// <summary>
        /// 时间（分钟）对应能量百分比
        /// </summary>
        /// <param name="line"></param>
        private void ParseDataLine(string line)
        {
            var splitLine = line.Split('\t');

            // The first field is minutes with decimals, turned into whole seconds: "10.5\t75"
            // gives 630 s at 75%. The second field must be a whole number, so "75.5" throws a
            // FormatException.
            TotalTicks = (int)Math.Round(double.Parse(splitLine[0], CultureInfo.InvariantCulture) * 60);
            _courseDataList.Add(new CourseData
            {
                Seconds = TotalTicks,
                FtpPercent = int.Parse(splitLine[1], CultureInfo.InvariantCulture)
            });
        }

        private void ParseTextLine(string line)
        {
        }

        /// <summary>
        /// 课表区段
        /// </summary>
        /// <param name="line"></param>
        private void ParseIntervalLine(string line)
        {
            // Start, end and name are required, and a line with fewer than three tab-separated
            // fields throws.
            string[] strArray = line.Split('\t');
            _actualIntervalDataList.Add(new CourseIntervalData
            {
                Start = int.Parse(strArray[0], CultureInfo.InvariantCulture),
                End = int.Parse(strArray[1], CultureInfo.InvariantCulture),
                Name = strArray[2]
            });
            // Five fields put the cadence in field 3 and the hint in field 4; six fields put the
            // cadence in field 3 and the hint in field 5, skipping field 4; any other count keeps
            // only start, end and name.
            if (strArray.Length == 5)
            {
                _actualIntervalDataList[_actualIntervalDataList.Count - 1].TargetCad = int.Parse(strArray[3]);
                _actualIntervalDataList[_actualIntervalDataList.Count - 1].Hint = strArray[4];
            }
            else
            {
                if (strArray.Length != 6)
	            {
		            return;
	            }
	            
	            _actualIntervalDataList[_actualIntervalDataList.Count - 1].TargetCad = int.Parse(strArray[3]);
                _actualIntervalDataList[_actualIntervalDataList.Count - 1].Hint = strArray[5];
            }
        }

        private static WorkoutFileSection DetermineSection(string line)
        {
            // The patterns are not anchored, so a marker can sit anywhere in a line, and any
            // "[END...]" marker returns to None.
            if (SectionEnd.IsMatch(line))
            {
                return WorkoutFileSection.None;
            }

            if (HeaderBegin.IsMatch(line))
            {
                return WorkoutFileSection.Header;
            }

            if (DataBegin.IsMatch(line))
            {
                return WorkoutFileSection.Data;
            }

            if (TextBegin.IsMatch(line))
            {
                return WorkoutFileSection.Text;
            }

            if (IntervalBegin.IsMatch(line))
            {
                return WorkoutFileSection.Interval;
            }

            if (PeakPowerPhaseTargetsBegin.IsMatch(line))
            {
                return WorkoutFileSection.PeakPowerPhaseTarget;
            }

            // NoChange tells Read to stay in the current section and parse the line.
            return ModeBegin.IsMatch(line) ? WorkoutFileSection.Mode : WorkoutFileSection.NoChange;
        }

        /// <summary>
        /// 根据时间，取出对应的强度百分比
        /// </summary>
        /// <param name="ticks">单位：秒，课程时间</param>
        /// <returns></returns>
        public double[] TargetPowerPercent(int ticks)
        {
            // Exactly two points at this second mark a step, and both values are returned in file
            // order.
            var currentTarget = _courseDataList.Where(cd => cd.Seconds == ticks);

            if (currentTarget.Count() == 2)
            {
                return currentTarget.Select(cd => (double)cd.FtpPercent).ToArray();
            }

            // prev is the last point at or before ticks and next the first point at or after it,
            // which assumes the list is sorted by Seconds.
            var prev = _courseDataList.FindLast(cd => cd.Seconds <= ticks);
            var next = _courseDataList.Find(cd => cd.Seconds >= ticks);

            if (prev == null)
            {
                // A time before the first point gives {0}.
                return new double[1];
            }

            if (next == null)
            {
                // A time after the last point holds its value.
                return new[] { (double)prev.FtpPercent };
            }

            if (next.Seconds == ticks)
            {
                return new[] { (double)next.FtpPercent };
            }

            if (prev.Seconds == ticks)
            {
                return new[] { (double)prev.FtpPercent };
            }

            // Straight-line interpolation: with points (60 s, 50%) and (120 s, 80%), ticks 90
            // gives slope 0.5 and yInt 20, so the result is 65.
            var slope = (double)(next.FtpPercent - prev.FtpPercent) / (next.Seconds - prev.Seconds);

            var yInt = prev.FtpPercent - slope * prev.Seconds;

            return new[] { slope * ticks + yInt };
        }
        
        /// <summary>
        /// 返回下一个区间剩余时间
        /// </summary>
        /// <param name="ticks">单位：秒，课程时间</param>
        /// <returns></returns>
        public TimeSpan TimeToNextInterval(int ticks)
        {
            //判断当前是否有2个区间包含目标秒数
            //是 => 显示当前区间和下一个区间剩余时间
            if (_actualIntervalDataList.Count(id => id.Start <= ticks && !(id.End < ticks)) > 1)
            {
	            // When intervals overlap, the time left in the second containing interval, in list
	            // order, is returned; [0,300] and [240,600] at 250 give 350 s.
	            return TimeSpan.FromSeconds(_actualIntervalDataList.Where(id => id.Start <= ticks && !(id.End < ticks)).ToList()[1].End - ticks);
            }
            // Otherwise the result is the nearer of the next power point and the next interval
            // start: with a point at 600, a start at 420 and ticks 300, it is 120 s.
            if (_courseDataList.Any(cd => cd.Seconds > ticks) && _actualIntervalDataList.Any(i => i.Start > ticks))
            {
                return TimeSpan.FromSeconds(Math.Min((_courseDataList.Where(i => i.Seconds > ticks).Min(i => i.Seconds) - ticks), (_actualIntervalDataList.Where(i => i.Start > ticks).Min(i => i.Start) - ticks)));
            }
            if (_courseDataList.Any(cd => cd.Seconds > ticks))
            {
                return TimeSpan.FromSeconds(_courseDataList.Where(i => i.Seconds > ticks).Min(i => i.Seconds) - ticks);
            }
            if (_actualIntervalDataList.Any(i => i.Start > ticks))
            {
                return TimeSpan.FromSeconds(_actualIntervalDataList.Where(i => i.Start > ticks).Min(i => i.Start) - ticks);
            }
            // With nothing ahead, the result is the time to the end of the first containing
            // interval; when none contains ticks, DefaultIfEmpty(ticks) makes it zero.
            return TimeSpan.FromSeconds(_actualIntervalDataList.Where(id => id.Start <= ticks && !(id.End < ticks)).Select(i => i.End).DefaultIfEmpty(ticks).Min() - ticks);
        }
    }
}
