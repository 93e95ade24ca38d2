/*
 * Drives the ANT connector and its sensor classes against a simulated stick. Each test plugs the
 * stick in and has the last channel hear a broadcast so the connector lists a sensor. It then
 * connects that sensor to take a channel, pushes pages through the channel and checks the decoded
 * values or the control bytes written back. Every test fetches the connector through
 * AntConnector.Instance(), and parallel runs are off for the assembly, so tests that connect a
 * sensor disconnect it before they end. The last test checks the rolling-counter difference helper
 * on its own.
 */
using System.Collections.Generic;
using System.Linq;
using ANT_Managed_Library;
using Rhino.NortaRex.Devices;
using Rhino.NortaRex.Helper.Extensions;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.ViewModels;
using Xunit;

namespace Rhino.NortaRex.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// A stick plugged in and found by the connector, with no sensor on any channel yet.
        /// </summary>
        internal static AntConnector PluggedStick()
        {
            // Setting false and then true leaves the stick plugged in whatever state an earlier
            // test left it in; findUsableAntDevice then picks it up.
            ANT_Device.StickPluggedIn = false;
            ANT_Device.StickPluggedIn = true;
            var connector = AntConnector.Instance();
            connector.findUsableAntDevice();
            // Clearing the list means each test's Single and Collection checks see only the
            // sensors that test heard itself.
            connector.discoveredDevices.Clear();
            return connector;
        }

        /// <summary>
        /// Simulates a broadcast on the highest-numbered channel, which these tests use for
        /// searching; the id always carries transmission type 5, which the discovery test reads
        /// back from each sensor's search profile.
        /// </summary>
        internal static void Hear(ushort deviceNumber, byte deviceType, params byte[] payload)
        {
            var search = ANT_Device.Current.getChannel(ANT_Device.Current.getNumChannels() - 1);
            search.HandBroadcast(payload, new ANT_ChannelID(deviceNumber, deviceType, 5));
        }

        /// <summary>
        /// A discovered sensor connected on a channel; broadcasts reach it through that channel.
        /// </summary>
        private static T Connected<T>(AntConnector connector, ushort deviceNumber, byte deviceType) where T : ds_AntPlus
        {
            // An all-zero payload is enough to get the sensor listed; Single fails the test unless
            // exactly one listed sensor has this number.
            Hear(deviceNumber, deviceType, 0, 0, 0, 0, 0, 0, 0, 0);
            var device = (T)connector.discoveredDevices.Single(d => d.searchProfile.deviceNumber == deviceNumber);
            Assert.True(device.Connect());
            return device;
        }

        internal static ANT_Channel ChannelOf(AntConnector connector, ds_AntPlus device)
        {
            var used = connector.usedChannels.Single(u => u.DeviceNumber == device.searchProfile.deviceNumber.ToString());
            return ANT_Device.Current.getChannel(used.I);
        }

        [Fact]
        public void Receiver_DiscoversEachKindOfSensorOnce_AndReportsNoStick()
        {
            var connector = PluggedStick();

            // Type 17 with page 0x10 lists a Fit, 11 a Power and 120 a HeartRate. The second 1001
            // broadcast, on another page, adds no entry, and type 99 is not listed at all, as the
            // Collection check shows.
            Hear(1001, 17, 0x10, 0, 0, 0, 0, 0, 0, 0);
            Hear(2002, 11, 0x10, 0, 0, 0, 0, 0, 0, 0);
            Hear(3003, 120, 0, 0, 0, 0, 0, 0, 0, 70);
            Hear(1001, 17, 0x19, 0, 0, 0, 0, 0, 0, 0);
            Hear(4004, 99, 0, 0, 0, 0, 0, 0, 0, 0);

            Assert.True(connector.IsAvailable);
            Assert.Collection(connector.discoveredDevices,
                d => Assert.IsType<ds_AntPlus_Fit>(d),
                d => Assert.IsType<ds_AntPlus_Power>(d),
                d => Assert.IsType<ds_AntPlus_HeartRate>(d));
            // Entries keep the order in which sensors were first heard.
            Assert.Equal(new ushort[] { 1001, 2002, 3003 }, connector.discoveredDevices.Select(d => d.searchProfile.deviceNumber));
            Assert.All(connector.discoveredDevices, d => Assert.Equal(5, d.searchProfile.transType));

            var changes = new List<bool>();
            connector.UsbStateChanged += changes.Add;
            // Unplugging and searching again reports false and makes Connect fail on a listed
            // sensor; plugging back reports true, so the handler records exactly those two
            // changes, in that order.
            ANT_Device.StickPluggedIn = false;
            connector.findUsableAntDevice();
            Assert.False(connector.IsAvailable);
            Assert.False(connector.discoveredDevices[0].Connect());
            ANT_Device.StickPluggedIn = true;
            connector.findUsableAntDevice();
            connector.UsbStateChanged -= changes.Add;
            Assert.True(connector.IsAvailable);
            Assert.Equal(new[] { false, true }, changes);
        }

        [Fact]
        public void Sensor_ConnectsOnAConfiguredChannel_ReportsItsState_AndDisconnects()
        {
            var connector = PluggedStick();
            Hear(1234, 120, 0, 0, 0, 0, 0, 0, 0, 0);
            var strap = (ds_AntPlus_HeartRate)connector.discoveredDevices.Single();
            var states = new List<DeviceState>();
            strap.StateChanged += states.Add;

            Assert.True(strap.Connect());
            var channel = ChannelOf(connector, strap);
            Assert.True(channel.IsOpen);
            Assert.Equal(1234, channel.ChannelId.deviceNumber);
            Assert.Equal(120, channel.ChannelId.deviceTypeID);
            Assert.Equal(5, channel.ChannelId.transmissionTypeID);
            Assert.Equal(8070, channel.Period);
            Assert.Equal(57, channel.Frequency);
            // Page 4 with 64 in its last byte sets HeartRate to 64.
            channel.HandBroadcast(new byte[] { 4, 0, 0, 0, 0, 0, 0, 64 }, channel.ChannelId);
            Assert.Equal(64, strap.HeartRate);

            strap.Disconnect();
            Assert.Empty(connector.usedChannels);
            Assert.False(channel.IsOpen);
            // Connect raises Connecting, Searching, then Connected; Disconnect raises
            // Disconnecting then Disconnected, and also drops the usedChannels entry and closes
            // the channel.
            Assert.Equal(new[] { DeviceState.Connecting, DeviceState.Searching, DeviceState.Connected, DeviceState.Disconnecting, DeviceState.Disconnected }, states);
        }

        [Fact]
        public void Sensor_CannotConnect_WhenEveryChannelIsInUse()
        {
            var connector = PluggedStick();
            // One more sensor than _channels holds, so the test follows _channels.Count rather
            // than a fixed number.
            for (ushort n = 1; n <= connector._channels.Count + 1; n++)
                Hear(n, 120, 0, 0, 0, 0, 0, 0, 0, 0);

            var connected = connector.discoveredDevices.Select(d => d.Connect()).ToList();

            // Connect runs in list order, so the first _channels.Count attempts succeed and only
            // the final one returns false, leaving that sensor Disconnected.
            Assert.Equal(Enumerable.Repeat(true, connector._channels.Count).Append(false), connected);
            Assert.Equal(DeviceState.Disconnected, connector.discoveredDevices.Last().State);
            // Frees every channel taken, so later tests start with free channels.
            connector.discoveredDevices.ForEach(d => d.Disconnect());
        }

        [Fact]
        public void PowerMeter_DecodesPowerOnlyTorqueAndCrankTorqueFrequencyPages()
        {
            var connector = PluggedStick();
            var meter = Connected<ds_AntPlus_Power>(connector, 2100, 11);
            var channel = ChannelOf(connector, meter);
            var id = new ANT_ChannelID(2100, 11, 5);

            // Byte 3 is cadence 90, and bytes 6–7 read little-endian as 0x012C = 300 W; 0xFF in
            // byte 3 on the next page gives cadence 0.
            channel.HandBroadcast(new byte[] { 0x10, 1, 0xFF, 90, 0, 0, 0x2C, 0x01 }, id);
            Assert.Equal(300, meter.Power);
            Assert.Equal(90, meter.Cadence);
            channel.HandBroadcast(new byte[] { 0x10, 2, 0xFF, 0xFF, 0, 0, 0x2C, 0x01 }, id);
            Assert.Equal(0, meter.Cadence);

            // Torque: 640/32 Nm over one second (2048/2048 s) for one revolution.
            channel.HandBroadcast(new byte[] { 0x12, 1, 0, 0, 0x00, 0x08, 0x80, 0x02 }, id);
            // Against the first torque page the event count rises by 1, bytes 4–5 go 0x0800→0x1000
            // and bytes 6–7 go 0x0280→0x0500. 128π × 640 / 2048 ≈ 125.7 is read as the 125 W
            // checked, and one revolution per second is 60 rpm.
            channel.HandBroadcast(new byte[] { 0x12, 2, 0, 0, 0x00, 0x10, 0x00, 0x05 }, id);
            Assert.Equal(125, meter.Power);
            Assert.Equal(60, meter.Cadence);

            // Crank torque frequency, big-endian: slope 10 Nm/Hz, one revolution in 2000/2000 s, 500 ticks.
            channel.HandBroadcast(new byte[] { 0x20, 1, 0x00, 0x64, 0x03, 0xE8, 0x00, 0x64 }, id);
            // Here 500 ticks in one second is 500 Hz, which over 10 Nm/Hz is 50 Nm. 2π × 50 at one
            // revolution per second is about 314.2, the 314 W checked.
            channel.HandBroadcast(new byte[] { 0x20, 2, 0x00, 0x64, 0x0B, 0xB8, 0x02, 0x58 }, id);
            Assert.Equal(314, meter.Power);
            Assert.Equal(60, meter.Cadence);

            // A missed broadcast keeps the last values.
            channel.HandEvent(ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_0x02);
            Assert.Equal(314, meter.Power);
            meter.Disconnect();
        }

        [Fact]
        public void Trainer_DecodesPowerAndSpeed_AndWritesControlPages()
        {
            var connector = PluggedStick();
            var trainer = Connected<ds_AntPlus_Fit>(connector, 1700, 17);
            var channel = ChannelOf(connector, trainer);
            var id = new ANT_ChannelID(1700, 17, 5);
            // The channel number leads every written message, as the expected arrays below show.
            var number = channel.getChannelNum();
            // Each control call adds one entry, checked through the last Key and Value; the entry
            // count is compared again after Disconnect.
            var written = ANT_Device.Current.WrittenMessages;

            channel.HandBroadcast(new byte[] { 0x19, 1, 85, 0, 0, 0xF4, 0x01, 0 }, id);
            // Page 0x19 bytes 5–6 give 0x01F4 = 500 W. Page 0x10 bytes 4–5 give 0x208D = 8333, and
            // 8333 × 0.0036 = 29.9988, which equals 30.0 at the two decimal places compared.
            channel.HandBroadcast(new byte[] { 0x10, 25, 0, 0, 0x8D, 0x20, 0xFF, 0 }, id);
            Assert.Equal(500, trainer.Power);
            Assert.Equal(30.0, trainer.Speed, 2);

            // V_Fight asks for 250 W as 1000 quarter-watts.
            trainer.SetErgMode(250 * 4);
            Assert.Equal(0x4F, written.Last().Key);
            // 1000 ends page 49 little-endian as 0xE8, 0x03, with the unused bytes set to 0xFF.
            Assert.Equal(new byte[] { number, 49, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xE8, 0x03 }, written.Last().Value);
            // 29 % is 58 half-percents, though 29 / 100 * 200 falls just short of 58.
            trainer.SetResistanceMode(29);
            Assert.Equal(new byte[] { number, 48, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 58 }, written.Last().Value);
            trainer.SetWindResistance();
            Assert.Equal(new byte[] { number, 50, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, written.Last().Value);
            trainer.SetTrackResistance();
            // Page 51 ends with 0x20, 0x4E, 0x00, that is 20000 little-endian followed by 0.
            Assert.Equal(new byte[] { number, 51, 0xFF, 0xFF, 0xFF, 0xFF, 0x20, 0x4E, 0x00 }, written.Last().Value);
            // The card hands its rider's weight to the trainer: 68.5 kg is 6850 hundredths.
            new VM_Card(trainer, null).User = new t_user { Weight = 68.5 };
            // Setting User on the card sends page 55, with 6850 written as 0xC2, 0x1A.
            Assert.Equal(new byte[] { number, 55, 0xC2, 0x1A, 0xFF, 0x8F, 12, 0x46, 0x00 }, written.Last().Value);

            var count = written.Count;
            trainer.Disconnect();
            trainer.SetErgMode(250);
            // After Disconnect a control call writes nothing, so the message count stays where it
            // was.
            Assert.Equal(count, written.Count);
        }

        [Fact]
        public void CadenceSensor_GivesRpmBetweenEvents_AcrossTheWrap_AndZeroAfterSilence()
        {
            var connector = PluggedStick();
            var sensor = Connected<ds_AntPlus_Cadence>(connector, 1220, 122);
            var channel = ChannelOf(connector, sensor);
            var id = new ANT_ChannelID(1220, 122, 5);
            var card = new VM_Card { Device_Cadence = sensor };
            // A cadence sensor's channel gets period 8102, not the 8070 of the heart strap.
            Assert.Equal(8102, channel.Period);

            // One revolution in 512/1024 s is 120 rpm; the toggle bit of the page number is ignored.
            channel.HandBroadcast(new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0x00, 0xFC, 0xFE, 0xFF }, id);
            // Bytes 4–5 are the event time and bytes 6–7 the revolution count, little-endian. The
            // time goes 0xFC00→0xFE00 and the count goes 0xFFFE→0xFFFF.
            channel.HandBroadcast(new byte[] { 0x80, 0xFF, 0xFF, 0xFF, 0x00, 0xFE, 0xFF, 0xFF }, id);
            Assert.Equal(120, card.Cadence);
            // Both counters wrap: one revolution in 768/1024 s is 80 rpm.
            channel.HandBroadcast(new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0x00, 0x01, 0x00, 0x00 }, id);
            // 0xFE00 to 0x0100 spans 65536 − 65024 + 256 = 768 ticks, and 0xFFFF to 0x0000 is one
            // revolution, so 60 × 1024 / 768 = 80.
            Assert.Equal(80, card.Cadence);

            // The same event again keeps the cadence until 3 s pass without a new one.
            channel.HandBroadcast(new byte[] { 0x80, 0xFF, 0xFF, 0xFF, 0x00, 0x01, 0x00, 0x00 }, id);
            Assert.Equal(80, card.Cadence);
            // The broadcast after the wait repeats the same event, so only the elapsed time takes
            // the cadence to 0.
            System.Threading.Thread.Sleep(3000);
            channel.HandBroadcast(new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0x00, 0x01, 0x00, 0x00 }, id);
            Assert.Equal(0, card.Cadence);
            sensor.Disconnect();
        }

        [Fact]
        public void HeartRateStrap_ReadsTheLastDataByte()
        {
            var connector = PluggedStick();
            var strap = Connected<ds_AntPlus_HeartRate>(connector, 1200, 120);

            // HeartRate comes from the last byte, 148, even with page 0x84 and another byte set.
            ChannelOf(connector, strap).HandBroadcast(new byte[] { 0x84, 0, 0, 0, 0, 0, 7, 148 }, new ANT_ChannelID(1200, 120, 5));

            Assert.Equal(148, strap.HeartRate);
            strap.Disconnect();
        }

        [Fact]
        public void RollingCounters_CountForwardAcrossTheirWrap()
        {
            // Differences count forward from the argument to the value modulo the type's range:
            // 256 − 250 + 5 = 11 for a byte, 65536 − 65530 + 10 = 16 for a ushort, and 2048 to
            // 4096 needs no wrap.
            Assert.Equal(11, ((byte)5).GetDifference(250));
            Assert.Equal(0, ((byte)7).GetDifference(7));
            Assert.Equal(16, ((ushort)10).GetDifference(65530));
            Assert.Equal(2048, ((ushort)4096).GetDifference(2048));
        }
    }
}
