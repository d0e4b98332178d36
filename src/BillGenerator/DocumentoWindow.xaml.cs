using System.Windows;
using System.Windows.Controls;
using PrileLix.ObbeRex.BillGenerator;
using PrileLix.ObbeRex.BillGenerator.Windows;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using System;
using System.Linq;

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

            // The fattura parameter is overwritten by this lookup, so an invoice passed in by the
            // caller is ignored.
            fattura = MainClass.Management.GetFatturaDaInviare(idConfigurazione,"1117071");
            _idConfigurazione = idConfigurazione;
            if (fattura == null)
            {
                // A new document defaults to TD01 dated today.
                CurrentBill = new Bill() { TipoDocumento = TipoDocumentoEnum.TD01_Fattura, Data = DateTime.Today };
            }
            else
            {
                CurrentBill = new Bill(fattura);
            }

            // The sender and recipient panels are filled only when an invoice exists; a new
            // document leaves them empty.
            if (fattura == null)
                return;

            BillReceiver.Result = fattura.Destinatario;
           
            lbNameSender.Content = fattura.Mittente.ToString();
            // Joins the address fields with commas; null fields appear as empty entries between
            // separators.
            lbInfoSender.Text = string.Join(Environment.NewLine, new[] { "Indirizzo:", string.Join(", ", fattura.Mittente.Indirizzo, fattura.Mittente.Comune, fattura.Mittente.Provincia,
            fattura.Mittente.Cap, fattura.Mittente.IdPaese), "P.IVA: " + fattura.Mittente.PartitaIVA, "C.F.: " + fattura.Mittente.CodiceFiscale, 
            "Ufficio REA: " + fattura.Mittente.UfficioREA, "Numero REA: " + fattura.Mittente.NumeroREA, "Stato Liquidazione: " + fattura.Mittente.StatoLiquidazione });
        }
        #region Buttons Event Handlers

        private void BtnEsci_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnSalva_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void DeleteRow_Click(object sender, RoutedEventArgs e)
        {
            // Rows are matched by reference, so Remove deletes only that same instance.
            var row = dgRows.SelectedItem as RigaFattura;
            if (row != null)
                CurrentBill.DeleteRow(row);
        }

        private void EditRow_Click(object sender, RoutedEventArgs e)
        {
            var selRow = dgRows.SelectedItem as RigaFattura;
            if (selRow == null)
                return;
            ShowArticle(selRow);
        }

        private void AddRow_Click(object sender, RoutedEventArgs e)
        {
            CurrentBill.AddRow(new RigaFattura(3, "test", 1, "AA", 12, 12, 22, null, 0, 0, 0, 0, null, "", null, false, null, ""));
        }

        #endregion

        /// <summary>
        /// The window is modal; edits made to the row there do not call RefreshData, so the totals
        /// stay unchanged until the next add or delete.
        /// </summary>
        private void ShowArticle(RigaFattura riga)
        {
            ArticleWindow window = new ArticleWindow();
            window.Initialize(riga);
            window.ShowDialog();           
        }
       
    }
}
