/*
 * Wraps a PasswordBox with a hint text that shows only while the password is empty. The hint is
 * rechecked on every password change, and each change is passed on through the PasswordChanged
 * delegate with this control as sender.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rhino.NortaRex.CustomControls
{
    /// <summary>
    /// WaterMarkPasswordBox.xaml 的交互逻辑
    /// </summary>
    public partial class WaterMarkPasswordBox : UserControl
    {
        public static readonly DependencyProperty WaterMarkTextProperty =
            DependencyProperty.Register("WaterMarkText", typeof(string), typeof(WaterMarkPasswordBox));
     
        public WaterMarkPasswordBox()
        {
            InitializeComponent();
            this.TextBox.PasswordChanged += (s, e) => OnPasswordChanged(e);
        }

        public string Password
        {
            get
            {
                return TextBox.Password;
            }
           
         }
        public string WaterMarkText
        {
            get { return (string)GetValue(WaterMarkTextProperty); }
            set
            {
                SetValue(WaterMarkTextProperty, value);
            }
        }

        /// <summary>
        /// A public delegate field rather than an event, so assigning it with = replaces any
        /// handler set earlier.
        /// </summary>
        public RoutedEventHandler PasswordChanged;

        protected virtual void OnPasswordChanged(RoutedEventArgs e)
        {
            // Subscribers run before the hint visibility is updated.
            PasswordChanged?.Invoke(this, e);
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Password) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
