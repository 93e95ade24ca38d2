/*
 * Shows the result of one finished workout. When loaded, it fetches the plan by the record's
 * WorkoutId and fills in the name, image, duration, TSS, IF and date. It then decrypts and parses
 * the plan file, and reads the record's data file to list per-interval stats. BindData computes
 * heart-rate and cadence averages and maxima from the record samples and binds a summary object as
 * the DataContext. BindData relies on currTrainingPlanData and workoutRecordFileReader, which the
 * Loaded handler sets first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.Services.Helper;

namespace Rhino.NortaRex.Views
{
    public partial class V_WorkoutRecord : View
    {
        private readonly WorkoutService _workoutService;
        private TrainingPlanData currTrainingPlanData;
        private WorkoutRecord _workoutRecord;
        private WorkoutRecordFileReader workoutRecordFileReader;
        public V_WorkoutRecord(WorkoutRecord model)
        {
            _workoutService = new WorkoutService();
            InitializeComponent();
            _workoutRecord = model;
            this.Loaded += UcWorkoutRecord_Loaded;
        }

        private void UcWorkoutRecord_Loaded(object sender, RoutedEventArgs e)
        {
            // GetValueOrDefault turns a missing WorkoutId into 0; if no plan is found, the view
            // shows a message and stops, and BindData is not called.
            currTrainingPlanData = _workoutService.GetTrainingPlanDataDetail(_workoutRecord.WorkoutId.GetValueOrDefault());

            if (currTrainingPlanData == null)
            {
                MsgBox.Show("未找到当前课程数据");
                return;
            }
            txtName.Text = currTrainingPlanData.name;
            if (!string.IsNullOrEmpty(_workoutRecord.ImageLocal))
            {
                var path = Path.Combine(FileHelper.GetDataDire("WorkoutRecords"), _workoutRecord.ImageLocal);
                img.Source = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            }
            // TotalTicks is read as whole seconds, e.g. 3725 shows as 01:02:05.
            var tSpan = new TimeSpan(0, 0, (int)_workoutRecord.TotalTicks);
            var times = string.Format("{0:00}:{1:00}:{2:00}", tSpan.Hours, tSpan.Minutes, tSpan.Seconds);
            txtDuration.Text = times;
            txtTSS.Text = Convert.ToDouble(_workoutRecord.Tss).ToString("0");
            txtIF.Text = Convert.ToDouble(_workoutRecord.IntensityFactor).ToString("0.0");
            collect.Id = _workoutRecord.WorkoutId.GetValueOrDefault(0);
            txtDate.Text = _workoutRecord.DateTime.ToString("yyyy年MM月dd日 HH:mm:ss");

            // The plan file is named after the WorkoutId and is read as bytes and decrypted to
            // text before parsing.
            var wContent = WorkoutEncryptService.Decrypt(File.ReadAllBytes(Path.Combine(FileHelper.GetDataDire("DataFile"), _workoutRecord.WorkoutId.ToString() + ".txt")));
            // The text is split on CRLF only, so lines that end with a bare LF stay joined.
            var reader = new WorkoutFileReader(wContent.Split(new[]{"\r\n"}, StringSplitOptions.None));
            reader.IntervalData();

            // DataLocal names the record's sample file in the same WorkoutRecords folder as the
            // image.
            var la = File.ReadAllLines(Path.Combine(FileHelper.GetDataDire("WorkoutRecords"), _workoutRecord.DataLocal));
            workoutRecordFileReader = new WorkoutRecordFileReader(la);
            var list = new List<object>();
            foreach (var workoutRecordIntervalItem in workoutRecordFileReader.WorkoutRecordIntervals)
            {
                // The duration is End minus Start in seconds, shown as a TimeSpan string; e.g. 330
                // gives 00:05:30.
                list.Add(new { Name = workoutRecordIntervalItem.Name,
                    Duratiion = TimeSpan.FromSeconds(workoutRecordIntervalItem.End - workoutRecordIntervalItem.Start).ToString(),
                    NP = workoutRecordIntervalItem.NP,
                    Power = workoutRecordIntervalItem.Power,
                    TargetPower = workoutRecordIntervalItem.TargetPower,
                    Heart = workoutRecordIntervalItem.Heart,
                    Cadence = workoutRecordIntervalItem.Cadence,
                    KJ = workoutRecordIntervalItem.KJ,
                    TSS = workoutRecordIntervalItem.TSS
                });
            }

            IntervalsList.ItemsSource = list;
            BindData();
        }

        private void KCDetail_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A record file with no samples shows 0 for the heart-rate and cadence figures.
        /// </summary>
        public void BindData()
        {
            // Dividing by Math.Max(count, 1) keeps an empty record from dividing by zero; e.g.
            // samples 120, 130 and 140 give 390 / 3 = 130.
            var avgHeart = workoutRecordFileReader.WorkoutRecords.Sum(w => w.HeartRate) / Math.Max(workoutRecordFileReader.WorkoutRecords.Count, 1);
            // DefaultIfEmpty makes Max return the type's default instead of throwing on an empty
            // sequence.
            var maxHeart = workoutRecordFileReader.WorkoutRecords.Select(w => w.HeartRate).DefaultIfEmpty().Max();
            var avgCadence = workoutRecordFileReader.WorkoutRecords.Sum(w => w.Cadence) / Math.Max(workoutRecordFileReader.WorkoutRecords.Count, 1);
            var maxCadence = workoutRecordFileReader.WorkoutRecords.Select(w => w.Cadence).DefaultIfEmpty().Max();

            var tSpan = new TimeSpan(0, 0, (int)_workoutRecord.TotalTicks);

            // StepRate is the recorded duration as a percentage of the plan's TotalTicks, e.g.
            // 1800 of 3600 gives 50.
            var dataContext = new
            {
                NP = Convert.ToDouble(_workoutRecord.NormalizedPower).ToString("0"),
                TSS = Convert.ToDouble(_workoutRecord.Tss).ToString("0"),
                IF = Convert.ToDouble(_workoutRecord.IntensityFactor).ToString("0.0"),
                KG = _workoutRecord.WeightKg.ToString("0.0"),
                KJ = Convert.ToDouble(_workoutRecord.Kj).ToString("0"),
                AvgPower = Convert.ToDouble(_workoutRecord.AveragePower).ToString("0"),
                FTP = _workoutRecord.Ftp.ToString("0"),
                TotalTicks = string.Format("{0:00}:{1:00}:{2:00}", tSpan.Hours, tSpan.Minutes, tSpan.Seconds),
                MaxPower = _workoutRecord.MaxPower.ToString("0"),
                AvgHeart = avgHeart,
                MaxHeart = maxHeart,
                AvgCadence = avgCadence.ToString("0"),
                MaxCadence = maxCadence,
                StepRate = (_workoutRecord.TotalTicks / currTrainingPlanData.TotalTicks * 100.0).ToString("0")
            };
            // Replacing the DataContext rebinds the whole view to this summary object.
            this.DataContext = dataContext;
        }

        public void DrawPoint(List<CourseData> list)
        {
        }

        private void restart_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {

        }
    }
}
