/*
 * Holds one invoice row as a plain property bag: quantity, price, discount, surcharge, VAT and
 * reference fields, plus a list of article codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PrileLix.FatturazioneElettronica.Common.Attributes;
using PrileLix.FatturazioneElettronica.Common.Enums;

namespace PrileLix.ObbeRex.BillGenerator
{
    public class Riga : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The properties are auto-implemented and none of them calls this, so setting them raises
        /// no PropertyChanged event.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public int Index { get; set; }
        public TipoCessionePrestazioneEnum? TipoCessionePrestazione { get; set; }
        public string Descrizione { get; set; }
        public double Quantita { get; set; }
        public string UnitaMisura { get; set; }
        public decimal PrezzoUnitario { get; set; }
        public decimal ScontoUnitario { get; set; }
        public decimal ScontoPercentuale { get; set; }
        public decimal Maggiorazione { get; set; }
        public decimal MaggiorazionePercentuale { get; set; }
        /// <summary>
        /// Stored as given; nothing here derives it from quantity, unit price, discounts or
        /// surcharges.
        /// </summary>
        public decimal TotalePrezzo { get; set; }
        public decimal PercentualeIVA { get; set; }
        public NaturaEnum? Natura { get; set; }
        public string NumeroDDT { get; set; }
        public DateTime? DataDDT { get; set; }
        public bool Ritenuta { get; set; }
        public string RiferimentoAmministrazione { get; set; }

        /// <summary>
        /// Get-only and created with the object, so callers can add or remove codes but cannot
        /// replace the list or set it to null.
        /// </summary>
        public List<CodiceArticolo> CodiciArticolo { get; } = new List<CodiceArticolo>();

        private void RefreshTotal()
        {
        }

        public class CodiceArticolo
        {
            public string CodiceTipo { get; set; }
            public string CodiceValore { get; set; }
        }
    }
}
