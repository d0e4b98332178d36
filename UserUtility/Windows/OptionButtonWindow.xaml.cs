using System.Collections.Generic;
using System.Windows;
using UserUtility.Controlli;

namespace UserUtility.Windows
{
    /// <summary>
    /// A choice among buttons; Result is the payload of the one pressed, null when the window is
    /// closed without a choice.
    /// </summary>
    public partial class OptionButtonWindow : Window
    {
        public OptionButtonWindow()
        {
            InitializeComponent();
        }

        internal ButtonItemControl Scelto { get; private set; }

        public object Result => Scelto?.Payload;

        /// <param name="annulla">shows an Annulla button</param>
        public void Initialize(List<ButtonItemControl> opzioni, string titolo, bool annulla)
        {
            Title = titolo;
            lblTitolo.Text = titolo;
            btnAnnulla.Visibility = annulla ? Visibility.Visible : Visibility.Collapsed;
            foreach (ButtonItemControl b in opzioni)
            {
                b.Margin = new Thickness(2);
                b.PressioneTasto += (s, e, testo, obj) =>
                {
                    Scelto = (ButtonItemControl)s;
                    Close();
                };
                pnl.Children.Add(b);
            }
        }
    }
}
