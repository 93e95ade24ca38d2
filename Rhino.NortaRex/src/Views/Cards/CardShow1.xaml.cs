/*
 * Display card that simply binds the given VM_Card as its DataContext.
 */
using Rhino.NortaRex.ViewModels;

namespace Rhino.NortaRex.Views.Cards
{
    public partial class CardShow1 : View
    {
        public CardShow1(VM_Card c)
        {
            InitializeComponent();
            DataContext = c;
        }
    }
}
