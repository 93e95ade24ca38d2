// Stand-in for the ANT managed library, which drives the ANT+ USB stick: a device, not rebuilt here.
// It holds only the members the project calls, with the names and shapes of the library's own
// public API, so that the real library drops in on Windows. The stand-in stick keeps each channel's
// configuration and every message written to it; it sends nothing of its own. A test plays a sensor
// by handing a broadcast to a channel (HandBroadcast, HandEvent), and says with StickPluggedIn
// whether a stick is plugged in; members marked "stand-in only" do not exist in the real library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ANT_Managed_Library
{
    public class ANT_Exception : Exception
    {
        public ANT_Exception(string message) : base(message)
        {
        }
    }

    public static class ANT_ReferenceLibrary
    {
        public enum ANTMessageID : byte
        {
            RESPONSE_EVENT_0x40 = 0x40,
            BROADCAST_DATA_0x4E = 0x4E,
            ACKNOWLEDGED_DATA_0x4F = 0x4F
        }

        public enum ANTEventID : byte
        {
            EVENT_RX_FAIL_0x02 = 0x02
        }

        public enum ChannelType : byte
        {
            BASE_Slave_Receive_0x00 = 0x00
        }
    }

    public struct ANT_ChannelID
    {
        public ushort deviceNumber;
        public bool pairingBit;
        public byte deviceTypeID;
        public byte transmissionTypeID;

        public ANT_ChannelID(ushort deviceNumber, byte deviceTypeID, byte transmissionTypeID)
        {
            this.deviceNumber = deviceNumber;
            pairingBit = false;
            this.deviceTypeID = deviceTypeID;
            this.transmissionTypeID = transmissionTypeID;
        }
    }

    /// <summary>
    /// A message from the stick: messageContents starts with the channel number, and a flagged
    /// extended broadcast ends with 0x80 and the sender's channel id.
    /// </summary>
    public class ANT_Response
    {
        public byte antChannel;
        public byte responseID;
        public byte[] messageContents;

        public bool isExtended()
        {
            return messageContents.Length >= 14 && (messageContents[9] & 0x80) != 0;
        }

        public ANT_ChannelID getDeviceIDfromExt()
        {
            if (!isExtended())
                throw new ANT_Exception("the message carries no extended data");
            return new ANT_ChannelID((ushort)(messageContents[10] | messageContents[11] << 8), messageContents[12], messageContents[13]);
        }
    }

    public delegate void dChannelResponseHandler(ANT_Response response);

    public class ANT_Channel
    {
        private readonly ANT_Device _device;
        private readonly byte _number;

        internal ANT_Channel(ANT_Device device, byte number)
        {
            _device = device;
            _number = number;
        }

        public event dChannelResponseHandler channelResponse;

        /// <summary>Stand-in only: the configuration the stick keeps for this channel.</summary>
        public bool IsAssigned { get; private set; }
        public bool IsOpen { get; private set; }
        public ANT_ChannelID ChannelId { get; private set; }
        public ushort Period { get; private set; }
        public byte Frequency { get; private set; }

        public byte getChannelNum()
        {
            return _number;
        }

        public bool assignChannel(ANT_ReferenceLibrary.ChannelType channelTypeByte, byte networkNumber, uint responseWaitTime)
        {
            if (!_device.IsPluggedIn || IsAssigned)
                return false;
            return IsAssigned = true;
        }

        public bool setChannelID(ushort deviceNumber, bool pairingEnabled, byte deviceTypeID, byte transmissionTypeID, uint responseWaitTime)
        {
            ChannelId = new ANT_ChannelID(deviceNumber, deviceTypeID, transmissionTypeID) { pairingBit = pairingEnabled };
            return _device.IsPluggedIn && IsAssigned;
        }

        public bool setChannelPeriod(ushort messagePeriod, uint responseWaitTime)
        {
            Period = messagePeriod;
            return _device.IsPluggedIn && IsAssigned;
        }

        public bool setChannelFreq(byte RFFreqOffset, uint responseWaitTime)
        {
            Frequency = RFFreqOffset;
            return _device.IsPluggedIn && IsAssigned;
        }

        public bool openChannel(uint responseWaitTime)
        {
            return IsOpen = _device.IsPluggedIn && IsAssigned;
        }

        public bool closeChannel(uint responseWaitTime)
        {
            var wasOpen = IsOpen;
            IsOpen = false;
            return _device.IsPluggedIn && wasOpen;
        }

        public bool unassignChannel(uint responseWaitTime)
        {
            var wasAssigned = IsAssigned && !IsOpen;
            IsAssigned = IsOpen;
            return _device.IsPluggedIn && wasAssigned;
        }

        /// <summary>
        /// Stand-in only: a sensor's broadcast (8 data bytes) reaching this open channel, with the
        /// sender's id as extended data.
        /// </summary>
        public void HandBroadcast(byte[] payload, ANT_ChannelID sender)
        {
            var contents = new[] { _number }.Concat(payload).Concat(new byte[]
            {
                0x80, (byte)(sender.deviceNumber & 0xFF), (byte)(sender.deviceNumber >> 8), sender.deviceTypeID, sender.transmissionTypeID
            }).ToArray();
            Raise((byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E, contents);
        }

        /// <summary>
        /// Stand-in only: a channel event (such as EVENT_RX_FAIL) on this open channel.
        /// </summary>
        public void HandEvent(ANT_ReferenceLibrary.ANTEventID eventId)
        {
            Raise((byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40, new byte[] { _number, 0x01, (byte)eventId });
        }

        private void Raise(byte responseId, byte[] contents)
        {
            if (IsOpen && _device.IsPluggedIn)
                channelResponse?.Invoke(new ANT_Response { antChannel = _number, responseID = responseId, messageContents = contents });
        }
    }

    public class ANT_Device : IDisposable
    {
        public enum serialErrorCode
        {
            DeviceConnectionLost
        }

        public delegate void dSerialErrorHandler(ANT_Device sender, serialErrorCode error, bool isCritical);

        private static bool _stickPluggedIn;
        private readonly ANT_Channel[] _channels;
        private bool _disposed;

        /// <summary>
        /// Opens the first stick; throws ANT_Exception when none is plugged in.
        /// </summary>
        public ANT_Device()
        {
            if (!_stickPluggedIn)
                throw new ANT_Exception("No ANT USB stick found");
            _channels = Enumerable.Range(0, 8).Select(i => new ANT_Channel(this, (byte)i)).ToArray();
            Current = this;
        }

        public event dSerialErrorHandler serialError;

        /// <summary>Stand-in only: whether a stick is plugged in; unplugging raises serialError.</summary>
        public static bool StickPluggedIn
        {
            get { return _stickPluggedIn; }
            set
            {
                _stickPluggedIn = value;
                if (!value && Current != null && !Current._disposed)
                    Current.serialError?.Invoke(Current, serialErrorCode.DeviceConnectionLost, true);
            }
        }

        /// <summary>Stand-in only: the stick opened last.</summary>
        public static ANT_Device Current { get; private set; }

        /// <summary>Stand-in only: every raw message written to the stick, in order.</summary>
        public List<KeyValuePair<byte, byte[]>> WrittenMessages { get; } = new List<KeyValuePair<byte, byte[]>>();

        /// <summary>Stand-in only: the network keys set, by network number.</summary>
        public Dictionary<byte, byte[]> NetworkKeys { get; } = new Dictionary<byte, byte[]>();

        public bool ExtendedMessagesEnabled { get; private set; }

        internal bool IsPluggedIn
        {
            get { return _stickPluggedIn && !_disposed; }
        }

        public int getNumChannels()
        {
            return _channels.Length;
        }

        public ANT_Channel getChannel(int num)
        {
            return _channels[num];
        }

        public bool setNetworkKey(byte netNumber, byte[] networkKey, uint responseWaitTime)
        {
            NetworkKeys[netNumber] = networkKey;
            return IsPluggedIn;
        }

        public bool enableRxExtendedMessages(bool IsEnabled, uint responseWaitTime)
        {
            ExtendedMessagesEnabled = IsEnabled;
            return IsPluggedIn;
        }

        public bool writeRawMessageToDevice(byte msgID, byte[] msgData)
        {
            if (!IsPluggedIn)
                return false;
            WrittenMessages.Add(new KeyValuePair<byte, byte[]>(msgID, msgData));
            return true;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
