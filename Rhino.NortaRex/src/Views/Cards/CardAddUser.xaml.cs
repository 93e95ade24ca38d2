/*
 * Card that opens the user-selection popup when clicked, but only while the ANT+ connector reports
 * it is available; otherwise it shows a message asking to check the receiver.
 */
using System.Windows;
using System.Windows.Input;

namespace Rhino.NortaRex.Views.Cards
{
    public partial class CardAddUser : Card
    {
        /// <summary>
        /// The connector goes into the base Card field that Grid_MouseUp checks.
        /// </summary>
        public CardAddUser(AntConnector a)
        {
            this.antConnector = a;
            this.InitializeComponent();
        }

        #region 选择用户 

        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (antConnector.IsAvailable)
            {
                V_SelectUser v = new V_SelectUser(null);
                mainWindow.OpenPopup(v);
            }
            else
            {
                MsgBox.Show("请检查是否连接了ant+接收器");
            }


        }

        #endregion


    }
}
