/*
 * Builds the result ranking after a ride from the fight view model and lets the user reorder it by
 * NP, calories or matching rate. The constructor copies the workout, the current time, total time,
 * TSS and IF, and makes one Item per card in card order. It then sorts by matching rate
 * descending. SortBy rebuilds ItemList in the new order, renumbers each Item's Order from 1 and
 * moves the arrow in the three column header texts to the chosen column.
 */
using Rhino.NortaRex.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rhino.NortaRex.ViewModels
{
    /// <summary>
    /// 排行榜
    /// </summary>
    public class VM_Rank : VM
    {
        public ObservableCollection<Item> ItemList { get; set; } = new ObservableCollection<Item>();

        /// <summary>
        /// Columns SortBy can order on; any other value hits the default case, which leaves the
        /// list empty and so replaces ItemList with an empty collection.
        /// </summary>
        public enum SortType
        {
            NP,
            Calorie,
            MatchingRate
        }

        /// <summary>
        /// One ranking row for a user; setters store the exact values and the getters round them
        /// for display and sorting.
        /// </summary>
        public class Item : VM
        {
            public Item(t_user u, string o)
            {
                this.User = u;
                this.Order = o;
            }

            private t_user _user;
            public t_user User
            {
                get
                {
                    return _user;
                }

                set
                {
                    this.RaiseAndSetIfChanged(ref _user, value);
                }
            }

            private string _order = "";
            public string Order
            {
                get
                {
                    return _order;
                }

                set
                {
                    this.RaiseAndSetIfChanged(ref _order, value);
                }
            }

            private double _NP;
            public double NP
            {
                get
                {
                    // Rounded to a whole number on read, e.g. a stored 231.6 reads as 232, while
                    // the stored value keeps its decimals.
                    return Math.Round(_NP);
                }

                set
                {
                    this.RaiseAndSetIfChanged(ref _NP, value);
                }
            }

            private double _Calorie;
            public double Calorie
            {
                get
                {
                    return Math.Round(_Calorie);
                }

                set
                {
                    this.RaiseAndSetIfChanged(ref _Calorie, value);
                }
            }

            private double _MatchingRate;
            public double MatchingRate
            {
                get
                {
                    // Rounded to two decimals on read; SortBy compares these rounded values, so
                    // 87.461 and 87.459 both count as 87.46 and tie.
                    return Math.Round(this._MatchingRate, 2);
                }

                set
                {
                    this.RaiseAndSetIfChanged(ref _MatchingRate, value);
                }
            }

            /// <summary>
            /// Built from the rounded value, e.g. 87.46 becomes "87.46%".
            /// </summary>
            public string MatchingRatePercent => MatchingRate.ToString() + "%";


        }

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
            }
        }

        private string _Date = "";
        public string Date
        {
            get
            {
                return _Date;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _Date, value);
            }
        }

        private string _TrainTime = "";
        public string TrainTime
        {
            get
            {
                return _TrainTime;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _TrainTime, value);
            }
        }


        private string _TSS = "";
        public string TSS
        {
            get
            {
                return _TSS;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _TSS, value);
            }
        }


        private string _IF = "";
        public string IF
        {
            get
            {
                return _IF;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _IF, value);
            }
        }


        private string _NPText = "NP";
        public string NPText
        {
            get
            {
                return _NPText;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _NPText, value);
            }
        }


        private string _CalorieText = "卡路里";
        public string CalorieText
        {
            get
            {
                return _CalorieText;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _CalorieText, value);
            }
        }


        private string _MatchingrateText = "拟合度↓";
        public string MatchingrateText
        {
            get
            {
                return _MatchingrateText;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _MatchingrateText, value);
            }
        }

        /// <summary>
        /// Expects vmF.Workout to be set, since its TSS and IF are read directly.
        /// </summary>
        public VM_Rank(VM_Fight vmF)
        {
            this.Workout = vmF.Workout;
            // Local time as text with a 24-hour clock and seconds, taken once when the ranking is
            // built and not updated later.
            this.Date = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            this.TrainTime = vmF.TxtTime_Total;
            this.TSS = vmF.Workout.TSS.ToString();
            this.IF = vmF.Workout.IF.ToString();
            for (int i = 0; i < vmF.CardList.Count; i++)
            {
                VM_Card card = vmF.CardList[i];
                // Order starts as the card's 1-based position and is overwritten by the SortBy
                // call below.
                Item item = new Item(card.User, (i + 1).ToString());
                item.NP = card.NP;
                item.Calorie = card.Calorie;
                // The card keeps the rate as a fraction (0.8746); the ranking shows it in percent.
                item.MatchingRate = card.MatchingRate * 100;
                ItemList.Add(item);
            }
            this.SortBy(SortType.MatchingRate, "desc");


        }

        /// <summary>
        /// Only the exact string "desc" reverses the ascending order; any other value, including
        /// "asc", leaves it ascending. Each case first resets all three header texts and then marks
        /// the chosen one with ↑ or ↓.
        /// </summary>
        public void SortBy(SortType newType, string orderby)
        {
            List<Item> list = new List<Item>();
            switch (newType)
            {
                case SortType.NP:
                    list = ItemList.ToList().OrderBy(x => x.NP).ToList();
                    this.NPText = "NP↑";
                    this.CalorieText = "卡路里";
                    this.MatchingrateText = "拟合度";
                    if (orderby == "desc")
                    {
                        // OrderBy is stable, so reversing also flips tied rows; e.g. NP 200, 180,
                        // 200 sorts ascending to 180, 200 (first), 200 (third), and descending to
                        // 200 (third), 200 (first), 180.
                        list.Reverse();
                        this.NPText = "NP↓";
                    }
                    // When every row has the same value the current order is kept instead of the
                    // sorted one. With an empty ItemList, Any returns false without reading
                    // ItemList[0], so the result is just an empty list.
                    if (!this.ItemList.Any(x => x.NP != ItemList[0].NP))
                    {
                        list = this.ItemList.ToList();
                    }
                    break;
                case SortType.Calorie:
                    list = ItemList.ToList().OrderBy(x => x.Calorie).ToList();
                    this.NPText = "NP";
                    this.CalorieText = "卡路里↑";
                    this.MatchingrateText = "拟合度";
                    if (orderby == "desc")
                    {
                        list.Reverse();
                        this.CalorieText = "卡路里↓";
                    }
                    if (!this.ItemList.Any(x => x.Calorie != ItemList[0].Calorie))
                    {
                        list = this.ItemList.ToList();
                    }
                    break;
                case SortType.MatchingRate:
                    list = ItemList.ToList().OrderBy(x => x.MatchingRate).ToList();
                    this.NPText = "NP";
                    this.CalorieText = "卡路里";
                    this.MatchingrateText = "拟合度↑";
                    if (orderby == "desc")
                    {
                        list.Reverse();
                        this.MatchingrateText = "拟合度↓";
                    }
                    if (!this.ItemList.Any(x => x.MatchingRate != ItemList[0].MatchingRate))
                    {
                        list = this.ItemList.ToList();
                    }
                    break;
                default:
                    break;
            }
            // Rows are copied into a new collection instance rather than moved within the old one.
            this.ItemList = new ObservableCollection<Item>();
            list.ForEach(x => this.ItemList.Add(x));
            // Order is renumbered 1..n by final position, so the text shows rank, not card
            // position.
            for (int i = 0; i < this.ItemList.Count; i++)
            {
                this.ItemList[i].Order = (i + 1).ToString();
            }
        }

    }

}
