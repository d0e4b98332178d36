using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UserUtility.Common;
using static UserUtility.Delegate.DelegateClass;

namespace UserUtility.UserControls
{
    /// <summary>
    /// A text box for a number. OnChanging is raised with the new value as a double each time the
    /// user enters a different valid number; text that is not a number is outlined in red.
    /// </summary>
    public class NumericTexBoxUserControl : UserControl
    {
        private readonly TextBox txt = new TextBox { MinHeight = 28, VerticalContentAlignment = VerticalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Right };
        private double valore;
        private bool aggiornando;

        public event OnChangingEventHandler OnChanging;

        public NumericTexBoxUserControl()
        {
            Content = txt;
            txt.PreviewTextInput += (s, e) => e.Handled = !e.Text.All(c => char.IsDigit(c) || c == ',' || c == '.' || c == '-');
            txt.TextChanged += (s, e) =>
            {
                if (aggiornando) return;
                bool valido = double.TryParse(txt.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double d);
                if (valido) txt.ClearValue(BorderBrushProperty);
                else txt.BorderBrush = Brushes.Red;
                if (!valido || d == valore) return;
                valore = d;
                OnChanging?.Invoke(this, new OnChangingEventArgs(d));
            };
        }

        public double Value
        {
            get => valore;
            set
            {
                valore = value;
                aggiornando = true;
                txt.Text = value.ToString(CultureInfo.CurrentCulture);
                txt.ClearValue(BorderBrushProperty);
                aggiornando = false;
            }
        }
    }
}
