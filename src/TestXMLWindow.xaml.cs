/*
 * Lists the invoices waiting to be sent through the chosen configuration, narrowed to one invoice
 * date and, optionally, a number and a text in the customer description. The selected invoice can
 * then be exported as XML. The search loads the headers from Management and filters them in
 * memory. A row selection enables export, and both the button and the context menu run it through
 * Esporta. Esporta asks for a folder, writes the invoice with XMLv1_2 and opens that folder in the
 * shell.
 */
using PrileLix.FatturazioneElettronica.GeneratoreXML;
using PrileLix.FatturazioneElettronica.Management.Classes;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using UserUtility.Enumerator;
using static PrileLix.FatturazioneElettronica.Management.Classes.Estensioni;
using UserUtility.Windows;
using System.Diagnostics;
using UserUtility.Controlli;
using static PrileLix.FatturazioneElettronica.GeneratoreXML.Generatore;
using static UserUtility.Delegate.DelegateClass;
using System.IO;
using static PrileLix.FatturazioneElettronica.Common.Estensioni;
using PrileLix.FatturazioneElettronica.Intermediari;

namespace PrileLix.ObbeRex
{
    /// <summary>
    /// Logica di interazione per TestXMLWindow.xaml
    /// </summary>
    public partial class TestXMLWindow : Window
    {
        public TestXMLWindow()
        {
            InitializeComponent();
            MainClass.InizializeManagement();
            btnEsci.Initialize(Enumerator.PosizioneImageLabel.Sinistra, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Exit.png")), "Esci", 20, 64, HorizontalAlignment.Left);
            btnFind.Initialize(Enumerator.PosizioneImageLabel.Sinistra, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Find.png")), "Cerca", 20, 64, HorizontalAlignment.Left);
            btnExporta.Initialize(Enumerator.PosizioneImageLabel.Sinistra, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Indietro.png")), "Esporta", 20, 64, HorizontalAlignment.Left);
            // The date filter defaults to today, so a first search shows invoices dated today.
            calDataFattura.Initialize("Data fattura", DateTime.Now, null, HorizontalAlignment.Left, VerticalAlignment.Top);
            SelectedConfigurazioneInvio = MainClass.Management.GetConfigurazioni().Where(x => x.Invio).FirstOrDefault();
            btnModalitaInvio.Initialize("Canali Comunicazione", SelectedConfigurazioneInvio != null ? SelectedConfigurazioneInvio.Descrizione : "Nessun canali invio impostato", null, Utils.InvioManagementTypes, null, 20, 200d);
            // Searching and exporting both read SelectedConfigurazioneInvio.Id, so the search is
            // enabled only when a default configuration exists.
            if (SelectedConfigurazioneInvio != null)
            {
                btnModalitaInvio.Risultato += BtnModalitaInvio_Risultato;
                btnModalitaInvio.SelectedItem = SelectedConfigurazioneInvio;
                btnFind.IsEnabled = true;
            }
            // Empty filters mean the search applies no number or description restriction.
            txtDescrizione.Value = "";
            txtNumero.Value = "";
        }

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

        /// <summary>
        /// Folder last used for export, passed back to the path selector as its starting point; it
        /// is empty until the first export.
        /// </summary>
        private string lastDirectory = string.Empty;
        private ConfigurazioneItem SelectedConfigurazioneInvio;

        private void btnFind_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                // Export stays off until a row of the new results is selected.
                btnExporta.IsEnabled = false;
                dataGridFattureDaInviare.ItemsSource = null;
                // The date argument is one year from now; matching by invoice date and the other
                // filters happens on the returned list below.
                var lista = MainClass.Management.GetTestateFattureDaInviare(SelectedConfigurazioneInvio.Id, DateTime.Now.AddYears(1));
                // The date comparison uses the day only and ignores time. The number must match
                // exactly when given, so "12" does not match "012". The description must appear as
                // a case-sensitive substring.
                dataGridFattureDaInviare.ItemsSource = lista.Where(x => x.Data.Date == calDataFattura.DataSelezionata.Value.Date && (string.IsNullOrWhiteSpace(txtNumero.Value) ? true : x.Numero == txtNumero.Value) && (string.IsNullOrWhiteSpace(txtDescrizione.Value) || x.DescAnagrafica.Contains(txtDescrizione.Value)));
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        private void BtnExporta_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                Esporta();
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Context-menu entry that runs the same export as the button.
        /// </summary>
        private void MenuFatturaDaInviareEsporta_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                Esporta();
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        private void Esporta()
        {
            // Without a selected row there is nothing to export, so the method returns silently.
            if (dataGridFattureDaInviare.SelectedItem == null) return; 
            var item = (PrileLix.FatturazioneElettronica.Common.FatturaHeader)dataGridFattureDaInviare.SelectedItem;
            PathSelectorWindow pathSelectorWindow = new PathSelectorWindow();
            pathSelectorWindow.Initialize(true, lastDirectory);
            pathSelectorWindow.ShowDialog();
            // If the dialog gives no result, Result?.ToString() is null and Directory.Exists
            // returns false, so nothing is written.
            if (Directory.Exists(pathSelectorWindow.Result?.ToString()))
            {
                lastDirectory = pathSelectorWindow.Result.ToString();
                // The invoice number is left-padded with zeros to five characters, for example
                // "42" becomes "00042", then passed through MaxLenght(5) as XMLv1_2's third
                // argument.
                XMLv1_2(MainClass.Management.GetFatturaDaInviare(SelectedConfigurazioneInvio.Id, item.identificativo), pathSelectorWindow.Result.ToString(), item.Numero.PadLeft(5, '0').MaxLenght(5));
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = pathSelectorWindow.Result.ToString();
                // Shell execution with the open verb is what lets a folder path, rather than an
                // executable, be started, which shows the chosen folder.
                info.UseShellExecute = true;
                info.Verb = "open";
                Process.Start(info);
            }
        }

        private void DataGridFattureDaInviare_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change enables export, including a change to no row; Esporta then
            // returns at its null check.
            btnExporta.IsEnabled = true;
        }
    }
}
