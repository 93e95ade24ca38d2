/*
 * Loads the workout list page by page from WorkoutService, driven by a search word, four sort
 * choices and the filter picks in VM_Filter. A new search word, a new sort or any filter change
 * resets pageIndex to -1 and calls Load, which clears the list and fetches page 0. A call with
 * deleteAll false appends the next page instead. LoadAsync guards against overlapping fetches with
 * isLoading and runs one more first-page load afterwards when a reset arrived meanwhile.
 */
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Rhino.NortaRex.ViewModels
{
    /// <summary>
    /// 課表管理
    /// </summary>
    public class VM_Workouts : VM
    {

        /// <summary>
        /// 搜索關鍵字
        /// </summary>
        public string SearchWord
        {
            get
            {
                return _SearchWord;
            }
            set
            {
                // Setting the same text again does nothing, so no reload is started.
                if (this._SearchWord == value)
                {
                    return;
                }

                this._SearchWord = value;
                // -1 because LoadAsync increments before fetching, so the next fetch asks for page
                // 0.
                this.pageIndex = -1;
                this.Load();
            }
        }

        private string _SearchWord = "";


        /// <summary>
        /// 呼叫時會回傳搜尋結果
        /// </summary>
        public ObservableCollection<VM_Course> ItemList { get; set; } = new ObservableCollection<VM_Course>();

        /// <summary>
        /// 當前頁碼
        /// </summary>
        private int pageIndex = -1;


        private bool _hasSelected = false;
        /// <summary>
        /// 0 while nothing on the left is selected, 130 otherwise.
        /// </summary>
        public int RowHeight
        {
            get
            {
                if (!HasSeleted)
                {
                    return 0;
                }
                return 130;
            }
        }

        /// <summary>
        /// 左側是否已選中某項
        /// </summary>
        public bool HasSeleted
        {
            get
            {
                return _hasSelected;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _hasSelected, value);
            }
        }



        /// <summary>
        /// One sort button; DisplayName adds ↑ or ↓ to Name only while it is the selected sort,
        /// e.g. "时长 ↑".
        /// </summary>
        public class SortModel : VM
        {
            private string _name = "";
            private bool _asc = true;
            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    this.RaiseAndSetIfChanged(ref _name, value);
                    RaisePropertyChanged("DisplayName");
                }
            }

            private bool _selected;
            public bool Selected
            {
                get
                {
                    return _selected;
                }
                set
                {
                    this.RaiseAndSetIfChanged(ref _selected, value);
                    RaisePropertyChanged("DisplayName");
                }
            }

            public bool Asc
            {
                get
                {
                    return _asc;
                }
                set
                {
                    this.RaiseAndSetIfChanged(ref _asc, value);
                    RaisePropertyChanged("DisplayName");
                }
            }

            public string DisplayName
            {
                get
                {
                    if (this.Selected)
                    {
                        return this.Name + " " + (this.Asc ? "↑" : "↓");
                    }
                    return this.Name;
                }
            }


        }

        public SortModel NameSort { get; set; } = new SortModel { Name = "名称" };
        public SortModel TimeSort { get; set; } = new SortModel { Name = "时长" };
        public SortModel UpdateSort { get; set; } = new SortModel { Name = "新课优先", Selected = true };
        public SortModel HotSort { get; set; } = new SortModel { Name = "热门" };

        /// <summary>
        /// Clicking the selected sort flips its direction; clicking another one selects it alone
        /// with the direction it last had. E.g. at construction UpdateSort is selected with Asc
        /// true, so Sort(UpdateSort) turns Asc to false and the first load asks for "desc".
        /// </summary>
        public void Sort(SortModel sortModel)
        {
            if (sortModel.Selected)
            {
                sortModel.Asc = !sortModel.Asc;
            }
            else
            {
                NameSort.Selected = TimeSort.Selected = UpdateSort.Selected = HotSort.Selected = false;
                sortModel.Selected = true;
            }

            this.pageIndex = -1;
            // The sort key sent to the service is the button's Name text.
            this.sort = sortModel.Name;
            this.sortRule = sortModel.Asc ? "asc" : "desc";
            this.Load();
        }

        /// <summary>
        /// Overwritten by the constructor's Sort call before the first load.
        /// </summary>
        private string sort = "新课优先";
        private string sortRule = "asc";

        public int WorkoutCount
        {
            get
            {
                return _workoutCount;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _workoutCount, value);
            }
        }

        private int _workoutCount;

        public ICommand SortCommand { get; private set; }


        private WorkoutService _workoutService;
        public VM_Filter FilterViewModel { get; }
        private WorkoutRecordService _workoutRecordService;

        public VM_Workouts()
        {
            _workoutService = new WorkoutService();
            _workoutRecordService = new WorkoutRecordService();
            // The lambda reads FilterViewModel only when a selection changes, which can happen
            // only after the property is assigned.
            FilterViewModel = new VM_Filter(() =>
            {
                Console.WriteLine("change" + String.Join(",", FilterViewModel.SelectedTimes));
                pageIndex = -1;
                Load();
            });
            // Sort loads the first page, newest first.
            Sort(UpdateSort);
        }
        /// <summary>
        /// async void: a failed load is written to the console and frees the list for the next one.
        /// </summary>
        public async void Load(bool deleteAll = true)
        {
            try
            {
                await LoadAsync(deleteAll);
            }
            catch (Exception ex)
            {
                isLoading = false;
                Console.WriteLine(ex.Message);
            }
        }

        private bool isLoading = false;

        private bool reload = false;

        private List<object> totalCountList;

        /// <summary>
        /// isLoading is a re-entry guard: a next page asked for while another is loading is dropped,
        /// and a new first page (search, filter or sort) is loaded once the current one is in.
        /// </summary>
        public async Task LoadAsync(bool deleteAll = true)
        {
            if (isLoading)
            {
                // Only a first-page request sets reload; a dropped append request (deleteAll
                // false) is not repeated. The caller has already reset pageIndex to -1, which
                // makes the later reload start from page 0.
                reload |= deleteAll;
                return;
            }
            isLoading = true;
            // pageIndex counts pages fetched since the last reset: 0 for the first page, 1 for the
            // next.
            pageIndex++;
            int pageSize = 20;
            if (deleteAll)
            {
                // Cleared before the await, so the old rows vanish while the new page is being
                // fetched.
                this.ItemList.Clear();
            }

            var page = await _workoutService.GetList(
                pageIndex,
                pageSize,
                SearchWord,
                sort,
                sortRule,
                FilterViewModel.SelectedTimes.ToArray(),
                FilterViewModel.SelectedTargets.ToArray(),
                FilterViewModel.SelectedTSS.ToArray(),
                FilterViewModel.SelectedIFs.ToArray(),
                FilterViewModel.SelectedIntervals.ToArray()
                );
            WorkoutCount = page.TotalCount;

            foreach (var item in page as List<TrainingPlanData>)
            {
                // IF is rounded in the data object itself, e.g. 0.8467 becomes 0.85, before the
                // row is built.
                item.IF = (float)Math.Round(item.IF, 2);
                this.ItemList.Add(new VM_Course(item, false));
            }

            // Cleared before the pending reload so that the recursive call is not itself dropped
            // by the guard.
            isLoading = false;
            if (reload)
            {
                reload = false;
                // Called with the default deleteAll true, so it clears the list and fetches from
                // the pageIndex the caller reset.
                await LoadAsync();
            }
        }
    }
}
