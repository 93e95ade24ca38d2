/*
 * Popup view where the user picks a rider for a card, with the list filtered by the search box
 * text. A link button on a row links that user, adds the card to the history list and closes the
 * popup. The first row is a temporary rider who must be given a nickname in a dialog before
 * linking.
 */
using Rhino.NortaRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.NortaRex.Views
{
    public partial class V_SelectUser : View
    {
        public VM_SelectUser vm;
        public static V_SelectUser Instance;

        public V_SelectUser(VM_Card vm_card):base()
        {
            InitializeComponent();
            vm = new VM_SelectUser(vm_card);
            DataContext = vm;
            txtInput.TextChanged += (s, e) => { vm.SearchWord = txtInput.Text; };
            tHolder.MouseDown += (s, e) => { txtInput.Focus(); };
            // Each construction replaces the static reference, so Instance is the most recently
            // built view.
            Instance = this;

            // Each wheel event is raised again as a MouseWheel event on the list itself, so it
            // bubbles from the list to its ancestors.
            listBoxUser.PreviewMouseWheel += (object sender, MouseWheelEventArgs e) =>
            {

                var eargs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eargs.RoutedEvent = MouseWheelEvent;
                eargs.Source = sender;
                listBoxUser.RaiseEvent(eargs);
            };
        }

        private void BtnLink_Click(object sender, RoutedEventArgs e)
        {
            var btn = (ListBoxItem)listBoxUser.ContainerFromElement((Button)sender);
            var d = btn.Content as VM_SelectUser.Item;

            // The first item is the temporary rider: it is named first, and linked once it has a name.
            if (d == vm.ItemList[0])
            {
                new V_AddTempUser { Owner = mainWindow }.ShowDialog();
                // If the first row's user still has no nickname after the dialog, nothing is
                // linked and the popup stays open.
                if (string.IsNullOrEmpty(d.User.Nickname)) return;
            }

            if (!d.HasSelected)
            {
                d.Link();
                V_Cards.Instance.AddCardToHistoryList(vm.vmCard);
                mainWindow.ClosePopup();
            }
        }


        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text also resets SearchWord through the TextChanged handler, restoring
            // the full list.
            DataContext = vm;
            txtInput.Text = "";
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }
    }
}
