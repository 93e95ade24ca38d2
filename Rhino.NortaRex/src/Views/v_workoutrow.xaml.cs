/*
 * Code-behind for one row of a workout list bound to a VM_Course. The row shows the course
 * thumbnail, highlights on hover and opens a detail popup on click. It can also expand the
 * course's power curve into per-second points between its stored points.
 */
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Services.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Rhino.NortaRex.Views
{
	/// <summary>
	/// V_WorkoutRow.xaml 的交互逻辑
	/// </summary>
	public partial class V_WorkoutRow : View
	{
		ViewModels.VM_Course vm;
		public V_WorkoutRow()
		{
			this.InitializeComponent();

			this.DataContextChanged += KCitem_DataContextChanged;

		}

		private void KCitem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			vm = this.DataContext as ViewModels.VM_Course;
			if (vm != null) Load();

        }
        private void Load()
        {
            // ThumbnailLocal is read as two parts around a colon, and the part after the first
            // colon is joined to the DataFile directory, so "x:img/a.png" becomes
            // "<dir>/img/a.png".
            if (!string.IsNullOrEmpty(vm.Data.ThumbnailLocal))
            {
                var arr = vm.Data.ThumbnailLocal.Split(':');
                var half = Services.Helper.FileHelper.GetDataDire("DataFile");
                var imgUri = $"{half}/{arr[1]}";
                img.Source = BitmapFromUri(new Uri(imgUri, UriKind.RelativeOrAbsolute));
            }
        }

        private void StackPanel_MouseMove(object sender, MouseEventArgs e)
		{
			var bc = new BrushConverter();
			this.sp1.Background = (Brush)bc.ConvertFrom("#424f7a");

		}

		private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
		{
			var bc = new BrushConverter();
			this.sp1.Background = (Brush)bc.ConvertFrom("#353D62");
		}
		private void gd2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            Xlkc_SelecetOK();
        }

        /// <summary>
        /// Returns the seconds strictly between the stored point at exactly ticks and the stored
        /// point before it, with FTP percent interpolated along a straight line. If there is no
        /// point at ticks, or ticks is 0 with nothing earlier, the result is an empty list.
        /// </summary>
        public List<Model.CourseDataVerbose> TargetPowerPercent(int ticks)
		{
			List<Model.CourseDataVerbose> result = new List<Model.CourseDataVerbose>();
			Model.CourseData point = null;
			var atTicks = from a in vm.Data.cdlist where a.Seconds == ticks select a;
			if (atTicks.ToList().Count > 0)
			{
				point = atTicks.ToList()[0];
			}
			if (point == null)
			{
				return result;
			}
			var before = from a in vm.Data.cdlist where a.Seconds < ticks select a;
			int i = 0;
			if (before == null || before.ToList().Count == 0)
			{
				// With no earlier point, the seconds from 1 up to ticks minus 1 all take the
				// point's own percent: ticks 4 gives seconds 1, 2 and 3.
				if(ticks == 0) {
					return result;
                }
				TimeSpan ts = new TimeSpan(0, 0, ticks);
				i = (int)ts.TotalSeconds - 1;
				for (int j = i; j > 0; j--)
				{
					var sec = (int)ts.TotalSeconds - j;
					Model.CourseDataVerbose a = new Model.CourseDataVerbose();
					a.FtpPercent = point.FtpPercent;
					a.Seconds = sec;
					result.Add(a);
				}
			}
			else
			{

				// The last earlier point in cdlist order serves as the start of the segment.
				var previous = before.ToList()[before.ToList().Count - 1];
				TimeSpan pointTime = new TimeSpan(0, 0, point.Seconds);
				TimeSpan previousTime = new TimeSpan(0, 0, previous.Seconds);
				i = (int)(pointTime.TotalSeconds - previousTime.TotalSeconds) - 1;
				// Example: previous at 10 s with 50 and point at 14 s with 70 gives i = 3 and
				// slope 5, so seconds 11, 12 and 13 get 55, 60 and 65.
				double slope = (point.FtpPercent - previous.FtpPercent) / (i + 1.0);
				for (int j = i; j > 0; j--)
				{
					var sec = (int)pointTime.TotalSeconds - j;

					var percent = previous.FtpPercent + slope * (sec - previousTime.TotalSeconds);
					Model.CourseDataVerbose a = new Model.CourseDataVerbose();
					a.FtpPercent = (float)percent;
					a.Seconds = sec;

					result.Add(a);
				}
			}
			return result;
		}

        private void Xlkc_SelecetOK()
        {
            // A row that is already selected opens no detail popup.
            if (vm.IsSelected)
                return;

            V_WorkoutDetail xlxq = new V_WorkoutDetail(vm.Data);
            mainWindow.OpenPopup(xlxq, true);
        }
    }
}
