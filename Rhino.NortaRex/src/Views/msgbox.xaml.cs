/*
 * Shows a modal prompt owned by the main window, with a caption, message text, a renamable confirm
 * button and an optional cancel part. The static Show builds one, fills it through the wrapper
 * properties and blocks until a button closes it. Each button sets both DialogResult and the
 * shared static LastResult.
 */
using Rhino.NortaRex;
using System.Windows;

namespace Rhino.NortaRex.Views
{
    /// <summary>
    /// MsgBox.xaml 的交互逻辑
    /// </summary>
    public partial class MsgBox : Window
    {
        public MsgBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Declared in this class, so through a MsgBox reference it reads and writes the lblTitle
        /// text rather than the window caption.
        /// </summary>
        public string Title
        {
            get { return this.lblTitle.Text; }
            set { this.lblTitle.Text = value; }
        }
        public string Message
        {
            get { return this.txtPlanname.Text; }
            set { this.txtPlanname.Text = value; }
        }
        public string btnname
        {
            get { return this.btnName.Content.ToString(); }
            set { this.btnName.Content = value; }
        }

        public static bool LastResult { get; set; }

        /// <summary>
        /// 显示对话框
        /// </summary>
        /// <param name="msg">消息内容</param>
        /// <param name="title">标题，默认“提示”</param>
        /// <returns></returns>
        public static bool? Show(string msg, string btnname = "确定", string title = "提示", bool hideCancelBtn = false)
        {
            MsgBox msgWindow = new MsgBox();
            msgWindow.Title = title;
            msgWindow.Message = msg;
            msgWindow.btnname = btnname;
            msgWindow.Owner = MainWindow.Instance;
            // With bdNo collapsed, only the confirm button is offered.
            if (hideCancelBtn)
            {
                msgWindow.bdNo.Visibility = Visibility.Collapsed;
            }
            return msgWindow.ShowDialog();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Setting DialogResult ends ShowDialog, so Show returns true; LastResult keeps the
            // same answer for code that reads it later.
            this.DialogResult = true;
            LastResult = true;
            this.Close();
        }


        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.DialogResult = false;
            LastResult = false;
            this.Close();
        }
    }
}
