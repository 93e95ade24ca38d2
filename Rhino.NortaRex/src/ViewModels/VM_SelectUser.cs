/*
 * Builds the rider picker list for a card. A temporary rider always comes first. It is followed by
 * the main window's room riders whose nickname contains the trimmed search word, each flagged when
 * it is already on a card. Changing SearchWord rebuilds the list. Linking an item puts its rider
 * on the card the picker was opened for, or on a new card when there is none.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Views;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rhino.NortaRex.ViewModels
{
    /// <summary>
    /// 选择骑手：第一项是临时骑手，其余是房间的骑手
    /// </summary>
    public class VM_SelectUser : VM
    {
        public ObservableCollection<Item> ItemList { get; set; } = new ObservableCollection<Item>();
        public VM_Card vmCard;
        /// <summary>
        /// The same temporary rider instance is reused on every rebuild.
        /// </summary>
        private readonly t_user _tempUser = new t_user { Country = "temp" };
        private string _searchWord = "";

        public class Item : VM
        {
            private readonly VM_Card _card;

            public Item(VM_Card c, t_user u, bool hasSelected)
            {
                _card = c;
                User = u;
                HasSelected = hasSelected;
            }

            public t_user User { get; }

            /// <summary>
            /// 该骑手已在某张卡片上
            /// </summary>
            public bool HasSelected { get; }

            /// <summary>
            /// 将骑手放到卡片上；没有卡片时新建一张
            /// </summary>
            public void Link()
            {
                if (_card != null)
                {
                    // Assigning User makes the card give the rider's weight to its trainer.
                    _card.User = User;
                }
                else
                {
                    V_Cards.Instance.InsertCard(User);
                }
            }
        }

        public VM_SelectUser(VM_Card c)
        {
            vmCard = c;
            ReSetItemList();
        }

        public string SearchWord
        {
            get => _searchWord;
            set
            {
                RaiseAndSetIfChanged(ref _searchWord, value);
                ReSetItemList();
            }
        }

        private void ReSetItemList()
        {
            ItemList.Clear();
            // The temporary rider is listed whatever the search word, and is never flagged as
            // selected.
            ItemList.Add(new Item(vmCard, _tempUser, false));
            var onCards = V_Cards.Instance.GetSelectedUsers();
            // An empty or blank search word trims to "", which every nickname contains, so all
            // room riders are listed.
            foreach (var user in MainWindow.Instance.roomUsers.Where(u => u.Nickname.Contains(SearchWord.Trim())))
            {
                ItemList.Add(new Item(vmCard, user, onCards.Contains(user)));
            }
        }
    }
}
