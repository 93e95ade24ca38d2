/*
 * Reads ANT+ fitness-equipment broadcasts from a trainer and sends control pages back to it.
 * handleNonRxFailChannelResponse routes each broadcast by its page number. The general page
 * updates Speed. The trainer page updates Power and, when bit 6 of its byte 6 is set, resends the
 * rider configuration. Equipment-specific pages store the last cadence and power. Every sender
 * does nothing unless State is Connected; otherwise it looks up this device's channel among
 * AntConnector's used channels and sends one acknowledged page. Setting RiderWeight triggers the
 * configuration send.
 */
using ANT_Managed_Library;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Devices.Interfaces;
using Rhino.NortaRex.Helper;
using System;
using System.Linq;
using System.Timers;

namespace Rhino.NortaRex.Devices
{
  public class ds_AntPlus_Fit : ds_AntPlus_RxFailInterpBuf, ISpeedDevice, IPowerDevice, IRequiresRiderWeight
  {
    #region Members
    /// <summary>
    /// Also written by UpdateUserConfiguration into the byte labelled gear ratio, so changing it
    /// changes that page.
    /// </summary>
    public const int MAX_NO_EVENT_STOP_COUNT = 12;

    /// <summary>
    /// Page numbers are matched against byte 1 of received broadcasts, byte 0 being the channel,
    /// and are written as the page byte of outgoing messages.
    /// </summary>
    private const byte PAGE_GENERAL_FE_DATA = 16;
    private const byte PAGE_GENERAL_SETTINGS = 17;
    private const byte PAGE_GENERAL_METABOLIC_DATA = 18;
    private const byte PAGE_TREADMILL_DATA = 19;
    private const byte PAGE_ELLIPTICAL_DATA = 20;
    private const byte PAGE_STATIONARY_BIKE_DATA = 21;
    private const byte PAGE_ROWER_DATA = 22;
    private const byte PAGE_CLIMBER_DATA = 23;
    private const byte PAGE_NORDIC_SKIER_DATA = 24;
    private const byte PAGE_TRAINER_DATA = 25;
    private const byte PAGE_BASIC_RESISTANCE = 48;
    private const byte PAGE_TARGET_POWER = 49;
    private const byte PAGE_WIND_RESISTANCE = 50;
    private const byte PAGE_TRACK_RESISTANCE = 51;
    private const byte PAGE_USER_CONFIGURATION = 55;
    #endregion
    #region Objects
    #endregion
    #region Structs
    #endregion
    #region Enums
    #endregion
    #region Methods - Initialisation
    /// <summary>
    /// Set from treadmill, elliptical, bike, rower and skier pages. -1 cannot come from a byte, so
    /// it stays until one of those pages arrives.
    /// </summary>
    private int lastInstCadence = -1;
    /// <summary>
    /// Set from bytes 6 and 7 of the same pages, except the treadmill page; starts at 0xFFFF.
    /// </summary>
    private ushort lastInstPower = 0xFFFF;
    private DateTime _lastEventChange = DateTime.UtcNow;

    public ds_AntPlus_Fit()
      : base("Ant+骑行台", racerSportType.Unknown, SensorType.Trainer)
    {
    }

    // 人员训练台profile(业务流程:4.5.5.4)
    protected override ds_AntPlus.AntChannelProfile getDefaultSearchProfile()
    {
      // Device number 0 leaves the search open to any device of this type. A period of 8192 units
      // of 1/32768 s gives 4 messages per second, and RF offset 57 puts the channel at 2457 MHz.
      return new ds_AntPlus.AntChannelProfile { rfOffset = 57, transType = 0, deviceType = 17, deviceNumber = 0, messagePeriod = 8192, pairingEnabled = false };
    }
    #endregion
    #region Databinding Members

    /// <summary>
    /// Written by HandleGeneralDataPage after its unit conversion.
    /// </summary>
    public double Speed { get; set; }

    /// <summary>
    /// Written with the 12-bit power from the trainer page.
    /// </summary>
    public double Power { get; set; }

    /// <summary>
    /// Defaults to 75 until a positive value is set; UpdateUserConfiguration sends it in
    /// hundredths.
    /// </summary>
    private double _riderWeight = 75d;
    public double RiderWeight
    {
      get { return _riderWeight; }
      set
      {
        // Zero or negative values are dropped without error, and the last value is kept.
        if (value <= 0) return;
        _riderWeight = value;
        // While not connected this send returns at once, so a weight set earlier reaches the
        // trainer only on a later send, such as from a trainer page with bit 6 set.
        UpdateUserConfiguration();
      }
    }
    #endregion
    #region Methods-Channel
    protected override void handleNonRxFailChannelResponse(ANT_Response response)
    {
      // Only broadcast messages carry data pages; other responses are ignored here.
      if (response.responseID == (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
      {
        // messageContents[0] is the channel, so byte 1 is the page number and the payload follows
        // it.
        switch (response.messageContents[1])
        {
          // Settings, metabolic and climber pages carry nothing this class reads.
          case PAGE_GENERAL_SETTINGS:
          case PAGE_GENERAL_METABOLIC_DATA:
          case PAGE_CLIMBER_DATA:
            break;
          case PAGE_GENERAL_FE_DATA:
            // Skip(1) drops the channel byte, so in the handler payload index 0 is the page
            // number.
            HandleGeneralDataPage(response.messageContents.Skip(1).ToArray());
            break;
          case PAGE_TREADMILL_DATA:
            // Treadmill pages update cadence only; lastInstPower keeps its value.
            lastInstCadence = response.messageContents[5];
            break;
          case PAGE_ELLIPTICAL_DATA:
          case PAGE_STATIONARY_BIKE_DATA:
          case PAGE_ROWER_DATA:
          case PAGE_NORDIC_SKIER_DATA:
            lastInstCadence = response.messageContents[5];
            // Little-endian, byte 6 low and byte 7 high: 0x2C, 0x01 gives 300.
            lastInstPower = (ushort)(response.messageContents[6] + ((response.messageContents[7]) << 8));
            break;
          case PAGE_TRAINER_DATA:
            HandleTrainerDataPage(response.messageContents.Skip(1).ToArray());
            break;
          default:
            break;
        }
      }
    }

    private void HandleGeneralDataPage(byte[] dataPayload)
    {
      try
      {
        byte equipmentType = dataPayload[1];
        byte elapsedTime = dataPayload[2];
        byte distanceTravelled = dataPayload[3];
        // Little-endian raw speed from payload bytes 4 and 5: 0x88, 0x13 gives 5000.
        int speed = (dataPayload[4] | (dataPayload[5] << 8));
        byte hr = dataPayload[6];
        byte FeStats = dataPayload[7];
        byte FeCapabilities = dataPayload[7];

        // Multiplies by 3.6/1000, the arithmetic that turns thousandths of a metre per second into
        // km/h: raw 5000 gives 5, then 18.
        Speed = speed * 1.0 / 1000 * 60 * 60 / 1000;

        lastMsgTime = DateTime.Now;

        Console.WriteLine(searchProfile.deviceNumber.ToString() + ".speed = " + Speed.ToString());

        // 滑板车没有心率
        byte? dataHr = hr == 0xFF ? (byte?)null : hr;
      }
      catch (Exception e)
      {
        // A payload shorter than 8 bytes throws while indexing and lands here, before Speed or
        // lastMsgTime change.
        return;
      }
    }

    private void HandleTrainerDataPage(byte[] dataPayload)
    {
      try
      {
        byte trainerStatus = dataPayload[5];
        byte equipmentType = dataPayload[1];
        byte hr = dataPayload[2];
        byte distanceTravelled = dataPayload[3];
        byte speed0 = dataPayload[4];
        // 12-bit power built from all of byte 5 plus the low nibble of byte 6: bytes 0x2C, 0x41
        // give 0x12C = 300. The high nibble holds flags such as bit 6 below.
        int power = (dataPayload[5] | ((dataPayload[6] & 0x0F) << 8));
        byte speedPower1 = dataPayload[6];
        byte speedPower2 = dataPayload[6];
        // Bit 6 of byte 6; with 0x41 it is set.
        Boolean powerMode = ((dataPayload[6] >> 6) & 0x01) == 1;
        byte flags = dataPayload[7];
        byte cadence = dataPayload[7];

        // Stored before the bit test, so power updates whatever the bit says.
        Power = power;

        lastMsgTime = DateTime.Now;

        // 有时滑板车没有心率
        byte? dataHr = (hr == 0xFF) ? (byte?)null : hr;

        // With bit 6 clear the page ends here and no configuration is sent.
        if (!powerMode)
          return;

        // Runs for every trainer page with bit 6 set, so the configuration is resent at the page
        // rate while the bit stays on.
        UpdateUserConfiguration();        
      }
      catch (Exception e)
      {
        // Short payloads end here with Power and lastMsgTime unchanged.
        return;
      }
    }

    public void SetErgMode(int targetPower)
    {
      // Returns silently when not connected; nothing is queued for later.
      if (State != DeviceState.Connected)
        return;

      // Matches this device by number and type compared as strings. SingleOrDefault throws if more
      // than one used channel matches.
      var c = AntConnector.Instance().usedChannels.SingleOrDefault(u => u.DeviceNumber == searchProfile.deviceNumber.ToString() && u.DeviceTypeId == searchProfile.deviceType.ToString());
      var channelNumber = c.I;
      var key = (byte)ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F;

      // The first byte is the channel number modulo 8, followed by the 8-byte page. The target
      // goes out as two little-endian bytes: 1000 gives 0xE8, 0x03, and higher bits are dropped by
      // the masks.
      var data = new byte[] {
        (byte)(channelNumber % 8),
        PAGE_TARGET_POWER,                  // Page
        0xFF,                               // reserved
        0xFF,                               // reserved
        0xFF,                               // reserved
        0xFF,                               // reserved
        0xFF,                               // reserved
        (byte)(targetPower & 0xFF),         // targetPower LSB
        (byte)((targetPower >> 8) & 0xFF)   // targetPower MSB
      };

      // Sent as acknowledged data, unlike the broadcasts received above.
      AntConnector.Instance().SendMessage(channelNumber, key, data);
    }

    /// <summary>
    /// 设置阻力
    /// </summary>
    /// <param name="value">阻力 0 - 100</param>
    public void SetResistanceMode(double value)
    {

      if (State != DeviceState.Connected)
        return;

      var c = AntConnector.Instance().usedChannels.SingleOrDefault(u => u.DeviceNumber == searchProfile.deviceNumber.ToString() && u.DeviceTypeId == searchProfile.deviceType.ToString());
      var channelNumber = c.I;

      // 200是完全阻力，乘以200再除以100还是200
      var ant = Math.Round(value / 100 * 200);

      var key = (byte)ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F;

      // ant is the input doubled and rounded, so 50 gives 100 and 37.3 gives 75. Keeping the input
      // within 0-100 keeps the byte cast within 0-200.
      var data = new byte[] {
        (byte)(channelNumber % 8),
        PAGE_BASIC_RESISTANCE,                                      // Page
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        (byte)ant                                                   // Value, 0 - 200
      };

      AntConnector.Instance().SendMessage(channelNumber, key, data);

    }

    /// <summary>
    /// 设置风阻
    /// </summary>
    public void SetWindResistance()
    {

      if (State != DeviceState.Connected)
        return;

      var c = AntConnector.Instance().usedChannels.SingleOrDefault(u => u.DeviceNumber == searchProfile.deviceNumber.ToString() && u.DeviceTypeId == searchProfile.deviceType.ToString());
      var channelNumber = c.I;
      var key = (byte)ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F;

      // Every parameter byte is a fixed 0xFF; the method takes no arguments, so callers cannot set
      // wind values.
      var data = new byte[] {
        (byte)(channelNumber % 8),
        PAGE_WIND_RESISTANCE,                                       // Page
        0xFF ,                                                      // DragCoefficient
        0xFF ,                                                      // WindSpeed
        0xFF ,                                                      // draft factor
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        0xFF                                                        // windResistanceCoefficient
      };

      AntConnector.Instance().SendMessage(channelNumber, key, data);

    }

    /// <summary>
    /// 设置坡度
    /// </summary>
    public void SetTrackResistance()
    {

      if (State != DeviceState.Connected)
        return;

      var c = AntConnector.Instance().usedChannels.SingleOrDefault(u => u.DeviceNumber == searchProfile.deviceNumber.ToString() && u.DeviceTypeId == searchProfile.deviceType.ToString());
      var channelNumber = c.I;

      // Fixed grade 20000 (0x4E20). GetBytes uses machine byte order, so on a little-endian
      // machine g[0] is 0x20 and g[1] is 0x4E.
      var g = BitConverter.GetBytes(20000);

      var key = (byte)ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F;

      var data = new byte[] {
        channelNumber,
        PAGE_TRACK_RESISTANCE,                                      // Page
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        0xFF ,                                                      // reserved
        g [0],                                                      // grade LSB          
        g [1],                                                      // grade MSB
        0x00                                                        // rollingResistanceCoefficient 
      };

      AntConnector.Instance().SendMessage(channelNumber, key, data);

    }

    /// <summary>
    /// 设置训练者参数
    /// </summary>
    public void UpdateUserConfiguration()
    {

      if (State != DeviceState.Connected)
        return;

      var c = AntConnector.Instance().usedChannels.SingleOrDefault(u => u.DeviceNumber == searchProfile.deviceNumber.ToString() && u.DeviceTypeId == searchProfile.deviceType.ToString());
      var channelNumber = c.I;

      // 人的体重，后保留2位
      int ri = (int)(_riderWeight * 100);

      var key = (byte)ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F;

      // Weight goes out in hundredths, truncated: 75 becomes 7500, sent as 0x4C then 0x1D, and
      // 72.349 becomes 7234. The bytes after the weight are fixed values.
      var data = new byte[] {
        channelNumber,
        PAGE_USER_CONFIGURATION,                                    // Page
        (byte)(ri & 0xFF),                                          //body weight
        (byte)((ri >> 8) & 0xFF),                                   //body weight
        0xFF ,                                                      // bike weight
        0x8F ,                                                      // wheel diameter
        MAX_NO_EVENT_STOP_COUNT ,                                   // gear ratio
        0x46,
        0x00
      };

      AntConnector.Instance().SendMessage(channelNumber, key, data);

    }
    #endregion
    #region Methods - Private
    #endregion
  }
}
