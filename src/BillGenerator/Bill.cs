/*
 * Holds an editable invoice, built either empty or from a Fattura, and turns it back into a new
 * Fattura through the Fattura property. Rows and payments live in private observable collections
 * that are exposed read-only. Row changes go through AddRow and DeleteRow, which both call
 * RefreshData. RefreshData rebuilds the VAT summary from the rows and recomputes Imponibile,
 * Imposta and TotaleDocumento, raising change notification for those three only. Callers that edit
 * a row in place must call RefreshData themselves before reading totals or exporting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using static PrileLix.FatturazioneElettronica.Common.Fattura;
using Pagamenti = PrileLix.FatturazioneElettronica.Common.Fattura.Pagamenti;
using RigaFattura = PrileLix.FatturazioneElettronica.Common.Fattura.RigaFattura;
namespace PrileLix.ObbeRex.BillGenerator
{
    public class Bill : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local before testing it, so a handler removed on another thread
        /// between the null check and the call cannot lead to calling null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Has a private setter and is set only by the constructor taking a Fattura, so a bill
        /// created empty keeps it null and passes null to the exported Fattura.
        /// </summary>
        public string Identificativo { get; private set; }
        public TipoDocumentoEnum TipoDocumento { get; set; }
        /// <summary>
        /// RefreshData uses this as the exigibility of every VAT entry whose rate is above zero;
        /// entries at zero get null.
        /// </summary>
        public EsigibilitaIVAEnum EsigibilitaIVA { get; set; }
        public string Divisa { get; set; }
        public DateTime Data { get; set; }
        public string Numero { get; set; }
        public MittenteFattura Mittente { get; set; }
        public DestinatarioFattura Destinatario { get; set; }
        public decimal ScontoDocumento { get; set; }
        public decimal ScontoPercentualeDocumento { get; set; }
        public decimal Maggiorazioni { get; set; }
        public decimal MaggiorazioniPercentuale { get; set; }
        /// <summary>
        /// RefreshData recomputes this as Imponibile plus Imposta; the discount and surcharge
        /// fields above are carried to the export but do not enter this total.
        /// </summary>
        public decimal TotaleDocumento { get; set; }
        public decimal Imponibile { get; set; }
        public decimal Imposta { get; set; }

        private ObservableCollection<RigaFattura> listaRighe;
        public IEnumerable<RigaFattura> ListaRighe
        {
            get { return listaRighe; }
        }

        private ObservableCollection<BillIVA> listaIva { get; set; }

        public IEnumerable<BillIVA> ListaIva
        {
            get { return listaIva; }
        }

        private ObservableCollection<Pagamenti> listaPagamenti { get; set; }

        /// <summary>
        /// Not touched by RefreshData, because payments play no part in the totals it computes.
        /// </summary>
        internal IEnumerable<Pagamenti> ListaPagamenti
        {
            get { return listaPagamenti; }
        }
        
        
        #region Dati Opzionali

        internal DateTime? DataDDT { get; set; }
        internal string NumeroDDT { get; set; }
        internal string Causale { get; set; }
        internal Bollo DatiBollo { get; set; }
        internal DatiRitenutaDiAcconto DatiRitenuta { get; set; }
        internal string RiferimentoAmministrazione { get; set; }

        internal DatiOrdineAcquisto[] OrdineAcquisto { get; set; }
        internal DatiContratto[] InfoContratto { get; set; }
        internal DatiRicezione[] DatiRicezionePA { get; set; }

        #endregion

        /// <summary>
        /// After RefreshData this equals Imponibile, since every row's TotalePrezzo lands in
        /// exactly one VAT entry; the two differ only while rows have been edited and RefreshData
        /// has not yet run.
        /// </summary>
        internal decimal TotaleImponibileRighe
        {
            get
            {
                return ListaRighe != null ? ListaRighe.Sum(x => x.TotalePrezzo) : 0;
            }
        }

        internal void AddRow(RigaFattura riga)
        {
            listaRighe.Add(riga);
            RefreshData();
        }

        public void DeleteRow(RigaFattura riga)
        {
            // Remove leaves the collection unchanged when the row is absent, and RefreshData still
            // runs.
            listaRighe.Remove(riga);
            RefreshData();
        }

        internal void AddPayment(Pagamenti pagamento)
        {
            listaPagamenti.Add(pagamento);
        }

        internal void RefreshData()
        {
            // Clearing first makes the summary reflect only the current rows; entries copied from
            // an imported Fattura, with their Arrotondamento, are dropped here.
            listaIva.Clear();
            foreach (var riga in ListaRighe)
            {
                var imponibile = riga.TotalePrezzo;
                // Example: 12.34 at 22% gives 2.7148, stored as 2.71.
                var imposta = Math.Round(riga.TotalePrezzo * riga.PrecentualeIVA / 100, 2, MidpointRounding.AwayFromZero);
                var ivaPerc = riga.PrecentualeIVA;

                // Rows are grouped by the pair of rate and Natura, so a 0% row with one Natura and
                // a 0% row with another give two separate entries.
                var esistente = listaIva.Where(x => x.IvaPercentuale == ivaPerc && x.Natura == riga.Natura).FirstOrDefault();
                if (esistente == null)
                {
                    // A new entry starts with this row's amounts and Arrotondamento 0; its
                    // EsigibilitaIVA is the bill's value only when the rate is above zero.
                    esistente = new BillIVA() { IvaPercentuale = ivaPerc, Imponibile = imponibile, Imposta = imposta, Arrotondamento = 0, Natura =riga.Natura, EsigibilitaIVA = riga.PrecentualeIVA > 0 ? (EsigibilitaIVAEnum?)EsigibilitaIVA : null  };
                    listaIva.Add(esistente);
                }
                else
                {
                    // Tax is rounded per row and then added, so two rows of 12.34 at 22% give 2.71
                    // + 2.71 = 5.42, while rounding their joint 24.68 would give 5.43.
                    esistente.Imponibile += imponibile;
                    esistente.Imposta += imposta;
                }
            }

            Imponibile = listaIva.Sum(x => x.Imponibile);
            Imposta = listaIva.Sum(x => x.Imposta);

            // Example: entries of 150 taxable with 33 tax and 50 taxable with 0 tax give
            // Imponibile 200, Imposta 33 and TotaleDocumento 233.
            TotaleDocumento = Imponibile + Imposta;
            OnPropertyChanged("Imponibile");
            OnPropertyChanged("Imposta");
            OnPropertyChanged("TotaleDocumento");
        }

        public Bill()
        {
            listaIva=new ObservableCollection<BillIVA>();
            listaPagamenti=new ObservableCollection<Pagamenti>();
            listaRighe=new ObservableCollection<RigaFattura>();
        }

        public Bill(PrileLix.FatturazioneElettronica.Common.Fattura fattura)
        {
            listaIva=new ObservableCollection<BillIVA>();
            listaPagamenti=new ObservableCollection<Pagamenti>();
            listaRighe=new ObservableCollection<RigaFattura>();

            Identificativo = fattura.Identificativo;
            TipoDocumento = fattura.TipoDocumento;
            // Takes the first EsigibilitaIVA that has a value among the source VAT entries; if
            // none has one, the property keeps its default enum value.
            EsigibilitaIVA = fattura.ListaIva.Select(x => x.EsigibilitaIVA).FirstOrDefault(x => x.HasValue) ?? EsigibilitaIVA;
            Divisa = fattura.Divisa;
            Data = fattura.Data;
            Numero = fattura.Numero;
            Mittente = fattura.Mittente;
            Destinatario = fattura.Destinatario;
            // This value and the VAT entries copied below are replaced by the RefreshData call at
            // the end, which rebuilds them from the copied rows.
            TotaleDocumento = fattura.TotaleDocumento;
            ScontoDocumento = fattura.ScontoDocumento;
            ScontoPercentualeDocumento = fattura.ScontoPercentualeDocumento;
            Maggiorazioni = fattura.Maggiorazioni;
            MaggiorazioniPercentuale = fattura.MaggiorazioniPercentuale;

            foreach (var riga in fattura.ListaRighe)
            {
                listaRighe.Add(riga);
            }
            foreach (var pagamento in fattura.ListaPagamenti)
            {
                listaPagamenti.Add(pagamento);
            }

            foreach (var iva in fattura.ListaIva)
            {
                listaIva.Add(new BillIVA() { IvaPercentuale = iva.IvaPercentuale, Imponibile = iva.Imponibile, Imposta = iva.Imposta, Arrotondamento = iva.Arrotondamento, Natura = iva.Natura, EsigibilitaIVA = iva.EsigibilitaIVA });
            }

            DataDDT = fattura.DataDDT;
            NumeroDDT = fattura.NumeroDDT;
            Causale = fattura.Causale;
            DatiBollo = fattura.DatiBollo;
            RiferimentoAmministrazione = fattura.RiferimentoAmministrazione;
            DatiRitenuta = fattura.DatiRitenuta;
            OrdineAcquisto = fattura.OrdineAcquisto;
            InfoContratto = fattura.InfoContratto;
            DatiRicezionePA = fattura.DatiRicezionePA;
            RefreshData();     
        }

        public PrileLix.FatturazioneElettronica.Common.Fattura Fattura
        {
            get
            {
                // Builds a new Fattura on every read. ToList gives it its own lists, though the
                // row and payment objects inside are the same instances the bill holds. Each VAT
                // entry passes its exigibility's Description text, or null when no exigibility is
                // set.
                return new PrileLix.FatturazioneElettronica.Common.Fattura(Identificativo, TipoDocumento, Divisa, Data, Numero, Mittente, Destinatario, TotaleDocumento, ScontoDocumento, ScontoPercentualeDocumento, Maggiorazioni, MaggiorazioniPercentuale, listaRighe.ToList(), listaIva.Select(x => new PrileLix.FatturazioneElettronica.Common.Fattura.IVA(x.IvaPercentuale, x.Imponibile, x.Imposta, x.Arrotondamento, x.Natura, x.EsigibilitaIVA, x.EsigibilitaIVA?.Description())).ToList(), listaPagamenti.ToList(), DataDDT, NumeroDDT, Causale, DatiBollo, RiferimentoAmministrazione, DatiRitenuta, OrdineAcquisto, InfoContratto, DatiRicezionePA);
            }
        }

        /// <summary>
        /// One line of the VAT summary: the taxable amount and tax for a single pair of rate and
        /// Natura.
        /// </summary>
        public class BillIVA
        {
            public decimal IvaPercentuale { get; set; }
            public NaturaEnum? Natura { get; set; }
            public decimal Imponibile { get; set; }
            public decimal Imposta { get; set; }
            public decimal Arrotondamento { get; set; }
            public EsigibilitaIVAEnum? EsigibilitaIVA { get; set; }
        }
    }
}
