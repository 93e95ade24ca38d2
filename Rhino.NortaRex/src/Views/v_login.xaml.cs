/*
 * Sign-in screen that restores the remembered phone and password, and may start an automatic
 * sign-in, then checks the input and calls the user service. On success it loads the user's rooms,
 * checks for an application update, saves the remember and auto-login choices, pulls course and
 * plan data and moves to the prepare page. LoginStart carries that whole sequence and is reached
 * from the constructor, the login button and the Enter key. Once an update has been applied,
 * HasUpdate makes every later attempt only offer a restart.
 */
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Helper.Extensions;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using Squirrel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Rhino.NortaRex.Views
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class V_Login : View
    {
        readonly Services.UserService _userService;
        readonly Services.WorkoutService _workoutService;
        readonly Services.GlobalSettingService _globalSettingService;
        public V_Login()
        {
            InitializeComponent();

            _userService = new Services.UserService();
            _workoutService = new Services.WorkoutService();
            _globalSettingService = new Services.GlobalSettingService();


            //初始化载入前保存的数据
            this.rememberPwd.IsChecked = _globalSettingService.GetValue<bool>("RememberPwd");
            this.autoLogin.IsChecked = _globalSettingService.GetValue<bool>("AutoLogin");
            // The stored credentials are read only when remember password was saved as on, and
            // auto-login is nested under that check, so it never runs without them.
            if (this.rememberPwd.IsChecked == true)
            {
                // The saved phone and password are protected for this Windows user.
                var saved = _globalSettingService.GetValue<string>("LoginInfo") ?? "";
                string loginInfo;
                try
                {
                    loginInfo = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved), null, DataProtectionScope.CurrentUser));
                }
                catch (CryptographicException)
                {
                    // A value saved before it was protected reads as it was; the next sign-in protects it.
                    loginInfo = saved.FromBase64String();
                }
                if (!string.IsNullOrWhiteSpace(loginInfo))
                {
                    // Splitting with a limit of two keeps any further commas in the password:
                    // "123,a,b" gives phone "123" and password "a,b".
                    this.txtPhone.Text = loginInfo.Split(new[] { ',' }, 2)[0];/*手机号码*/
                    this.txtPwd.TextBox.Password = loginInfo.Split(new[] { ',' }, 2)[1];/*密码*/
                    if (this.autoLogin.IsChecked == true)
                    {
                        // The task is started without being awaited, so the constructor returns
                        // while the sign-in runs.
                        LoginStart().GetAwaiter();
                    }
                }
            }

        }

        private void txtPhone_GotFocus(object sender, RoutedEventArgs e)
        {

        }
        private void txtPwdConver_LostFocus(object sender, RoutedEventArgs e)
        {
        }



        /// <summary>
        /// The button stays disabled until LoginStart finishes, which keeps a second click from
        /// starting another sign-in.
        /// </summary>
        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            await LoginStart();
            (sender as Button).IsEnabled = true;
        }
        static readonly object _lockLogin = new object();


        async Task LoginStart()
        {
            // After an update has been installed nothing else is done here; the user is only asked
            // to restart.
            if (HasUpdate)
            {
                var r = MsgBox.Show("版本已更新，请重启！", "确定", "提示");
                if (r.Value)
                {
                    RestartApp();
                }
                return;
            }
            //获取用户输入的电话号码
            this.txtPhone.Text = this.txtPhone.Text?.Trim();

            txtStatus.Text = "登录中";

            if (String.IsNullOrWhiteSpace(this.txtPhone.Text))
            {
                MsgBox.Show("请输入手机号！", "确定", "提示");
                txtStatus.Text = "";
                return;
            }

            if (String.IsNullOrWhiteSpace(this.txtPwd.Password))
            {
                MsgBox.Show("请输入密码！", "确定", "提示");
                txtStatus.Text = "";
                return;
            }

            txtStatus.Text = "登录中";
            // Login returns an empty or blank string on success and an error message otherwise,
            // which the else branch shows.
            var result = await _userService.Login(txtPhone.Text, txtPwd.Password);
            if (string.IsNullOrWhiteSpace(result))
            {
                PubCommData.CurrentUser = _userService.GetByPhone(txtPhone.Text);
                var myrooms = await new RoomService().GetMyList();
                this.mainWindow.myRoomList = myrooms;
                // Having no rooms only shows a notice, and sign-in continues.
                if(myrooms.Count <= 0){
                    MsgBox.Show("您不是功率房房主，无法使用团练版");

                }

                #region update
                //检测版本
                if (!IsDebug())
                {
                    txtStatus.Text = "检查更新";
                    // Skipped in debug builds. If an update is installed, the method stops here,
                    // before settings are saved or data is synced, and shows the restart panel.
                    if (await UpdateApp())
                    {
                        this.txtStatus.Visibility = Visibility.Collapsed;
                        this.hasUpdatePanel.Visibility = Visibility.Visible;
                        HasUpdate = true;
                        return;
                    }
                }
                #endregion update

                //记住密码
                _globalSettingService.Update("RememberPwd", this.rememberPwd.IsChecked.GetValueOrDefault().ToString());
                //自动登录
                _globalSettingService.Update("AutoLogin", this.autoLogin.IsChecked.GetValueOrDefault().ToString());
                if (this.rememberPwd.IsChecked == true)
                {
                    // The text "phone,password" is stored DPAPI-protected and Base64-encoded, the
                    // format the constructor reverses and splits on its first comma.
                    var loginInfoValue = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(this.txtPhone.Text + "," + this.txtPwd.Password), null, DataProtectionScope.CurrentUser));
                    _globalSettingService.Update("LoginInfo", loginInfoValue);

                }

                // Navigation waits for the sync, so the prepare page opens only after course and
                // plan data have been pulled.
                await Sync();
                txtStatus.Visibility = Visibility.Visible;
                mainWindow.NavigateTo(MainWindow.nav.Prepare);
            }
            else
            {
                txtStatus.Text = "";
                MsgBox.Show(result, "确定", "提示");
                return;
            }
        }

        private void ForgotPwd_Click(object sender, MouseButtonEventArgs e)
        {

        }

        private void Regist_Click(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Runs the sync on a thread-pool thread so the window stays responsive. Course records go
        /// first, then plan data, and each step is awaited before the next.
        /// </summary>
        private async Task Sync()
        {
            await Task.Run(async () =>
            {
                UpdateState("同步课程");
                await new WorkoutRecordService().Async(PubCommData.CurrentUser.Id);
                await new WorkoutRecordRankingService().Async(PubCommData.CurrentUser.Id);
                await new MemberWorkoutService().Async(PubCommData.CurrentUser.Id);

                UpdateState("同步计划");
                await new PlanService().Async();
                await new PlanRecordService().Async(PubCommData.CurrentUser.Id);
                await new PlanWeekRecordService().Async(PubCommData.CurrentUser.Id);
                await new PlanWorkoutRecordService().Async(PubCommData.CurrentUser.Id);
            });
        }
        void UpdateState(string state)
        {
            // The status text belongs to the UI thread, so updates from the sync are sent through
            // the dispatcher and wait until they are applied.
            Application.Current.Dispatcher.Invoke(() => { this.txtStatus.Text = state; });
        }




    /// <summary>
    /// Set only by LoginStart after a successful update and never reset within this view.
    /// </summary>
    private bool HasUpdate;


        /// <summary>
        /// 更新应用程序
        /// </summary>
        async Task<bool> UpdateApp()
        {
            // Releases are looked up under PvpReleases on the configured host, and the manager is
            // disposed when the check ends.
            using (var mgr = new Squirrel.UpdateManager(Services.Helper.ConfigHelper.Host + "/PvpReleases/"))
            {
                try
                {
                    var updateInfo = await mgr.UpdateApp();
                    // A non-null result means a newer release was applied, which needs a restart
                    // to take effect.
                    return updateInfo != null;
                }
                catch (Exception ex)
                {
                    // Errors are shown and reported as no update, so sign-in still goes on.
                    MsgBox.Show("error，请重试： " + ex.Message, "确定", "提示");
                }
                return false;
            }
        }

        private void restartApp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RestartApp();
        }
        private void RestartApp()
        {
            Squirrel.UpdateManager.RestartApp();

        }

        /// <summary>
        /// Treats the assembly as a debug build when its single DebuggableAttribute has JIT
        /// optimizing off and tracking on. With no such attribute it returns false.
        /// </summary>
        private static bool IsDebug()
        {
            var attribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(DebuggableAttribute), false);
            if (attribute == null || attribute.Length != 1) return false;

            var debuggableAttribute = attribute[0] as DebuggableAttribute;
            return debuggableAttribute.IsJITOptimizerDisabled && debuggableAttribute.IsJITTrackingEnabled;
        }

        private async void txtPwd_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter takes the button's place, so a sign-in already under way is not started twice.
            if (e.Key == Key.Return && btnLogin.IsEnabled)
            {
                btnLogin.IsEnabled = false;
                await LoginStart();
                btnLogin.IsEnabled = true;
            }
        }

        /// <summary>
        /// Auto-login needs the saved password, so turning it on also turns on remember password.
        /// </summary>
        private void autoLogin_Checked(object sender, RoutedEventArgs e)
        {
            this.rememberPwd.IsChecked = true;
        }
    }
}
