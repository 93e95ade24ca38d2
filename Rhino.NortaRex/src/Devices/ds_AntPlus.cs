using System;
using System.Linq;
using ANT_Managed_Library;
using Rhino.NortaRex.Helper;

namespace Rhino.NortaRex.Devices
{
  /// <summary>
  /// Base of every ANT+ sensor: its search profile, its state, and the channel of the stick it is
  /// connected on.
  /// </summary>
  public abstract class ds_AntPlus
  {
    /// <summary>
    /// How a channel is set up to find the sensor; a device number of 0 is a wildcard.
    /// </summary>
    public class AntChannelProfile
    {
      public byte rfOffset;
      public byte transType;
      public byte deviceType;
      public ushort deviceNumber;
      public ushort messagePeriod;
      public bool pairingEnabled;
    }

    private const uint RESPONSE_WAIT_TIME = 500;
    private readonly string _name;
    private readonly racerSportType _sportType;
    private ANT_Channel _channel;
    private DeviceState _state = DeviceState.Disconnected;

    public AntChannelProfile searchProfile;
    public DateTime lastMsgTime = DateTime.Now;

    /// <summary>
    /// Raised with the new state on every change.
    /// </summary>
    public event Action<DeviceState> StateChanged;

    protected ds_AntPlus(string name, racerSportType sportType, SensorType sensor)
    {
      _name = name;
      _sportType = sportType;
      Sensor = sensor;
      searchProfile = getDefaultSearchProfile();
    }

    public SensorType Sensor { get; private set; }

    public DeviceState State
    {
      get { return _state; }
      private set
      {
        if (_state == value) return;
        _state = value;
        StateChanged?.Invoke(value);
      }
    }

    protected abstract AntChannelProfile getDefaultSearchProfile();

    /// <summary>
    /// Takes a free channel of the stick, sets it up from searchProfile and opens it. False when
    /// there is no stick, no free channel, or the stick refuses the setup.
    /// </summary>
    public bool Connect()
    {
      if (_channel != null) return true;
      var connector = AntConnector.Instance();
      var channel = connector._channels.FirstOrDefault(c => !connector.usedChannels.Any(u => u.I == c.getChannelNum()));
      if (!connector.IsAvailable || channel == null) return false;

      State = DeviceState.Connecting;
      if (!(channel.assignChannel(ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00, 0, RESPONSE_WAIT_TIME)
            && channel.setChannelID(searchProfile.deviceNumber, searchProfile.pairingEnabled, searchProfile.deviceType, searchProfile.transType, RESPONSE_WAIT_TIME)
            && channel.setChannelFreq(searchProfile.rfOffset, RESPONSE_WAIT_TIME)
            && channel.setChannelPeriod(searchProfile.messagePeriod, RESPONSE_WAIT_TIME)
            && channel.openChannel(RESPONSE_WAIT_TIME)))
      {
        channel.unassignChannel(RESPONSE_WAIT_TIME);
        State = DeviceState.Disconnected;
        return false;
      }

      _channel = channel;
      _channel.channelResponse += onChannelResponse;
      connector.usedChannels.Add(new AntConnector.UsedChannel
      {
        I = channel.getChannelNum(),
        DeviceNumber = searchProfile.deviceNumber.ToString(),
        DeviceTypeId = searchProfile.deviceType.ToString()
      });
      // The channel searches until the sensor's first broadcast arrives.
      State = DeviceState.Searching;
      return true;
    }

    /// <summary>
    /// Closes and frees the channel.
    /// </summary>
    public void Disconnect()
    {
      if (_channel != null)
      {
        State = DeviceState.Disconnecting;
        _channel.channelResponse -= onChannelResponse;
        _channel.closeChannel(RESPONSE_WAIT_TIME);
        _channel.unassignChannel(RESPONSE_WAIT_TIME);
        AntConnector.Instance().usedChannels.RemoveAll(u => u.I == _channel.getChannelNum());
        _channel = null;
      }
      State = DeviceState.Disconnected;
    }

    private void onChannelResponse(ANT_Response response)
    {
      if (response.responseID == (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
        State = DeviceState.Connected;
      handleChannelResponse(response);
    }

    public virtual void handleChannelResponse(ANT_Response response)
    {
    }
  }
}
