/*
 * Shows the details of one training plan, bound directly to the plan passed in, and lets the user
 * pick it for the group ride. Starting stores the plan on V_Prepare.Instance's view model, clears
 * the popups and navigates to the prepare screen, so a V_Prepare must already have been built.
 */
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.Services.Helper;

namespace Rhino.NortaRex.Views
{
    public partial class V_WorkoutDetail : View
    {
        private TrainingPlanData currDataModel;
        public int sfsc;
        /// <summary>
        /// 初始化控件
        /// </summary>
        public V_WorkoutDetail(TrainingPlanData model)
        {
            // Kept so the start button can hand this same plan to the prepare screen.
            currDataModel = model;
            this.DataContext = model;
            this.InitializeComponent();
            Loaded += UcWorkOutInfo_Loaded;
        }

        private void UcWorkOutInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // The width is set in code once the view has loaded.
            gdc1.Width = 940;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Border_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            btnStart.Focusable = false;
            V_Prepare.Instance.vm.Workout = currDataModel;
            mainWindow.ClearPopup();
            // Passes null as the view model. The workout travels through V_Prepare.Instance
            // instead.
            mainWindow.NavigateTo(MainWindow.nav.Prepare, null);
        }
    }
}
