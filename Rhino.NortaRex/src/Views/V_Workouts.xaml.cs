/*
 * Lists workouts through VM_Workouts and can pin a course passed to the constructor: the course is
 * marked selected, shown in vSelect and stored in a static field. Scrolling near the bottom pages
 * in more rows. The four sort handlers each pass the matching sort to ViewModel.Sort. Typing in
 * the search box sends its text to SearchWord after a one-second pause.
 */
using Rhino.NortaRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.NortaRex.Views
{
    /// <summary>
    ///     V_Workouts.xaml 的交互逻辑
    /// </summary>
    public partial class V_Workouts : View
    {
        private VM_Workouts ViewModel;
        /// <summary>
        /// Static, so it is shared by every instance; a later constructor call without a course
        /// leaves the previous value here.
        /// </summary>
        private static VM_Course SelectedCourse;

        /// <summary>
        /// With no course given, vSelect and HasSeleted keep whatever state the XAML and the view
        /// model set.
        /// </summary>
        public V_Workouts(VM_Course selectedC = null)
        {
            InitializeComponent();
            ViewModel = new VM_Workouts();
            if (selectedC != null)
            {
                SelectedCourse = selectedC;
                SelectedCourse.IsSelected = true;
                vSelect.DataContext = SelectedCourse;
                vSelect.Visibility = Visibility.Visible;
                ViewModel.HasSeleted = true;
            }

            DataContext = ViewModel;
            filterView.DataContext = ViewModel.FilterViewModel;

            Unloaded += AllWorkoutsView_Unloaded;
        }

        private void AllWorkoutsView_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private bool isLoading = false;

        /// <summary>
        /// Loads more rows when the viewport comes within 150 px of the bottom. isLoading blocks
        /// re-entry while Load runs, and an offset of 0 (top or initial layout) is ignored.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (isLoading)
                return;
            if (e.VerticalOffset <= 0)
                return;
            if (e.ExtentHeight - (e.VerticalOffset + e.ViewportHeight) < 150)
            {
                isLoading = true;
                ViewModel.Load(false);
                isLoading = false;
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.Sort(ViewModel.NameSort);
        }

        private void TimeSort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.Sort(ViewModel.TimeSort);
        }

        private void UpdateSort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.Sort(ViewModel.UpdateSort);
        }

        private void HotSort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.Sort(ViewModel.HotSort);
        }

        private bool flagTextChanged = false;
        /// <summary>
        /// Only the first keystroke of a burst starts the delay, and later keystrokes return at
        /// once. After one second, whatever text is in the box at that moment is sent, so typing
        /// "abc" within the second sets SearchWord once, to "abc".
        /// </summary>
        private async void SearchKeyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (flagTextChanged)
                return;
            flagTextChanged = true;
            await System.Threading.Tasks.Task.Delay(1000);
            ViewModel.SearchWord = searchKeyword.Text;
            flagTextChanged = false;
        }

        private void OpenFilterView_Click(object sender, RoutedEventArgs e)
        {
            filterView.Visibility = Visibility.Visible;
        }
    }
}
