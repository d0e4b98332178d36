using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static UserUtility.Delegate.DelegateClass;

namespace UserUtility.Controlli
{
    /// <summary>
    /// A scrolling list of the loader's buttons; pressing one raises ItemSel with its payload.
    /// </summary>
    public class ListButtonControl : UserControl
    {
        private readonly StackPanel pnl = new StackPanel();
        private ButtonItemControl selezionato;

        public event ItemSelEventHandler ItemSel;

        public ListButtonControl()
        {
            Content = new ScrollViewer
            {
                Content = pnl,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                PanningMode = PanningMode.Both
            };
        }

        /// <summary>
        /// Reloads the list from the loader.
        /// </summary>
        /// <param name="fontSize">font of the buttons, when not 0</param>
        /// <param name="altezza">height of the buttons, when not 0</param>
        /// <param name="evidenzia">the last button pressed stays marked</param>
        public void Initialize(Func<List<ButtonItemControl>> loader, bool orizzontale = false, double fontSize = 0, double altezza = 0, bool evidenzia = false)
        {
            pnl.Children.Clear();
            selezionato = null;
            pnl.Orientation = orizzontale ? Orientation.Horizontal : Orientation.Vertical;
            foreach (ButtonItemControl b in loader())
            {
                if (fontSize > 0) b.FontSize = fontSize;
                if (altezza > 0) b.MinHeight = altezza;
                b.Margin = new Thickness(1);
                b.PressioneTasto += (s, e, testo, obj) =>
                {
                    if (evidenzia) Evidenzia((ButtonItemControl)s);
                    ItemSel?.Invoke(obj);
                };
                pnl.Children.Add(b);
            }
        }

        private void Evidenzia(ButtonItemControl b)
        {
            if (selezionato != null) selezionato.BorderThickness = new Thickness(0);
            selezionato = b;
            b.BorderBrush = SystemColors.HighlightBrush;
            b.BorderThickness = new Thickness(2);
        }
    }
}
