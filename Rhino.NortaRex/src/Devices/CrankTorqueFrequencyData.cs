/*
 * Turns successive crank torque-frequency readings into cadence and power. Each Update takes the
 * differences of event count, timestamp and torque ticks against the previous sample and stores
 * the new values as the next baseline. It then derives cadence from the time per event and power
 * from the torque-tick frequency. A gap of more than 32.7 s since the last update, or 12 samples
 * in a row with no new event, zeroes both values.
 */
using System;
using Rhino.NortaRex.Helper.Extensions;

namespace Rhino.NortaRex.Devices
{
    public class CrankTorqueFrequencyData
    {

        private byte _previousEventCount;
        private ushort _previousTimestamp;
        private ushort _previousTorqueTicksStamp;
        private int _noEventCount;

        public int? Power { get; private set; }
        public int Cadence { get; private set; }
        public DateTime LastUpdatedTime { get; set; }

        public CrankTorqueFrequencyData()
        {
            LastUpdatedTime = DateTime.MinValue;
        }

        public void Update(byte eventCount, ushort timestamp, ushort torqueTicksStamp, ushort slope, int offset)
        {
            byte eventCountDifference = eventCount.GetDifference(_previousEventCount);
            ushort timestampDifference = timestamp.GetDifference(_previousTimestamp);
            ushort torqueTicksStampDifference = torqueTicksStamp.GetDifference(_previousTorqueTicksStamp);

            // Baselines are stored before the rollover check, so even a discarded sample seeds the
            // next difference; the first call always lands there because LastUpdatedTime starts at
            // MinValue.
            _previousEventCount = eventCount;
            _previousTimestamp = timestamp;
            _previousTorqueTicksStamp = torqueTicksStamp;

            // If there is more than 1 rollover. Rollover is 65535
            // Average time for a rollover is 32.768 seconds
            if (HasMoreThanOneRolloverOccured())
            {
                LastUpdatedTime = DateTime.UtcNow;
                Power = 0;
                Cadence = 0;
                return;
            }

            LastUpdatedTime = DateTime.UtcNow;
            if (eventCountDifference > 0)
            {
                _noEventCount = 0;

                // Timestamps count 2000 per second: a difference of 2000 over 2 events gives 0.5 s
                // per revolution and a cadence of 120.
                double timeIntervalInSeconds = ((double)timestampDifference / eventCountDifference) / 2000;

                // Returning here skips the division by zero below and keeps the previous cadence
                // and power.
                if (timestampDifference == 0)
                {
                    return;
                }

                Cadence = (int)Math.Round(60 / timeIntervalInSeconds);

                if (torqueTicksStampDifference == 0)
                {
                    Power = null;
                    return;
                }

                // This is the torque-tick frequency. With 600 ticks over 2000 timestamp units,
                // offset 500 and slope 100, torque is (600-500)/10 = 10, and at cadence 60 power
                // is 10*60*π/30 ≈ 62.8, truncated to 62.
                double slopeInterval = 1 / (double)((timestampDifference * (1d / 2000)) / torqueTicksStampDifference);
                Power = (int)((((slopeInterval - offset) / (slope / 10.0)) * Cadence * Math.PI) / 30);
            }
            else
            {
                // Fix intermittent power drop
                if (++_noEventCount < 12)
                    return;
                Power = 0;
                Cadence = 0;
            }
        }

        private bool HasMoreThanOneRolloverOccured()
        {
            return DateTime.UtcNow - LastUpdatedTime > TimeSpan.FromSeconds(32.7);
        }
    }
}
