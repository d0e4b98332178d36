using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using PrileLix.FatturazioneElettronica.Common.Enums;

using RigaFattura = PrileLix.FatturazioneElettronica.Common.Fattura.RigaFattura;

namespace PrileLix.ObbeRex.BillGenerator.Windows
{
    /// <summary>
    /// Shows and edits the fields of one row, keeping its TotalePrezzo in step; closed without
    /// Conferma, the row gets back its starting values.
    /// </summary>
    public partial class ArticleWindow : Window
    {
        private RigaFattura riga;
        private readonly RigaFattura originale = new RigaFattura();

        public ArticleWindow()
        {
            InitializeComponent();
            cmbNatura.ItemsSource = new NaturaEnum?[] { null }.Concat(Enum.GetValues(typeof(NaturaEnum)).Cast<NaturaEnum?>()).ToList();
        }

        public void Initialize(RigaFattura riga)
        {
            this.riga = riga;
            Copia(riga, originale);
            DataContext = riga;
            Campo_Changed(null, null);
        }

        /// <summary>
        /// Price after the discount and the surcharge (a percentage, else an amount per unit), by
        /// the quantity (1 when none), as the PrezzoTotale of FatturaPA.
        /// </summary>
        private void Campo_Changed(object sender, RoutedEventArgs e)
        {
            if (riga == null)
                return;
            decimal prezzo = riga.PrezzoUnitario;
            prezzo = riga.ScontoPercentuale != 0 ? prezzo * (1 - riga.ScontoPercentuale / 100) : prezzo - riga.ScontoUnitario;
            prezzo = riga.MaggiorazionePercentuale != 0 ? prezzo * (1 + riga.MaggiorazionePercentuale / 100) : prezzo + riga.Maggiorazione;
            riga.TotalePrezzo = Math.Round(prezzo * (decimal)(riga.Quantita == 0 ? 1 : riga.Quantita), 2, MidpointRounding.AwayFromZero);
            lbTotale.Text = riga.TotalePrezzo.ToString("N2");
        }

        private static void Copia(RigaFattura da, RigaFattura a)
        {
            foreach (var p in typeof(RigaFattura).GetProperties().Where(x => x.CanWrite))
                p.SetValue(a, p.GetValue(da));
        }

        private void BtnConferma_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult != true)
                Copia(originale, riga);
        }
    }
}
