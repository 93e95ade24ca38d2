/*
 * Runs the services against a training server provided by TrainingServerFixture through the
 * "server" collection. That server is seeded with users, workouts, plans and rooms. The tests
 * cover sign-in, registration and password reset with captcha codes taken from the fixture's
 * lines, and two-way sync of workouts, ride records, favourites and plans, along with rooms. Most
 * tests sign in first, write through a service, and then read back the local SQLite row or the
 * server's answer. Where a write is not awaited, Eventually polls until the server shows it.
 * Several tests delete local rows through GetSQLiteConnection and call Async to show the server
 * copy comes back down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.Services.Helper;
using Xunit;

namespace Rhino.NortaRex.Tests
{
    [Collection("server")]
    public class ServerServiceTests
    {
        /// <summary>
        /// Used here only to pull captcha codes out of the lines the fixture collects.
        /// </summary>
        private readonly TrainingServerFixture _server;

        public ServerServiceTests(TrainingServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task SignIn_StoresTheUserLocally_AndAWrongPasswordGivesItsMessage()
        {
            var users = new UserService();

            // Login returns the server's message on failure and an empty string on success;
            // success stores the user so GetByPhone finds it.
            Assert.Equal("手机号或密码错误", await users.Login("13800000001", "654321"));
            Assert.Equal("", await users.Login("13800000001", "123456"));

            var local = users.GetByPhone("13800000001");
            Assert.Equal("王教练", local.Nickname);
            Assert.Equal(260, local.FTP);
            Assert.Equal(72, local.Weight);
            // Email reads as an empty string, not null.
            Assert.Equal("", local.Email);
        }

        [Fact]
        public async Task Register_AndPasswordReset_CheckTheCaptcha()
        {
            var users = new UserService();
            const string phone = "13900000009";

            await users.GetCaptcha(phone);
            // TakeLine matches the pattern against the fixture's lines and returns the captured
            // digits, the code sent for this phone.
            var code = _server.TakeLine("captcha " + phone + @" (\d+)");
            Assert.Equal("验证码错误", (await users.Register(new { phone, pwd = "abc123", captcha = "wrong", nickName = "新人" })).errMsg);
            Assert.True((await users.Register(new { phone, pwd = "abc123", captcha = code, nickName = "新人" })).result);
            // 13900000000 is refused a reset captcha, so result is false.
            Assert.False((await users.SendUpdatePwdCaptcha("13900000000")).result);
            await users.SendUpdatePwdCaptcha(phone);
            // ResetPwd is not awaited, unlike the other calls, and takes its code from a fresh
            // captcha line.
            Assert.True(users.ResetPwd(phone, _server.TakeLine("captcha " + phone + @" (\d+)"), "newpass").result);

            Assert.Equal("", await users.Login(phone, "newpass"));
            Assert.Equal("新人", users.GetByPhone(phone).Nickname);
        }

        [Fact]
        public async Task Settings_AreSentToTheServer_AndTheBindCodeNamesTheMember()
        {
            var users = new UserService();
            await TrainingServerFixture.SignIn("13800000004");
            var user = users.GetByPhone("13800000004");
            user.Nickname = "赵队长";

            // The new nickname is saved locally at once; the server copy is checked by logging in
            // again until the downloaded user shows it.
            Assert.True((await users.UpdateAndSync(user)).result);

            Assert.Equal("赵队长", users.GetById(user.Id).Nickname);
            await TrainingServerFixture.Eventually(async () => await users.Login("13800000004", "123456") == "" && users.GetById(user.Id).Nickname == "赵队长");
            // The bind code's data is a string whose prefix includes 4, the value expected for
            // this seeded account.
            Assert.StartsWith("nortarex-bind:4:", (string)(await users.GetBindQrCode()).data);
        }

        [Fact]
        public async Task ServerWorkoutList_Filters_AndTheDetailReadsAsACourse()
        {
            await TrainingServerFixture.SignIn();
            var workouts = new WorkoutService();

            var seeded = new[] { "自由骑", "阈值冲击", "甜区巡航" };
            // Intersect keeps the server list's order, so the checks below confirm that only 甜区巡航
            // is 30 minutes or less. They also confirm that descending duration puts 自由骑, 阈值冲击,
            // 甜区巡航 in that order.
            var list = await workouts.GetList(0, 20, "", "时长", "asc", times: new[] { "≤30" });
            var all = await workouts.GetList(0, 100, "", "时长", "desc");

            Assert.All(list, w => Assert.True(w.TotalTicks <= 1800));
            Assert.Equal(new[] { "甜区巡航" }, list.Select(w => w.name).Intersect(seeded));
            Assert.Equal(seeded, all.Select(w => w.name).Intersect(seeded));
            var detail = await workouts.GetDetail(list.Single(w => w.name == "甜区巡航").id);
            // Detail data is UTF-8 course text, and splitting it on CRLF feeds the line-array
            // constructor.
            var course = new WorkoutFileReader(Encoding.UTF8.GetString(detail.Data).Split(new[] { "\r\n" }, StringSplitOptions.None));
            Assert.Equal(1800, course.TotalTicks);
            Assert.Equal(new[] { "热身", "甜区一", "甜区二", "放松" }, course.IntervalData().Select(i => i.Name));
        }

        [Fact]
        public async Task AddedWorkout_SyncsItsCourse_AndTheSyncCheckFollowsTheServer()
        {
            await TrainingServerFixture.SignIn();
            var workouts = new WorkoutService();

            // AddAndSync returns the server-side row, and its Id names both the local row and the
            // course file.
            var added = await workouts.AddAndSync(new Workout { Name = "我的课程", TotalTicks = 600 });
            var id = added.data.Id;
            Assert.Equal("我的课程", workouts.GetById(id).Name);
            File.WriteAllText(Path.Combine(FileHelper.GetDataDire("DataFile"), id + ".txt"), LocalServiceTests.Course);
            // Reading the course through WorkoutFileReader encrypts the file in place before Sync
            // sends it.
            new WorkoutFileReader(id);
            var local = workouts.GetById(id);
            local.Name = "我的课程二";
            // Sync is not awaited, so Eventually polls GetDetail until the new name shows; the
            // detail data then equals the plain course text.
            workouts.Sync(local);
            await TrainingServerFixture.Eventually(async () => (await workouts.GetDetail(id)).Name == "我的课程二");
            Assert.Equal(LocalServiceTests.Course, Encoding.UTF8.GetString((await workouts.GetDetail(id)).Data));

            // This workout exists only locally. GetNeedSync removes it, and its returned ids
            // include the seeded 1 and the new id.
            workouts.Add(new Workout { Id = 99001, Name = "服务器上没有" });
            var need = await workouts.GetNeedSync();
            Assert.Null(workouts.GetById(99001));
            Assert.Contains(1, need);
            Assert.Contains(id, need);
            // Adding the missing workouts and updating the others from the server leaves
            // GetNeedSync empty.
            foreach (var remote in await workouts.GetRemoteWorkouts(need.ToArray()))
            {
                if (workouts.GetById(remote.Id) == null) workouts.Add(remote); else workouts.Update(remote);
            }
            Assert.Empty(await workouts.GetNeedSync());
        }

        [Fact]
        public async Task RideRecord_IsUploadedCountedDownloadedAndDeleted_WithItsRanking()
        {
            await TrainingServerFixture.SignIn();
            var records = new WorkoutRecordService();
            var rankings = new WorkoutRecordRankingService();
            var folder = FileHelper.GetDataDire("WorkoutRecords");
            var id = Guid.NewGuid().ToString();
            // Data and image files are named by the record id in the WorkoutRecords folder, and
            // the row refers to them by file name.
            File.WriteAllText(Path.Combine(folder, id + ".txt"), "1,150,200,85,120\r\n");
            File.WriteAllBytes(Path.Combine(folder, id + ".png"), new byte[] { 1, 2, 3 });
            var record = new WorkoutRecord { Id = id, MemberId = 1, WorkoutId = 2, DataLocal = id + ".txt", ImageLocal = id + ".png", DateTime = DateTime.Now, TotalTicks = 60, NormalizedPower = 180 };
            var ranking = new WorkoutRecordRanking { WorkoutRecordId = id, MemberId = 1, FiveSecondsMaxAP = 300 };

            records.Add(record);
            // Sync uploads the record and Async(1) the member's rankings, after which both rows
            // have SyncState 1.
            await records.Sync(record);
            rankings.Add(ranking);
            await rankings.Async(1);

            Assert.Equal(1, records.GetById(id).SyncState);
            Assert.Equal(1, rankings.GetById(ranking.Id).SyncState);
            Assert.Equal(1, records.Count(1, 2));
            // GetCount answers one JSON object per workout, carrying WorkoutId and Count.
            Assert.Contains((await records.GetCount()).Cast<JObject>(), c => (int)c["WorkoutId"] == 2 && (int)c["Count"] == 1);

            // A second machine: nothing stored locally, everything comes down again.
            WorkoutRecordService.GetSQLiteConnection().Delete(records.GetById(id));
            rankings.Delete(id);
            File.Delete(Path.Combine(folder, id + ".txt"));
            File.Delete(Path.Combine(folder, id + ".png"));
            // Async(1) downloads the member's records and rankings again, restoring the rows and
            // the data file.
            await records.Async(1);
            await rankings.Async(1);
            Assert.Equal(180, records.GetById(id).NormalizedPower);
            Assert.Equal(300, rankings.GetById(ranking.Id).FiveSecondsMaxAP);
            Assert.Equal("1,150,200,85,120\r\n", File.ReadAllText(Path.Combine(folder, id + ".txt")));

            // DeleteAndSync removes the row, the image file and the server's count for workout 2.
            await records.DeleteAndSync(records.GetById(id));
            Assert.Null(records.GetById(id));
            Assert.False(File.Exists(Path.Combine(folder, id + ".png")));
            Assert.DoesNotContain((await records.GetCount()).Cast<JObject>(), c => (int)c["WorkoutId"] == 2);
        }

        [Fact]
        public async Task Favourites_AreAddedCancelledAndSynced()
        {
            await TrainingServerFixture.SignIn();
            var favourites = new MemberWorkoutService();

            // AddAttention leaves the favourite synced; CancelAttention keeps the row but clears
            // IsFavorite.
            await favourites.AddAttention(1, 2);
            Assert.Equal(1, favourites.Get(1, 2).SyncState);
            await favourites.CancelAttention(1, 2);
            Assert.False(favourites.Get(1, 2).IsFavorite);

            // A local-only favourite is uploaded by Async. After its row is deleted, a second
            // Async brings it back, while the cancelled 1–2 pair stays off.
            favourites.Add(new MemberWorkout { MemberId = 1, WorkoutId = 3, IsFavorite = true });
            await favourites.Async(1);
            Assert.Equal(1, favourites.Get(1, 3).SyncState);
            MemberWorkoutService.GetSQLiteConnection().Delete(favourites.Get(1, 3));
            await favourites.Async(1);
            Assert.True(favourites.Get(1, 3).IsFavorite);
            Assert.False(favourites.Get(1, 2).IsFavorite);
        }

        [Fact]
        public async Task Plan_IsAddedWithWeeksAndWorkouts_SyncedAndDeleted()
        {
            await TrainingServerFixture.SignIn();
            var plans = new PlanService();
            var weeks = new PlanWeekService();

            // Add sends the plan with its weeks and workouts and returns the new id in data. Async
            // then pulls plans, which also fills the seeded plan 1 with 2 weeks and 3 workouts.
            var added = await plans.Add(new Plan { Name = "我的计划" },
                new List<PlanWeek> { new PlanWeek { SortOrder = 1 } },
                new List<PlanWorkout> { new PlanWorkout { Week = 0, DayOfWeek = 2, WorkoutId = 1 } });
            int id = added.data;
            await plans.Async();

            Assert.Equal("我的计划", plans.GetById(id).Name);
            Assert.Equal(1, weeks.Count(id));
            Assert.Equal("基础耐力四周", plans.GetById(1).Name);
            Assert.Equal(2, weeks.Count(1));
            Assert.Equal(3, new PlanWorkoutService().GetList(1).Count);
            // A plan with no weeks or workouts is accepted.
            Assert.True((await plans.Add(new Plan { Name = "空计划" }, new List<PlanWeek>(), new List<PlanWorkout>())).result);

            // After DeleteAndSync and another Async, both the plan and its weeks are gone locally.
            Assert.True((await plans.DeleteAndSync(plans.GetById(id))).result);
            await plans.Async();
            Assert.Null(plans.GetById(id));
            Assert.Equal(0, weeks.Count(id));
        }

        [Fact]
        public async Task PlanWeekAndWorkoutRecords_AreUploadedAndDownloaded()
        {
            await TrainingServerFixture.SignIn();
            var planRecords = new PlanRecordService();
            var weekRecords = new PlanWeekRecordService();
            var workoutRecords = new PlanWorkoutRecordService();
            var record = new PlanRecord { MemberId = 1, PlanId = 1 };
            // The week and workout records take record.Id and week.Id before any Add, and the
            // final checks compare against those same ids.
            var week = new PlanWeekRecord { PlanWeekId = 1, PlanRecordId = record.Id };
            var workout = new PlanWorkoutRecord { PlanRecordId = record.Id, PlanWeekRecordId = week.Id, PlanWorkoutId = 1, WorkoutId = 1 };
            planRecords.Add(record);
            weekRecords.Add(week);
            workoutRecords.Add(workout);

            // Uploads run in parent-to-child order: plan record, then week record, then workout
            // record.
            await planRecords.Async(1);
            await weekRecords.Async(1);
            await workoutRecords.Async(1);
            Assert.Equal(1, planRecords.GetById(record.Id).SyncState);
            Assert.Equal(1, weekRecords.Get(1, record.Id).SyncState);
            Assert.Equal(1, workoutRecords.GetById(workout.Id).SyncState);

            // Deleting the three rows directly leaves only the server copies, which the next three
            // Async calls restore with their links intact.
            using (var conn = PlanRecordService.GetSQLiteConnection())
            {
                conn.Delete<PlanRecord>(record.Id);
                conn.Delete<PlanWeekRecord>(week.Id);
                conn.Delete<PlanWorkoutRecord>(workout.Id);
            }
            await planRecords.Async(1);
            await weekRecords.Async(1);
            await workoutRecords.Async(1);
            Assert.Equal(1, planRecords.GetById(record.Id).PlanId);
            Assert.Equal(week.Id, weekRecords.Get(1, record.Id).Id);
            Assert.Equal(week.Id, workoutRecords.GetList(record.Id).Single().PlanWeekRecordId);
        }

        [Fact]
        public async Task Rooms_ListTheirRiders_AndTakeRideDataPlainOrCompressed()
        {
            await TrainingServerFixture.SignIn();
            var rooms = new RoomService();

            // The signed-in member has two seeded rooms; GetRoomUsers lists room 1's riders with
            // their sex and FTP.
            Assert.Equal(new[] { "一号功率房", "二号功率房" }, (await rooms.GetMyList()).Select(r => r.Name));
            var riders = await rooms.GetRoomUsers(1);
            Assert.Equal(new[] { "李骑手", "张骑手" }, riders.Select(r => r.Nickname));
            Assert.Equal(2, riders[0].Sex);
            Assert.Equal(190, riders[0].FTP);

            var data = new List<PvpData>
            {
                new PvpData { WorkoutRecord = new WorkoutRecord { MemberId = 2, WorkoutId = 1 }, WorkoutRecordRanking = new WorkoutRecordRanking { MemberId = 2 }, Data = "1,150,200,85,120\r\n", ImgData = new byte[] { 1 } },
                new PvpData { WorkoutRecord = new WorkoutRecord { MemberId = 3, WorkoutId = 1 }, WorkoutRecordRanking = new WorkoutRecordRanking { MemberId = 3 }, Data = "1,200,200,90,130\r\n", ImgData = new byte[] { 1 } }
            };
            var plain = await rooms.PostPvpDataAsync(new JObject { ["MemberId"] = 1, ["RoomId"] = 1 }, data);
            // Passing true sends the same data compressed, and either way data counts the two
            // entries. Room 9, missing from GetMyList, gives 房间不存在.
            var zipped = await rooms.PostPvpDataAsync(new JObject { ["MemberId"] = 1, ["RoomId"] = 2 }, data, true);
            var notMine = await rooms.PostPvpDataAsync(new JObject { ["MemberId"] = 1, ["RoomId"] = 9 }, data);

            Assert.Equal(2, (int)plain.data);
            Assert.Equal(2, (int)zipped.data);
            Assert.Equal("房间不存在", notMine.errMsg);
        }
    }
}
