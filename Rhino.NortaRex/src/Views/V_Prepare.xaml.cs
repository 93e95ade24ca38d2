/*
 * Backs the group-ride preparation screen. It publishes itself as a static instance, opens the
 * room picker when built, and lets the user pick a workout. Starting gathers the ticked cards from
 * V_Cards.Instance and checks that a workout is chosen, at least one card is ticked, and each
 * ticked card has a user and a trainer or power meter. It then gives colours by position and
 * navigates to the fight view.
 */
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.ViewModels;
using Rhino.NortaRex.Views.Cards;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Rhino.NortaRex.Views
{
    public partial class V_Prepare : View
    {
        /// <summary>
        /// Set by the constructor, so it points to the most recently built screen; V_WorkoutDetail
        /// reaches this screen's view model through it.
        /// </summary>
        public static V_Prepare Instance;
        public VM_Prepare vm;
        private V_SelectRoom vSelectRoom;

        public V_Prepare(VM_Prepare vm)
        {
            InitializeComponent();
            this.vm = vm;
            this.DataContext = vm;
            Instance = this;

            // Kept in a field so BtnSelectRoom_Click can reopen the same popup.
            vSelectRoom = new V_SelectRoom(mainWindow.myRoomList);
            mainWindow.OpenPopup(vSelectRoom, false);
        }

        private void BtnSelectCourse_Click(object sender, RoutedEventArgs e)
        {
            V_Workouts uc;
            if (vm.Workout == null)
            {
                uc = new V_Workouts(null);
            }
            else
            {
                uc = new V_Workouts(new VM_Course(vm.Workout, false));
            }
            mainWindow.OpenPopup(uc, true);
        }

        private void BtnStartFight_Click(object sender, RoutedEventArgs e)
        {
            if (vm.Workout == null)
            {
                // With no workout chosen, starting opens the workout picker instead and stops.
                this.BtnSelectCourse_Click(this, null);
                return;
            }
            string playerStr = "参加本次团练的成员有:\n";
            var items = new System.Collections.Generic.List<VM_Card>();
            foreach (object item in V_Cards.Instance.wpDevices.Children)
            {
                Card cItem = item as Card;
                // The add-user card carries no player and is skipped.
                if (!(cItem is CardAddUser))
                {
                    items.Add(cItem.vm);
                }
            }
            items = items.Where(x => x.Selected).ToList();
            if (!items.Any())
            {
                MsgBox.Show("请勾选参加团练的用户", "确定");
                return;
            }

            // CardList is rebuilt on each start; if a ticked card has no user, the method returns
            // with CardList holding only the cards before it.
            vm.CardList.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.User != null)
                {
                    playerStr += item.User.Nickname + "、";
                    vm.CardList.Add(item);
                }
                else
                {
                    MsgBox.Show("请为" + item.TrainerId + "号骑行台选择用户，或者取消勾选");
                    return;
                }
            }

            for (int i = 0; i < vm.CardList.Count; i++)
            {
                // Colours follow list order: the first card gets colors[0], the second colors[1],
                // and so on.
                vm.CardList[i].ColorStr = UserColors.colors[i];
            }

            // Runs only after every ticked card has a user, so item.User is set here.
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (!(item.HasTrainer || item.HasPower))
                {
                    MsgBox.Show("请为用户 " + item.User.Nickname + " 连接骑行台或功率计，或者取消勾选此用户");
                    return;
                }

            }

            mainWindow.NavigateTo(MainWindow.nav.Fight, vm);
        }

        private void BtnSelectRoom_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.OpenPopup(vSelectRoom);
        }

        private void BtnAutoMatch_Click(object sender, RoutedEventArgs e)
        {
            V_Cards.Instance.refreshView(true);
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
