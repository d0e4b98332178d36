/*
 * An on/off switch driven by its IsChecked dependency property: every change of IsChecked, from a
 * binding or code, runs Mostra to set the inner ToggleButton and its ON/OFF caption, while only a
 * click also raises OnStateChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static UserUtility.Delegate.DelegateClass;

namespace UserUtility.UserControls
{
    /// <summary>
    /// An on/off switch with an optional label. OnStateChanged is raised only when the user
    /// presses it.
    /// </summary>
    public class ToggleButtonControl : UserControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(ToggleButtonControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ToggleButtonControl)d).Mostra()));

        private readonly TextBlock lbl = new TextBlock { Margin = new Thickness(2, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly ToggleButton tgl = new ToggleButton { MinWidth = 64, MinHeight = 32 };

        public event OnStateChangedEventHandler OnStateChanged;

        public ToggleButtonControl()
        {
            DockPanel.SetDock(lbl, Dock.Left);
            Content = new DockPanel { Children = { lbl, tgl } };
            tgl.Click += (s, e) =>
            {
                // On Click the ToggleButton has already flipped; copying its state into IsChecked
                // updates any binding and, through the callback, the caption; == true turns a null
                // state into false.
                IsChecked = tgl.IsChecked == true;
                // The new state is passed as the sender, boxed as a bool.
                OnStateChanged?.Invoke(IsChecked, e);
            };
            // The change callback does not run for the default false, so the first caption is set
            // here.
            Mostra();
        }

        public string Label
        {
            get => lbl.Text;
            set => lbl.Text = value;
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        private void Mostra()
        {
            tgl.IsChecked = IsChecked;
            tgl.Content = IsChecked ? "ON" : "OFF";
        }
    }
}
