/*
 * Keeps the wpDevices panel in step with AntConnector's discovered devices, showing one card per
 * trainer or user. refreshView runs on the UI thread from three places: a one-second timer that
 * runs only while the view is visible, a start-up thread, and the refresh button. It drops cards
 * whose device has gone and re-appends a CardAddUser as the last child; it adds trainer cards only
 * when asked. cardsHistory keeps the view models of the CardPrepare2 cards, so that when the USB
 * receiver returns, ReLinkHistoryCard can rebuild and reconnect those cards within the free
 * channel count. A second timer disconnects trainers that have gone quiet.
 */
using Rhino.NortaRex.Devices;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.ViewModels;
using Rhino.NortaRex.Views.Cards;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Rhino.NortaRex.Views
{
    /// <summary>
    ///     V_Cards.xaml 的交互逻辑
    /// </summary>
    public partial class V_Cards : View
    {
        public enum panelState
        {
            RecordDisplay,
            RaceFactory,
            Config,
            Racing,
            PostRaceDisplay,
            PostRaceResults,
            ScreenSaverRecordDisplay
        }

        public AntConnector antConnector;
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed view rather
        /// than building another.
        /// </summary>
        private static V_Cards _instance;
        /// <summary>
        /// Rebuilt by AddCardToHistoryList and read by ReLinkHistoryCard. UsbDisLink leaves it
        /// untouched, so the cards can be rebuilt after the receiver comes back.
        /// </summary>
        public List<VM_Card> cardsHistory = new List<VM_Card>();
        private Storyboard sb;
        public panelState PanelState;
        /// <summary>
        /// Elapsed fires on a thread-pool thread, which is why refreshView marshals its work
        /// through Dispatcher.Invoke.
        /// </summary>
        private System.Timers.Timer updateTimer = new System.Timers.Timer(1000);
        public VM_Cards vm;

        public V_Cards()
        {
            InitializeComponent();
            _instance = this;
            antConnector = AntConnector.Instance();
            // A lost receiver clears the cards; when it is back, the cards are re-linked.
            antConnector.UsbStateChanged += found => Dispatcher.Invoke(() =>
            {
                if (found) ReLinkHistoryCard(); else UsbDisLink();
            });
            ColumnDefinition_menuCol.Width = new GridLength(1, GridUnitType.Star);

            sb = FindResource("Storyboard1") as Storyboard;
            sb.Begin();

            updateTimer.Elapsed += updateTimer_Elapsed;
            vm = new VM_Cards();
            DataContext = vm;

            // Calls refreshView(false) about 1, 2, 3 and 5 seconds after construction and ends the
            // thread by Abort as soon as the connector reports IsAvailable after a call. It never
            // adds cards, only tidies the panel and updates the receiver indicator.
            var refreshThread = new Thread(() =>
            {
                Thread.Sleep(1000);
                refreshView(false);
                if (antConnector.IsAvailable) Thread.CurrentThread.Abort();
                Thread.Sleep(1000);
                refreshView(false);
                if (antConnector.IsAvailable) Thread.CurrentThread.Abort();
                Thread.Sleep(1000);
                refreshView(false);
                if (antConnector.IsAvailable) Thread.CurrentThread.Abort();
                Thread.Sleep(2000);
                refreshView(false);
                if (antConnector.IsAvailable) Thread.CurrentThread.Abort();
            });
            refreshThread.Start();

            // Not kept in a field; once a second it scans the panel's CardPrepare2 cards for
            // connected trainers whose last message is too old.
            var timer_searchDevice = new System.Timers.Timer
            {
                Interval = 1000
            };
            timer_searchDevice.Elapsed += (s, e) =>
            {
                App.Current.Dispatcher.Invoke(() =>
                {
                    var collection = wpDevices.Children;
                    for (int i = 0; i < collection.Count; i++)
                        if (collection[i] is CardPrepare2 tmpCard)
                            if (tmpCard.vm.Device_Trainer != null &&
                                tmpCard.vm.Device_Trainer.State == DeviceState.Connected)
                            {
                                var ts = DateTime.Now - tmpCard.vm.Device_Trainer.lastMsgTime;
                                // Only a silence of more than 10 and less than 15 seconds triggers
                                // the disconnect. With one-second ticks, a trainer that stops
                                // sending is met by a tick between about 10 and 11 seconds. A
                                // trainer last heard 20 s ago falls outside the window and is left
                                // alone.
                                if (ts.TotalSeconds > 10 && ts.TotalSeconds < 15)
                                {
                                    tmpCard.vm.Device_Trainer.Disconnect();
                                    // Removes the discovered entry with the trainer's device
                                    // number and type; a power entry with the same number stays.
                                    antConnector.discoveredDevices.Remove(antConnector.discoveredDevices.Where(x =>
                                            x.searchProfile.deviceNumber == tmpCard.vm.Device_Trainer.searchProfile
                                                .deviceNumber && x.searchProfile.deviceType == tmpCard.vm.Device_Trainer.searchProfile.deviceType)
                                        .SingleOrDefault());
                                    // Clearing the reference stops later ticks from matching this
                                    // card again.
                                    tmpCard.vm.Device_Trainer = null;
                                }
                            }
                });
            };
            timer_searchDevice.Start();
        }

        /// <summary>
        /// Creates a view lazily if none has been constructed yet; the setter does nothing, so
        /// assignment has no effect.
        /// </summary>
        public static V_Cards Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new V_Cards();
                return _instance;
            }
            private set { }
        }

        /// <summary>
        /// Ties updateTimer to visibility, so periodic refreshes happen only while the control is
        /// shown; vm.Msg records which way it changed.
        /// </summary>
        private void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool) //如果这个control 显示了，就打开timer
            {
                if ((bool) e.NewValue)
                {
                    vm.Msg = "Control_IsVisibleChanged true";
                    EnableDisplayUpdate();
                }
                else
                {
                    vm.Msg = "Control_IsVisibleChanged false";
                    DisableDisplayUpdate();
                }
            }
        }

        private void EnableDisplayUpdate()
        {
            updateTimer.Start();
        }

        private void DisableDisplayUpdate()
        {
            updateTimer.Stop();
        }

        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            refreshView(false);
        }

        private delegate void UpdateUIDelegate();


        /// <summary>
        /// The timers pass addCard false, so they only remove stale cards and refresh the
        /// indicator. Button_Click uses the default true, which also creates a CardPrepare2 for
        /// each discovered trainer that no card holds yet.
        /// </summary>
        public void refreshView(bool addCard = true)
        {
            Dispatcher.Invoke(() =>
            {
                //remove card not exist but add it to list
                for (var i = 0; i < antConnector.discoveredDevices.Count; i++)
                    for (var ii = 0; ii < 10; ii++)
                    {
                        //处理 trainer 模式 加入了 power 设备
                        var dsAntPlus = antConnector.discoveredDevices[i];
                        // Only trainer entries can create cards here; other sensor types affect
                        // the panel only through the removal pass below.
                        if (dsAntPlus.Sensor == SensorType.Trainer)
                        {
                            var multTrainer_and_power = antConnector.discoveredDevices.Count(d =>
                                                            d.searchProfile.deviceNumber ==
                                                            dsAntPlus.searchProfile.deviceNumber) > 1 &&
                                                        dsAntPlus.Sensor == SensorType.Power;

                            var isFind = false;
                            // A card counts as holding this trainer when its trainer's device
                            // number equals the discovered entry's; the device type is not
                            // compared.
                            foreach (Card c in wpDevices.Children)
                            {
                                if (c.vm?.Device_Trainer?.searchProfile.deviceNumber ==
                                    dsAntPlus.searchProfile.deviceNumber)
                                {
                                    isFind = true;
                                    if (!multTrainer_and_power)
                                        break; //如果不是多设备中trainer和power为同一编号，就结束（跳出循环）
                                    wpDevices.Children.Remove(c);
                                    UserColors.Recover(c.vm.ColorStr);
                                    break;
                                }
                            }

                            // A new card is made only when no existing card matched, so a trainer
                            // already on a card is not duplicated.
                            if (!isFind && !multTrainer_and_power)
                                if (addCard)
                                {
                                    var newCard = new CardPrepare2(antConnector, dsAntPlus);
                                    wpDevices.Children.Add(newCard);
                                    // Re-snapshots every CardPrepare2, including the one just
                                    // added.
                                    AddCardToHistoryList(newCard.vm);
                                }
                        }
                    }

                // Removes every CardAddUser and every card whose device is no longer discovered,
                // returning its colour to UserColors. It walks back, so a removal skips no child.
                for (var i = wpDevices.Children.Count - 1; i >= 0; i--)
                    if (wpDevices.Children[i] is Card c)
                    {
                        // Any CardAddUser is taken out here and a fresh one is appended at the
                        // end, so the panel ends with exactly one, in last place.
                        if (c is CardAddUser)
                            wpDevices.Children.Remove(c);
                        else if (c.device != null && !antConnector.discoveredDevices.Any(d => d == c.device))
                        {
                            wpDevices.Children.Remove(c);
                            UserColors.Recover(c.vm.ColorStr);
                        }
                    }

                //更新提示图片的显示状态
                imgLoad.Visibility = antConnector.IsAvailable ? Visibility.Visible : Visibility.Collapsed;
                // Mirrors the receiver state into the view model for bindings, alongside the
                // imgLoad visibility set just above.
                vm.HasUsb = antConnector.IsAvailable;
                // keep the CardAddUser always at the end
                wpDevices.Children.Add(new CardAddUser(antConnector));
            });
        }

        /// <summary>
        /// Returns the users of all non-CardAddUser cards in panel order, skipping cards with no
        /// user; it gives an empty list when none are set.
        /// </summary>
        public List<t_user> GetSelectedUsers()
        {
            var res = new List<t_user>();
            var collection = wpDevices.Children;
            for (var i = 0; i < collection.Count; i++)
                if (collection[i] is Card tmpCard)
                    if (!(tmpCard is CardAddUser))
                        if (tmpCard.vm.User != null)
                            res.Add(tmpCard.vm.User);
            return res;
        }

        /// <summary>
        /// Collects up to four devices per card, always in the order heart rate, cadence, power,
        /// trainer, skipping empty slots.
        /// </summary>
        public List<ds_AntPlus> GetSelectedDevices()
        {
            var res = new List<ds_AntPlus>();
            var collection = wpDevices.Children;
            for (var i = 0; i < collection.Count; i++)
                if (collection[i] is Card tmpCard)
                    if (!(tmpCard is CardAddUser))
                    {
                        if (tmpCard.vm.Device_HeartRate != null)
                            res.Add(tmpCard.vm.Device_HeartRate);
                        if (tmpCard.vm.Device_Cadence != null)
                            res.Add(tmpCard.vm.Device_Cadence);
                        if (tmpCard.vm.Device_Power != null)
                            res.Add(tmpCard.vm.Device_Power);
                        if (tmpCard.vm.Device_Trainer != null)
                            res.Add(tmpCard.vm.Device_Trainer);
                    }

            return res;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            refreshView();
        }

        /// <summary>
        /// Builds a card with no device for the given user. It inserts at Count - 1, so the card
        /// lands before the trailing CardAddUser; the panel must hold at least one child.
        /// </summary>
        public void InsertCard(t_user u)
        {
            var collection = wpDevices.Children;
            var tmpCard = new CardPrepare2(antConnector, false);
            tmpCard.vm.User = u;
            collection.Insert(collection.Count - 1, tmpCard);
            AddCardToHistoryList(tmpCard.vm);
        }

        /// <summary>
        /// Removes children from the front until one is left, disconnecting each card's devices and
        /// returning its colour. When refreshView has left a CardAddUser last, that is the child
        /// that remains. Every removed child must be a Card, because c is used without a null
        /// check.
        /// </summary>
        public void UsbDisLink()
        {
            Dispatcher.Invoke(() =>
            {
                var collection = wpDevices.Children;
                while (collection.Count > 1)
                {
                    var c = collection[0] as Card;
                    c.vm.DisconnectAll();
                    collection.Remove(c);
                    UserColors.Recover(c.vm.ColorStr);
                }
            });
        }

        /// <summary>
        /// Rebuilds the snapshot from scratch rather than appending: every CardPrepare2 in panel
        /// order, wherever the CardAddUser stands.
        /// </summary>
        public void AddCardToHistoryList(VM_Card c = null)
        {
            cardsHistory.Clear();
            var collection = wpDevices.Children;
            for (var i = 0; i < collection.Count; i++)
                if (collection[i] is CardPrepare2 tmpCard)
                    cardsHistory.Add(tmpCard.vm);
        }

        /// <summary>
        /// Works in two passes over cardsHistory. The first pass handles each of the four device
        /// slots: a slot whose device number is still discovered is disconnected if it is connected
        /// or searching, and a slot that has vanished is cleared from the view model. After a
        /// pause, the second pass builds a new CardPrepare2 from each saved view model, connects
        /// its devices and inserts the card. Both passes stop once every channel is in use.
        /// </summary>
        public void ReLinkHistoryCard()
        {
            if (cardsHistory.Count == 0) return;
            //recover paring
            for (var i = 0; i < cardsHistory.Count; i++)
            {
                // For example, with four channels and four in use, no further history card is
                // processed.
                if (antConnector.usedChannels.Count == antConnector._channels.Count) break;
                var vm_Card = cardsHistory[i];
                //Trainer unlink
                if (antConnector.usedChannels.Count < antConnector._channels.Count && vm_Card.Device_Trainer != null)
                {
                    // Matches on device number alone, against any discovered entry, whatever its
                    // type.
                    if (antConnector.discoveredDevices.Any(x =>
                        x.searchProfile.deviceNumber == cardsHistory[i].Device_Trainer.searchProfile.deviceNumber))
                    {
                        if (vm_Card.Device_Trainer.State == DeviceState.Connected ||
                            vm_Card.Device_Trainer.State == DeviceState.Searching)
                            vm_Card.Device_Trainer.Disconnect();
                    }
                    else
                    {
                        vm_Card.Device_Trainer = null;
                    }
                }

                //Power unlink
                if (antConnector.usedChannels.Count < antConnector._channels.Count && vm_Card.Device_Power != null)
                {
                    if (antConnector.discoveredDevices.Any(x =>
                        x.searchProfile.deviceNumber == cardsHistory[i].Device_Power.searchProfile.deviceNumber))
                    {
                        if (vm_Card.Device_Power.State == DeviceState.Connected ||
                            vm_Card.Device_Power.State == DeviceState.Searching)
                            vm_Card.Device_Power.Disconnect();
                    }
                    else
                    {
                        vm_Card.Device_Power = null;
                    }
                }

                //Cadence unlink
                if (antConnector.usedChannels.Count < antConnector._channels.Count && vm_Card.Device_Cadence != null)
                {
                    if (antConnector.discoveredDevices.Any(x =>
                        x.searchProfile.deviceNumber == cardsHistory[i].Device_Cadence.searchProfile.deviceNumber))
                    {
                        if (vm_Card.Device_Cadence.State == DeviceState.Connected ||
                            vm_Card.Device_Cadence.State == DeviceState.Searching)
                            vm_Card.Device_Cadence.Disconnect();
                    }
                    else
                    {
                        vm_Card.Device_Cadence = null;
                    }
                }

                //HeartRate unlink
                if (antConnector.usedChannels.Count < antConnector._channels.Count && vm_Card.Device_HeartRate != null)
                {
                    if (antConnector.discoveredDevices.Any(x =>
                        x.searchProfile.deviceNumber == cardsHistory[i].Device_HeartRate.searchProfile.deviceNumber))
                    {
                        if (vm_Card.Device_HeartRate.State == DeviceState.Connected ||
                            vm_Card.Device_HeartRate.State == DeviceState.Searching)
                            vm_Card.Device_HeartRate.Disconnect();
                    }
                    else
                    {
                        vm_Card.Device_HeartRate = null;
                    }
                }
            }

            // The pause sits between disconnecting and reconnecting. When this is called from the
            // UsbStateChanged handler it runs inside Dispatcher.Invoke, so the UI thread waits out
            // the second.
            Thread.Sleep(1000);

            //relink to cards
            for (var i = 0; i < cardsHistory.Count; i++)
            {
                if (antConnector.usedChannels.Count == antConnector._channels.Count) break;

                var vm_Card = cardsHistory[i];
                // The device slots are read back from newCard.vm, which is built from the saved
                // view model after the first pass has cleared any vanished devices.
                var newCard = new CardPrepare2(antConnector, vm_Card);
                //connect device
                if (antConnector.usedChannels.Count < antConnector._channels.Count && newCard.vm.Device_Trainer != null)
                    newCard.vm.Device_Trainer.Connect();
                if (antConnector.usedChannels.Count < antConnector._channels.Count && newCard.vm.Device_Power != null)
                    newCard.vm.Device_Power.Connect();
                if (antConnector.usedChannels.Count < antConnector._channels.Count && newCard.vm.Device_Cadence != null)
                    newCard.vm.Device_Cadence.Connect();
                if (antConnector.usedChannels.Count < antConnector._channels.Count && newCard.vm.Device_HeartRate != null)
                    newCard.vm.Device_HeartRate.Connect();

                // Before the trailing CardAddUser, where InsertCard and refreshView expect it.
                wpDevices.Children.Insert(wpDevices.Children.Count - 1, newCard);
            }
        }

        /// <summary>
        /// Asks the shared connector to look for a usable ANT device.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AntConnector.Instance().findUsableAntDevice();
        }
    }
}
