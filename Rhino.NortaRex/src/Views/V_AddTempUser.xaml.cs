/*
 * Checks that a nickname is given and that FTP is an integer, then writes both into the first user
 * item of the select-user view and closes.
 */
using Rhino.NortaRex.Services;
using Rhino.NortaRex.ViewModels;
using System;
using System.Windows;
using Application = System.Windows.Application;

namespace Rhino.NortaRex.Views
{
    /// <summary>
    /// V_AddTempUser.xaml 的交互逻辑
    /// </summary>
    public partial class V_AddTempUser : Window
    {
        public V_AddTempUser()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only null or empty is rejected, so a nickname made only of spaces passes.
            if (string.IsNullOrEmpty(txtName.Text))
            {
                MsgBox.Show("请填写昵称", "确定", "提示");
                return;
            }
            // Both the check and the conversion trim the input, so " 250 " passes and stores 250.
            if (!int.TryParse(txtFtp.Text.Trim(), out _))
            {
                MsgBox.Show("请正确填写FTP", "确定", "提示");
                return;
            }
            // Needs V_SelectUser.Instance to be set and its ItemList to hold at least one entry;
            // otherwise this throws.
            V_SelectUser.Instance.vm.ItemList[0].User.Nickname = txtName.Text;
            V_SelectUser.Instance.vm.ItemList[0].User.FTP = Convert.ToInt32(txtFtp.Text.Trim());

            this.Close();
        }
    }
}
