/*
 * Backs the dialog for choosing an ANT+ device of one sensor type for one card. The constructor
 * records the card, the sensor type and the connector, and reads from the card whether that type
 * already has a device; if so, it shows that device's number and large image. It then builds the
 * list. ReSetItemList keeps the discovered devices of that type whose number contains the search
 * text and marks those already chosen on any card; changing SearchWord runs it again. An Item's
 * Link puts its device into the card slot that matches its sensor type.
 */
using Rhino.NortaRex.Devices;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rhino.NortaRex.ViewModels
{
    /// <summary>
    /// 選擇設備
    /// </summary>
    public class VM_SelectDevice : VM
    {
        public ObservableCollection<Item> ItemList { get; set; } = new ObservableCollection<Item>();
        private bool _HasSelected = false;
        /// <summary>
        /// Read by every ReSetItemList call, so it must be set before the first one; the
        /// constructor sets it before calling.
        /// </summary>
        public AntConnector antConnector;
        public VM_Card vmCard;

        /// <summary>
        /// One discovered device row; HasSelected drives the button text, and SensorType, ImgStr
        /// and Id all follow Device.
        /// </summary>
        public class Item : VM
        {
            public Item(VM_Card c, ds_AntPlus d, bool hasLinked)
            {
                this.VM_card = c;
                this.Device = d;
                this.HasSelected = hasLinked;
            }

            private VM_Card _vm_card;
            public VM_Card VM_card
            {
                get
                {
                    return _vm_card;
                }

                set
                {
                    this.RaiseAndSetIfChanged(ref _vm_card, value);
                }
            }

            private ds_AntPlus _Device;
            public ds_AntPlus Device
            {
                get
                {
                    return _Device;
                }

                set
                {
                    this.RaiseAndSetIfChanged(ref _Device, value);
                    // SensorType's own setter is empty, so the value is written to its backing
                    // field here and the change is raised under its name; ImgStr and Id derive
                    // from Device and are raised too. A null Device leaves SensorType as it was.
                    if (value != null)
                    {
                        this.RaiseAndSetIfChanged(ref _sensorType, value.Sensor, "SensorType");
                        RaisePropertyChanged("ImgStr");
                        RaisePropertyChanged("Id");
                    }

                }
            }


            private SensorType _sensorType;
            public SensorType SensorType
            {
                get
                {
                    return _sensorType;
                }
                private set
                {

                }
            }

            /// <summary>
            /// 將選中的設備連接至對應卡片
            /// </summary>
            public void Link()
            {
                // Only the four handled types change a slot; any other SensorType leaves the card
                // as it is. HasSelected is not changed here.
                switch (this.SensorType)
                {
                    case SensorType.Trainer:
                        this.VM_card.Device_Trainer = this.Device;
                        break;
                    case SensorType.Power:

                        this.VM_card.Device_Power = this.Device;
                        break;
                    case SensorType.Cadence:

                        this.VM_card.Device_Cadence = this.Device;
                        break;
                    case SensorType.HeartRate:

                        this.VM_card.Device_HeartRate = this.Device;
                        break;
                }
            }

            /// <summary>
            /// 圖片路徑
            /// </summary>
            public string ImgStr
            {
                get
                {
                    // Small icon per sensor type; an unhandled type falls back to the trainer
                    // icon.
                    switch (SensorType)
                    {
                        case SensorType.Trainer:
                            return "/Images/2-0-弹窗-小骑行台.png";
                        case SensorType.Power:
                            return "/Images/2-0-弹窗-小功率.png";

                        case SensorType.Cadence:

                            return "/Images/2-0-弹窗-小踏频.png";
                        case SensorType.HeartRate:

                            return "/Images/2-0-弹窗-小心率计.png";
                        default:
                            return "/Images/2-0-弹窗-小骑行台.png";
                    }
                }
                private set
                {

                }
            }

            /// <summary>
            /// 設備Id
            /// </summary>
            public string Id
            {
                get
                {
                    // Reads through Device with no null check, so it needs Device to be set.
                    return Device.searchProfile.deviceNumber.ToString();
                }
                private set { }
            }


            /// <summary>
            /// 連接按鈕文字
            /// </summary>
            public string BtnContent
            {
                get
                {
                    // Returns the first text while HasSelected is false and the second once it is
                    // true; the HasSelected setter raises this property so a bound button updates.
                    if (!HasSelected)
                    {
                        return "连接";

                    }
                    else
                    {
                        return "已连接";
                    }
                }
                private set { }
            }


            private bool _hasSelected;
            public bool HasSelected
            {
                get
                {
                    return _hasSelected;
                }
                set
                {
                    this.RaiseAndSetIfChanged(ref _hasSelected, value);
                    RaisePropertyChanged("BtnContent");
                }
            }

        }

        /// <summary>
        /// Starts as the large trainer image and keeps it whenever the card has no device for the
        /// chosen type.
        /// </summary>
        private string _ImgStr = "/Images/2-0-弹窗-大骑行台.png";
        public string ImgStr
        {
            get
            {
                return _ImgStr;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _ImgStr, value);
            }
        }

        /// <summary>
        /// Stays empty unless the card already has a device for the chosen sensor type.
        /// </summary>
        private string _DeviceId = "";
        public string DeviceId
        {
            get
            {
                return _DeviceId;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _DeviceId, value);
            }
        }
        /// <summary>
        /// Set once by the constructor from the card's Has flag for the chosen type.
        /// </summary>
        public bool HasSelected
        {
            get
            {
                return _HasSelected;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _HasSelected, value);
            }
        }

        private string _searchWord = "";
        public string SearchWord
        {
            get
            {
                return _searchWord;
            }

            // Each change of the search text rebuilds ItemList at once, so every keystroke runs a
            // full pass over the discovered devices.
            set
            {
                this.RaiseAndSetIfChanged(ref _searchWord, value);
                ReSetItemList();
            }
        }

        private VM_Card _vm_card;
        public VM_Card VM_card
        {
            get
            {
                return _vm_card;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _vm_card, value);
            }
        }
        private SensorType _sensorType;
        public SensorType SensorType
        {
            get
            {
                return _sensorType;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _sensorType, value);
            }
        }

        /// <summary>
        /// VM_card, SensorType and antConnector are set before ReSetItemList because it reads all
        /// three.
        /// </summary>
        public VM_SelectDevice(VM_Card c, AntConnector ac, SensorType t)
        {
            this.VM_card = c;
            this.SensorType = t;
            this.antConnector = ac;
            switch (t)
            {
                case SensorType.Trainer:
                    this.HasSelected = c.HasTrainer;
                    // The card's device is read only when its Has flag is true, so that flag must
                    // be true only when the matching device is set.
                    if (this.HasSelected)
                    {
                        this.DeviceId = c.Device_Trainer.searchProfile.deviceNumber.ToString();
                        ImgStr = "/Images/2-0-弹窗-大骑行台.png";
                    }

                    break;
                case SensorType.Power:

                    this.HasSelected = c.HasPower;
                    if (this.HasSelected)
                    {
                        this.DeviceId = c.Device_Power.searchProfile.deviceNumber.ToString();
                        ImgStr = "/Images/2-0-弹窗-大功率计.png";
                    }
                    break;
                case SensorType.Cadence:

                    this.HasSelected = c.HasCadence;
                    if (this.HasSelected)
                    {
                        this.DeviceId = c.Device_Cadence.searchProfile.deviceNumber.ToString();
                        ImgStr = "/Images/2-0-弹窗-大踏频.png";
                    }
                    break;
                case SensorType.HeartRate:

                    this.HasSelected = c.HasHeartRate;
                    if (this.HasSelected)
                    {
                        this.DeviceId = c.Device_HeartRate.searchProfile.deviceNumber.ToString();
                        ImgStr = "/Images/2-0-弹窗-大心率计.png";
                    }
                    break;
            }
            ReSetItemList();
        }


        /// <summary>
        /// 將抓到的可連接設備加入列表
        /// </summary>
        public void ReSetItemList()
        {
            this.ItemList.Clear();
            // Devices already chosen on any card, used below to mark matching rows as linked.
            List<ds_AntPlus> list = V_Cards.Instance.GetSelectedDevices();

            for (int i = 0; i < this.antConnector.discoveredDevices.Count; i++)
            {
                ds_AntPlus dr = antConnector.discoveredDevices[i];
                // The device number is matched as decimal text containing the trimmed, lower-cased
                // search word; e.g. a search of " 12 " keeps device 31245, and an empty search
                // keeps every device of the type.
                if (dr.Sensor == this.SensorType && dr.searchProfile.deviceNumber.ToString().Contains(SearchWord.Trim().ToLower()))
                {
                    if (SensorType == SensorType.Power && dr.Sensor == SensorType.Trainer)
                    {
                        continue;

                    }
                    // Linked means some card already holds a device with the same number, not
                    // necessarily this card.
                    bool HasLinked = list.Any(x => x.searchProfile.deviceNumber.ToString() == dr.searchProfile.deviceNumber.ToString());
                    Item item = new Item(VM_card, dr, HasLinked);
                    ItemList.Add(item);
                }
            }

            // Shows the count of all discovered devices, before the type and search filters.
            V_Cards.Instance.vm.Msg = "antConnector.discoveredDevices.Count = " + this.antConnector.discoveredDevices.Count.ToString();
        }
    }
}
