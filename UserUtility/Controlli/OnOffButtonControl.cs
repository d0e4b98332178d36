/*
 * Shows a label beside a toggle and keeps MyStato, a dependency property that binds two-way by
 * default, in step with it. Any change to MyStato redraws the toggle through Mostra. A user click
 * sets MyStato from the toggle's checked state and then raises PressioneTasto.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static UserUtility.Delegate.DelegateClass;
using static UserUtility.Utility.Enumeration;

namespace UserUtility.Controlli
{
    /// <summary>
    /// A label and an on/off switch. PressioneTasto is raised only when the user presses it, with
    /// the new state and the control itself; setting MyStato from code raises nothing.
    /// </summary>
    public class OnOffButtonControl : UserControl
    {
        /// <summary>
        /// The default is Spento, and the change callback calls Mostra, so a new value from a
        /// binding, from Initialize or from the click handler redraws the toggle.
        /// </summary>
        public static readonly DependencyProperty MyStatoProperty = DependencyProperty.Register(nameof(MyStato), typeof(Stato), typeof(OnOffButtonControl),
            new FrameworkPropertyMetadata(Stato.Spento, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((OnOffButtonControl)d).Mostra()));

        private readonly TextBlock lbl = new TextBlock { Margin = new Thickness(2, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly ToggleButton tgl = new ToggleButton { MinWidth = 64, MinHeight = 32 };

        public event StatoEventHandler PressioneTasto;

        public OnOffButtonControl()
        {
            DockPanel.SetDock(tgl, Dock.Right);
            // With tgl docked right, lbl is added last and fills the remaining space on the left.
            Content = new DockPanel { Children = { tgl, lbl } };
            tgl.Click += (s, e) =>
            {
                MyStato = tgl.IsChecked == true ? Stato.Acceso : Stato.Spento;
                PressioneTasto?.Invoke(MyStato, this);
            };
            // The property callback runs only on a change, so without this call the default Spento
            // would leave the toggle with no content.
            Mostra();
        }

        public string Label
        {
            get => lbl.Text;
            set => lbl.Text = value;
        }

        public Stato MyStato
        {
            get => (Stato)GetValue(MyStatoProperty);
            set => SetValue(MyStatoProperty, value);
        }

        public void Initialize(string label, Stato stato)
        {
            lbl.Text = label;
            MyStato = stato;
        }

        private void Mostra()
        {
            tgl.IsChecked = MyStato == Stato.Acceso;
            tgl.Content = MyStato == Stato.Acceso ? "ON" : "OFF";
        }
    }
}
