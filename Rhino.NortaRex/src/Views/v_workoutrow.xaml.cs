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

        public List<Model.CourseDataVerbose> TargetPowerPercent(int ticks)
		{
			List<Model.CourseDataVerbose> licdv = new List<Model.CourseDataVerbose>();
			Model.CourseData b = null;
			var z = from a in vm.Data.cdlist where a.Seconds == ticks select a;
			if (z.ToList().Count > 0)
			{
				b = z.ToList()[0];
			}
			if (b == null)
			{
				return licdv;
			}
			var y = from a in vm.Data.cdlist where a.Seconds < ticks select a;
			int i = 0;
			if (y == null || y.ToList().Count == 0)
			{
				if(ticks == 0) {
					return licdv;
                }
				TimeSpan ts = new TimeSpan(0, 0, ticks);
				i = (int)ts.TotalSeconds - 1;
				for (int j = i; j > 0; j--)
				{
					var sec = (int)ts.TotalSeconds - j;
					Model.CourseDataVerbose a = new Model.CourseDataVerbose();
					a.FtpPercent = (float)b.FtpPercent;
					a.Seconds = sec;
					licdv.Add(a);
				}
			}
			else
			{

				var b1 = y.ToList()[y.ToList().Count - 1];
				TimeSpan t1 = new TimeSpan(0, 0, b.Seconds);
				TimeSpan t2 = new TimeSpan(0, 0, b1.Seconds);
				i = (int)(t1.TotalSeconds - t2.TotalSeconds) - 1;
				double z1 = (b.FtpPercent - b1.FtpPercent) / (i + 1.0);
				for (int j = i; j > 0; j--)
				{
					var sec = (int)t1.TotalSeconds - j;

					var g = b1.FtpPercent + z1 * (sec - t2.TotalSeconds);
					Model.CourseDataVerbose a = new Model.CourseDataVerbose();
					a.FtpPercent = (float)g;
					a.Seconds = sec;

					licdv.Add(a);
				}
			}
			return licdv;
		}

        private void Xlkc_SelecetOK()
        {
            if (vm.IsSelected)
                return;

            V_WorkoutDetail xlxq = new V_WorkoutDetail(vm.Data);
            mainWindow.OpenPopup(xlxq, true);
        }
    }
}
