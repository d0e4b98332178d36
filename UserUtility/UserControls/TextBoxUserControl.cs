/*
 * A labelled text box whose Text dependency property holds the value. A user edit raises
 * OnChanging and then writes Text, and TextCambiato copies Text into the box and raises
 * OnTextChanged. A change from code takes only the second path, because the box's own handler then
 * finds the texts equal and stops.
 */
using System.Windows;
using System.Windows.Controls;
using UserUtility.Common;
using static UserUtility.Delegate.DelegateClass;

namespace UserUtility.UserControls
{
    /// <summary>
    /// A text box with an optional label. OnChanging is raised as the user types; OnTextChanged
    /// whenever Text changes, from the user or from code.
    /// </summary>
    public class TextBoxUserControl : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(TextBoxUserControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TextCambiato));

        private readonly TextBlock lbl = new TextBlock { Margin = new Thickness(2, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
        private readonly TextBox txt = new TextBox { MinHeight = 28, VerticalContentAlignment = VerticalAlignment.Center };

        public event OnChangingEventHandler OnChanging;
        public event OnPropertyChangedEventHandler OnTextChanged;

        public TextBoxUserControl()
        {
            DockPanel.SetDock(lbl, Dock.Left);
            Content = new DockPanel { Children = { lbl, txt } };
            txt.TextChanged += (s, e) =>
            {
                // Ends the round trip: after TextCambiato writes the box, the texts already match,
                // so OnChanging fires for user edits only; a null Text counts as empty.
                if (txt.Text == (Text ?? string.Empty)) return;
                // Raised before Text is set, so handlers still read the previous Text.
                OnChanging?.Invoke(this, new OnChangingEventArgs(txt.Text));
                Text = txt.Text;
            };
        }

        public string Label
        {
            get => lbl.Text;
            set
            {
                lbl.Text = value;
                // Collapsed rather than hidden, so an empty label takes no room in the DockPanel.
                lbl.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void TextCambiato(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBoxUserControl c = (TextBoxUserControl)d;
            // Same guard as the box's handler: when the change came from typing, the box is not
            // rewritten.
            if (c.txt.Text != ((string)e.NewValue ?? string.Empty)) c.txt.Text = (string)e.NewValue;
            c.OnTextChanged?.Invoke(c, new OnPropertyChangedEventArgs(e.NewValue));
        }
    }
}
