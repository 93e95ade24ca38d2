/*
 * Exercises the local services against the SQLite database and data folders that DataFolder lays
 * out. The tests cover reading and encrypting course files, parsing ride records, filtering and
 * paging the local workout list, replacing plan weeks and workouts, stored settings, and drawing a
 * course as a PNG. Course is a small course text that the server tests also reuse. Each test works
 * on its own ids and name prefixes, which keeps one test's rows out of another's filters and
 * counts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.Services.Helper;
using Xunit;

namespace Rhino.NortaRex.Tests
{
    public class LocalServiceTests
    {
        /// <summary>
        /// COURSE DATA pairs minutes with percent: it ramps 40 to 80 over 0–5 min, steps to 100 at
        /// 5 min, then stays flat to 10 min. Interval rows give start and end seconds, a name, and
        /// an optional cadence and hint.
        /// </summary>
        internal static readonly string Course = string.Join("\r\n",
            "[COURSE HEADER]", "VERSION = 2", "UNITS = ENGLISH", "[END COURSE HEADER]",
            "[COURSE DATA]", "0.00\t40", "5.00\t80", "5.00\t100", "10.00\t100", "[END COURSE DATA]",
            "[INTERVAL DATA]", "0\t300\t热身\t90\t慢慢加速", "300\t600\t主项", "[END INTERVAL DATA]");

        [Fact]
        public void CourseFile_IsEncryptedOnFirstRead_AndGivesTargetsAndIntervals()
        {
            var path = Path.Combine(FileHelper.GetDataDire("DataFile"), "9001.txt");
            File.WriteAllText(path, Course);

            // Constructing the reader rewrites the file encrypted, and a second reader over the
            // encrypted file still finds 600 ticks.
            var reader = new WorkoutFileReader(9001);

            var stored = File.ReadAllBytes(path);
            Assert.DoesNotContain("[COURSE HEADER]", Encoding.UTF8.GetString(stored));
            Assert.Equal(Course, WorkoutEncryptService.Decrypt(stored));
            Assert.Equal(600, new WorkoutFileReader(9001).TotalTicks);
            // 150 s is halfway up the ramp, so 40 + (80 − 40) × 0.5 = 60; at 300 s both points at
            // that time come back, 80 then 100.
            Assert.Equal(60, reader.TargetPowerPercent(150)[0], 3);
            Assert.Equal(new double[] { 80, 100 }, reader.TargetPowerPercent(300));
            // The first interval ends at 300 s, leaving 200 s from 100 s; past the last interval
            // the result is zero.
            Assert.Equal(TimeSpan.FromSeconds(200), reader.TimeToNextInterval(100));
            Assert.Equal(TimeSpan.Zero, reader.TimeToNextInterval(700));
            // CourseData gives the four points in seconds, while GetCourseDataList holds as many
            // entries as the course's 600 ticks.
            Assert.Equal(new[] { 0, 300, 300, 600 }, reader.CourseData().Select(c => c.Seconds));
            Assert.Equal(600, reader.GetCourseDataList().Count);
            // Only the first interval carries the cadence and hint columns.
            Assert.Equal("慢慢加速", reader.IntervalData()[0].Hint);
            Assert.Equal(90, reader.IntervalData()[0].TargetCad);
        }

        [Fact]
        public void RideRecordFile_ReadsSamplesAndIntervalSummaries()
        {
            // The five-field lines are samples and the ten-field line is an interval summary.
            // Decimals are cut rather than rounded (152.7 → 152), and an empty last field reads as
            // 0.
            var reader = new WorkoutRecordFileReader(new[] { "1,150,200,85,120", "2,152.7,200.6,85.9,", "0,300,热身,180,170,160,130,85,50,12" });

            Assert.Equal(new[] { 150d, 152d }, reader.WorkoutRecords.Select(r => r.Power));
            Assert.Equal(200, reader.WorkoutRecords[1].TargetPower);
            Assert.Equal(85, reader.WorkoutRecords[1].Cadence);
            Assert.Equal(0, reader.WorkoutRecords[1].HeartRate);
            var interval = Assert.Single(reader.WorkoutRecordIntervals);
            Assert.Equal("热身", interval.Name);
            Assert.Equal(180, interval.NP);
            Assert.Equal(12, interval.TSS);
        }

        [Fact]
        public void LocalWorkoutList_FiltersSortsPagesAndMarksFavourites()
        {
            var service = new WorkoutService();
            var user = new t_user { Id = 501, FTP = 250 };
            service.Add(new Workout { Id = 8101, Name = "短A", IsActive = 1, TotalTicks = 1200, Tss = 20, IntensityFactor = 0.55f, Type = 1, AverageFtpPercent = 70 });
            service.Add(new Workout { Id = 8102, Name = "短B", IsActive = 1, TotalTicks = 1500, Tss = 25, IntensityFactor = 0.58f, Type = 2 });
            service.Add(new Workout { Id = 8103, Name = "短C", IsActive = 1, TotalTicks = 900, Tss = 15, IntensityFactor = 0.5f, Type = 1 });
            service.Add(new Workout { Id = 8104, Name = "长", IsActive = 1, TotalTicks = 7200, Tss = 150, IntensityFactor = 0.85f, Type = 4 });
            new MemberWorkoutService().Add(new MemberWorkout { MemberId = 501, WorkoutId = 8101, IsFavorite = true });
            // 8199 has no workout row, so the favourite list below still holds only 8101.
            new MemberWorkoutService().Add(new MemberWorkout { MemberId = 501, WorkoutId = 8199, IsFavorite = true });

            // Page 0 takes two of the three 短 workouts of 30 min or less (长 at 7200 s is out),
            // ordered by duration up: 900 s, then 1200 s. The extra TSS, IF and zone filters keep
            // all three, since TotalCount is still 3.
            var page0 = service.GetAllTrainingPlanDataAndGZ(user, 0, 2, "短", "时长", "asc", new[] { "≤30" }, null, new[] { "很低（≤30）" }, new[] { "很低（≤0.6）" }, new[] { "一区恢复", "二区恢复" });
            var page1 = service.GetAllTrainingPlanDataAndGZ(user, 1, 2, "短", "时长", "asc", new[] { "≤30" });

            Assert.Equal(new[] { "短C", "短A" }, page0.Select(d => d.name));
            Assert.Equal(3, page0.TotalCount);
            Assert.Equal("短B", Assert.Single(page1).name);
            Assert.Equal(1, page0.Single(d => d.id == 8101).IsFavorite);
            // 70 % of FTP 250 is 175 W; 175 × 1200 s × 0.005 = 1050, and 1050 / 4.184 ≈ 251.
            Assert.Equal(Math.Round(70 * 250 * 0.01 * 1200 * 0.005 / 4.184), page0.Single(d => d.id == 8101).Kcal);
            // 1200 s shows as hh:mm:ss.
            Assert.Equal("00:20:00", page0.Single(d => d.id == 8101).Duration);
            Assert.Equal(8101, Assert.Single(service.GetAttentionPlan(user)).id);
        }

        [Fact]
        public void LocalWorkoutList_FilterRules()
        {
            var service = new WorkoutService();
            var user = new t_user { Id = 502, FTP = 200 };
            service.Add(new Workout { Id = 8201, Name = "规则甲", IsActive = 1, TotalTicks = 3000, Tss = 130, IntensityFactor = 0.96f, Type = 4 });
            service.Add(new Workout { Id = 8202, Name = "规则乙", IsActive = 1, TotalTicks = 2700, Tss = 60, IntensityFactor = 0.62f, Type = 3 });
            // IsActive 0 keeps 规则丙 out of every result, which is why the counts stop at 2.
            service.Add(new Workout { Id = 8203, Name = "规则丙", IsActive = 0, TotalTicks = 2700, Tss = 60, IntensityFactor = 0.62f, Type = 3 });

            // "不限" cancels its whole group, even beside another label.
            Assert.Equal(2, service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", times: new[] { "不限", "≤30" }).TotalCount);
            // Shared range edges match both neighbours: 2700 s is in 30-45 and in 45-60, TSS 130 in 中 and 高.
            Assert.Equal(2, service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", times: new[] { "45-60" }).TotalCount);
            // TSS 130 sits on the shared edge of 中 and 高, so 规则甲 matches both while 规则乙 at 60
            // matches neither.
            Assert.Equal("规则甲", Assert.Single(service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", tss: new[] { "中（80-130）" })).name);
            Assert.Equal("规则甲", Assert.Single(service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", tss: new[] { "高（130-180）" })).name);
            // A goal pairs a duration band with an intensity window.
            Assert.Equal("规则甲", Assert.Single(service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", targets: new[] { "挑战自我" })).name);
            // IF 0.62 falls in 0.6–0.7, and Type 3 matches 三区节奏, so both pick 规则乙.
            Assert.Equal("规则乙", Assert.Single(service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", ifs: new[] { "低（0.6-0.7）" })).name);
            Assert.Equal("规则乙", Assert.Single(service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", intervals: new[] { "三区节奏" })).name);
            // Any sort rule but "asc" sorts descending (甲 U+7532 comes after 乙 U+4E59).
            Assert.Equal(new[] { "规则乙", "规则甲" }, service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", "名称", "asc").Select(d => d.name));
            // An empty sort rule gives the descending order.
            Assert.Equal(new[] { "规则甲", "规则乙" }, service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", "名称", "").Select(d => d.name));
            // An unknown zone label throws rather than matching nothing.
            Assert.Throws<InvalidOperationException>(() => service.GetAllTrainingPlanDataAndGZ(user, 0, 10, "规则", intervals: new[] { "不是区间" }));

            // The trailing match is dropped whatever its case, and text without one comes back
            // unchanged.
            Assert.Equal("(a) ", CommonHelper.RemoveLast("(a) OR", "or"));
            Assert.Equal("(a) ", CommonHelper.RemoveLast("(a) Or", "or"));
            Assert.Equal("(a)", CommonHelper.RemoveLast("(a)", "or"));
        }

        [Fact]
        public void PlanWeeksAndWorkouts_AreReplacedPerPlan_WithIntensityFromWeekZero()
        {
            var weeks = new PlanWeekService();
            var workouts = new PlanWorkoutService();
            weeks.Async(7, new[] { new PlanWeek { Id = 71, PlanId = 7, SortOrder = 2 }, new PlanWeek { Id = 72, PlanId = 7, SortOrder = 1 } }.ToList());
            // The second call for plan 7 replaces the first, so 71 and 72 are gone; the rest sort
            // by SortOrder, 74 (1) before 73 (3).
            weeks.Async(7, new[] { new PlanWeek { Id = 73, PlanId = 7, SortOrder = 3 }, new PlanWeek { Id = 74, PlanId = 7, SortOrder = 1 } }.ToList());
            // Plan 7 gets four workouts in week 0 and one in week 1; plan 8 gets five, all in week
            // 0.
            workouts.Async(7, Enumerable.Range(0, 5).Select(i => new PlanWorkout { Id = 700 + i, PlanId = 7, Week = i == 4 ? 1 : 0, DayOfWeek = 6 - i }).ToList());
            workouts.Async(8, Enumerable.Range(0, 5).Select(i => new PlanWorkout { Id = 800 + i, PlanId = 8, Week = 0, DayOfWeek = i }).ToList());

            Assert.Equal(new[] { 74, 73 }, weeks.GetList(7).Select(w => w.Id));
            Assert.Equal(2, weeks.Count(7));
            // Workouts sort by week, then day: DayOfWeek 3, 4, 5, 6 give 703 down to 700, and week
            // 1's 704 comes last.
            Assert.Equal(new[] { 703, 702, 701, 700, 704 }, workouts.GetList(7).Select(w => w.Id));
            // Four week-0 workouts rate 中, five rate 高, and plan 9 with none rates 低.
            Assert.Equal("中", workouts.GetIntensity(7));
            Assert.Equal("高", workouts.GetIntensity(8));
            Assert.Equal("低", workouts.GetIntensity(9));

            weeks.Delete(7);
            workouts.Delete(7);
            Assert.Empty(weeks.GetList(7));
            Assert.Empty(workouts.GetList(7));
        }

        [Fact]
        public void Settings_AreSavedAsText_AndAnAbsentKeyGivesDefault()
        {
            var settings = new GlobalSettingService();

            // Keys never written give the type's default: false and null.
            Assert.False(settings.GetValue<bool>("RememberPwd"));
            Assert.Null(settings.GetValue<string>("LoginInfo"));
            // true goes in as its ToString text and GetValue<bool> parses it back; the second
            // LoginInfo update replaces the first.
            settings.Update("RememberPwd", true.ToString());
            settings.Update("LoginInfo", "a");
            settings.Update("LoginInfo", "b");

            Assert.True(settings.GetValue<bool>("RememberPwd"));
            Assert.Equal("b", settings.GetValue<string>("LoginInfo"));
        }

        [Fact]
        public void Draw_WritesThePowerProfileAsPng()
        {
            File.WriteAllText(Path.Combine(FileHelper.GetDataDire("DataFile"), "9002.txt"), Course);

            // Draw reads the course file for the id and writes a PNG beside it; the check looks
            // only at the four-byte PNG signature.
            new WorkoutService().Draw(9002);

            var png = File.ReadAllBytes(Path.Combine(FileHelper.GetDataDire("DataFile"), "9002.png"));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        }
    }
}
