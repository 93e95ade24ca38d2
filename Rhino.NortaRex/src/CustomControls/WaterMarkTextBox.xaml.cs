/*
 * Wraps a TextBox with a hint text that is shown only while the text is empty. The hint is
 * rechecked when Text is set through its CLR setter, when the inner box's text changes and when it
 * loses keyboard focus. The last two handlers are attached once the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rhino.NortaRex.CustomControls
{
    /// <summary>
    /// WaterMarkTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class WaterMarkTextBox : UserControl
    {
        /// <summary>
        /// Text has no change callback, so a value applied by a binding or SetValue skips the hint
        /// update in the setter; the inner box's TextChanged handler covers edits made there.
        /// </summary>
        public static readonly DependencyProperty TextProperty =DependencyProperty.Register("Text", typeof(string), typeof(WaterMarkTextBox));
        public static readonly DependencyProperty WaterMarkTextProperty =DependencyProperty.Register("WaterMarkText", typeof(string), typeof(WaterMarkTextBox));

        public WaterMarkTextBox()
        {
            InitializeComponent();
            // The text-box handlers are attached in Loaded, which also checks the hint for text set
            // before loading.
            this.Loaded += WaterMarkTextBox_Loaded;
        }

        private void WaterMarkTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox.TextChanged += TextBoxBase_OnTextChanged;
            TextBox.LostKeyboardFocus += TextBox_OnLostKeyboardFocus;
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                // This checks the control's own Text, while the handlers below check the inner
                // TextBox.Text.
                TextWatermark.Visibility = string.IsNullOrEmpty(Text) ? Visibility.Visible : Visibility.Collapsed;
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

        private void TextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextWatermark.Visibility = string.IsNullOrEmpty(TextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
