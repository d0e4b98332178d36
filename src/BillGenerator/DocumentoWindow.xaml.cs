/*
 * Shows one bill for editing in a window whose DataContext is the Bill, created with defaults or
 * copied from a given Fattura. Rows are added and edited through a modal ArticleWindow, and the
 * totals are recomputed after each confirmed change. On save, the receiver from the picker control
 * is written into the bill, along with the sender for the configuration if the bill has none. The
 * user then picks a folder and the generator writes the XML there.
 */
using System.Windows;
using System.Windows.Controls;
using PrileLix.ObbeRex.BillGenerator;
using PrileLix.ObbeRex.BillGenerator.Windows;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.GeneratoreXML;
using System;
using System.IO;
using System.Linq;
using UserUtility.Windows;

using Fattura = PrileLix.FatturazioneElettronica.Common.Fattura;
using RigaFattura = PrileLix.FatturazioneElettronica.Common.Fattura.RigaFattura;

namespace PrileLix.ObbeRex.BillGenerator
{
    /// <summary>
    /// Logica di interazione per DocumentoWindow.xaml
    /// </summary>
    public partial class DocumentoWindow : Window
    {
        public static readonly DependencyProperty CurrentBillProperty = DependencyProperty.Register("CurrentBill", typeof(Bill), typeof(DocumentoWindow), new PropertyMetadata(null));
        /// <summary>
        /// Configuration id kept from the constructor; it is used only on save, to look up the
        /// sender when the bill has none.
        /// </summary>
        int _idConfigurazione;
        public Bill CurrentBill
        {
            get { return (Bill)GetValue(CurrentBillProperty); }
            set { SetValue(CurrentBillProperty, value); }
        }

        public DocumentoWindow(int idConfigurazione, Fattura fattura = null)
        {
            InitializeComponent();
            TipoDocumento.Items = Enum.GetValues(typeof(TipoDocumentoEnum));
            EsigibilitaIVA.Items = Enum.GetValues(typeof(EsigibilitaIVAEnum));

            _idConfigurazione = idConfigurazione;
            if (fattura == null)
            {
                // A new bill starts as TD01_Fattura, dated today, in EUR, and has no sender until
                // it is saved.
                CurrentBill = new Bill() { TipoDocumento = TipoDocumentoEnum.TD01_Fattura, Data = DateTime.Today, Divisa = "EUR" };
            }
            else
            {
                CurrentBill = new Bill(fattura);
            }
            DataContext = CurrentBill;

            // Only an existing document fills the receiver picker and the sender labels; a new
            // bill leaves them as laid out.
            if (fattura == null)
                return;

            BillReceiver.Result = fattura.Destinatario;
           
            lbNameSender.Content = fattura.Mittente.ToString();
            // Builds the sender block line by line. The address line joins street, town, province,
            // postal code and country with commas. It is followed by VAT number, tax code, REA
            // office, REA number and liquidation state.
            lbInfoSender.Text = string.Join(Environment.NewLine, new[] { "Indirizzo:", string.Join(", ", fattura.Mittente.Indirizzo, fattura.Mittente.Comune, fattura.Mittente.Provincia,
            fattura.Mittente.Cap, fattura.Mittente.IdPaese), "P.IVA: " + fattura.Mittente.PartitaIVA, "C.F.: " + fattura.Mittente.CodiceFiscale, 
            "Ufficio REA: " + fattura.Mittente.UfficioREA, "Numero REA: " + fattura.Mittente.NumeroREA, "Stato Liquidazione: " + fattura.Mittente.StatoLiquidazione });
        }
        #region Buttons Event Handlers

        private void BtnEsci_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes the FatturaPA of the bill, to the recipient shown, into a folder the user picks; a
        /// bill with no sender takes the channel's company.
        /// </summary>
        private void BtnSalva_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The receiver lives in the picker control and reaches the bill only here, at
                // save.
                CurrentBill.Destinatario = BillReceiver.Result;
                if (CurrentBill.Mittente == null)
                    CurrentBill.Mittente = MainClass.Management.GetMittenteFattura(_idConfigurazione);
                PathSelectorWindow pathSelectorWindow = new PathSelectorWindow();
                pathSelectorWindow.Initialize(true, "");
                pathSelectorWindow.ShowDialog();
                // A cancelled dialog leaves Result null, and Directory.Exists on a null or missing
                // path is false, so nothing is written.
                if (!Directory.Exists(pathSelectorWindow.Result?.ToString()))
                    return;
                // Rows edited in place may have changed since the last refresh, so the totals are
                // recomputed before export.
                CurrentBill.RefreshData();
                // The last argument is Numero padded on the left with zeros to five characters,
                // then passed through MaxLenght(5); for example "42" becomes "00042" and a null
                // Numero becomes "00000".
                var file = Generatore.XMLv1_2(CurrentBill.Fattura, pathSelectorWindow.Result.ToString(), (CurrentBill.Numero ?? "").PadLeft(5, '0').MaxLenght(5));
                MessageBoxWindow.Show("Salva", "Documento salvato in " + file, true, MessageBoxImage.Information);
            }
            catch (Exception exp)
            {
                // Any failure, including in the sender lookup or the generator, goes to the shared
                // handler and the window stays open.
                MainClass.ExceptionHandler(exp);
            }
        }

        private void DeleteRow_Click(object sender, RoutedEventArgs e)
        {
            var row = dgRows.SelectedItem as RigaFattura;
            if (row != null)
                CurrentBill.DeleteRow(row);
        }

        private void EditRow_Click(object sender, RoutedEventArgs e)
        {
            var selRow = dgRows.SelectedItem as RigaFattura;
            if (selRow == null)
                return;
            if (ShowArticle(selRow))
            {
                // The row was changed in place, so the collection raises no change event;
                // RefreshData updates the totals and Items.Refresh redraws the grid.
                CurrentBill.RefreshData();
                dgRows.Items.Refresh();
            }
        }

        private void AddRow_Click(object sender, RoutedEventArgs e)
        {
            // The new Index is one above the highest existing one, or 1 for an empty bill; with
            // indexes 1, 2 and 5 it is 6, and gaps left by deletions are not filled.
            var riga = new RigaFattura() { Index = CurrentBill.ListaRighe.Select(x => x.Index).DefaultIfEmpty(0).Max() + 1, Quantita = 1 };
            // The row joins the bill only when confirmed, so a cancelled dialog leaves the bill
            // unchanged.
            if (ShowArticle(riga))
                CurrentBill.AddRow(riga);
        }

        #endregion

        /// <summary>
        /// The window is modal; it answers true when the user confirmed the row, and the callers
        /// then refresh the totals.
        /// </summary>
        private bool ShowArticle(RigaFattura riga)
        {
            ArticleWindow window = new ArticleWindow();
            window.Initialize(riga);
            // ShowDialog returns a nullable bool; both false and null count as not confirmed.
            return window.ShowDialog() == true;
        }
       
    }
}
