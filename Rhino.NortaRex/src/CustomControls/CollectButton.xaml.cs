/*
 * Shows a favourite toggle for one workout, backed by MemberWorkoutService and the member in
 * PubCommData.CurrentUser. Id's change callback loads the stored state into IsFavorite, and
 * IsFavorite's setter swaps which of two images is visible. A left click flips IsFavorite locally
 * first, so the images change at once, and only then asks the service to add or cancel the
 * favourite. Every service call reads the current user, so a member must be signed in before Id is
 * set or the button is clicked.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Services;

namespace Rhino.NortaRex.CustomControls
{
    /// <summary>
    /// CollectButton.xaml 的交互逻辑
    /// </summary>
    public partial class CollectButton : UserControl
    {
        /// <summary>
        /// The workout id whose favourite state the button shows. Setting Id, from code or through
        /// a binding, queries the favourite state of the signed-in member at once.
        /// </summary>
        public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register("Id", typeof(int), typeof(CollectButton), new PropertyMetadata(0, (d, e) =>
            {
                // The callback runs only when Id actually changes, so leaving the default 0
                // triggers no query; a null record from the service maps to 0.
                var button = (CollectButton)d;
                var memberWorkout = button._memberWorkoutService.Get(PubCommData.CurrentUser.Id, button.Id);
                button.IsFavorite = memberWorkout?.IsFavorite == true ? 1 : 0;
            }));

        /// <summary>
        /// Registered without a change callback, so the images follow IsFavorite only when it is
        /// set through the CLR setter below.
        /// </summary>
        public static readonly DependencyProperty IsFavoriteProperty =
            DependencyProperty.Register("IsFavorite", typeof(int), typeof(CollectButton));

        private readonly MemberWorkoutService _memberWorkoutService;

        public CollectButton()
        {
            InitializeComponent();
            _memberWorkoutService = new MemberWorkoutService();
        }

        public int Id
        {
            get { return (int)GetValue(IdProperty); }
            set
            {
                SetValue(IdProperty, value);
            }
        }
        public int IsFavorite
        {
            get { return (int)GetValue(IsFavoriteProperty); }
            private set
            {
                SetValue(IsFavoriteProperty, value);
                Handler();
            }
        }

        private async void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the click from bubbling up to handlers on parent
            // elements.
            e.Handled = true;
            if (IsFavorite==0)
            {
                IsFavorite = 1;
                _memberWorkoutService.AddAttention(PubCommData.CurrentUser.Id, Id);
            }
            else
            {
                IsFavorite = 0;
                _memberWorkoutService.CancelAttention(PubCommData.CurrentUser.Id, Id);

            }
        }


        private void Handler()
        {
            // Any value other than 0 counts as favourite; Hidden keeps each image's layout space,
            // so the control does not resize when they swap.
            if (IsFavorite==0)
            {
                ImgSC.Visibility=Visibility.Visible;
                ImgSC1.Visibility = Visibility.Hidden;
            }
            else
            {
                ImgSC.Visibility = Visibility.Hidden;
                ImgSC1.Visibility = Visibility.Visible;
            }
        }
    }
}
