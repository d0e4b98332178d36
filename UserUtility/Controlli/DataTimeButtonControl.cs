/*
 * Shows a label beside a DatePicker and keeps the chosen date in its own field. User picks reach
 * the field and raise DataModificata. The DataSelezionata setter raises the aggiornando flag
 * around its own write to the picker, so dates set from code skip the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static UserUtility.Delegate.DelegateClass;

namespace UserUtility.Controlli
{
    /// <summary>
    /// A label and a date picker. DataModificata is raised only when the user picks a date.
    /// </summary>
    public class DataTimeButtonControl : UserControl
    {
        private readonly TextBlock lbl = new TextBlock { Margin = new Thickness(2, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly DatePicker dp = new DatePicker { MinWidth = 120, VerticalContentAlignment = VerticalAlignment.Center };
        private DateTime? data;
        private bool aggiornando;

        public event DataModificataEventHandler DataModificata;

        public DataTimeButtonControl()
        {
            DockPanel.SetDock(lbl, Dock.Left);
            Content = new DockPanel { Children = { lbl, dp } };
            dp.SelectedDateChanged += (s, e) =>
            {
                if (aggiornando) return;
                data = dp.SelectedDate;
                // Clearing the picker still empties the field but raises nothing, since the event
                // takes only a real date.
                if (data.HasValue) DataModificata?.Invoke(data.Value);
            };
        }

        /// <summary>
        /// Kept in a field, so other threads may read it.
        /// </summary>
        public DateTime? DataSelezionata
        {
            get => data;
            set
            {
                data = value;
                // Set before the write, because assigning SelectedDate fires SelectedDateChanged
                // within the assignment.
                aggiornando = true;
                dp.SelectedDate = value;
                aggiornando = false;
            }
        }

        /// <param name="dataMinima">first date the picker offers</param>
        public void Initialize(string label, DateTime? data, DateTime? dataMinima = null,
            HorizontalAlignment orizzontale = HorizontalAlignment.Stretch, VerticalAlignment verticale = VerticalAlignment.Stretch)
        {
            lbl.Text = label;
            // A null dataMinima leaves the picker without a lower bound.
            dp.DisplayDateStart = dataMinima;
            HorizontalAlignment = orizzontale;
            VerticalAlignment = verticale;
            // Goes through the setter, so the starting date is shown without raising
            // DataModificata.
            DataSelezionata = data;
        }
    }
}
