/*
 * Shows one W_Room1 widget per room, added to the container in list order; a null list throws at
 * ForEach.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Views.Widgets;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Rhino.NortaRex.Views
{
    /// <summary>
    /// Interaction logic for V_SelectRoom.xaml
    /// </summary>
    public partial class V_SelectRoom : View
    {
        public V_SelectRoom(List<Room> roomList) : base()
        {
            InitializeComponent();

            roomList.ForEach(r =>
            {
                W_Room1 w = new W_Room1(r);
                container.Children.Add(w);
            });
        }
    }
}
