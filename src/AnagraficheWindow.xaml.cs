/*
 * Searches customer records (Anagrafica) for the sending configuration and lets the user edit one.
 * The constructor picks the first configuration marked Invio, and the channel button's Risultato
 * callback can replace it. That configuration's Id is then passed to both GetAnagrafiche and
 * SalvaAnagrafica. A search clears the current selection. Selecting a grid row stores it in
 * AnagraficaSelezionata and enables the edit button, which opens DatiClienteWindow and saves the
 * returned data.
 */
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Management.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using UserUtility.Enumerator;
using UserUtility.Controlli;
using static PrileLix.FatturazioneElettronica.Management.Classes.Estensioni;
using UserUtility.Windows;
using System.Windows.Controls.Primitives;
using PrileLix.FatturazioneElettronica.Intermediari;

namespace PrileLix.ObbeRex
{
    /// <summary>
    /// Logica di interazione per AnagraficheWindow.xaml
    /// </summary>
    public partial class AnagraficheWindow : Window
    {
        public AnagraficheWindow()
        {
            InitializeComponent();
            // Management must be set up before GetConfigurazioni is called a few lines below.
            MainClass.InizializeManagement();
            btnEsci.Initialize(Enumerator.PosizioneImageLabel.Sinistra, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Exit.png")), "Esci", 20, 64, HorizontalAlignment.Left);
            btnFind.Initialize(Enumerator.PosizioneImageLabel.Sinistra, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Find.png")), "Cerca", 20, 64, HorizontalAlignment.Left);
            btnModifica.Initialize(Enumerator.PosizioneImageLabel.Sinistra, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Modifica.png")), "Modifica", 20, 64, HorizontalAlignment.Left);
            // The first configuration with Invio set becomes the default; if there is none,
            // SelectedConfigurazioneInvio stays null.
            SelectedConfigurazioneInvio = MainClass.Management.GetConfigurazioni().Where(x => x.Invio).FirstOrDefault();
            btnModalitaInvio.Initialize("Canali Comunicazione", SelectedConfigurazioneInvio != null ? SelectedConfigurazioneInvio.Descrizione : "Nessun canali invio impostato", null, Utils.InvioManagementTypes, null, 20, 200d);
            // The callback is attached and the search enabled only when a default exists, because
            // the search reads SelectedConfigurazioneInvio.Id.
            if (SelectedConfigurazioneInvio != null)
            {
                btnModalitaInvio.Risultato += BtnModalitaInvio_Risultato;
                btnModalitaInvio.SelectedItem = SelectedConfigurazioneInvio;
                btnFind.IsEnabled = true;
            }
            // Setting every filter to an empty string means the Length checks in the search start
            // from non-null values.
            txtMittenteRagioneSociale.Value = "";
            txtMittentePartitaIVA.Value = "";
            txtMittenteCodiceFiscale.Value = "";
            txtEmail.Value = "";
            txtCodiceSDI.Value = "";
            // The grid starts bound to the empty ListaDestinatari, and each search rebinds it to
            // the returned list.
            dataGridAnagrafiche.ItemsSource = ListaDestinatari;
        }

        /// <summary>
        /// Replaces the configuration with the one chosen from the channel button, so later
        /// searches and saves use its Id.
        /// </summary>
        private void BtnModalitaInvio_Risultato(object res)
        {
            SelectedConfigurazioneInvio = (ConfigurazioneItem)res;
        }

        private void btnEsci_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        private void btnFind_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                // A new search makes the previous selection meaningless, so editing is disabled
                // until a row of the new results is chosen.
                AnagraficaSelezionata = null;
                btnModifica.IsEnabled = false;
                // If all five filters are empty, no search runs; any single non-empty field is
                // enough.
                if (txtMittenteRagioneSociale.Value.Length == 0 && txtMittentePartitaIVA.Value.Length == 0 && txtMittenteCodiceFiscale.Value.Length == 0 && txtEmail.Value.Length==0 && txtCodiceSDI.Value.Length == 0)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow();
                    messageBoxWindow.Initialize("Attenzione", "Inserire almeno un campo filtro", true, MessageBoxImage.Information);
                    messageBoxWindow.ShowDialog();
                }
                else
                {
                    // Unbinding first clears the old rows before the new list is bound.
                    dataGridAnagrafiche.ItemsSource = null;
                    List<Anagrafica> lista = MainClass.Management.GetAnagrafiche(SelectedConfigurazioneInvio.Id, txtMittenteRagioneSociale.Value, txtMittentePartitaIVA.Value, txtMittenteCodiceFiscale.Value, txtEmail.Value, txtCodiceSDI.Value);
                    dataGridAnagrafiche.ItemsSource = lista;
                    if (lista.Count == 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow();
                        messageBoxWindow.Initialize("Attenzione", "Nessun anagrafica trovata.", true, MessageBoxImage.Information);
                        messageBoxWindow.ShowDialog();
                    }
                    // Exactly 100 results is read as a truncated result set, as the message says,
                    // so 99 results give no warning while 100 do.
                    if (lista.Count == 100)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow();
                        messageBoxWindow.Initialize("Attenzione", "Anagrafiche trovate superiore alle 100 visualizzate. Ridurre il numero con un filtro più dettagliato.", true, MessageBoxImage.Information);
                        messageBoxWindow.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        private List<Anagrafica> ListaDestinatari = new List<Anagrafica>();
        private ConfigurazioneItem SelectedConfigurazioneInvio;
        /// <summary>
        /// Set by row selection and cleared at each search; the edit button refuses to act while it
        /// is null.
        /// </summary>
        private Anagrafica AnagraficaSelezionata = null;

        private void btnModifica_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            if (AnagraficaSelezionata != null)
            {
                DatiClienteWindow datiClienteWindow = new DatiClienteWindow();
                datiClienteWindow.Initialize(AnagraficaSelezionata);
                datiClienteWindow.ShowDialog();
                // A null AnagraficaResult skips the save; otherwise the data is stored under the
                // current configuration Id and the selected record's Identificativo.
                if (datiClienteWindow.AnagraficaResult != null)
                    MainClass.Management.SalvaAnagrafica(SelectedConfigurazioneInvio.Id, AnagraficaSelezionata.Identificativo, datiClienteWindow.AnagraficaResult);
                // Editing is enabled again only by selecting a row.
                btnModifica.IsEnabled = false;
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow();
                messageBoxWindow.Initialize("Attenzione", "Selezionare una Anagrafica.", true, MessageBoxImage.Information);
                messageBoxWindow.ShowDialog();
            }
        }

        private void dataGridAnagrafiche_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebinding the grid can leave SelectedItem null, and the cast passes that null
            // through; the edit handler then shows the select-a-record message instead of opening
            // the dialog.
            AnagraficaSelezionata = (Anagrafica)((Selector)sender).SelectedItem;
            btnModifica.IsEnabled = true;
        }
    }
}
