using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.NortaRex.Helper
{
  /// <summary>
  /// Keeps a power offset that is nudged in bounded steps from a rolling window of
  /// target-minus-measured differences. The offset in force during an active interval (target
  /// percent of at least 70) is remembered and restored when the next active interval starts.
  /// </summary>
  internal class PowerMatchHelper
  {
    public const double ActiveIntervalPowerPercent = 70d;
    private readonly IList<int> _differenceHistory = new List<int>();
    private readonly bool _useOldVersion;
    private int _count;
    private bool _isActive;
    private int _minimumWattCount;
    private int _offset;
    private int _previousTarget;
    private int _previousWatts;
    /// <summary>
    /// Stays null until the offset is set while an active interval is running.
    /// </summary>
    private int? _lastActivePowerOffset;
    public int MaxStepSize = 5;
    public int SmoothingPeriod = 10;

    /// <summary>
    /// Replaces the field initialisers, so instances run with MaxStepSize 8 and SmoothingPeriod 6.
    /// </summary>
    public PowerMatchHelper()
    {
      _useOldVersion = true;
      MaxStepSize = 8;
      SmoothingPeriod = 6;
    }

    public const int MinimumWatts = 20;
    public const int OffsetAdjustmentPeriod = 6;
    public const int ThrowOutDifference = 15;
    public const int TargetWattageAdjustmentPeriod = 5;
    public const double Version = 2.1;

    private int Offset
    {
      get => _offset;
      set
      {
        Log($"Offset changing from {_offset} to {value}");
        _offset = value;

        // Only offsets set during an active interval are remembered, so rest-interval changes
        // never overwrite the restored value.
        if (!_isActive) return;

        _lastActivePowerOffset = _offset;
      }
    }

    private void CalculateNewOffset()
    {
      // Runs only when _count is a multiple of 6. _count restarts with every history reset, so
      // each reset delays the next adjustment.
      if (_differenceHistory.Count < 1 || _count % OffsetAdjustmentPeriod != 0) return;

      // Half the average gap is applied per step. An average of 12 gives 6, and an average of 30
      // gives 15, clamped to 8. Math.Round rounds halves to even by default, so 2.5 becomes 2.
      var target = _differenceHistory.Average() / 2;
      target = System.Math.Round(target, 0); //We use offsets which are whole numbers, so we want to use whole numbers here.

      if (target > MaxStepSize)
        target = MaxStepSize;
      else if (target < MaxStepSize * -1)
        target = MaxStepSize * -1;

      // Goes through the property so that an active-interval value is also remembered.
      Offset += (int)target;
    }

    /// <summary>
    /// Always uses the new algorithm.
    /// </summary>
    public int GetOffset(int watts, int targetWatts, double targetPercent)
    {
      return GetOffsetNew(watts, targetWatts, targetPercent);
    }

    /// <summary>
    /// Called once per power sample and returns the offset to apply. Readings of 20 W or less count
    /// as nothing connected and also clear the window.
    /// </summary>
    public int GetOffsetNew(int watts, int targetWatts, double targetPercent)
    {
      //If nothing is connected return the offset as 0.  I can't see a case where a huge offset would be beneficial when
      //restarting a link in Zwift.
      if (watts <= MinimumWatts)
      {
        ResetHistory();
        _minimumWattCount++;
        // A large offset (15 or more either way) is cleared only after 5 consecutive low readings;
        // smaller offsets survive.
        if (_minimumWattCount >= TargetWattageAdjustmentPeriod && System.Math.Abs(Offset) >= ThrowOutDifference)
          Offset = 0;

        return Offset;
      }

      // Any real reading restarts the low-reading count.
      _minimumWattCount = 0;

      //If this is our first interval monitor for active intervals
      if (targetPercent >= ActiveIntervalPowerPercent && !_isActive)
      {
        _isActive = true;

        //If we've previously seen an active interval set the offset to the previous active offset
        if (_lastActivePowerOffset.HasValue)
        {
          Log("Setting power match to last active offset: " + _lastActivePowerOffset, true);
          ResetHistory();
          // Restoring returns at once, so this sample is not recorded, and the window restarts so
          // earlier differences cannot pull the restored value away.
          Offset = _lastActivePowerOffset.Value;
          return Offset;
        }

        Log("First Active Interval Detected");
      }

      if (targetPercent < ActiveIntervalPowerPercent && _isActive)
      {
        Log("Rest Interval Detected", true);
        _isActive = false;
      }

      // A target move larger than MaxStepSize counts as a new target and restarts the window. A
      // previous target of 0 means none has been seen yet. _previousWatts is left as it was on
      // this path.
      if (_previousTarget != 0 && System.Math.Abs(targetWatts - _previousTarget) > MaxStepSize)
      {
        Log($"Ignoring change in target watts '{System.Math.Abs(targetWatts - _previousTarget)}'");
        _previousTarget = targetWatts;
        ResetHistory();
        return Offset;
      }

      // A jump of more than 15 W is skipped but becomes the new baseline, so the next reading is
      // compared with it. The window is kept.
      if (System.Math.Abs(watts - _previousWatts) > ThrowOutDifference)
      {
        Log($"Ignoring watt difference of '{System.Math.Abs(watts - _previousWatts)}'");
        _previousWatts = watts;
        return Offset;
      }

      _previousTarget = targetWatts;
      _previousWatts = watts;

      //Adjust count and history object
      IncrementDifferenceHistory(targetWatts - watts);
      _count++;

      CalculateNewOffset();

      return Offset;
    }

    private void IncrementDifferenceHistory(int value)
    {
      // Samples taken while _count is below 5 are dropped. After a reset, the sample at count 5 is
      // the first one stored, and the increment to 6 triggers the first adjustment from that
      // single value.
      if (_count < 5)
      {
        return;
      }

      _differenceHistory.Add(value);
      // Keeps only the newest SmoothingPeriod differences.
      while (_differenceHistory.Count > SmoothingPeriod)
      {
        _differenceHistory.RemoveAt(0);
      }
    }

    private void Log(string message, bool logAlways = false)
    {
    }

    /// <summary>
    /// Goes through the setter, so during an active interval the remembered offset also becomes 0.
    /// The active flag and the previous readings are kept.
    /// </summary>
    public void Reset()
    {
      Log("RESET, true");
      ResetHistory();
      _minimumWattCount = 0;
      Offset = 0;
    }

    /// <summary>
    /// Clears only the window and the counter; the offset and previous readings stay.
    /// </summary>
    private void ResetHistory()
    {
      _count = 0;
      _differenceHistory.Clear();
    }

    #region Old Algorithm

    private int GetOffsetOld(int watts, int targetWatts, double targetPercent)
    {
      //If nothing is connected return the offset as 0.  I can't see a case where a huge offset would be beneficial when
      //restarting a link in Zwift.
      if (watts <= MinimumWatts)
      {
        ResetHistory();
        _minimumWattCount++;
        if (_minimumWattCount >= TargetWattageAdjustmentPeriod && System.Math.Abs(Offset) >= ThrowOutDifference)
          Offset = 0;

        return Offset;
      }

      _minimumWattCount = 0;

      //If this is our first interval monitor for active intervals
      if (targetPercent >= ActiveIntervalPowerPercent && !_isActive)
      {
        _isActive = true;

        //If we've previously seen an active interval set the offset to the previous active offset
        if (_lastActivePowerOffset.HasValue)
        {
          Log("Setting power match to last active offset: " + _lastActivePowerOffset, true);
          ResetHistory();
          Offset = _lastActivePowerOffset.Value;
          return Offset;
        }

        Log("First Active Interval Detected");
      }

      if (targetPercent < ActiveIntervalPowerPercent && _isActive)
      {
        Log("Rest Interval Detected", true);
        _isActive = false;
      }

      if (System.Math.Abs(watts - _previousWatts) > ThrowOutDifference)
      {
        Log($"Ignoring watt difference of '{System.Math.Abs(watts - _previousWatts)}'");
        _previousWatts = watts;
        return Offset;
      }

      //We reset history once the target watts are adjusted. We could in theory miss out on an opportunity to
      //match if the target was also adjusted in the adjustment period we ignore
      if (_previousTarget != 0 && System.Math.Abs(targetWatts - _previousTarget) > MaxStepSize)
      {
        Log($"Ignoring change in target watts '{System.Math.Abs(targetWatts - _previousTarget)}'");
        _previousTarget = targetWatts;
        ResetHistory();
        return Offset;
      }

      _previousTarget = targetWatts;
      _previousWatts = watts;

      //Adjust count and history object
      IncrementDifferenceHistory(watts - targetWatts);
      _count++;

      if (_count < SmoothingPeriod)
      {
        return Offset;
      }

      Offset -= AverageDifference();
      ResetHistory();

      return Offset;
    }

    private int AverageDifference()
    {
      var sum = 0;
      int i;
      for (i = 0; i < _differenceHistory.Count; i++)
      {
        sum += _differenceHistory[i];
      }
      var difference = sum / (i + 1);

      if (difference > MaxStepSize)
        difference = MaxStepSize;
      if (difference < MaxStepSize * -1)
        difference = MaxStepSize * -1;

      return difference;
    }

    #endregion
  }
}
