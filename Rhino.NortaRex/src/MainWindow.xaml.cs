/*
 * Hosts the application's single window: on first run it creates local data folders and copies a
 * packaged SQLite database into place, then shows the login view. NavigateTo puts one view at a
 * time into the main grid. It keeps the prepare and course views once created, but builds new
 * login and fight views on each visit. Popups stack in a separate grid whose background fades in
 * and out through two storyboards. A shared fading flag lets OpenPopup cancel a clear that
 * ClearPopup has already scheduled. Other code reaches the window through the static Instance.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.Services.Helper;
using Rhino.NortaRex.ViewModels;
using Rhino.NortaRex.Views;
using Squirrel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace Rhino.NortaRex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set in the constructor after InitializeComponent, so it stays null until the window has
        /// been built.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        public enum nav
        {
            Main,
            Login,
            Prepare,
            SelectCourse,
            Fight,
        }

        public List<Room> myRoomList = new List<Room>();
        public List<t_user> roomUsers = new List<t_user>();


        ViewModels.VM_Main vm = new ViewModels.VM_Main();

        public MainWindow()
        {
            var localAppPath = Path.Combine(UpdateManager.GetLocalAppDataDirectory(), "NortaRexData");
            // All of this setup runs only while the file at ConfigHelper.dbPath is missing.
            if (!File.Exists(ConfigHelper.dbPath))
            {
                System.IO.Directory.CreateDirectory(localAppPath);
                System.IO.Directory.CreateDirectory(localAppPath + "/WorkoutRecords");
                System.IO.Directory.CreateDirectory(localAppPath + "/Logs");
                System.IO.Directory.CreateDirectory(localAppPath + "/DataFile");

                // The seed database is read from the app-<version> folder, so vm.Version must name
                // an existing version folder or the copy throws; overwrite is true, so a file
                // already at the destination is replaced.
                string sourcePath = UpdateManager.GetLocalAppDataDirectory() + "/NortaRex/app-" + vm.Version + "/NortaRexData/container.sqlite";
                string destinationPath = ConfigHelper.dbPath;
                System.IO.File.Copy(sourcePath, destinationPath, true);
            }

            // Must run before NavigateTo and FindResource, since both need the named grids and the
            // XAML resources.
            InitializeComponent();
            Instance = this;
            NavigateTo(nav.Login);

            // The as-casts give null if a key is absent, and that would fail later when OpenPopup
            // or ClearPopup calls Begin.
            fadeIn = this.FindResource("sb-gdPopupBg-fadein") as Storyboard;
            fadeOut = this.FindResource("sb-gdPopupBg-fadeout") as Storyboard;
            this.DataContext = vm;
        }

        public Storyboard fadeIn;
        public Storyboard fadeOut;
        public int selectedRoomId;

        /// <summary>
        /// vm is used only by the Fight case, which casts it to VM_Prepare: any other type throws
        /// InvalidCastException, and null gives the fight view a null model.
        /// </summary>
        public void NavigateTo(nav n, object vm = null)
        {
            Action<View> changeMainView = delegate (View uc)
            {
                gdMain.Children.Clear();
                // For the Main case uc is null, so the grid is only emptied and no view is shown.
                if (uc is View u)
                {
                    gdMain.Children.Add(u);
                }
            };
            switch (n)
            {
                case nav.Main:
                    {
                        changeMainView(null);
                        break;
                    }

                case nav.Login:
                    {
                        // A new login view is built on each visit, so its inputs start fresh; the
                        // prepare and course views below are created once and kept, so their state
                        // survives navigation.
                        vLogin = new Views.V_Login();
                        changeMainView(vLogin);
                        break;
                    }
                case nav.Prepare:
                    {
                        if (vPrepare == null)
                        {
                            vPrepare = new V_Prepare(new ViewModels.VM_Prepare());
                        }
                        changeMainView(vPrepare);
                        break;
                    }
                case nav.SelectCourse:
                    {
                        if (vWorkouts == null)
                        {
                            vWorkouts = new V_Workouts(null);
                        }
                        changeMainView(vWorkouts);
                        break;
                    }
                case nav.Fight:
                    {
                        v_Fight = new V_Fight((VM_Prepare)vm);
                        changeMainView(v_Fight);
                        break;
                    }
            }
        }

        private Views.V_Login vLogin;
        private V_Prepare vPrepare;
        private V_Workouts vWorkouts;
        private V_Fight v_Fight;

        /// <summary>
        /// 最小化窗口
        /// </summary>
        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 最大化屏幕
        /// </summary>
        private void RbMax_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// 关闭程序
        /// </summary>
        private void RbClose_Click(object sender, RoutedEventArgs e)
        {
            var res = Views.MsgBox.Show("确定要退出吗？", "退出", "提示");
            if (res.Value)
            {
                Close();
            }
        }

        private void btnClosePopup_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        public void ClosePopup()
        {
            // With one popup the stack fades out and clears; with more, only the top one is
            // removed at once, with no animation.
            int count = gdPopup.Children.Count;
            if (count == 0) return;

            // Closing any popup makes the fight view's Web element visible again, even when other
            // popups stay on the stack.
            if (gdMain.Children.Count > 0 && gdMain.Children[0] is V_Fight v_)
            {
                v_.Web.Visibility = Visibility.Visible;
            }
            if (count > 1)
            {
                gdPopup.Children.RemoveAt(count - 1);
            }
            if (count == 1)
            {
                ClearPopup();
            }
        }

        public async void ClearPopup()
        {
            int count = gdPopup.Children.Count;
            if (count == 0) return;

            fadeOut.Begin();
            fadingOut = true;
            // The 400 ms wait matches the fade-out storyboard, so the popup stays visible until
            // the fade ends; changing one needs the other changed too. A popup opened during the
            // fade has already cleared the old one.
            await Task.Delay(400);
            // Clears only if OpenPopup has not reset the flag during the wait. Example: a popup
            // opened 200 ms in clears the old ones itself, so this step then leaves the new one
            // alone.
            if (fadingOut) { fadingOut = false; gdPopup.Children.Clear(); }
        }

        /// <summary>
        /// True from the start of a fade-out until its wait ends or OpenPopup takes over.
        /// </summary>
        private bool fadingOut;

        /// <summary>
        /// 显示Popup Dialog
        /// </summary>
        public void OpenPopup(UserControl view, bool showCloseBtn = true)
        {
            // The background fades in only for the first popup; later ones stack on top without
            // replaying it. Popups still fading out go at once.
            if (fadingOut) { fadingOut = false; gdPopup.Children.Clear(); }
            if (gdPopup.Children.Count == 0)
            {
                fadeIn.Begin();
            }
            gdPopup.Children.Add(view);

            // The close button is one shared control, so its visibility follows the most recently
            // opened popup.
            if (showCloseBtn)
            {
                btnClosePopup.Visibility = Visibility.Visible;
            }
            else
            {
                btnClosePopup.Visibility = Visibility.Collapsed;
            }
        }
    }
}
