using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UserUtility.Windows;
using static UserUtility.Delegate.DelegateClass;

namespace UserUtility.Controlli
{
    /// <summary>
    /// A label and a value. Pressing the value lets the user choose among the loader's buttons, or
    /// type free text when there is no loader; the choice then goes through RisultatoChanging and,
    /// unless cancelled, becomes the value and is raised as Risultato, RisultatoStringa and
    /// RisultatoIntero.
    /// </summary>
    public class TextButtonControl : UserControl
    {
        private readonly TextBlock lbl = new TextBlock { Margin = new Thickness(2, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock txtValore = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly Button btn = new Button { MinWidth = 80, MinHeight = 32, Padding = new Thickness(6, 2, 6, 2), HorizontalContentAlignment = HorizontalAlignment.Left };
        private Func<List<ButtonItemControl>> loader;
        private string titolo;
        private string valore;
        private bool password;
        private bool numerico;
        private object selezionato;

        public event RisultatoChangingEventHandler RisultatoChanging;
        /// <summary>The payload of the chosen button, or the text typed.</summary>
        public event RisultatoEventHandler Risultato;
        /// <summary>The label of the chosen button, or the text typed.</summary>
        public event RisultatoStringaEventHandler RisultatoStringa;
        /// <summary>The chosen payload or the typed text as a number; null when it is not one.</summary>
        public event RisultatoInteroEventHandler RisultatoIntero;

        public TextButtonControl()
        {
            DockPanel.SetDock(lbl, Dock.Left);
            btn.Content = txtValore;
            btn.Click += Btn_Click;
            Content = new DockPanel { Children = { lbl, btn } };
        }

        public string Label
        {
            get => lbl.Text;
            set => lbl.Text = value;
        }

        public string Value
        {
            get => valore;
            set
            {
                valore = value;
                txtValore.Text = password && value != null ? new string('●', value.Length) : value;
            }
        }

        /// <summary>
        /// The last result. Setting it shows the label of the loader's button that carries it.
        /// </summary>
        public object SelectedItem
        {
            get => selezionato;
            set
            {
                selezionato = value;
                if (value != null)
                    Value = loader?.Invoke().FirstOrDefault(b => Equals(b.Payload, value))?.Label ?? value.ToString();
            }
        }

        /// <param name="titolo">title of the choice window; the label when null</param>
        /// <param name="larghezza">width of the value button</param>
        /// <param name="password">the value is masked</param>
        /// <param name="numerico">free text takes only numbers</param>
        public void Initialize(string label, string value, Brush sfondo = null, Func<List<ButtonItemControl>> loader = null, string titolo = null,
            double fontSize = 0, double larghezza = double.NaN, bool password = false, bool numerico = false)
        {
            lbl.Text = label;
            this.loader = loader;
            this.titolo = titolo;
            this.password = password;
            this.numerico = numerico;
            if (sfondo != null) btn.Background = sfondo;
            if (fontSize > 0) FontSize = fontSize;
            btn.Width = larghezza;
            Value = value;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            object nuovo;
            string testo;
            if (loader != null)
            {
                OptionButtonWindow w = new OptionButtonWindow();
                w.Initialize(loader(), titolo ?? Label, true);
                w.ShowDialog();
                if (w.Scelto == null) return;
                nuovo = w.Result;
                testo = w.Scelto.Label;
            }
            else
            {
                TastieraNewWindow t = new TastieraNewWindow();
                t.Initialize(titolo ?? Label, Value, password, numerico);
                t.ShowDialog();
                if (t.Result == null) return;
                nuovo = testo = t.Result;
            }

            RisultatoChangingEventArgs args = new RisultatoChangingEventArgs(nuovo);
            RisultatoChanging?.Invoke(this, args);
            if (args.Cancel) return;
            selezionato = nuovo;
            Value = testo;
            Risultato?.Invoke(nuovo);
            RisultatoStringa?.Invoke(testo);
            RisultatoIntero?.Invoke(Numero(nuovo));
        }

        private static double? Numero(object valore)
        {
            if (valore is string s)
                return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out double d)
                    || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null;
            return valore is IConvertible c ? c.ToDouble(CultureInfo.InvariantCulture) : (double?)null;
        }
    }

    /// <summary>
    /// The value about to be taken by a TextButtonControl; Cancel keeps the old one.
    /// </summary>
    public class RisultatoChangingEventArgs : CancelEventArgs
    {
        public RisultatoChangingEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }
}
