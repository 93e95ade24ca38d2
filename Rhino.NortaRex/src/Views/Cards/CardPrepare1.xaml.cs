/*
 * Code-behind for a preparation card bound to a VM_Card. With a device, the card follows the
 * device's state: the view model's callback switches the visual state on the UI thread, and the
 * constructor applies the current state at once. Hovering picks a hover state from the current
 * one, and leaving resets to NormalHover. Clicks open user or sensor selection popups, clear the
 * user, run the main operation, or toggle selection.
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
    public partial class CardPrepare1
    {
        public CardPrepare1(AntConnector connector, ds_AntPlus device)
        {
            InitializeComponent();

            // Act upon state change signals from the device
            vm = new VM_Card(device, state => {
                try
                {
                    // The state change runs through Dispatcher.Invoke so it happens on the card's
                    // UI thread; any exception from it is ignored.
                    Dispatcher.Invoke(new Action(() => {
                        VisualStateManager.GoToState(this, state.ToString(), false);
                    }));
                }
                catch { }
            });

            // Applies the device's present state so the card is correct before the first callback
            // arrives.
            VisualStateManager.GoToState(this, device.State.ToString(), false);

            DataContext = vm;
            antConnector = connector;
            this.device = device;
            vm.Device_Trainer = device;

            MouseEnter += DeviceView_MouseEnter;
            MouseLeave += DeviceView_MouseLeave;
        }

        AntConnector antConnector;
        public ds_AntPlus device;

        /// <summary>
        /// Card without a device: no state callback is passed and no visual state is set here.
        /// </summary>
        public CardPrepare1(AntConnector antConnector)
        {
            InitializeComponent();
            vm = new VM_Card();
            DataContext = vm;
            this.antConnector = antConnector;

            MouseEnter += DeviceView_MouseEnter;
            MouseLeave += DeviceView_MouseLeave;
        }

        private void DeviceView_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "NormalHover", false);
        }

        private void DeviceView_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseOverChecks();
        }

        private void MouseOverChecks()
        {
            VisualState state = State.CurrentState;
            // Hover states exist only for Disconnected and Connected; any other state, or none,
            // leaves the visual state unchanged.
            if (state?.Name == DeviceState.Disconnected.ToString())
            {
                VisualStateManager.GoToState(this, "DisconnectedHover", false);
            }
            else if (state?.Name == DeviceState.Connected.ToString())
            {
                VisualStateManager.GoToState(this, "ConnectedHover", false);
            }
        }

        private void btnOperation_Click(object sender, RoutedEventArgs e)
        {
            vm.Execute();
        }

        private void ImgAddUser_Click(object sender, MouseButtonEventArgs e)
        {
            V_SelectUser v = new V_SelectUser(vm);
            mainWindow.OpenPopup(v);
        }

        public void ImgDeleteUser_Click(object sender, MouseButtonEventArgs e)
        {
            vm.User = null;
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
            // SetColor runs only when the card becomes selected; deselecting leaves the colour as
            // it is.
            vm.Selected = !vm.Selected;
            if (vm.Selected)
            {
                vm.SetColor();
            }
        }
    }
}
