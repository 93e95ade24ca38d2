/*
 * Code-behind for a filter panel whose five multi-select lists (times, targets, TSS, IF and
 * intervals) are mirrored into matching collections on a VM_Filter taken from the DataContext.
 * Each SelectionChanged handler copies its list's current selection and passes it to SetList.
 * SetList edits the view-model collection in place, so bound observers see individual adds and
 * removes rather than a rebuilt list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Rhino.NortaRex.Views
{
    /// <summary>
    /// V_Filter.xaml 的交互逻辑
    /// </summary>
    public partial class V_Filter : View
    {
        ViewModels.VM_Filter ViewModel;
        public V_Filter()
        {
            InitializeComponent();

            this.DataContextChanged += FilterView_DataContextChanged;
        }

        /// <summary>
        /// Caches the DataContext as VM_Filter on every change, because the selection handlers read
        /// this field.
        /// </summary>
        private void FilterView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel = (this.DataContext as ViewModels.VM_Filter);
            if (ViewModel is null) return;
        }

        private void Times_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = times.SelectedItems.Cast<string>().ToArray();
            SetList(data, ViewModel.SelectedTimes);
        }
        private void Targets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = targets.SelectedItems.Cast<string>().ToArray();
            SetList(data, ViewModel.SelectedTargets);
        }
        private void Tss_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = tss.SelectedItems.Cast<string>().ToArray();
            SetList(data, ViewModel.SelectedTSS);
        }
        private void IfList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = ifList.SelectedItems.Cast<string>().ToArray();
            SetList(data, ViewModel.SelectedIFs);
        }
        private void IntervalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = intervalList.SelectedItems.Cast<string>().ToArray();
            SetList(data, ViewModel.SelectedIntervals);
        }

        /// <summary>
        /// Makes target hold the same strings as source by first adding what is missing and then
        /// removing what is extra, instead of clearing it. Example: target [a,b] with source [b,c]
        /// becomes [a,b,c] after the first loop and [b,c] after the second. A string repeated in
        /// source is added only once.
        /// </summary>
        private void SetList(string[] source, System.Collections.ObjectModel.ObservableCollection<string> target)
        {
            foreach (var item in source)
            {
                if (!target.Contains(item))
                    target.Add(item);
            }
            // Iterates over a copy, since removing from the ObservableCollection while enumerating
            // it would throw.
            foreach (var item in target.ToList())
            {
                if (!source.Contains(item))
                    target.Remove(item);
            }
        }
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            times.SelectedItem = null;

            targets.SelectedItem = null;

            tss.SelectedItem = null;

            ifList.SelectedItem = null;

            intervalList.SelectedItem = null;

        }

        /// <summary>
        /// Only hides the panel, so the selections and the view-model collections are kept.
        /// </summary>
        private void CloseFilterView_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
