/*
 * Shows a ranking list bound to a VM_Rank built from the fight view model. Clicking a header text
 * sorts the list view descending by that column and passes the same sort to the view model.
 */
using Rhino.NortaRex.Model;
using Rhino.NortaRex.ViewModels;
using System.Windows.Input;

namespace Rhino.NortaRex.Views
{


    public partial class V_Rank : View
    {
        
        private VM_Rank vm;
        public V_Rank(VM_Fight vmF)
        {
            InitializeComponent();
            // Kept in a field so the click handlers call SortBy on the same instance the bindings
            // use.
            vm = new VM_Rank(vmF);
            this.DataContext = vm;
        }

        private void TextBlockNP_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing first leaves the clicked column as the only sort key. Otherwise earlier
            // keys would still take precedence over it.
            listBox.Items.SortDescriptions.Clear();
            listBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("NP", System.ComponentModel.ListSortDirection.Descending));
            vm.SortBy(VM_Rank.SortType.NP, "desc");
        }

        private void TextBlockCalorie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            listBox.Items.SortDescriptions.Clear();
            listBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Calorie", System.ComponentModel.ListSortDirection.Descending));

            vm.SortBy(VM_Rank.SortType.Calorie, "desc");
        }

        private void TextBlockMatchingRate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            listBox.Items.SortDescriptions.Clear();
            listBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("MatchingRate", System.ComponentModel.ListSortDirection.Descending));
            vm.SortBy(VM_Rank.SortType.MatchingRate, "desc");
        }
    }
}
