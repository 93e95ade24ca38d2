/*
 * Reads an ANT+ bike power sensor and publishes its latest Power and Cadence. Each broadcast
 * message is dispatched on its data page. Page 16 carries power and cadence directly, page 18
 * feeds TorquePowerDataCalculator, page 32 feeds CrankTorqueFrequencyData, and any other page is
 * ignored. The two calculators keep their own baselines across messages, while page 16 uses this
 * class's own event tracking and reports zero once no new event has arrived for 3 s. Values from
 * one page overwrite those from another, so a sensor sending several pages shows whichever arrived
 * last.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using ANT_Managed_Library;
using Rhino.NortaRex.Devices.Interfaces;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Helper.Extensions;

namespace Rhino.NortaRex.Devices
{
    public class ds_AntPlus_Power : ds_AntPlus_RxFailInterpBuf, IPowerDevice, ICadenceDevice
    {
        private byte _previousEventCount;
        private DateTime _lastEventChange = DateTime.UtcNow;
        private readonly TorquePowerDataCalculator _torquePowerDataCalculator = new TorquePowerDataCalculator();
        private readonly CrankTorqueFrequencyData _crankTorqueFrequency = new CrankTorqueFrequencyData();

        public ds_AntPlus_Power()
            : base("Ant+功率计", racerSportType.Biking, SensorType.Power)
        {
        }
        /// <summary>
        /// Gets the power broadcasted by the sensor.
        /// </summary>
        public double Power { get; set; }
        /// <summary>
        /// Gets the cadence broadcasted by the sensor.
        /// </summary>
        public int Cadence { get; set; }
        protected override AntChannelProfile getDefaultSearchProfile()
        {
            // Device type 11 is the ANT+ bicycle power profile; device number 0 and transmission
            // type 0 act as wildcards, so the search matches any such sensor.
            return new AntChannelProfile
            {
                rfOffset = 57,
                transType = 0,
                deviceType = 11,
                deviceNumber = 0,
                messagePeriod = 8182,
                pairingEnabled = false
                
            };
        }
        /// <summary>
        /// Remembers each distinct second byte seen in any response, so each is written to the
        /// console only once.
        /// </summary>
        private List<int> loggedPages = new List<int>();
        protected override void handleNonRxFailChannelResponse(ANT_Response response)
        {
            if (loggedPages.Contains(response.messageContents[1]) == false)
            {
                loggedPages.Add(response.messageContents[1]);
                Console.WriteLine(response.messageContents[1]);
            }
           
            // Only broadcast data carries a power page, so every other response is ignored here.
            if (response.responseID == (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
            {
                byte pageNumber = response.messageContents[1];
                // 0x10 - LSB Standard Power Only主功力单
                if (pageNumber == 16)
                {
                    // Remove message id from payload
                    byte[] dataArray =
                        response.messageContents.Skip(1).ToArray();
                    // After the skip, index 0 is the page number and index 1 the event count.
                    byte updateEventCount = dataArray[1];
                    // The event time is refreshed before the standstill check below, so the
                    // current message already counts as movement.
                    if (updateEventCount.GetDifference(_previousEventCount) > 0)
                    {
                        _lastEventChange = DateTime.UtcNow;
                    }
                    _previousEventCount = updateEventCount;
                    // Instantaneous power is little-endian in bytes 6 and 7; for example 0x2C,
                    // 0x01 gives 300.
                    Power = !IsNotMovingDueToNoEventChanges()
                        ? (ushort)(dataArray[6] | (uint)dataArray[7] << 8)
                        : 0;
                    if (dataArray[3] != byte.MaxValue) //非无效值
                        Cadence = !IsNotMovingDueToNoEventChanges() ? dataArray[3] : 0;
                    else
                        Cadence = 0;
                }
                // LSB Torque Only
                else if (pageNumber == 18)
                {
                    byte[] dataArray = response.messageContents.Skip(1).ToArray();
                    byte eventCount = dataArray[1];
                    ushort period = (ushort)(dataArray[4] | (uint)dataArray[5] << 8);
                    ushort accumulatedTorque = (ushort)(dataArray[6] | (uint)dataArray[7] << 8);

                    _torquePowerDataCalculator.Update(eventCount, period, accumulatedTorque);
                    Cadence = _torquePowerDataCalculator.Rpm;
                    Power = _torquePowerDataCalculator.Power;
                }
                // LSB Crank Torque Frequency
                else if (pageNumber == 32)
                {
                    byte[] dataArray = response.messageContents.Skip(1).ToArray();
                    byte eventCount = dataArray[1];
                    // Unlike pages 16 and 18, the fields on this page are big-endian, high byte
                    // first.
                    ushort slope = (ushort)(dataArray[3] | (uint)dataArray[2] << 8);
                    ushort timestamp = (ushort)(dataArray[5] | (uint)dataArray[4] << 8);
                    ushort torqueTicksStamp = (ushort)(dataArray[7] | (uint)dataArray[6] << 8);
                    // The offset is fixed at 0, so no zero-offset value from the sensor is
                    // applied.
                    int offset = 0;

                    _crankTorqueFrequency.Update(eventCount, timestamp, torqueTicksStamp, slope, offset);
                    // A null power, which occurs when torque ticks did not advance, is reported as
                    // 0.
                    Power = _crankTorqueFrequency.Power.GetValueOrDefault();
                    Cadence = _crankTorqueFrequency.Cadence;
                }
            }
        }

        private bool IsNotMovingDueToNoEventChanges()
        {
            return _lastEventChange.AddSeconds(3) <= DateTime.UtcNow;
        }
    }
}
