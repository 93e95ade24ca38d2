/*
 * Modal three-button dialog that reports its choice both as the ShowDialog result and through the
 * static cindex field. The no and discard borders both return false, so callers can tell them
 * apart only by cindex.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.NortaRex.Views
{
    public partial class WindowsOne
    {
        /// <summary>
        ///  0 ：未 保存
        ///  1 ：丢弃点击
        ///  2 ：保存点击
        /// </summary>
        public static int cindex;

        public WindowsOne()
        {
            InitializeComponent();
        }

        public static bool? Show()
        {
            var message = new WindowsOne();
            // Blocks until one of the borders closes the window.
            return message.ShowDialog();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mouse = sender as Border;
            // The choice comes from the clicked Border's XAML name; any other name leaves the
            // dialog open.
            switch (mouse.Name)
            {
                case "bdNo":
                    cindex = 0;
                    DialogResult = false;
                    Close();
                    break;
                case "bddiscard":
                    cindex = 1;
                    DialogResult = false;
                    Close();
                    break;
                case "bdYES":
                    cindex = 2;
                    DialogResult = true;
                    Close();
                    break;
            }
        }
    }
}
