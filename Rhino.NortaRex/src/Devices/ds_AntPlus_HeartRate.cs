/*
 * Reads heart rate from ANT+ broadcasts. Each broadcast overwrites HeartRate with one payload
 * byte, whatever its page.
 */
using ANT_Managed_Library;
using Rhino.NortaRex.Devices.Interfaces;
using Rhino.NortaRex.Helper;

namespace Rhino.NortaRex.Devices
{
  internal class ds_AntPlus_HeartRate : ds_AntPlus, IHeartRateDevice
  {

    #region Members
    public const int MAX_NO_EVENT_STOP_COUNT = 12;
    #endregion

    #region Databinding Members
    public int HeartRate { get; set; }
    #endregion

    public ds_AntPlus_HeartRate()
      : base("Ant+心率带", racerSportType.Unknown, SensorType.HeartRate)
    {
    }

    protected override ds_AntPlus.AntChannelProfile getDefaultSearchProfile()
    {
      // Device number 0 accepts any device of this type; a period of 8070 units of 1/32768 s is
      // about 4.06 messages per second.
      return new ds_AntPlus.AntChannelProfile { rfOffset = 57, transType = 0, deviceType = 120, deviceNumber = 0, messagePeriod = 8070, pairingEnabled = false };
    }

    #region Methods
    public override void handleChannelResponse(ANT_Response response)
    {
      if (response.responseID == (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
      {
        // Index 8 is the last payload byte after the channel byte, giving a value from 0 to 255.
        HeartRate = response.messageContents[8];
      }
    }
    #endregion

  }
}
