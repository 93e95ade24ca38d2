/*
 * Holds counters and status text for the receiver panel. Channel and connection counts become 0
 * whenever the ANT connector is unavailable, and each message is numbered with a running counter.
 * USB presence is read live from the connector, so setting HasUsb only triggers refreshes of
 * HasUsb and AntMsg.
 */
namespace Rhino.NortaRex.ViewModels
{
    public class VM_Cards : VM
    {
        private int _usbCount;
        private int _channelCount;
        private int _connectedCount;
        private int _msgCount;
        private bool _hasUsb;
        private string _msg = "";
        public VM_Cards()
        {
        }

        public int UsbCount
        {
            get => _usbCount;
            set => RaiseAndSetIfChanged(ref _usbCount, value);
        }

        public int ChannelCount
        {
            get => _channelCount;
            set
            {
                // When the connector is unavailable the incoming value is dropped and 0 is stored
                // instead.
                if (AntConnector.Instance().IsAvailable)
                {
                    RaiseAndSetIfChanged(ref _channelCount, value);
                }
                else
                {
                    RaiseAndSetIfChanged(ref _channelCount, 0);
                }
            }
        }

        public int ConnectedCount
        {
            get => _connectedCount;
            set
            {
                if (AntConnector.Instance().IsAvailable)
                {
                    RaiseAndSetIfChanged(ref _connectedCount, value);
                }
                else
                {
                    RaiseAndSetIfChanged(ref _connectedCount, 0);
                }
            }
        }

        public string Msg
        {
            get => _msg;
            set
            {
                // The counter is bumped first, so with MsgCount at 2, setting "ok" makes MsgCount
                // 3 and Msg "3 ok".
                MsgCount++;
                RaiseAndSetIfChanged(ref _msg, MsgCount.ToString() + " " + value);
            }
        }

        public int MsgCount
        {
            get => _msgCount;
            set => RaiseAndSetIfChanged(ref _msgCount, value);
        }

        public bool HasUsb
        {
            // Reads the connector rather than _hasUsb, so the stored field does not affect the
            // result.
            get => AntConnector.Instance().IsAvailable;
            set
            {
                RaiseAndSetIfChanged(ref _hasUsb, value);
                // AntMsg depends on HasUsb and has no setter, so it is refreshed by hand here.
                RaisePropertyChanged("AntMsg");
            }
        }

        public string AntMsg
        {
            get
            {
                if (HasUsb)
                {
                    return "使用中";
                }
                else
                {
                    return "接收器未插入或未安装驱动";
                }
            }
        }
        public string str1 { get { return "设备连接"; } }
        public string str2 { get { return "ANT+接收器连接"; } }
        public string str3 { get { return "剩余可用信道"; } }
    }
}
