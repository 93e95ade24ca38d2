/*
 * Holds one training plan and a selection flag for binding, each raising change notices through
 * RaiseAndSetIfChanged.
 */
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Model;
using System;

namespace Rhino.NortaRex.ViewModels
{
    public class VM_Course : VM
    {
        private TrainingPlanData _data;
        private Boolean _isSelected;
        public VM_Course(TrainingPlanData d,Boolean isSelected=false)
        {
            Data = d;
            // Written to the field, not IsSelected, so construction raises no notice for the flag,
            // while Data above goes through its setter.
            _isSelected = isSelected;
        }

        /// <summary>
        /// Wraps one training plan for list binding; replacing Data refreshes the view.
        /// </summary>
        public TrainingPlanData Data
        {
            get => _data;
            set => RaiseAndSetIfChanged(ref _data, value);
        }

        public Boolean IsSelected
        {
            get => _isSelected;
            set => RaiseAndSetIfChanged(ref _isSelected, value);
        }
    }
}
