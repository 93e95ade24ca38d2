using ANT_Managed_Library;
using Rhino.NortaRex.Helper;

namespace Rhino.NortaRex.Devices
{
  /// <summary>
  /// A sensor whose channel reports receive failures apart from its data: a missed broadcast
  /// (EVENT_RX_FAIL) keeps the last values, and every other response goes to the sensor's decoder.
  /// </summary>
  public abstract class ds_AntPlus_RxFailInterpBuf : ds_AntPlus
  {
    protected ds_AntPlus_RxFailInterpBuf(string name, racerSportType sportType, SensorType sensor)
      : base(name, sportType, sensor)
    {
    }

    public override void handleChannelResponse(ANT_Response response)
    {
      if (response.responseID == (byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40
          && response.messageContents.Length > 2
          && response.messageContents[2] == (byte)ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_0x02)
        return;
      handleNonRxFailChannelResponse(response);
    }

    protected abstract void handleNonRxFailChannelResponse(ANT_Response response);
  }
}
