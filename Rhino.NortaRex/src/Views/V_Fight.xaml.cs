/*
 * Runs a group ride against a workout plan. The workout text is parsed into a reader, and the plan
 * is drawn in an embedded browser chart that the view drives through script calls. Once the
 * countdown ends, each one-second timer tick records every card's power, cadence, heart rate,
 * speed and distance, pushes power to the chart, and sends a mode command to each card that has a
 * trainer. Chart setup waits on both the workout load and the page load through TryInit. Stopping
 * goes through ShowStopBox, which either discards the ride or computes NP, IF and TSS, writes a
 * chart image and per-card text files, uploads the results and shows the ranking.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.NortaRex.Devices;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Models;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.Services.Apis;
using Rhino.NortaRex.Services.Helper;
using Rhino.NortaRex.ViewModels;
using Rhino.NortaRex.Views.Cards;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Rhino.NortaRex.Views
{
    /// <summary>
    /// V_Fight.xaml 的交互逻辑
    /// </summary>
    public partial class V_Fight : View
    {
        /// <summary>
        /// Built from the prepare view model; holds the cards, the workout and the state string
        /// ("init", "prepare", "start", "pause", "stop") that the stop logic checks.
        /// </summary>
        private VM_Fight vm;
        /// <summary>
        /// A System.Timers timer fires on a pool thread every 1000 ms, so its handler marshals to
        /// the UI thread. Each tick is one ride second and adds one sample per card.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(1000);
        /// <summary>
        /// Set once the workout text has loaded; the timer, TryInit and SaveFileData read intervals
        /// and target percents from it.
        /// </summary>
        private WorkoutFileReader workoutFileReader;
        /// <summary>
        /// Per-second course points; the timer recomputes target power only on ticks where one of
        /// these matches the previous second.
        /// </summary>
        private List<CourseDataVerbose> AllCourseDataList = new List<CourseDataVerbose>();
         /// <summary>
         /// Seconds ridden, raised once per tick before the samples are stored, so the first sample
         /// has Ticks 1. CalcAfterRide also uses it as the ride length for TSS.
         /// </summary>
         private int TimeCount;
        private bool hasInit = false;
        private bool webLoaded = false;
        /// <summary>
        /// PNG bytes of the chart taken at save time; the same image goes into every uploaded
        /// entry.
        /// </summary>
        private byte[] ImgData;
        /// <summary>
        /// Overall intensity scale in percent applied in GetTargetPower; 100 keeps the plan as
        /// written.
        /// </summary>
        private int Percent = 100;
        /// <summary>
        /// Upload header; ReFreshData replaces it because JObject.Add throws when a key is already
        /// present.
        /// </summary>
        private JObject mainInfo = new JObject();
        private List<PvpData> pvpDataList = new List<PvpData>();
        private readonly WorkoutRecordService _workoutRecordService = new WorkoutRecordService();
        private readonly PlanRecordService _planRecordService = new PlanRecordService();
        private readonly PlanWorkoutRecordService _planWorkoutRecordService = new PlanWorkoutRecordService();
        private readonly WorkoutRecordRankingService _workoutRecordRankingService = new WorkoutRecordRankingService();
        /// <summary>
        /// StartTime is set when the countdown finishes and EndTime when saving begins; both are
        /// sent as text in mainInfo.
        /// </summary>
        private DateTime StartTime;
        private DateTime EndTime;
        private int currModelId;
        /// <summary>
        /// The pending debounce thread from View_SizeChanged, kept so that the next resize can
        /// abort it.
        /// </summary>
        private Thread sizeChangeThread;

        public V_Fight(VM_Prepare vmP)
        {
            InitializeComponent();

            vm = new VM_Fight(vmP);
            this.DataContext = vm;


            ChangeCardType("big");
            // The height grows with the card rows beyond the first five cards, at 93 px per row
            // plus 5. With 21 cards: ceil(16/5)=4, plus 1 gives 5 rows, so 5*93+5=470. With 12
            // cards the result is 284, which is raised to the 350 minimum.
            lastBottomRowHeight = ((Math.Ceiling((wpCards.Children.Count - 5) / 5.0) + 1) * 93) + 5;
            if (lastBottomRowHeight < 350)
            {
                lastBottomRowHeight = 350;
            }
            bottomRow.Height = new GridLength(lastBottomRowHeight);
            // Not awaited, so the constructor goes on to load the page. Chart setup happens in
            // TryInit, whichever of the two loads finishes last.
            LoadWorkoutData();
            // Exposes WebAdapter to the page's script; this is why that class is marked
            // ComVisible.
            Web.ObjectForScripting = new WebAdapter(Web, this);
            // The chart page is read from web/html under the current working directory; its load
            // raises Web_LoadCompleted.
            Web.Navigate(new Uri(Directory.GetCurrentDirectory() + "/web/html/chart1.html"));


            // Attached to the whole view so a drag keeps tracking when the pointer leaves the
            // splitter. The move handler does nothing until ChangeHeight_Begin sets
            // isChangeHeight.
            this.MouseUp += ChangeHeight_End;
            this.MouseMove += ChangeHeight_Change;
        }

        public void ReFreshData()
        {
            // Clears each card's results and samples, so a discarded or saved ride leaves nothing
            // behind for the next one.
            foreach (VM_Card c in vm.CardList)
            {
                c.TargetPower = "---";
                c.NP= 0 ;
                c.IF= 0;
                c.TSS= 0;
                c.Calorie= 0;
                c.MatchingRate = 0;
                c.FileData = "";
                c.PlanWorkoutRecordList.Clear();
            }
           
            Percent = 100;
            // Clearing hasInit lets TryInit set up the chart again. Dropping ImgData, mainInfo and
            // pvpDataList keeps the next upload from repeating keys or entries.
            hasInit = false;
            ImgData = null;
            mainInfo = new JObject();
            pvpDataList = new List<PvpData>();
           
        }
        private async void LoadWorkoutData()
        {
            string file_text;
            if (!string.IsNullOrEmpty(vm.Workout.FileLocal))
            {
                string[] sArray = vm.Workout.FileLocal.Split(':');
                string filePath = FileHelper.GetDataDire("DataFile") + "\\" + sArray[1];
    
            }
             // vm.loadWo supplies the workout text. It is split on CRLF only, so the reader gets
             // one entry per line.
             file_text = await vm.loadWo();
            workoutFileReader = new WorkoutFileReader(file_text.Split(new[] { "\r\n" }, StringSplitOptions.None));
            // Kept separately from the reader because the timer scans this list every second to
            // decide when to refresh targets.
            AllCourseDataList = workoutFileReader.GetCourseDataList();
            TryInit();
        }

        private void Web_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // The flag must be set before TryInit, which returns early while the page is not
            // ready.
            webLoaded = true;
            TryInit();
        }
        /// <summary>
        /// Both the workout file load and the browser page load call this, in either order. It
        /// returns until both are ready (webLoaded is set once the page has loaded), and hasInit
        /// keeps the chart from being set up twice.
        /// </summary>
        private void TryInit()
        {
            if (vm.WorkOutData == null) { return; };
            if (!webLoaded) { return; };
            if (hasInit) { return; };
            hasInit = true;
            // Hooked only after the chart exists, so resize calls never reach a page whose chart
            // is not yet set up.
            this.SizeChanged += View_SizeChanged;
            string jsonStr = JsonConvert.SerializeObject(workoutFileReader.CourseData());



            // The chart gets the ride length in seconds and the course points as JSON in a single
            // call.
            Web.InvokeScript("CSharp_Init", new object[] { vm.Workout.TotalTicks, jsonStr });
            // The control's size, multiplied by vm.DpiRate, is what the chart uses to lay itself
            // out; the same product is sent on every later resize.
            Web.InvokeScript("CSharp_SizeChanged", new object[] { (Web.ActualWidth * vm.DpiRate), (Web.ActualHeight * vm.DpiRate) });
            foreach (VM_Card c in vm.CardList)
            {
                // Series are added in card order, and CSharp_PushData later addresses them by that
                // same index.
                Web.InvokeScript("CSharp_AddSeries", new[] { c.User.Nickname, c.ColorStr });
            };

            //特殊需求 一些训练当ftp=0时不准修改ftp百分比,也不用匹配速率是多少
            cbMode.SelectedIndex = 0;
            vm.Workout.cdlist = workoutFileReader.CourseData();
            // When every course point has FtpPercent 0, the mode is forced to "2" (wind
            // resistance) and locked. All returns true for an empty list, so an empty course also
            // locks it.
            if (vm.Workout.cdlist.All(i => i.FtpPercent == 0))
            {
                cbMode.SelectedValue = "2";
                cbMode.IsEnabled = false;
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Dispatcher.Invoke is required because the handler touches controls and the browser
            // from the timer's pool thread.
            this.Dispatcher.Invoke(() =>
            {
                TimeCount++;
                // On the tick that reaches TotalTicks, the stop dialog opens and nothing is
                // recorded. With TotalTicks 3600, samples cover ticks 1 to 3599.
                if (TimeCount == vm.Workout.TotalTicks)
                {
                    bdStop_Click(this, null);
                    return;
                };
                // Elapsed seconds formatted as hh:mm:ss; for example, 3725 gives 01:02:05.
                TimeSpan span_t = new TimeSpan(0, 0, TimeCount);
                vm.TxtTime_Total = string.Format("{0:00}:{1:00}:{2:00}", span_t.Hours, span_t.Minutes, span_t.Seconds);

                TimeSpan span_t2 = workoutFileReader.TimeToNextInterval(TimeCount);
                vm.TxtTime_ToNext = string.Format("{0:00}:{1:00}:{2:00}", span_t2.Hours, span_t2.Minutes, span_t2.Seconds);

                for (int i = 0; i < vm.CardList.Count; i++)
                {
                    // Power is sent as a share of the rider's FTP times 100 and cast to int; the
                    // index i selects the series added for this card.
                    var ftp = vm.CardList[i].Power / vm.CardList[i].User.FTP * 100;
                    Web.InvokeScript("CSharp_PushData", new object[] { i, (int)ftp });
                }
                Web.InvokeScript("CSharp_MoveTimeLine");
                Web.InvokeScript("CSharp_RefreshChart");

                #region ShowTxtHint
                // Start and End are both inclusive, so at a second shared by two intervals, the
                // one earlier in the list supplies the hint.
                CourseIntervalData interval = workoutFileReader.IntervalData().FirstOrDefault(s => s.Start <= TimeCount && s.End >=TimeCount);
                if (interval != null)
                {
                    Web.InvokeScript("CSharp_ShowTxtHint", new[] { interval.Hint });
                }
                #endregion

                #region 取得这一秒的功率目标
                // Targets change only on seconds that have a course point; between points, each
                // card keeps its previous TargetPower.
                if (AllCourseDataList.Where(a => a.Seconds == TimeCount - 1).ToList().Count > 0)
                {
                    foreach (VM_Card c in vm.CardList)
                    {
                        // GetTargetPower can return several values for one second, and only the
                        // last is used. An empty result gives 0.
                        var action = GetTargetPower(TimeCount, c.User).LastOrDefault();
                        // Formatted with no decimals, so the Convert calls below and in SeedFecErg
                        // can parse it as a whole number.
                        c.TargetPower = action.ToString("0");
                    }
                }
                #endregion
                //时间线记录
                foreach (VM_Card c in vm.CardList)
                {
                    // The live values are read from the devices, so the cards are told each second.
                    foreach (var p in new[] { "Power", "Cadence", "HeartRate", "Speed" }) c.RaisePropertyChanged(p);
                    var data = new WorkoutData();
                    data.Ticks = TimeCount;
                    data.Power = c.Power;
                    data.HeartRate = c.HeartRate;
                    data.Cadence = c.Cadence;
                    data.TargetPower = System.Convert.ToDouble(c.TargetPower);
                    // Speed arrives as text such as "36kph". Divided by 3600 it gives km per
                    // one-second tick, so 36 kph adds 0.01 to the card's own distance.
                    data.Speed = System.Convert.ToDouble(c.Speed.ToLower().Replace("kph", ""));
                    // Distance adds up per card: the last stored distance plus this second's share
                    // of the speed.
                    data.Distance = c.PlanWorkoutRecordList.Select(a => a.Distance).LastOrDefault() + Math.Round(data.Speed / 3600, 4);

                    c.PlanWorkoutRecordList.Add(data);
                };
                // The mode is read on every tick, so a new selection takes effect one second
                // later: 0 sends ERG targets, 1 sends the slider's resistance, 2 sends wind
                // resistance.
                int n = System.Convert.ToInt32(cbMode.SelectedValue);
                switch (n)
                {
                    case (0):
                        SeedFecErg();
                        break;
                    case (1):
                        SeedFecResistance();
                        break;
                    case (2):
                        foreach (VM_Card c in vm.CardList)
                        {
                            // Only cards with a trainer get commands; the device is cast to
                            // ds_AntPlus_Fit to reach its mode setters.
                            if (c.Device_Trainer != null)
                            {
                                (c.Device_Trainer as ds_AntPlus_Fit).SetWindResistance();
                            }
                        }

                        break;
                    default:
                        break;
                }

            });
        }



        private void addPercent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A one-percent step that updates the label and the chart's FTP band. Riders feel the
            // new scale at the next course point, when the timer recomputes the targets.
            Percent = Percent + 1;
            txtPercent.Text = Percent + "%";
            Web.InvokeScript("CSharp_FtpAreaChanged", new object[] { Percent });
        }

        private void subPercent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Percent = Percent - 1;
            txtPercent.Text = Percent + "%";
            Web.InvokeScript("CSharp_FtpAreaChanged", new object[] { Percent });
        }

        private void cbMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items without a Tag are ignored. The Tag values "0" to "2" match the mode numbers
            // the timer reads.
            var select = cbMode.SelectedItem as ComboBoxItem;
            if (select == null || select.Tag == null)
            {
                return;
            }
            //设置模式改变 共用一个变量存储模式值 在计时器中取得这个值并按照这个值设置
            currModelId = Convert.ToInt32(select.Tag);
            switch (select.Tag.ToString())
            {
                case ("0"):
                    txtSlider.Visibility = Visibility.Hidden;
                    txtValue.Visibility = Visibility.Hidden;
                    break;
                case ("1"):
                    // The slider is shown only for resistance mode, the only mode that reads its
                    // value.
                    txtSlider.Visibility = Visibility.Visible;
                    txtValue.Visibility = Visibility.Visible;
                    break;
                case ("2"):
                    txtSlider.Visibility = Visibility.Hidden;
                    txtValue.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }

        //控制器
        /// <summary>
        /// 开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgStart_Click(object sender, MouseButtonEventArgs e)
        {
            // While the state is "prepare", ShowStopBox treats the view as not started and simply
            // leaves it.
            vm.State = "prepare";

            Storyboard storyboard = FindResource("sb-54321") as Storyboard;
            this.t54321.Visibility = Visibility.Visible;
            // The timer is hooked inside Completed, so ride time starts only after the countdown
            // animation ends.
            storyboard.Completed += (object s, EventArgs ee) =>
            {
                this.t54321.Visibility = Visibility.Hidden;
                // Closed during the countdown: the view has been left and the ride never starts.
                if (!IsLoaded) return;




                timer.Elapsed += Timer_Elapsed;
                timer.Start();
                // StartTime is taken here, after the countdown, not when the button is pressed.
                StartTime = DateTime.Now;
            };
            storyboard.Begin(this);
            // The state switch runs on its own fixed delay, apart from the storyboard's Completed
            // event.
            imgStart_Click_ChangeStateToStart();
        }

        private async void imgStart_Click_ChangeStateToStart()
        {
            await Task.Delay(7000);

            vm.State = "start";
        }
        private void imgPause_Click(object sender, MouseButtonEventArgs e)
        {
            // TimeCount is left as it is, so resuming continues from the same second with no gap
            // in the sample ticks.
            vm.State = "pause";
            timer.Stop();
        }
        private void imgResum_Click(object sender, MouseButtonEventArgs e)
        {

            vm.State = "start";
            timer.Start();
        }
        private void bdStop_Click(object sender, MouseButtonEventArgs e)
        {
            // The timer also calls this with a null event when the ride reaches its last second.
            ShowStopBox();
        }

        private void Stop()
        {
            // Only stops; saving is done separately by SaveAndUpdateAsync.
            vm.State = "stop";
            timer.Stop();
        }

        private void ShowRank()
        {
            // Hidden first because the WebBrowser control draws in its own window above WPF
            // content and would cover the popup.
            Web.Visibility =Visibility.Hidden;
            // The rank view shares this view model, so it sees whatever card values are current at
            // that moment.
            V_Rank v = new V_Rank(vm);
            mainWindow.OpenPopup(v);
        }

        private void gdBottom_MouseEnter(object sender, MouseEventArgs e)
        {
            // The control strip gdc is shown only while the pointer is over the bottom area.
            gdc.Visibility = Visibility.Visible;
        }

        private void gdBottom_MouseLeave(object sender, MouseEventArgs e)
        {
            gdc.Visibility = Visibility.Hidden;
        }

        private async Task SaveAndUpdateAsync()
        {
            EndTime = DateTime.Now;
            // One id names the chart image and every card's text file from this save.
            string id = Guid.NewGuid().ToString();
            try
            {
                // The order matters. SaveChart fills ImgData, SaveFileData fills each card's
                // FileData, and CalcAfterRide sets NP, IF, TSS and Calorie; SaveDataAsync reads
                // all of these.
                CalcAfterRide();
                SaveChart(id);
                SaveFileData(id);
                await SaveDataAsync();
            }
            catch (Exception ex)
            {
                // Any failure skips the remaining save steps, but the results are still cleared
                // and the view still navigates away.
                MsgBox.Show("保存数据失败:" + ex.Message, "确定", "提示");
            }
            ReFreshData();
            mainWindow.NavigateTo(MainWindow.nav.Prepare);
        }

        private void SaveChart(string id)
        {
            // The page returns a data URL; the known image prefixes are stripped, leaving only the
            // base64 payload.
            string base64String = Web.InvokeScript("CSharp_GetImg").ToString().Replace("data:image/png;base64,", "").Replace("data:image/jgp;base64,", "").Replace("data:image/jpg;base64,", "").Replace("data:image/jpeg;base64,", "");

            ImgData = Convert.FromBase64String(base64String);
            // The bytes are decoded through System.Drawing and always written as PNG to
            // WorkoutRecords/{id}.png, whatever format the page sent.
            using (var source = System.Drawing.Image.FromStream(new MemoryStream(ImgData)))
            using (Bitmap bitmap = new Bitmap(source))
            {
                MemoryStream stream = new MemoryStream();


                string imgPath = FileHelper.GetDataDire("WorkoutRecords") + "/" + id + ".png";
                bitmap.Save(imgPath, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
        private void SaveFileData(string id)
        {
            foreach (VM_Card c in vm.CardList)
            {
                string file_text = "";
                // Cards with no samples get no file, and their FileData stays as ReFreshData left
                // it.
                if (c.PlanWorkoutRecordList.Count > 0)
                {
                    // One file per card, so each rider's samples and intervals stay apart.
                    string filePath = FileHelper.GetDataDire("WorkoutRecords") + "/" + id + "_" + vm.CardList.IndexOf(c) + ".txt";
                    FileInfo fstore = new FileInfo(filePath);
                    using (FileStream fstream = fstore.OpenWrite())
                    {
                        var list = c.PlanWorkoutRecordList;
                        StreamWriter sw = new StreamWriter(fstream);
                        // OpenWrite does not truncate a file, so seeking to the end appends if the
                        // file already exists; with a new GUID it is normally a new file.
                        sw.BaseStream.Seek(0, SeekOrigin.End);
                        foreach (WorkoutData data in list)
                        {
                            // The sample lines come first, one per second, followed by one summary
                            // line per plan interval.
                            var value = data.Write();
                            sw.Write(value + "\r\n");
                            file_text += value + "\r\n";
                        }

                        foreach (var item in workoutFileReader.IntervalData())
                        {


                           // An interval's samples are those whose Ticks fall in Start..End
                           // inclusive.
                           var lists= c.PlanWorkoutRecordList.Where(w => w.Ticks >= item.Start && w.Ticks <= item.End).ToList();
                            double np = GetNP(lists);
                            double ap = lists.Any()? lists.Average(w => w.Power) : 0;
                            // An interval starting at 0 is checked at second 1, because the first
                            // stored sample has Ticks 1.
                            int Itemstart = item.Start == 0 ? 1 : item.Start;
                            double percent = 0;
                            double Power =0;
                            // Target watts are filled in only if the ride reached the interval's
                            // start. For example, 75% at FTP 240 gives 180 W; the Percent scale is
                            // not applied here.
                            if (c.PlanWorkoutRecordList.Any(w=>w.Ticks==Itemstart))
                            {
                                 percent = workoutFileReader.TargetPowerPercent(item.Start).First();
                                Power  =percent / 100* c.User.FTP;
                            }
                            var hr = lists.Any()?lists.Average(w=>w.HeartRate):0;
                             var cadence = lists.Any()?lists.Average(w=>w.Cadence):0;
                             // One sample is one second, so summed watts are joules; 200 W over 60
                             // samples gives 12 kJ.
                             var kj = lists.Sum(w=>w.Power)/1000;
                             var IF = np/c.User.FTP;

                             // Interval TSS is seconds × NP × IF / (FTP × 3600) × 100. For 600 s,
                             // NP 200 and FTP 250: IF is 0.8, so 96000/900000×100 = 10.67, written
                             // as 10.
                             var tss = ((item.End-item.Start)*np*IF)/(c.User.FTP * 3600) * 100;
                             // Field order: start, end, name, NP, average power, target power,
                             // heart rate, cadence, kJ and TSS, each rounded down.
                             var data = $"{item.Start},{item.End},{item.Name},{Math.Floor(np)},{Math.Floor(ap)},{Math.Floor(Power)},{Math.Floor(hr.Value)},{Math.Floor(cadence.Value)},{Math.Floor(kj)},{Math.Floor(tss)}";
                            sw.Write(data + "\r\n");
                            file_text += data + "\r\n";
                        }

                        // The same text is kept on the card so SaveDataAsync can upload it without
                        // rereading the file.
                        c.FileData = file_text;
                        sw.Close();
                    }
                }
            }
        }

        private void CalcAfterRide()
        {
            foreach (VM_Card c in vm.CardList)
            {
                c.NP = this.GetNP(c.PlanWorkoutRecordList);
                c.IF = c.NP / c.User.FTP;
                // Whole-ride TSS uses TimeCount as the duration. For 3600 s at NP 200 with FTP
                // 200, IF is 1 and TSS is 100.
                c.TSS = TimeCount * c.NP * c.IF / (c.User.FTP * 3600) * 100;
                // Kilojoules from one-second samples are stored as Calorie.
                c.Calorie = c.PlanWorkoutRecordList.Sum(a => a.Power) / 1000;
                // The average covers samples before TotalTicks, and samples with no positive
                // target score 0. With no samples, Average throws, and SaveAndUpdateAsync's catch
                // reports it.
                c.MatchingRate = Math.Round(c.PlanWorkoutRecordList.Where(i => i.Ticks < vm.Workout.TotalTicks).Select(i => i.TargetPower <= 0 ? 0 : Matching(i)).Average(), 4);


            }

        }

        private void T1_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void testPostAsync()
        {



        }
        private async Task SaveDataAsync()
        {
            // Header fields for the upload. Because ReFreshData replaces mainInfo after each save,
            // these keys are added once per ride.
            mainInfo.Add("MemberId", PubCommData.CurrentUser.Id);
            mainInfo.Add("RoomId", mainWindow.selectedRoomId);
            mainInfo.Add("StartTime", StartTime.ToString());
            mainInfo.Add("EndTime", EndTime.ToString());
            DateTime time = DateTime.Now;
            foreach (VM_Card c in vm.CardList)
            {
                // Cards whose user Country is "temp" are left out of the upload entirely.
                if (c.User.Country != "temp")
                {
                    PvpData pvpData = new PvpData();

                    // WeightKg holds average power divided by body weight, i.e. watts per
                    // kilogram. The Average and Max calls need at least one sample.
                    var record = new WorkoutRecord
                    {
                        Id = Guid.NewGuid().ToString(),
                        NormalizedPower = Math.Floor(c.NP),
                        AveragePower = Math.Floor(c.PlanWorkoutRecordList.Average(a => a.Power)),
                        MaxPower = c.PlanWorkoutRecordList.Max(a => a.Power),
                        DataLocal = "",
                        ImageLocal = "",
                        Ftp = c.User.FTP,
                        IntensityFactor = c.IF,
                        Kj = c.Calorie,
                        Tss = c.TSS,
                        WeightKg = c.PlanWorkoutRecordList.Average(a => a.Power) / c.User.Weight,
                        MemberId = c.User.Id,
                        WorkoutId = vm.Workout.id,
                        TotalTicks = TimeCount,
                        DateTime = time,
                        Updated = time,
                        SyncState = 0,
                        Distance = c.PlanWorkoutRecordList.Max(a => a.Distance),
                        InitMaxHeartRate = c.User.MaxHeartRate

                    };
                    pvpData.WorkoutRecord = record;
                    var list = c.PlanWorkoutRecordList;
                    // Best rolling averages over 5 s, 10 s, 1 min, 5 min and 20 min windows; a
                    // window longer than the ride gives 0.
                    var ranking = new WorkoutRecordRanking()
                    {
                        WorkoutRecordId = record.Id,
                        WorkoutId = record.WorkoutId,
                        AveragePower = record.AveragePower,
                        NormalizedPower = record.NormalizedPower,
                        TwentyMinutesMaxAP = GetMaxAP(list, 1200).Value,
                        FiveSecondsMaxAP = GetMaxAP(list, 5).Value,
                        TenSecondsMaxAP = GetMaxAP(list, 10).Value,
                        OneMinuteMaxAP = GetMaxAP(list, 60).Value,
                        FiveMinutesMaxAp = GetMaxAP(list, 300).Value,

                        CreateTime = record.DateTime,
                        MemberId = record.MemberId,
                        AverageCadence = Math.Floor(c.PlanWorkoutRecordList.Average(a => a.Cadence.Value)),
                        MaxCadence = Math.Floor(c.PlanWorkoutRecordList.Max(a => a.Cadence.Value)),
                        AverageHeartRate = Math.Floor(c.PlanWorkoutRecordList.Average(a => a.HeartRate.Value)),
                        MaxHeartRate = c.PlanWorkoutRecordList.Max(a => a.HeartRate.Value),
                    };
                    pvpData.WorkoutRecordRanking = ranking;
                    // The same chart image is attached to every card's entry.
                    pvpData.ImgData = ImgData;
                    pvpData.Data = c.FileData;
                    pvpDataList.Add(pvpData);


                }
            }
            // No request is sent when every card was skipped.
            if (pvpDataList.Count == 0) { return; };
            RoomService service = new RoomService();
            JsonResult jr = await service.PostPvpDataAsync(mainInfo, pvpDataList);
            // A failed upload only shows a message; the caller still clears the ride and navigates
            // away.
            if (!jr.result)
            {
                MsgBox.Show("上传数据失败:" + jr.errMsg, "确定", "提示");
            }


        }

        /// <summary>
        /// 获取最大平均功率
        /// </summary>
        /// <param name="list"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        private KeyValuePair<int, double> GetMaxAP(IList<WorkoutData> list, int second)
        {
            // A ride shorter than the window returns (0, 0), which the ranking stores as 0.
            if (list.Count < second)
            {
                return new KeyValuePair<int, double>(0, 0);
            }
            var rankingList = new Dictionary<int, double>();
            // Each window is second consecutive samples, keyed by the Ticks of its first sample.
            // Since one sample is stored per tick, a window of n samples spans n seconds.
            for (int i = 0; i <= list.Count() - second; i++)
            {

                var newList = list.Skip(i).Take(second);
                if (!newList.Any())
                {
                    break;
                }
                rankingList.Add(list[i].Ticks, Math.Round(newList.Average(s => s.Power)));

            }
            // Returns the start tick and the rounded average of the best window; ties go to the
            // earliest window. Powers 100, 200, 300 with second=2 give windows 150 at tick 1 and
            // 250 at tick 2, so the result is (2, 250).
            return rankingList.Where(s => s.Value == rankingList.Max(s1 => s1.Value)).FirstOrDefault();
        }

        /// <summary>
        /// 获取NP值
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private double GetNP(List<WorkoutData> list)
        {
            List<double> npList = new List<double>();
            // Uses fixed, non-overlapping 30-sample blocks rather than a rolling window. Samples
            // after the last full block are ignored, and fewer than 30 samples give 0.
            int count = list.Count / 30;
            for (int i = 0; i < count; i++)
            {
                // Each block average is truncated to an int, then raised to the fourth power.
                double np = Math.Pow((int)list.Skip(i * 30).Take(30).Average((a => a.Power)), 4);
                npList.Add(np);
            }
            double s = 1.0 / 4;
            if (npList.Count == 0) { return 0; };
            // Fourth root of the mean. Blocks averaging 100 and 300 give (1e8 + 8.1e9)/2 = 4.1e9,
            // and its fourth root is about 253.
            return Math.Pow(npList.Sum() / npList.Count, s);
        }


        #region 开发环境测试
        private void View_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            #region Fix Size Changed event called too much (by issue on github)
            // Kill the previous thread if it exists
            if (this.sizeChangeThread != null)
            {
                // Aborting the waiting thread means only the last resize in a burst, 500 ms after
                // it, reaches the chart.
                sizeChangeThread.Abort();
            }

            this.sizeChangeThread = new Thread(() =>
            {
                Thread.Sleep(500);
                // The delayed call runs on the browser's dispatcher because the chart may only be
                // scripted from the UI thread.
                Web.Dispatcher.Invoke(new Action(() =>
                {
                    Web.InvokeScript("CSharp_SizeChanged", new object[] { Web.ActualWidth * vm.DpiRate, Web.ActualHeight * vm.DpiRate });
                }));
            });
            this.sizeChangeThread.Start();
            #endregion
        }

        /// <summary>
        /// 可用设备：电动功率台
        /// </summary>
        public void SeedFecErg()
        {
            // Each trainer receives four times the card's target; a target of "180" sends 720.
            // TargetPower must be whole-number text, as the timer formats it.
            foreach (VM_Card c in vm.CardList)
            {
                if (c.Device_Trainer != null)
                {
                    (c.Device_Trainer as ds_AntPlus_Fit).SetErgMode(((Convert.ToInt32(c.TargetPower) * 4)));
                }
            }
        }
        /// <summary>
        /// 根据时间和目标功率计算实际骑行时的功率和实际的目标功率
        /// </summary>
        /// <param name="ticks"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        private double[] GetTargetPower(int ticks, t_user u)
        {

            // Each plan percent for the tick becomes watts: num/100 × FTP × Percent/100. At 80%,
            // FTP 250 and Percent 110, the result is 220 W.
            List<double> lists = new List<double>();

            foreach (double num in workoutFileReader.TargetPowerPercent(ticks))
            {

                lists.Add((num / 100) * u.FTP * Percent / 100);
            }
            return lists.ToArray();
        }



        #endregion
        #region AntPlus
        /// <summary>
        /// 可用仪器:阻力训练台 旋转单车
        /// </summary>
        public void SeedFecResistance(int? value = null)
        {
            // An explicit value wins; the timer calls this with no argument, so the slider's value
            // is sent.
            foreach (VM_Card c in vm.CardList)
            {
                if (c.Device_Trainer != null)
                {
                    if (value != null)
                    {
                        (c.Device_Trainer as ds_AntPlus_Fit).SetResistanceMode((int)value);
                    }
                    else
                    {
                        (c.Device_Trainer as ds_AntPlus_Fit).SetResistanceMode(txtSlider.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Scores how closely power met the target: 1 - |P - T|/T, floored at 0 and rounded to 4
        /// places. At target 200, 180 W scores 0.9 and 450 W scores 0. Callers skip targets of 0 or
        /// below.
        /// </summary>
        private double Matching(WorkoutData item)
        {
            double v = 1 - (Math.Abs(item.Power - item.TargetPower) / item.TargetPower);
            if (v < 0)
            {
                return 0;
            }

            return Math.Round(v, 4);
        }
        #endregion



        #region 功能按钮
        private void TxtDebug_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    break;
                case Key.Right:
                    break;
                default:
                    break;
            }
        }

        private void ImgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The close button follows the same path as the stop button.
            ShowStopBox();
        }


        private void ShowStopBox()
        {
            // Before the ride has started there is no data to save, so the timer is stopped and
            // the view is left at once.
            if (vm.State == "init" || vm.State == "prepare")
            {
                timer.Stop();
              
                mainWindow.NavigateTo(MainWindow.nav.Prepare);
                return;
            }
            else
            { vm.State = "pause"; }
            // The timer is stopped before the dialog, so no seconds are counted while the rider
            // decides.
            timer.Stop();
            WindowsOne.Show();
            // The choice is read from WindowsOne.cindex after Show returns: 0 keeps the ride
            // paused here, 1 discards it, 2 saves it.
            switch (WindowsOne.cindex)
            {
                case 0:
                    return;
                case 1:
                    // The results are cleared before ShowRank, so the rank view gets zeroed card
                    // values.
                    ReFreshData();
                    this.Stop();
                   
                    mainWindow.NavigateTo(MainWindow.nav.Prepare);
                    this.ShowRank();
                    return;

                case 2:
                    Stop();
                   // Not awaited. CalcAfterRide and the file writes run synchronously before the
                   // first real await, so the card values are set before ShowRank. The upload and
                   // the navigation finish later; a failure is shown, then the view leaves.
                   _ =  SaveAndUpdateAsync();
                  
                    this.ShowRank();
                    return;
            }
        }
        #endregion
        #region 测试 功能按钮
        private void txtSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label shows the raw slider value with a percent sign; SeedFecResistance sends
            // that same value.
            txtValue.Text = txtSlider.Value + "%";
        }

        #endregion

        #region 改变BottomRow高度
        /// <summary>
        /// 在改变高度时是否是下拉
        /// </summary>
        private bool isChangeHeight = false;
        /// <summary>
        /// The pointer position and row height at the start of a drag. Each move sets the height
        /// from these, not from the previous move.
        /// </summary>
        private System.Windows.Point lastMouseDownPoint = new System.Windows.Point();
        private double lastBottomRowHeight = 0;
        /// <summary>
        /// 开始更改高度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeHeight_Begin(object sender, MouseButtonEventArgs e)
        {
            // This is the only place that turns dragging on; ChangeHeight_End turns it off on any
            // mouse-up in the view.
            this.isChangeHeight = true;
            this.lastMouseDownPoint = Mouse.GetPosition(this);
            this.lastBottomRowHeight = this.bottomRow.Height.Value;
        }

        private void ChangeHeight_End(object sender, MouseButtonEventArgs e)
        {
            this.isChangeHeight = false;
            // The chart is resized once, when the drag ends, instead of on every move.
            Web.InvokeScript("CSharp_SizeChanged", new object[] { Web.ActualWidth * vm.DpiRate, Web.ActualHeight * vm.DpiRate });
        }
        /// <summary>
        /// 更改高度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeHeight_Change(object sender, MouseEventArgs e)
        {
            if (!this.isChangeHeight)
            {
                return;
            }

            var newPoint = Mouse.GetPosition(this);
            var tmp = newPoint.Y - this.lastMouseDownPoint.Y;
            // Dragging down shrinks the bottom row and dragging up grows it. The 300 and 1000
            // limits are checked against the height before the change, so from a baseline of 350,
            // a drag of 80 px down still sets 270.
            if (newPoint.Y > this.lastMouseDownPoint.Y)
            {
                if (this.bottomRow.Height.Value > 300)
                {
                    this.bottomRow.Height = new GridLength(this.lastBottomRowHeight - Math.Abs(tmp), GridUnitType.Pixel);
                }
            }
            else
            {
                if (this.bottomRow.Height.Value < 1000)
                {
                    this.bottomRow.Height = new GridLength(this.lastBottomRowHeight + Math.Abs(tmp), GridUnitType.Pixel);
                }
            }
        }
        #endregion

        #region 改变卡片大小
        private void ButtonChangeCardSize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between the two card layouts and rebuilds the panel to match.
            vm.CardType = vm.CardType == "big" ? "small" : "big";
            ChangeCardType(vm.CardType);
        }

        private void ChangeCardType(string type)
        {
            // The panel is rebuilt from vm.CardList; a type other than "small" or "big" leaves it
            // empty.
            this.wpCards.Children.Clear();
            switch (type)
            {
                case "small":
                    vm.CardType = "small";
                    foreach (VM_Card c in vm.CardList)
                    {
                        CardShow1 card = new CardShow1(c);
                        this.wpCards.Children.Add(card);
                    }
                    break;
                case "big":
                    vm.CardType = "big";
                    foreach (VM_Card c in vm.CardList)
                    {
                        CardShow2 card = new CardShow2(c);
                        this.wpCards.Children.Add(card);
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// ComVisible is needed so the browser can call this object through ObjectForScripting.
        /// </summary>
        [ComVisible(true)]
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public class WebAdapter
        {
            private WebBrowser web;
            private V_Fight v;

            public WebAdapter(WebBrowser web, V_Fight v_Fight)
            {
                this.web = web;
                v = v_Fight;
            }

            /// <summary>
            /// Called from page script; the message goes to the console and to a blocking message
            /// box.
            /// </summary>
            public void ShowMsg(string Msg)
            {
                Console.WriteLine(Msg);

                System.Windows.MessageBox.Show(Msg);
            }
            public void Log(string str)
            {

            }

        }

    }

}
