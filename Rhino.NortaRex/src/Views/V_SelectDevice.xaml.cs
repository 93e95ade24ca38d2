/*
 * Popup view where the user picks a sensor device of one type for a card, or unlinks the current
 * one. The constructor builds a VM_SelectDevice from the card, connector and sensor type, binds it
 * as the DataContext and feeds the search box text into it. Linking first tries to connect the
 * device, while unlinking disconnects and clears the card's slot for that type; both paths then
 * add the card to the history list and close the popup.
 */
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.NortaRex.Views
{
    public partial class V_SelectDevice : View
    {
        private VM_SelectDevice vm;

        public V_SelectDevice(VM_Card c, AntConnector ac, SensorType t)
        {
            InitializeComponent();
            vm = new VM_SelectDevice(c, ac, t);
            this.DataContext = vm;
            // Every text change is copied into SearchWord, so the view model's filtering follows
            // the box.
            txtInput.TextChanged += (s, e) => { vm.SearchWord = txtInput.Text; };
            // Clicking the placeholder holder moves focus to the text box.
            tHolder.MouseDown += (s, e) => { txtInput.Focus(); };
        }

        private void BtnLink_Click(object sender, RoutedEventArgs e)
        {
            // The button lives inside a list item template, so ContainerFromElement is used to
            // find its ListBoxItem, whose Content is the row's item.
            var btn = (ListBoxItem)list.ContainerFromElement((Button)sender);
            var d = btn.Content as VM_SelectDevice.Item;

            // A row that is already selected is ignored, and if Connect returns false nothing is
            // linked and the popup stays open.
            if (!d.HasSelected)
            {
                if (d.Device.Connect())
                {
                    d.Link();
                    V_Cards.Instance.AddCardToHistoryList(vm.vmCard);
                    mainWindow.ClosePopup();
                }
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the box also clears SearchWord through the TextChanged handler.
            txtInput.Text = "";
        }

        private void btnUnLink_Click(object sender, RoutedEventArgs e)
        {
            // Only the device slot matching this popup's sensor type is disconnected and cleared;
            // any other type clears nothing but still records the card and closes the popup.
            switch (vm.SensorType)
            {
                case SensorType.Trainer:
                    vm.VM_card.Device_Trainer.Disconnect();
                    vm.VM_card.Device_Trainer = null;
                    vm.HasSelected = false;
                    break;
                case SensorType.Power:
                    vm.VM_card.Device_Power.Disconnect();
                    vm.VM_card.Device_Power = null;
                    vm.HasSelected = false;
                    break;
                case SensorType.Cadence:
                    vm.VM_card.Device_Cadence.Disconnect();
                    vm.VM_card.Device_Cadence = null;
                    vm.HasSelected = false;
                    break;
                case SensorType.HeartRate:
                    vm.VM_card.Device_HeartRate.Disconnect();
                    vm.VM_card.Device_HeartRate = null;
                    vm.HasSelected = false;
                    break;
                default:
                    break;
            }

            V_Cards.Instance.AddCardToHistoryList(vm.vmCard);
            mainWindow.ClosePopup();
        }

        private void BtnRefreshDevice_Click(object sender, MouseButtonEventArgs e)
        {
            // Rebuilds the device list in the view model.
            vm.ReSetItemList();
        }
    }
}
