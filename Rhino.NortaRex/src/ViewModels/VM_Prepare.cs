/*
 * Holds the cards shown before a ride and the workout picked for it, and exposes whether one is
 * picked.
 */
using Rhino.NortaRex.Model;
using System.Collections.ObjectModel;

namespace Rhino.NortaRex.ViewModels
{
    /// <summary>
    /// 騎行準備
    /// </summary>
    public class VM_Prepare : VM
    {
        public ObservableCollection<VM_Card> CardList { get; set; } = new ObservableCollection<VM_Card>();

        private TrainingPlanData _workout;
        public TrainingPlanData Workout
        {
            get
            {
                return _workout;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _workout, value);
                // HasSelected is computed from Workout and has no backing field, so its change is
                // raised here by hand.
                RaisePropertyChanged("HasSelected");
            }
        }

        public bool HasSelected { get { return this.Workout != null; } private set { } }
    }
}
