/*
 * Provides a record toolbar with buttons for new, edit, delete, cancel, save and exit. Each
 * button's PressioneTasto handler raises a matching event for the host and then switches the
 * toolbar between browse and edit mode. SetEditMode decides which buttons are enabled from the
 * mode and from whether Item is set. The public EditMode only shows or hides buttons. Assigning
 * Item always returns the toolbar to browse mode.
 */
namespace PrileLix.ObbeRex.Configurazione
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using UserUtility.Enumerator;
    using UserUtility.Windows;

    /// <summary>
    /// Logica di interazione per ToolBoxUserControl.xaml
    /// </summary>
    public partial class ToolBoxUserControl : UserControl
    {
        /// <summary>
        /// Each event has the same signature as the buttons' PressioneTasto handlers, so sender,
        /// args, text and obj pass to the host unchanged.
        /// </summary>
        public delegate void OnNuovoHandler(object sender, RoutedEventArgs e, string testo, object obj);
        /// <summary>
        /// Each of these five events is invoked with no null check, so the host must subscribe to
        /// it before the matching button can be pressed.
        /// </summary>
        public event OnNuovoHandler OnNuovo;
        public delegate void OnModificaHandler(object sender, RoutedEventArgs e, string testo, object obj);
        public event OnModificaHandler OnModifica;
        public delegate void OnAnnullaHandler(object sender, RoutedEventArgs e, string testo, object obj);
        public event OnAnnullaHandler OnAnnulla;
        public delegate void OnSalvaHandler(object sender, RoutedEventArgs e, string testo, object obj);
        public event OnSalvaHandler OnSalva;
        public delegate void OnCancellaHandler(object sender, RoutedEventArgs e, string testo, object obj);
        public event OnCancellaHandler OnCancella;

        /// <summary>
        /// Backing field for Item; SetEditMode reads it to decide whether edit and delete make
        /// sense.
        /// </summary>
        object itm;
        /// <summary>
        /// Setting Item leaves edit mode, so Modifica and Elimina become enabled exactly when the
        /// new value is non-null.
        /// </summary>
        public object Item { get => itm; set { itm = value; SetEditMode(false); } }

        public ToolBoxUserControl()
        {
            InitializeComponent();
            // The pack URI is built from the entry assembly's name, so the images load from the
            // running application's Resources and not from this control's assembly.
            btnEsci.Initialize(Enumerator.PosizioneImageLabel.Left, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/exit.png")), "Esci", 18, 64, HorizontalAlignment.Center);
            bicNuovo.Initialize(Enumerator.PosizioneImageLabel.Left, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/New.png")), "Nuovo", 18, 64, HorizontalAlignment.Center);
            bicModifica.Initialize(Enumerator.PosizioneImageLabel.Left, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Modifica.png")), "Modifica", 18, 64, HorizontalAlignment.Center);
            bicElimina.Initialize(Enumerator.PosizioneImageLabel.Left, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/errore.png")), "Elimina", 18, 64, HorizontalAlignment.Center);
            bicAnnulla.Initialize(Enumerator.PosizioneImageLabel.Left, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Cancella.png")), "Annulla", 18, 64, HorizontalAlignment.Center);
            bicSalva.Initialize(Enumerator.PosizioneImageLabel.Left, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Save.png")), "Salva", 18, 64, HorizontalAlignment.Center);
            // The toolbar starts in browse mode with Item null, so only Nuovo and Esci are
            // enabled.
            SetEditMode(false);
        }
        /// <summary>
        /// This sets visibility, not enabled state, for five buttons and leaves Esci alone. Hidden
        /// still reserves each button's layout space.
        /// </summary>
        public void EditMode(bool value) {
            bicNuovo.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            bicAnnulla.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            bicElimina.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            bicModifica.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            bicSalva.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// The host's handler runs first, then the toolbar enters edit mode. If the handler throws,
        /// the mode does not change.
        /// </summary>
        private void BicNuovo_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj) {
            OnNuovo(sender, e, testo, obj);
            SetEditMode(true);
        }
        private void BicModifica_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj) {
            OnModifica(sender, e, testo, obj);
            SetEditMode(true);
        }
        /// <summary>
        /// Delete waits for a modal confirmation. Only a Yes answer raises OnCancella, and the edit
        /// mode is left as it was.
        /// </summary>
        private void BicElimina_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj) {
            MessageBoxWindow mess = new MessageBoxWindow();
            mess.Initialize("Cancellazione", "Sei sicuro di cancellare il record?", false, MessageBoxImage.Question, null);
            mess.ShowDialog();
            if (mess.Response == UserUtility.Utility.Enumeration.MessageBoxResponse.Yes) OnCancella(sender, e, testo, obj);
        }
        /// <summary>
        /// After the host handles cancel or save, the toolbar returns to browse mode.
        /// </summary>
        private void BicAnnulla_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj) {
            OnAnnulla(sender, e, testo, obj);
            SetEditMode(false);
        }
        private void BicSalva_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj) {
            OnSalva(sender, e, testo, obj);
            SetEditMode(false);
        }
        /// <summary>
        /// Exit closes the hosting window without raising any event.
        /// </summary>
        private void BtnEsci_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj) {
            Window.GetWindow(this).Close();
        }
        /// <summary>
        /// With mode false and Item set, Modifica, Nuovo and Elimina are enabled while Annulla and
        /// Salva are disabled. With mode true, only Annulla and Salva are enabled.
        /// </summary>
        private void SetEditMode(bool mode) {
            bicModifica.IsEnabled = Item != null && !mode;
            bicNuovo.IsEnabled = !mode;
            bicAnnulla.IsEnabled = mode;
            bicElimina.IsEnabled = Item != null && !mode;
            bicSalva.IsEnabled = mode;
        }
    }
}
