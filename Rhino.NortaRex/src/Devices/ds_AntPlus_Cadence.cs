using System;
using System.Linq;
using ANT_Managed_Library;
using Rhino.NortaRex.Devices.Interfaces;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Helper.Extensions;

namespace Rhino.NortaRex.Devices
{
    /// <summary>
    /// ANT+ bike cadence sensor. Every data page ends with the cadence event time (1/1024 s) and
    /// the cumulative revolution count, whatever its page number and toggle bit.
    /// </summary>
    public class ds_AntPlus_Cadence : ds_AntPlus_RxFailInterpBuf, ICadenceDevice
    {
        private ushort _previousEventTime;
        private ushort _previousRevolutions;
        private bool _hasPrevious;
        private DateTime _lastEventChange = DateTime.UtcNow;

        public ds_AntPlus_Cadence()
            : base("Ant+踏频器", racerSportType.Biking, SensorType.Cadence)
        {
        }

        /// <summary>
        /// Gets the cadence in rpm.
        /// </summary>
        public int Cadence { get; set; }

        protected override AntChannelProfile getDefaultSearchProfile()
        {
            // Device type 122 is the ANT+ bike cadence sensor; 8102 is its channel period in
            // 1/32768 s counts.
            return new AntChannelProfile { rfOffset = 57, transType = 0, deviceType = 122, deviceNumber = 0, messagePeriod = 8102, pairingEnabled = false };
        }

        protected override void handleNonRxFailChannelResponse(ANT_Response response)
        {
            if (response.responseID != (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
                return;
            byte[] dataArray = response.messageContents.Skip(1).ToArray();
            ushort eventTime = (ushort)(dataArray[4] | (uint)dataArray[5] << 8);
            ushort revolutions = (ushort)(dataArray[6] | (uint)dataArray[7] << 8);
            // A repeated event time means no new crank revolution since the last page; GetDifference
            // counts across the 16-bit wrap.
            if (_hasPrevious && eventTime != _previousEventTime)
            {
                Cadence = (int)Math.Round(revolutions.GetDifference(_previousRevolutions) * 60 * 1024.0 / eventTime.GetDifference(_previousEventTime));
                _lastEventChange = DateTime.UtcNow;
            }
            // After 3 s with no new event the crank has stopped.
            else if (_lastEventChange.AddSeconds(3) <= DateTime.UtcNow)
            {
                Cadence = 0;
            }
            _previousEventTime = eventTime;
            _previousRevolutions = revolutions;
            _hasPrevious = true;
        }
    }
}
