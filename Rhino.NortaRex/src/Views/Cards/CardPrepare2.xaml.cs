/*
 * Code-behind for a second preparation card layout that can also be built without a device or
 * around an existing VM_Card. Device state changes reach the visual state through a Dispatcher
 * callback, while the deviceless variants may start in Connected directly. Besides the sensor
 * popups, it adds a trainer popup and updates the card history after the main operation. Its
 * delete button can also remove the whole card.
 */
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using Rhino.NortaRex.Devices;
using System;
using System.Windows.Input;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.ViewModels;

namespace Rhino.NortaRex.Views.Cards
{
    public partial class CardPrepare2
    {
        public CardPrepare2(AntConnector connector, ds_AntPlus device)
        {
            InitializeComponent();

            // Unlike CardPrepare1, no initial visual state is applied and no hover handlers are
            // attached.
            vm = new VM_Card(device, state => {
                try
                {
                    Dispatcher.Invoke(new Action(() => {
                        VisualStateManager.GoToState(this, state.ToString(), false);
                    }));
                }
                catch { }
            });

            DataContext = vm;
            antConnector = connector;
            this.device = device;
            vm.Device_Trainer = device;
        }

        AntConnector antConnector;

        public CardPrepare2(AntConnector antConnector, bool ifShelter = true)
        {
            InitializeComponent();
            // A null device is passed along with ifShelter; when ifShelter is false the card is
            // shown as Connected at once.
            vm = new VM_Card(null, state => {
                try
                {
                    Dispatcher.Invoke(new Action(() => {
                        VisualStateManager.GoToState(this, state.ToString(), false);
                    }));
                }
                catch { }
            }, ifShelter);
            vm.IfShelter = ifShelter;
            if (!ifShelter)
            {
                VisualStateManager.GoToState(this, "Connected", false);
            }
            DataContext = vm;
            this.antConnector = antConnector;
        }

        /// <summary>
        /// Wraps an existing view model instead of creating one, and always starts in the Connected
        /// visual state.
        /// </summary>
        public CardPrepare2(AntConnector antConnector, VM_Card vm)
        {
            InitializeComponent();
            this.vm = vm;
            VisualStateManager.GoToState(this, "Connected", false);
            DataContext = vm;
            this.antConnector = antConnector;
        }

        private void ImgAddUser_Click(object sender, MouseButtonEventArgs e)
        {
            V_SelectUser v = new V_SelectUser(vm);
            mainWindow.OpenPopup(v);
        }

        private void btnOperation_Click(object sender, RoutedEventArgs e)
        {
            vm.Execute();
            // After the operation runs, the history list is updated with a null argument.
            V_Cards.Instance.AddCardToHistoryList(null);
        }

        public void ImgDeleteUser_Click(object sender, MouseButtonEventArgs e)
        {
            // Two-step delete: a click with a user set only clears the user, and a click with no
            // user removes the card.
            if (vm.User != null)
            {
                vm.User = null;
            }
            else
            {
                //从列表中删除
                vm.DisconnectAll();
                // The colour in ColorStr is handed back to UserColors before the card leaves the
                // V_Cards panel and the history is updated.
                UserColors.Recover(vm.ColorStr);
                V_Cards.Instance.wpDevices.Children.Remove(this);
                V_Cards.Instance.AddCardToHistoryList(null);
            }
        }

        private void imgSmallTrainer_Click(object sender, MouseButtonEventArgs e)
        {
            // Only this layout offers a trainer selection popup.
            V_SelectDevice v = new V_SelectDevice(vm, antConnector, SensorType.Trainer);
            mainWindow.OpenPopup(v);
        }

        private void imgSmallPower_Click(object sender, MouseButtonEventArgs e)
        {
            V_SelectDevice v = new V_SelectDevice(vm, antConnector, SensorType.Power);
            mainWindow.OpenPopup(v);
        }

        private void imgSmallCadence_Click(object sender, MouseButtonEventArgs e)
        {
            V_SelectDevice v = new V_SelectDevice(vm, antConnector, SensorType.Cadence);
            mainWindow.OpenPopup(v);
        }

        private void imgSmallHeartRate_Click(object sender, MouseButtonEventArgs e)
        {
            V_SelectDevice v = new V_SelectDevice(vm, antConnector, SensorType.HeartRate);
            mainWindow.OpenPopup(v);
        }

        private void imgCardSelect_Click(object sender, MouseButtonEventArgs e)
        {
            vm.Selected = !vm.Selected;
            if (vm.Selected)
            {
                vm.SetColor();
            }
        }
    }
}
