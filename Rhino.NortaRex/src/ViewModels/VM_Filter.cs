/*
 * Keeps the fixed option lists and the user's current picks for filtering the workout list, and
 * reports every change to those picks through one callback. The constructor takes the callback,
 * builds the interval options from the names WorkoutService.GetTypes returns, and subscribes one
 * handler to each of the five selection collections. Every handler only invokes the callback, so
 * the owner decides what a change means. Each option list starts with "不限" at index 0.
 */
using Rhino.NortaRex.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Rhino.NortaRex.ViewModels
{
    /// <summary>
    /// 課表過濾條件
    /// </summary>
    public class VM_Filter
    {
        /// <summary>
        /// Created in the constructor and used there only, to read the interval types.
        /// </summary>
        private WorkoutService _workoutService;

        /// <summary>
        /// 過濾條件變更時呼叫
        /// </summary>
        private Action Change;

        /// <summary>
        /// 過濾條件_訓練類型
        /// </summary>
        public List<string> Intervals { get; }

        public int WorkoutCount { get; set; }

        /// <summary>
        /// 過濾條件_時間長度
        /// </summary>
        public string[] Times { get; } = new string[] { "不限", "≤30", "30-45", "45-60", "60-90", "90-120", "120-180", "≥180" };

        /// <summary>
        /// 過濾條件_訓練目標
        /// </summary>
        public string[] Targets { get; } = new string[] { "不限", "挑战自我", "提高能力", "保持体能", "健身减脂", "补偿恢复" };

        /// <summary>
        /// 過濾條件_TSS
        /// </summary>
        public string[] TSS { get; } = new string[] { "不限", "很高（≥180）", "高（130-180）", "中（80-130）", "低（30-80）", "很低（≤30）" };

        /// <summary>
        /// 過濾條件_IF
        /// </summary>
        public string[] IFs { get; } = new string[] { "不限", "很高（≥0.9）", "高（0.8-0.9）", "中（0.7-0.8）", "低（0.6-0.7）", "很低（≤0.6）" };

        /// <summary>
        /// 已選中訓練時間長度
        /// </summary>
        public ObservableCollection<string> SelectedTimes { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// 已選中訓練目標
        /// </summary>
        public ObservableCollection<string> SelectedTargets { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// 已選中TSS
        /// </summary>
        public ObservableCollection<string> SelectedTSS { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// 已選中IF
        /// </summary>
        public ObservableCollection<string> SelectedIFs { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// 已選中訓練類型
        /// </summary>
        public ObservableCollection<string> SelectedIntervals { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// The callback may be null; each handler invokes it with ?. so changes are then ignored.
        /// </summary>
        public VM_Filter(Action _change)
        {
            _workoutService = new WorkoutService();
            Change = _change;
            // Interval options come from the service in the order it returns them, and "不限" is put
            // in front so this list has the same layout as the fixed arrays.
            Intervals = _workoutService.GetTypes().Select(w => w.Name).ToList();
            Intervals.Insert(0, "不限");
            // Handlers are attached to the collection instances created by the initializers;
            // assigning a new collection to one of the Selected properties later leaves that
            // collection unwatched.
            SelectedTimes.CollectionChanged += SelectedTimes_CollectionChanged;
            SelectedTargets.CollectionChanged += SelectedTargets_CollectionChanged;
            SelectedTSS.CollectionChanged += SelectedTSS_CollectionChanged;
            SelectedIFs.CollectionChanged += SelectedIFs_CollectionChanged;
            SelectedIntervals.CollectionChanged += SelectedIntervals_CollectionChanged;
        }

        /// <summary>
        /// Fires once per collection notification: adding three picks one by one calls the callback
        /// three times, while a Clear calls it once.
        /// </summary>
        private void SelectedIntervals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }

        private void SelectedIFs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }

        private void SelectedTSS_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }

        private void SelectedTargets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }

        private void SelectedTimes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Change?.Invoke();
        }
    }
}
