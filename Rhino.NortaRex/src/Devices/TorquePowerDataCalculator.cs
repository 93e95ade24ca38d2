/*
 * Turns successive torque-page readings of event count, period and accumulated torque into power
 * and rpm, using their differences from the previous sample. Both values are zeroed when more than
 * 32 s have passed since the last update, when no new event has arrived for 3 s, or when events
 * arrived but the period did not advance. Otherwise a sample with no new event leaves the previous
 * values in place.
 */
using System;
using Rhino.NortaRex.Helper.Extensions;

namespace Rhino.NortaRex.Devices
{
    public class TorquePowerDataCalculator
    {

        private byte _previousEventCount;
        private ushort _previousPeriod;
        private ushort _previousAccumulatedTorque;

        public int Power { get; private set; }
        public int Rpm { get; private set; }
        public DateTime LastUpdatedTime { get; private set; }
        private DateTime _lastEventChange = DateTime.UtcNow;
        public TorquePowerDataCalculator()
        {
            LastUpdatedTime = DateTime.MinValue;
        }

        public void Update(byte eventCount, ushort period, ushort accumulatedTorque)
        {
            byte eventCountDifference = eventCount.GetDifference(_previousEventCount);
            ushort wheelPeriodDifference = period.GetDifference(_previousPeriod);

            if (eventCountDifference > 0)
            {
                _lastEventChange = DateTime.UtcNow;
            }

            // The first call always zeroes, because LastUpdatedTime starts at MinValue; the last
            // condition also keeps a zero period out of the divisions below.
            if (PeriodRolloverPossible() || IsNotMovingDueToNoEventChanges() || (wheelPeriodDifference == 0 && eventCountDifference > 0))
            {
                Power = 0;
                Rpm = 0;
            }
            else if (eventCountDifference > 0)
            {
                Power = (int)((128 * Math.PI) * (((double)accumulatedTorque.GetDifference(_previousAccumulatedTorque)) / wheelPeriodDifference));
                // Period counts 2048 per second: one event over a period difference of 2048 gives
                // 60 rpm, and a torque difference of 320 over 2048 gives 128π·0.156 ≈ 62.8,
                // truncated to 62.
                Rpm = 60 * 2 * 1024 * eventCountDifference / wheelPeriodDifference;
            }

            LastUpdatedTime = DateTime.UtcNow;
            _previousEventCount = eventCount;
            _previousPeriod = period;
            _previousAccumulatedTorque = accumulatedTorque;
        }

        private bool PeriodRolloverPossible()
        {
            return DateTime.UtcNow - LastUpdatedTime > TimeSpan.FromSeconds(64 / 2.0);
        }

        private bool IsNotMovingDueToNoEventChanges()
        {
            return _lastEventChange.AddSeconds(3) <= DateTime.UtcNow;
        }
    }
}
