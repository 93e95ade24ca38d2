using System;
using System.Collections.Generic;
using System.Linq;
using ANT_Managed_Library;
using Rhino.NortaRex.Devices;

namespace Rhino.NortaRex
{
  /// <summary>
  /// The ANT+ USB stick: finds it, keeps its channels and which of them are in use, and runs the
  /// background search that discovers sensors. The stick's last channel searches; the others carry
  /// the connected sensors.
  /// </summary>
  public class AntConnector
  {
    /// <summary>
    /// A channel in use, with the sensor on it.
    /// </summary>
    public class UsedChannel
    {
      public byte I;
      public string DeviceNumber;
      public string DeviceTypeId;
    }

    private const uint RESPONSE_WAIT_TIME = 500;
    private static AntConnector _instance;
    private ANT_Device _device;
    private bool _wasLost;

    public List<ANT_Channel> _channels = new List<ANT_Channel>();
    public List<UsedChannel> usedChannels = new List<UsedChannel>();
    public List<ds_AntPlus> discoveredDevices = new List<ds_AntPlus>();

    /// <summary>
    /// Raised with false when the stick is lost, and with true when it is found again.
    /// </summary>
    public event Action<bool> UsbStateChanged;

    public bool IsAvailable { get; private set; }

    public static AntConnector Instance()
    {
      if (_instance == null)
      {
        _instance = new AntConnector();
        _instance.findUsableAntDevice();
      }
      return _instance;
    }

    /// <summary>
    /// Opens the first ANT USB stick and starts the search; with none plugged in IsAvailable stays
    /// false. The ANT+ network key is taken from the ANTPLUS_NETWORK_KEY setting (16 hex digits).
    /// </summary>
    public void findUsableAntDevice()
    {
      if (IsAvailable) return;
      try
      {
        _device = new ANT_Device();
      }
      catch (Exception)
      {
        return;
      }

      _device.serialError += onSerialError;
      var key = Environment.GetEnvironmentVariable("ANTPLUS_NETWORK_KEY");
      if (!string.IsNullOrWhiteSpace(key))
        _device.setNetworkKey(0, Enumerable.Range(0, 8).Select(i => Convert.ToByte(key.Substring(i * 2, 2), 16)).ToArray(), RESPONSE_WAIT_TIME);
      _device.enableRxExtendedMessages(true, RESPONSE_WAIT_TIME);

      var count = _device.getNumChannels();
      var search = _device.getChannel(count - 1);
      search.channelResponse += onSearchResponse;
      search.assignChannel(ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00, 0, RESPONSE_WAIT_TIME);
      search.setChannelID(0, false, 0, 0, RESPONSE_WAIT_TIME);
      search.setChannelFreq(57, RESPONSE_WAIT_TIME);
      search.setChannelPeriod(8192, RESPONSE_WAIT_TIME);
      search.openChannel(RESPONSE_WAIT_TIME);

      _channels = Enumerable.Range(0, count - 1).Select(i => _device.getChannel(i)).ToList();
      usedChannels.Clear();
      IsAvailable = true;
      if (_wasLost)
      {
        _wasLost = false;
        UsbStateChanged?.Invoke(true);
      }
    }

    /// <summary>
    /// Every sensor heard on the search channel becomes a discovered device, once.
    /// </summary>
    private void onSearchResponse(ANT_Response response)
    {
      if (response.responseID != (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E || !response.isExtended())
        return;
      var id = response.getDeviceIDfromExt();
      if (discoveredDevices.Any(d => d.searchProfile.deviceNumber == id.deviceNumber && d.searchProfile.deviceType == id.deviceTypeID))
        return;

      ds_AntPlus device;
      switch (id.deviceTypeID)
      {
        case 17:
          device = new ds_AntPlus_Fit();
          break;
        case 11:
          device = new ds_AntPlus_Power();
          break;
        case 120:
          device = new ds_AntPlus_HeartRate();
          break;
        case 122:
          device = new ds_AntPlus_Cadence();
          break;
        default:
          return;
      }
      device.searchProfile.deviceNumber = id.deviceNumber;
      device.searchProfile.transType = id.transmissionTypeID;
      discoveredDevices.Add(device);
    }

    private void onSerialError(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical)
    {
      if (!isCritical) return;
      IsAvailable = false;
      _wasLost = true;
      UsbStateChanged?.Invoke(false);
      usedChannels.Clear();
      _device.Dispose();
    }

    /// <summary>
    /// Writes a raw message (such as an acknowledged control page) to the stick.
    /// </summary>
    public void SendMessage(byte channel, byte messageId, byte[] data)
    {
      if (IsAvailable)
        _device.writeRawMessageToDevice(messageId, data);
    }
  }
}
