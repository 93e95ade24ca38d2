/*
 * View model for the training run screen. It takes the card list and selected plan from the
 * preparation view model, measures the main window's DPI scale, and loads the plan's workout
 * detail on request. State drives three mutually exclusive button visibility flags, and CardType
 * drives a toggle label. Their setters raise the dependent notifications by hand.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.Views;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;

namespace Rhino.NortaRex.ViewModels
{
    public class VM_Fight : VM
    {
        private TrainingPlanData _workout;
        double _dpiRate = 1d;
        public ObservableCollection<VM_Card> CardList { get; set; } = new ObservableCollection<VM_Card>();
        private string _txtTime_Total = "00:00:00";
        private string _txtTime_ToNext = "00:00";
        private string _state = "init";
        private string _cardType = "small";
        public VM_Fight(VM_Prepare vmP)
        {
            // Assigns the same collection instance, so cards added or removed through either view
            // model are seen by both.
            CardList = vmP.CardList;
            Workout = vmP.Workout;
            // Needs MainWindow.Instance to already have a window handle; a DpiX of 144 gives a
            // rate of 1.5.
            using (Graphics g = Graphics.FromHwnd(new System.Windows.Interop.WindowInteropHelper(MainWindow.Instance).Handle))
                DpiRate = g.DpiX / 96f;
        }
        public double DpiRate
        {
            get => _dpiRate;
            set => RaiseAndSetIfChanged(ref _dpiRate, value);
        }

        public async Task<string> loadWo()
        {
            // Fetches the detail by the plan id, then decodes its Data bytes as UTF-8 into
            // WorkOutData, which is also returned.
            this.wo = await new WorkoutService().GetDetail(Workout.id);
            WorkOutData = new UTF8Encoding().GetString(wo.Data);
            return WorkOutData;
        }

        public TrainingPlanData Workout
        {
            get => _workout;
            set
            {
                RaiseAndSetIfChanged(ref _workout, value);
                RaisePropertyChanged("HasSelected");
            }
        }
        public Workout wo { set; get; }
        public string WorkOutData { set; get; }

        public String TxtTime_Total
        {
            get => _txtTime_Total;
            set => RaiseAndSetIfChanged(ref _txtTime_Total, value);
        }
        public String TxtTime_ToNext
        {
            get => _txtTime_ToNext;
            set => RaiseAndSetIfChanged(ref _txtTime_ToNext, value);
        }

        /// <summary>
        /// init,start,pause,stop
        /// </summary>
        public string State
        {
            get => _state;
            set
            {
                RaiseAndSetIfChanged(ref _state, value);
                // Each flag matches one State value: init shows start, start shows pause, pause
                // shows stop; "stop" shows none of them.
                RaisePropertyChanged("Seen_gdcStart");
                RaisePropertyChanged("Seen_gdcPause");
                RaisePropertyChanged("Seen_gdcStop");
            }
        }
        public Boolean Seen_gdcStart { get => State == "init"; }
        public Boolean Seen_gdcPause { get => State == "start"; }
        public Boolean Seen_gdcStop { get => State == "pause"; }

        public string CardType
        {
            get => _cardType;
            set
            {
                RaiseAndSetIfChanged(ref _cardType, value);
                RaisePropertyChanged("CardTypeText");
            }
        }
        public string CardTypeText
        {
            // Returns the first label only when CardType is exactly "big"; the default "small" or
            // any other value gives the second.
            get => CardType == "big" ? "小视图" : "大视图";
        }
    }
}
