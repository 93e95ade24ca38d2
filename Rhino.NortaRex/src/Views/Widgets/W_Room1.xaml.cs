/*
 * Widget for one room in the room picker. Entering a room clears the user from every card in
 * V_Cards, records the room id on the main window, starts loading that room's users without
 * awaiting them, and closes the popup.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using System;
using System.Windows;

namespace Rhino.NortaRex.Views.Widgets
{
    public partial class W_Room1 : Widget
    {
        Room vm;

        /// <summary>
        /// This constructor picks up its Room from the DataContext whenever that is set.
        /// </summary>
        public W_Room1()
        {
            this.DataContextChanged += W_Room1_DataContextChanged;
        }

        public W_Room1(Room r)
        {
            InitializeComponent();
            vm = r;
            DataContext = vm;
            
        }

        private void W_Room1_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            vm = this.DataContext as Room;
        }
        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            var items = V_Cards.Instance.wpDevices.Children;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i] as Cards.Card;
                item.DeleteUser();
            }

            mainWindow.selectedRoomId = this.vm.Id;
            // Not awaited: the popup closes at once, and mainWindow.roomUsers is set only when the
            // request completes.
            this.LoadUserAsync();
            

            mainWindow.ClosePopup();
        }

        private async System.Threading.Tasks.Task LoadUserAsync()
        {
            var service = new RoomService();
            var users = await service.GetRoomUsers(mainWindow.selectedRoomId);
            mainWindow.roomUsers = users;
        }
    }
}
