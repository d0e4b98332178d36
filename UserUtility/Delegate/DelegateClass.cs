/*
 * Delegate types for the library's events. ButtonItemControl raises PressioneTastoEventHandler
 * with its label and payload. OnOffButtonControl raises StatoEventHandler, TextButtonControl
 * raises the Risultato handlers, and ListButtonControl raises ItemSelEventHandler.
 */
using System;
using System.Windows;
using UserUtility.Common;
using UserUtility.Controlli;
using static UserUtility.Utility.Enumeration;

namespace UserUtility.Delegate
{
    /// <summary>
    /// The delegate types of the library's events.
    /// </summary>
    public static class DelegateClass
    {
        public delegate void PressioneTastoEventHandler(object sender, RoutedEventArgs e, string testo, object obj);
        /// <summary>
        /// In OnOffButtonControl, obj is the control that raises the event.
        /// </summary>
        public delegate void StatoEventHandler(Stato MyStato, object obj);
        public delegate void RisultatoEventHandler(object res);
        public delegate void RisultatoStringaEventHandler(string res);
        /// <summary>
        /// The value is null when the chosen value is not a number, as TextButtonControl's Numero
        /// returns it.
        /// </summary>
        public delegate void RisultatoInteroEventHandler(double? res);
        public delegate void RisultatoChangingEventHandler(object sender, RisultatoChangingEventArgs e);
        public delegate void ItemSelEventHandler(object obj);
        public delegate void DataModificataEventHandler(DateTime data);
        public delegate void OnChangingEventHandler(object sender, OnChangingEventArgs e);
        public delegate void OnPropertyChangedEventHandler(object sender, OnPropertyChangedEventArgs e);
        public delegate void OnStateChangedEventHandler(bool Checked, RoutedEventArgs e);
    }
}
