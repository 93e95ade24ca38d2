/*
 * Backs one rider card. It pairs a stored rider with up to four ANT+ devices (trainer, power
 * meter, cadence sensor and heart-rate monitor), exposes their live readings for binding, and
 * holds the ride's results. Setting the trainer moves the state-change subscription from the old
 * trainer to the new one. Setting either the trainer or the user gives the rider's weight to a
 * trainer that needs it. Each live value takes the first device that provides it and falls back to
 * 0.
 */
using Rhino.NortaRex.Devices;
using Rhino.NortaRex.Devices.Interfaces;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Models;
using System;
using System.Collections.Generic;

namespace Rhino.NortaRex.ViewModels
{
    /// <summary>
    /// 骑手卡片：骑手、连接的设备、实时数据和骑行结果
    /// </summary>
    public class VM_Card : VM
    {
        /// <summary>
        /// Only the trainer is subscribed to this handler. The other devices never call it.
        /// </summary>
        private readonly Action<DeviceState> _onState;
        private t_user _user;
        private ds_AntPlus _trainer;
        private ds_AntPlus _power;
        private ds_AntPlus _cadence;
        private ds_AntPlus _heartRate;
        private bool _selected;
        private string _colorStr = "";
        /// <summary>
        /// The placeholder shown until a target power is set.
        /// </summary>
        private string _targetPower = "---";
        private double _np;
        private double _if;
        private double _tss;
        private double _calorie;
        private double _matchingRate;

        public VM_Card()
        {
        }

        /// <summary>
        /// onState hears every state change of the card's trainer.
        /// </summary>
        public VM_Card(ds_AntPlus device, Action<DeviceState> onState, bool ifShelter = true)
        {
            _onState = onState;
            IfShelter = ifShelter;
            // _onState is assigned before this line so that the setter can subscribe the handler
            // to the new trainer.
            Device_Trainer = device;
        }

        public t_user User
        {
            get => _user;
            set
            {
                RaiseAndSetIfChanged(ref _user, value);
                // The weight is given again whenever the user changes, so the user and the trainer
                // can be set in either order.
                GiveRiderWeight();
            }
        }

        public ds_AntPlus Device_Trainer
        {
            get => _trainer;
            set
            {
                // The handler is removed before the trainer is replaced, so the old trainer stops
                // calling back into this card.
                if (_trainer != null && _onState != null) _trainer.StateChanged -= _onState;
                RaiseAndSetIfChanged(ref _trainer, value);
                if (_trainer != null && _onState != null) _trainer.StateChanged += _onState;
                GiveRiderWeight();
                // HasTrainer and TrainerId are computed from the trainer, so their change notices
                // must be raised by hand.
                RaisePropertyChanged("HasTrainer");
                RaisePropertyChanged("TrainerId");
            }
        }

        /// <summary>
        /// 骑行台需要骑手体重时，交给它
        /// </summary>
        private void GiveRiderWeight()
        {
            // Nothing happens until both a trainer that takes a weight and a user are present.
            if (_trainer is IRequiresRiderWeight trainer && _user != null) trainer.RiderWeight = _user.Weight;
        }

        public ds_AntPlus Device_Power
        {
            get => _power;
            set
            {
                RaiseAndSetIfChanged(ref _power, value);
                RaisePropertyChanged("HasPower");
            }
        }

        public ds_AntPlus Device_Cadence
        {
            get => _cadence;
            set
            {
                RaiseAndSetIfChanged(ref _cadence, value);
                RaisePropertyChanged("HasCadence");
            }
        }

        public ds_AntPlus Device_HeartRate
        {
            get => _heartRate;
            set
            {
                RaiseAndSetIfChanged(ref _heartRate, value);
                RaisePropertyChanged("HasHeartRate");
            }
        }

        public bool HasTrainer => Device_Trainer != null;

        public bool HasPower => Device_Power != null;

        public bool HasCadence => Device_Cadence != null;

        public bool HasHeartRate => Device_HeartRate != null;

        /// <summary>
        /// 骑行台编号
        /// </summary>
        public string TrainerId => Device_Trainer?.searchProfile.deviceNumber.ToString() ?? "";

        public bool IfShelter { get; set; }

        public bool Selected
        {
            get => _selected;
            set => RaiseAndSetIfChanged(ref _selected, value);
        }

        public string ColorStr
        {
            get => _colorStr;
            set => RaiseAndSetIfChanged(ref _colorStr, value);
        }

        /// <summary>
        /// Gives the card the next free rider colour, once.
        /// </summary>
        public void SetColor()
        {
            // Only the first call takes a colour from the shared pool, so the card keeps its
            // colour on later calls.
            if (string.IsNullOrEmpty(ColorStr))
            {
                ColorStr = UserColors.GetNextUColor();
            }
        }

        /// <summary>
        /// 连接或断开骑行台
        /// </summary>
        public void Execute()
        {
            if (Device_Trainer == null) return;
            // Any state other than Disconnected, including Connecting and Searching, leads to a
            // disconnect.
            if (Device_Trainer.State == DeviceState.Disconnected)
            {
                Device_Trainer.Connect();
            }
            else
            {
                Device_Trainer.Disconnect();
            }
        }

        public void DisconnectAll()
        {
            // Empty device slots are skipped through the null-conditional call.
            foreach (var device in new[] { Device_Trainer, Device_Power, Device_Cadence, Device_HeartRate })
            {
                device?.Disconnect();
            }
        }

        /// <summary>
        /// 实时功率：功率计优先，其次骑行台
        /// </summary>
        public double Power => (Device_Power as IPowerDevice ?? Device_Trainer as IPowerDevice)?.Power ?? 0;

        /// <summary>
        /// The cadence sensor comes first. Without one, a power meter that reports cadence is used,
        /// and with neither the value is 0.
        /// </summary>
        public int Cadence => (Device_Cadence as ICadenceDevice ?? Device_Power as ICadenceDevice)?.Cadence ?? 0;

        public int HeartRate => (Device_HeartRate as IHeartRateDevice)?.HeartRate ?? 0;

        /// <summary>
        /// "0" formatting rounds to a whole number, so 32.6 gives "33kph". Without a speed-capable
        /// trainer the result is "0kph".
        /// </summary>
        public string Speed => ((Device_Trainer as ISpeedDevice)?.Speed ?? 0).ToString("0") + "kph";

        public string TargetPower
        {
            get => _targetPower;
            set => RaiseAndSetIfChanged(ref _targetPower, value);
        }

        public double NP
        {
            get => _np;
            set => RaiseAndSetIfChanged(ref _np, value);
        }

        public double IF
        {
            get => _if;
            set => RaiseAndSetIfChanged(ref _if, value);
        }

        public double TSS
        {
            get => _tss;
            set => RaiseAndSetIfChanged(ref _tss, value);
        }

        public double Calorie
        {
            get => _calorie;
            set => RaiseAndSetIfChanged(ref _calorie, value);
        }

        public double MatchingRate
        {
            get => _matchingRate;
            set => RaiseAndSetIfChanged(ref _matchingRate, value);
        }

        /// <summary>
        /// 本次骑行的记录文件内容
        /// </summary>
        public string FileData { get; set; } = "";

        /// <summary>
        /// Holds one WorkoutData entry for each second of the ride.
        /// </summary>
        public List<WorkoutData> PlanWorkoutRecordList { get; set; } = new List<WorkoutData>();
    }
}
