// Stand-in for the training server, which cannot be had here. Its sign-in and rooms are plain
// stand-ins; the rest is a small working replacement. Every answer is computed from a store seeded
// at start from seed.json and from what was posted: members, rooms, plans, ride records and their
// files live in memory, while the workout catalogue and the favourites live in the server's own copy
// of the starter database, so that the project's own WorkoutService answers Workout/GetList over it.
// Captcha codes are printed on the console in place of a text message.
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.Services.Helper;

var dataDir = Path.Combine(Path.GetTempPath(), "training-server-" + Guid.NewGuid().ToString("N"));
Directory.CreateDirectory(dataDir);
ConfigHelper.dbPath = Path.Combine(dataDir, "container.sqlite");
File.Copy(Path.Combine(AppContext.BaseDirectory, "container.sqlite"), ConfigHelper.dbPath);
var store = new Store(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var workouts = new WorkoutService();
var favourites = new MemberWorkoutService();

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(k => k.AllowSynchronousIO = true);
var app = builder.Build();
var gate = new SemaphoreSlim(1);
app.Use(async (ctx, next) =>
{
    // The client's host ends in "/" and some of its paths begin with "/".
    ctx.Request.Path = new PathString(Regex.Replace(ctx.Request.Path.Value, "/{2,}", "/"));
    var encoding = ctx.Request.Headers.ContentEncoding.ToString();
    if (encoding == "gzip")
        ctx.Request.Body = new GZipStream(ctx.Request.Body, CompressionMode.Decompress);
    else if (encoding == "deflate")
        ctx.Request.Body = new DeflateStream(ctx.Request.Body, CompressionMode.Decompress);
    await gate.WaitAsync();
    try { await next(); } finally { gate.Release(); }
});
app.UseRouting();

void Api(string method, string path, Func<HttpContext, Member, JToken, IResult> handle, bool noAuth = false)
{
    app.MapMethods(path, new[] { method }, async (HttpContext ctx) =>
    {
        JToken body = null;
        if (ctx.Request.HasFormContentType)
            await ctx.Request.ReadFormAsync();
        else if (method == "POST")
        {
            var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            body = string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
        }
        var member = store.SignedIn(ctx);
        return member == null && !noAuth ? Fail("请先登录") : handle(ctx, member, body);
    });
}

static IResult Ok(object data) => Results.Text(JsonConvert.SerializeObject(new { result = true, data, errMsg = "" }), "application/json", Encoding.UTF8);
static IResult Fail(string errMsg) => Results.Text(JsonConvert.SerializeObject(new { result = false, data = (object)null, errMsg }), "application/json", Encoding.UTF8);
static int[] Ids(JToken body) => body.ToObject<int[]>();
static string Query(HttpContext ctx, string key) => ctx.Request.Query[key].ToString();

// Sign-in, registration and account
Api("POST", "/NoAuth/Login", (ctx, _, b) =>
{
    var m = store.Members.FirstOrDefault(x => x.Phone == (string)b["phone"]);
    if (m == null || m.Pass != (string)b["pwd"])
        return Fail("手机号或密码错误");
    m.LastLoginTime = DateTime.Now;
    var sid = Guid.NewGuid().ToString("N");
    store.Sessions[sid] = m.Id;
    ctx.Response.Cookies.Append("sid", sid);
    return Ok(m);
}, noAuth: true);
Api("POST", "/NoAuth/GetCaptcha", (_, _, b) => Ok(store.NewCaptcha((string)b["phone"])), noAuth: true);
Api("POST", "/NoAuth/SendUpdatePwdCaptcha", (_, _, b) =>
    store.Members.Any(x => x.Phone == (string)b["phone"]) ? Ok(store.NewCaptcha((string)b["phone"])) : Fail("手机号未注册"), noAuth: true);
Api("POST", "/NoAuth/Register", (_, _, b) =>
{
    var phone = (string)b["phone"];
    if (!store.TakeCaptcha(phone, (string)b["captcha"]))
        return Fail("验证码错误");
    if (store.Members.Any(x => x.Phone == phone))
        return Fail("手机号已注册");
    var m = new Member { Id = store.Members.Max(x => x.Id) + 1, Phone = phone, Pass = (string)b["pwd"], NickName = (string)b["nickName"] ?? phone, Sex = 1, FTP = (int?)b["ftp"] ?? 200, Weight = (double?)b["weight"] ?? 70 };
    store.Members.Add(m);
    return Ok(m.Id);
}, noAuth: true);
Api("POST", "/NoAuth/ResetPassword", (_, _, b) =>
{
    var m = store.Members.FirstOrDefault(x => x.Phone == (string)b["phone"]);
    if (m == null || !store.TakeCaptcha(m.Phone, (string)b["captcha"]))
        return Fail("验证码错误");
    m.Pass = (string)b["newPwd"];
    return Ok(m.Id);
}, noAuth: true);
Api("POST", "/User/UpdateUserSetting", (_, m, b) =>
{
    if ((int?)b["id"] != m.Id)
        return Fail("只能修改自己的设置");
    JsonConvert.PopulateObject(b.ToString(), m);
    return Ok(m.Id);
});
Api("POST", "/User/GetBindQrCode", (_, m, _) =>
{
    var code = Guid.NewGuid().ToString("N");
    store.BindCodes[code] = m.Id;
    return Ok("nortarex-bind:" + m.Id + ":" + code);
});

// Workout catalogue and favourites, in the server's database
Api("GET", "/Workout/GetList", (ctx, m, _) => Ok(workouts.GetAllTrainingPlanDataAndGZ(new t_user { Id = m.Id, FTP = m.FTP },
    int.Parse(Query(ctx, "pageIndex")), int.Parse(Query(ctx, "pageSize")), Query(ctx, "searchWord"), Query(ctx, "sort"), Query(ctx, "sortRule"),
    ctx.Request.Query["times"].ToArray(), ctx.Request.Query["targets"].ToArray(), ctx.Request.Query["tss"].ToArray(),
    ctx.Request.Query["ifs"].ToArray(), ctx.Request.Query["intervals"].ToArray())));
Api("GET", "/Workout/GetDetail", (ctx, _, _) =>
{
    var w = workouts.GetById(int.Parse(Query(ctx, "id")));
    return w == null ? Fail("课程不存在") : Ok(new { workout = w });
});
Api("GET", "/Workout/GetAll", (_, _, _) => Ok(workouts.GetAll().Where(w => w.IsActive == 1 && !w.IsDeleted)));
Api("GET", "/Workout/AsyncAll", (_, m, _) => Ok(workouts.GetListByMemberId(m.Id)));
Api("POST", "/Workout/GetWorkouts", (_, _, b) =>
{
    var ids = Ids(b);
    return Ok(workouts.GetAll().Where(w => ids.Contains(w.Id)));
});
Api("POST", "/Workout/Add", (_, m, b) =>
{
    var w = b.ToObject<Workout>();
    w.Id = workouts.GetAll().Select(x => x.Id).DefaultIfEmpty().Max() + 1;
    w.MemberId = m.Id;
    w.MemberName = m.NickName;
    w.IsActive = 1;
    w.Created = w.Updated = DateTime.Now;
    workouts.Add(w);
    return Ok(w);
});
Api("POST", "/Workout/Sync", (_, m, b) =>
{
    var w = b["workout"].ToObject<Workout>();
    var known = workouts.GetById(w.Id);
    if (known == null || known.MemberId != m.Id)
        return Fail("课程不存在");
    // The client sends its course file, which it keeps encrypted once read.
    var file = b["dataFile"]?.ToObject<byte[]>();
    var text = file == null ? null : Encoding.UTF8.GetString(file);
    w.Data = text == null ? known.Data : Encoding.UTF8.GetBytes(text.Contains("[COURSE HEADER]") ? text : WorkoutEncryptService.Decrypt(file));
    w.MemberId = m.Id;
    w.IsActive = known.IsActive;
    w.Created = known.Created;
    w.Updated = DateTime.Now;
    workouts.Update(w);
    return Ok(w);
});
Api("GET", "/MemberWorkout/AsyncAll", (_, m, _) => Ok(favourites.GetList(m.Id).Where(f => f.IsFavorite)));
Api("POST", "/MemberWorkout/BatchAdd", (_, m, b) =>
{
    var ids = b["workoutIds"].ToObject<int[]>();
    foreach (var id in ids)
        store.Favour(favourites, m.Id, id, DateTime.Now);
    return Ok(ids.Length);
});
Api("POST", "/MemberWorkout/Add", (_, m, b) =>
{
    var id = (int)b["workoutId"];
    if (workouts.GetById(id) == null)
        return Fail("课程不存在");
    store.Favour(favourites, m.Id, id, (DateTime?)b["createTime"] ?? DateTime.Now);
    return Ok(id);
});
Api("POST", "/MemberWorkout/Cancel", (_, m, b) =>
{
    var f = favourites.Get(m.Id, (int)b["workoutId"]);
    if (f == null || !f.IsFavorite)
        return Fail("未收藏");
    f.IsFavorite = false;
    favourites.Update(f);
    return Ok(f.WorkoutId);
});

// Ride records, their files and rankings
Api("POST", "/WorkoutRecord/Add", (ctx, m, _) =>
{
    var form = ctx.Request.Form;
    var record = new JObject(form.Select(f => new JProperty(f.Key, f.Value.ToString()))).ToObject<WorkoutRecord>();
    record.MemberId = m.Id;
    foreach (var file in form.Files)
    {
        using var bytes = new MemoryStream();
        file.CopyTo(bytes);
        store.Files[file.FileName] = bytes.ToArray();
    }
    Store.Upsert(store.Records, record, r => r.Id);
    return Ok(record.Id);
});
Api("GET", "/WorkoutRecord/AsyncAll", (_, m, _) => Ok(store.Records.Where(r => r.MemberId == m.Id)));
Api("GET", "/WorkoutRecord/GetRecordDataFile", (ctx, _, _) =>
    store.Files.TryGetValue(Query(ctx, "fileName"), out var bytes) ? Results.Bytes(bytes) : Results.NotFound());
Api("GET", "/WorkoutRecord/Count", (_, m, _) => Ok(store.Records.Where(r => r.MemberId == m.Id)
    .GroupBy(r => r.WorkoutId).Select(g => new { WorkoutId = g.Key, Count = g.Count() })));
Api("POST", "/WorkoutRecord/Delete", (_, m, b) =>
    store.Records.RemoveAll(r => r.Id == (string)b["id"] && r.MemberId == m.Id) > 0 ? Ok((string)b["id"]) : Fail("记录不存在"));
Api("POST", "/WorkoutRecord/PvpAdd", (_, m, b) =>
{
    var room = store.Rooms.FirstOrDefault(r => r.Id == (int)b["data"]["RoomId"] && r.OwnerId == m.Id);
    if (room == null)
        return Fail("房间不存在");
    var list = b["dataList"].ToObject<List<PvpData>>();
    foreach (var pvp in list)
    {
        var record = pvp.WorkoutRecord;
        record.DataLocal = record.Id + ".txt";
        record.ImageLocal = record.Id + ".png";
        store.Files[record.DataLocal] = Encoding.UTF8.GetBytes(pvp.Data ?? "");
        store.Files[record.ImageLocal] = pvp.ImgData ?? new byte[0];
        Store.Upsert(store.Records, record, r => r.Id);
        Store.Upsert(store.Rankings, pvp.WorkoutRecordRanking, r => r.Id);
    }
    return Ok(list.Count);
});
Api("POST", "/WorkoutRecordRanking/Sync", (_, m, b) =>
{
    var ranking = b.ToObject<WorkoutRecordRanking>();
    ranking.MemberId = m.Id;
    Store.Upsert(store.Rankings, ranking, r => r.Id);
    return Ok(ranking.Id);
});
Api("GET", "/WorkoutRecordRanking/GetList", (_, m, _) => Ok(store.Rankings.Where(r => r.MemberId == m.Id)));

// Plans and plan records
Api("GET", "/Plan/GetAll", (_, m, _) => Ok(store.Plans.Where(p => store.CanSee(m, p))));
Api("POST", "/Plan/GetPlans", (_, m, b) =>
{
    var ids = Ids(b);
    return Ok(store.Plans.Where(p => store.CanSee(m, p) && ids.Contains(p.Id)).Select(p => new
    {
        Plan = p,
        Weeks = store.Weeks.Where(w => w.PlanId == p.Id),
        Workouts = store.PlanWorkouts.Where(w => w.PlanId == p.Id)
    }));
});
Api("POST", "/Plan/Sync", (_, m, b) =>
{
    var plan = b["Plan"].ToObject<Plan>();
    if (plan.Id == 0)
        plan.Id = store.Plans.Select(p => p.Id).DefaultIfEmpty().Max() + 1;
    else if (store.Plans.Any(p => p.Id == plan.Id && p.MemberId != m.Id))
        return Fail("计划不存在");
    plan.MemberId = m.Id;
    plan.Updated = DateTime.Now;
    var weeks = b["Weeks"].ToObject<List<PlanWeek>>();
    var planWorkouts = b["PlanWorkouts"].ToObject<List<PlanWorkout>>();
    store.Weeks.RemoveAll(w => w.PlanId == plan.Id);
    store.PlanWorkouts.RemoveAll(w => w.PlanId == plan.Id);
    foreach (var week in weeks)
    {
        week.Id = week.Id != 0 ? week.Id : store.Weeks.Select(w => w.Id).DefaultIfEmpty().Max() + 1;
        week.PlanId = plan.Id;
        store.Weeks.Add(week);
    }
    foreach (var planWorkout in planWorkouts)
    {
        planWorkout.Id = planWorkout.Id != 0 ? planWorkout.Id : store.PlanWorkouts.Select(w => w.Id).DefaultIfEmpty().Max() + 1;
        planWorkout.PlanId = plan.Id;
        planWorkout.Updated = plan.Updated;
        store.PlanWorkouts.Add(planWorkout);
    }
    Store.Upsert(store.Plans, plan, p => p.Id.ToString());
    return Ok(new { Plan = plan, Weeks = weeks, PlanWorkouts = planWorkouts });
});
Api("POST", "/Plan/Del", (_, m, b) =>
{
    var id = (int)b["planId"];
    if (store.Plans.RemoveAll(p => p.Id == id && p.MemberId == m.Id) == 0)
        return Fail("计划不存在");
    store.Weeks.RemoveAll(w => w.PlanId == id);
    store.PlanWorkouts.RemoveAll(w => w.PlanId == id);
    return Ok(id);
});
Api("POST", "/PlanRecord/Add", (_, m, b) =>
{
    var record = b["record"].ToObject<PlanRecord>();
    record.MemberId = m.Id;
    Store.Upsert(store.PlanRecords, record, r => r.Id);
    foreach (var week in b["weeks"]?.ToObject<List<PlanWeekRecord>>() ?? new List<PlanWeekRecord>())
        Store.Upsert(store.WeekRecords, week, w => w.Id);
    foreach (var workout in b["workouts"]?.ToObject<List<PlanWorkoutRecord>>() ?? new List<PlanWorkoutRecord>())
        Store.Upsert(store.WorkoutRecords, workout, w => w.Id);
    return Ok(record.Id);
});
Api("POST", "/PlanRecord/Sync", (_, m, b) =>
{
    var record = b.ToObject<PlanRecord>();
    record.MemberId = m.Id;
    Store.Upsert(store.PlanRecords, record, r => r.Id);
    return Ok(record.Id);
});
Api("GET", "/PlanRecord/AsyncAll", (_, m, _) => Ok(store.PlanRecords.Where(r => r.MemberId == m.Id)));
Api("POST", "/PlanWeekRecord/Sync", (_, m, b) =>
{
    var week = b.ToObject<PlanWeekRecord>();
    if (!store.OwnsPlanRecord(m, week.PlanRecordId))
        return Fail("计划记录不存在");
    Store.Upsert(store.WeekRecords, week, w => w.Id);
    return Ok(week.Id);
});
Api("GET", "/PlanWeekRecord/AsyncAll", (_, m, _) => Ok(store.WeekRecords.Where(w => store.OwnsPlanRecord(m, w.PlanRecordId))));
Api("POST", "/PlanWorkoutRecord/Sync", (_, m, b) =>
{
    var workout = b.ToObject<PlanWorkoutRecord>();
    if (!store.OwnsPlanRecord(m, workout.PlanRecordId))
        return Fail("计划记录不存在");
    Store.Upsert(store.WorkoutRecords, workout, w => w.Id);
    return Ok(workout.Id);
});
Api("GET", "/PlanWorkoutRecord/AsyncAll", (_, m, _) => Ok(store.WorkoutRecords.Where(w => store.OwnsPlanRecord(m, w.PlanRecordId))));

// Power rooms (a plain stand-in) and the update feed
Api("GET", "/Room/GetMyList", (_, m, _) => Ok(store.Rooms.Where(r => r.OwnerId == m.Id).Select(r => new { r.Id, r.Name })));
Api("POST", "/Room/GetDetail", (_, m, b) =>
{
    var room = store.Rooms.FirstOrDefault(r => r.Id == (int)b["id"] && r.OwnerId == m.Id);
    if (room == null)
        return Fail("房间不存在");
    return Ok(new
    {
        room.Id,
        room.Name,
        users = room.MemberIds.Select(id => store.Members.Single(x => x.Id == id)).Select(u => new
        {
            MemberId = u.Id, MemberNickName = u.NickName, Sex = u.Sex == 2 ? "女" : "男", u.Weight, u.FTP,
            u.WheelDiameter, u.Area, MemberHeadImg = u.WxHeadImg ?? "", u.State
        })
    });
});
Api("GET", "/PvpReleases/RELEASES", (_, _, _) => Results.Text(string.Join("\n", store.Releases)), noAuth: true);

foreach (var w in store.SeedWorkouts())
    workouts.Add(w);
app.Run();

class Member
{
    public int Id { get; set; }
    public string Phone { get; set; }
    public string Pass { get; set; }
    public string NickName { get; set; }
    public int Sex { get; set; }
    public int Unit { get; set; }
    public double Weight { get; set; }
    public int FTP { get; set; }
    public int WheelDiameter { get; set; }
    public string Country { get; set; } = "";
    public string Province { get; set; } = "";
    public string City { get; set; } = "";
    public string Area { get; set; } = "";
    public string WxHeadImg { get; set; } = "";
    public DateTime? LastLoginTime { get; set; }
    public int State { get; set; }
    public bool AutoPause { get; set; }
    public int MaxHeartRate { get; set; }
}

class RoomInfo
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int OwnerId { get; set; }
    public List<int> MemberIds { get; set; }
}

class Store
{
    private readonly JObject _seed;
    public List<Member> Members;
    public List<RoomInfo> Rooms;
    public List<string> Releases;
    public List<Plan> Plans = new List<Plan>();
    public List<PlanWeek> Weeks = new List<PlanWeek>();
    public List<PlanWorkout> PlanWorkouts = new List<PlanWorkout>();
    public List<WorkoutRecord> Records = new List<WorkoutRecord>();
    public List<WorkoutRecordRanking> Rankings = new List<WorkoutRecordRanking>();
    public List<PlanRecord> PlanRecords = new List<PlanRecord>();
    public List<PlanWeekRecord> WeekRecords = new List<PlanWeekRecord>();
    public List<PlanWorkoutRecord> WorkoutRecords = new List<PlanWorkoutRecord>();
    public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    public Dictionary<string, int> Sessions = new Dictionary<string, int>();
    public Dictionary<string, string> Captchas = new Dictionary<string, string>();
    public Dictionary<string, int> BindCodes = new Dictionary<string, int>();

    public Store(string seedJson)
    {
        _seed = JObject.Parse(seedJson);
        Members = _seed["members"].ToObject<List<Member>>();
        Rooms = _seed["rooms"].ToObject<List<RoomInfo>>();
        Releases = _seed["releases"].ToObject<List<string>>();
        foreach (var plan in _seed["plans"])
        {
            Plans.Add(plan["Plan"].ToObject<Plan>());
            Weeks.AddRange(plan["Weeks"].ToObject<List<PlanWeek>>());
            PlanWorkouts.AddRange(plan["Workouts"].ToObject<List<PlanWorkout>>());
        }
    }

    /// <summary>
    /// The seeded workouts, with their length and intensity worked out from the course.
    /// </summary>
    public IEnumerable<Workout> SeedWorkouts()
    {
        foreach (var item in _seed["workouts"])
        {
            var w = item.ToObject<Workout>();
            var course = (string)item["Course"];
            var reader = new WorkoutFileReader(course.Split("\r\n"));
            var percents = reader.GetCourseDataList().Select(c => (double)c.FtpPercent).ToList();
            w.TotalTicks = reader.TotalTicks;
            w.AverageFtpPercent = (float)percents.Average();
            w.IntensityFactor = (float)Math.Pow(percents.Average(p => Math.Pow(p / 100, 4)), 0.25);
            w.Tss = (float)(w.TotalTicks / 3600.0 * w.IntensityFactor * w.IntensityFactor * 100);
            w.FileLocal = "DataFile:" + w.Id + ".txt";
            w.ThumbnailLocal = "DataFile:" + w.Id + ".png";
            w.IsActive = 1;
            w.IsPublic = true;
            w.Created = w.Updated = DateTime.Now;
            w.Data = Encoding.UTF8.GetBytes(course);
            yield return w;
        }
    }

    public Member SignedIn(HttpContext ctx)
    {
        var sid = ctx.Request.Cookies["sid"];
        return sid != null && Sessions.TryGetValue(sid, out var id) ? Members.Single(m => m.Id == id) : null;
    }

    public string NewCaptcha(string phone)
    {
        var code = Random.Shared.Next(100000, 1000000).ToString();
        Captchas[phone] = code;
        Console.WriteLine("captcha " + phone + " " + code);
        return phone;
    }

    public bool TakeCaptcha(string phone, string code)
    {
        return phone != null && Captchas.TryGetValue(phone, out var kept) && kept == code && Captchas.Remove(phone);
    }

    public bool CanSee(Member m, Plan p)
    {
        return p.MemberId == m.Id || (p.IsPublic && p.State == 3);
    }

    public bool OwnsPlanRecord(Member m, string planRecordId)
    {
        return PlanRecords.Any(r => r.Id == planRecordId && r.MemberId == m.Id);
    }

    public void Favour(MemberWorkoutService favourites, int memberId, int workoutId, DateTime time)
    {
        var f = favourites.Get(memberId, workoutId) ?? new MemberWorkout { MemberId = memberId, WorkoutId = workoutId };
        f.IsFavorite = true;
        f.CreateTime = time;
        f.SyncState = (int)SyncState.Synced;
        if (f.Id == 0)
            favourites.Add(f);
        else
            favourites.Update(f);
    }

    public static void Upsert<T>(List<T> list, T item, Func<T, string> key)
    {
        list.RemoveAll(x => key(x) == key(item));
        list.Add(item);
    }
}
