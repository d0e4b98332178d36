/*
 * Models one invoice as a mutable object graph: header fields, sender, recipient, lines, VAT
 * summaries, instalments, stamp duty, withholding and related documents, with a nested type for
 * each part. Both constructors leave the line, VAT and payment lists non-null, because the full
 * constructor replaces a null argument with an empty list. DestinatarioFattura.FromAnagrafica is
 * the only member here that checks and normalizes data. It trims and upper-cases fields, throws
 * ArgumentException at the first failed rule, and fills in the default SDI code and foreign CAP.
 * Nominativo builds the display name shared by the sender, the recipient and Anagrafica.
 */
using System;
using System.Collections.Generic;
using PrileLix.FatturazioneElettronica.Common.Attributes;
using PrileLix.FatturazioneElettronica.Common.Enums;

namespace PrileLix.FatturazioneElettronica.Common
{
    /// <summary>
    /// An invoice with every part a FatturaPA 1.2 file holds; the generator writes it and the reader fills it.
    /// </summary>
    public class Fattura
    {
        public string Identificativo { get; set; }
        public TipoDocumentoEnum TipoDocumento { get; set; }
        public string Divisa { get; set; } = "EUR";
        public DateTime Data { get; set; }
        public string Numero { get; set; }

        #region Dati trasmissione

        public string ProgressivoInvio { get; set; }
        /// <summary>
        /// When empty the generator takes the recipient's CodiceDestinatarioSDI (test mode sets 0000000 here).
        /// </summary>
        public string CodiceDestinatario { get; set; }
        public string PECDestinatario { get; set; }

        #endregion

        public MittenteFattura Mittente { get; set; }
        public DestinatarioFattura Destinatario { get; set; }
        public decimal TotaleDocumento { get; set; }
        public decimal ScontoDocumento { get; set; }
        public decimal ScontoPercentualeDocumento { get; set; }
        public decimal Maggiorazioni { get; set; }
        public decimal MaggiorazioniPercentuale { get; set; }
        /// <summary>
        /// The initializers mean the parameterless constructor also starts with empty, non-null
        /// lists.
        /// </summary>
        public List<RigaFattura> ListaRighe { get; set; } = new List<RigaFattura>();
        public List<IVA> ListaIva { get; set; } = new List<IVA>();
        public List<Pagamenti> ListaPagamenti { get; set; } = new List<Pagamenti>();
        public DateTime? DataDDT { get; set; }
        public string NumeroDDT { get; set; }
        public string Causale { get; set; }
        public Bollo DatiBollo { get; set; }
        public string RiferimentoAmministrazione { get; set; }
        public DatiRitenutaDiAcconto DatiRitenuta { get; set; }
        /// <summary>
        /// Unlike the lists above, these arrays have no initializer and stay null unless set.
        /// </summary>
        public DatiOrdineAcquisto[] OrdineAcquisto { get; set; }
        public DatiContratto[] InfoContratto { get; set; }
        public DatiRicezione[] DatiRicezionePA { get; set; }

        public Fattura()
        {
        }

        public Fattura(string identificativo, TipoDocumentoEnum tipoDocumento, string divisa, DateTime data, string numero,
            MittenteFattura mittente, DestinatarioFattura destinatario, decimal totaleDocumento, decimal scontoDocumento,
            decimal scontoPercentualeDocumento, decimal maggiorazioni, decimal maggiorazioniPercentuale,
            List<RigaFattura> righe, List<IVA> iva, List<Pagamenti> pagamenti, DateTime? dataDDT, string numeroDDT,
            string causale, Bollo datiBollo, string riferimentoAmministrazione, DatiRitenutaDiAcconto datiRitenuta,
            DatiOrdineAcquisto[] ordineAcquisto, DatiContratto[] infoContratto, DatiRicezione[] datiRicezionePA)
        {
            Identificativo = identificativo;
            TipoDocumento = tipoDocumento;
            // Assigned as given, so a null divisa here replaces the "EUR" default with null.
            Divisa = divisa;
            Data = data;
            Numero = numero;
            Mittente = mittente;
            Destinatario = destinatario;
            TotaleDocumento = totaleDocumento;
            ScontoDocumento = scontoDocumento;
            ScontoPercentualeDocumento = scontoPercentualeDocumento;
            Maggiorazioni = maggiorazioni;
            MaggiorazioniPercentuale = maggiorazioniPercentuale;
            // Substituting empty lists for null lets callers iterate these three lists without
            // checks.
            ListaRighe = righe ?? new List<RigaFattura>();
            ListaIva = iva ?? new List<IVA>();
            ListaPagamenti = pagamenti ?? new List<Pagamenti>();
            DataDDT = dataDDT;
            NumeroDDT = numeroDDT;
            Causale = causale;
            DatiBollo = datiBollo;
            RiferimentoAmministrazione = riferimentoAmministrazione;
            DatiRitenuta = datiRitenuta;
            OrdineAcquisto = ordineAcquisto;
            InfoContratto = infoContratto;
            DatiRicezionePA = datiRicezionePA;
        }

        public class RigaFattura
        {
            public int Index { get; set; }
            public string Descrizione { get; set; }
            public double Quantita { get; set; }
            public string UnitaMisura { get; set; }
            public decimal PrezzoUnitario { get; set; }
            public decimal TotalePrezzo { get; set; }
            public decimal PrecentualeIVA { get; set; }
            public NaturaEnum? Natura { get; set; }
            public decimal ScontoUnitario { get; set; }
            public decimal ScontoPercentuale { get; set; }
            public decimal Maggiorazione { get; set; }
            public decimal MaggiorazionePercentuale { get; set; }
            public DateTime? DataDDT { get; set; }
            public string NumeroDDT { get; set; }
            public TipoCessionePrestazioneEnum? TipoCessionePrestazione { get; set; }
            public bool Ritenuta { get; set; }
            /// <summary>
            /// Starts empty, so a line without article codes still has a usable list.
            /// </summary>
            public List<CodiceArticolo> CodiciArticolo { get; set; } = new List<CodiceArticolo>();
            public string RiferimentoAmministrazione { get; set; }

            public class CodiceArticolo
            {
                public string CodiceTipo { get; set; }
                public string CodiceValore { get; set; }
            }
        }

        /// <summary>
        /// One VAT summary (DatiRiepilogo): rows grouped by rate and Natura.
        /// </summary>
        public class IVA
        {
            public decimal IvaPercentuale { get; set; }
            public decimal Imponibile { get; set; }
            public decimal Imposta { get; set; }
            public decimal Arrotondamento { get; set; }
            public NaturaEnum? Natura { get; set; }
            public EsigibilitaIVAEnum? EsigibilitaIVA { get; set; }
            public string EsigibilitaDescrizione { get; set; }
            /// <summary>
            /// The law that exempts the summary; FatturaPA wants it whenever Natura is given.
            /// </summary>
            public string RiferimentoNormativo { get; set; }

            public IVA()
            {
            }

            /// <summary>
            /// This constructor leaves RiferimentoNormativo null; it has to be set separately when
            /// Natura is given.
            /// </summary>
            public IVA(decimal ivaPercentuale, decimal imponibile, decimal imposta, decimal arrotondamento, NaturaEnum? natura,
                EsigibilitaIVAEnum? esigibilitaIVA, string esigibilitaDescrizione)
            {
                IvaPercentuale = ivaPercentuale;
                Imponibile = imponibile;
                Imposta = imposta;
                Arrotondamento = arrotondamento;
                Natura = natura;
                EsigibilitaIVA = esigibilitaIVA;
                EsigibilitaDescrizione = esigibilitaDescrizione;
            }
        }

        /// <summary>
        /// One instalment (DettaglioPagamento) with the conditions it belongs to.
        /// </summary>
        public class Pagamenti
        {
            /// <summary>
            /// Defaults mean a new instalment is a full payment by bank transfer (TP02, MP05)
            /// unless changed.
            /// </summary>
            public CondizioniPagamentoEnum CondizioniPagamento { get; set; } = CondizioniPagamentoEnum.TP02;
            public ModalitaPagamentoEnum ModalitaPagamento { get; set; } = ModalitaPagamentoEnum.MP05;
            public DateTime? DataScadenza { get; set; }
            public decimal Importo { get; set; }
            public string IstitutoFinanziario { get; set; }
            public string IBAN { get; set; }
        }

        public class MittenteFattura
        {
            public string RagioneSociale { get; set; }
            public string Nome { get; set; }
            public string Cognome { get; set; }
            public string IdPaese { get; set; } = "IT";
            public string PartitaIVA { get; set; }
            public string CodiceFiscale { get; set; }
            /// <summary>
            /// A new sender defaults to RF01, the ordinary regime.
            /// </summary>
            public RegimeFiscaleEnum RegimeFiscale { get; set; } = RegimeFiscaleEnum.RF01;
            public string Indirizzo { get; set; }
            public string Cap { get; set; }
            public string Comune { get; set; }
            public string Provincia { get; set; }
            public string UfficioREA { get; set; }
            public string NumeroREA { get; set; }
            /// <summary>
            /// Nullable, so the share capital can be left out instead of written as zero.
            /// </summary>
            public decimal? CapitaleSociale { get; set; }
            /// <summary>SU (socio unico) or SM (più soci).</summary>
            public string SocioUnico { get; set; }
            /// <summary>LS (in liquidazione) or LN (non in liquidazione).</summary>
            public string StatoLiquidazione { get; set; }
            public string Telefono { get; set; }
            public string Email { get; set; }

            public override string ToString()
            {
                return Nominativo(RagioneSociale, Nome, Cognome);
            }
        }

        public class DestinatarioFattura
        {
            public string Identificativo { get; set; }
            public string RagioneSociale { get; set; }
            public string Nome { get; set; }
            public string Cognome { get; set; }
            public string IdPaese { get; set; } = "IT";
            public string PartitaIVA { get; set; }
            public string CodiceFiscale { get; set; }
            public string Indirizzo { get; set; }
            public string Cap { get; set; }
            public string Comune { get; set; }
            public string Provincia { get; set; }
            /// <summary>
            /// Seven characters (six for a public administration); 0000000 when the invoice goes to the PEC or to a private person.
            /// </summary>
            public string CodiceDestinatarioSDI { get; set; }
            public string PEC { get; set; }
            public string Email { get; set; }
            public bool Privato { get; set; }

            /// <summary>
            /// Builds the recipient the SDI would accept, or throws ArgumentException with what to correct.
            /// </summary>
            public static DestinatarioFattura FromAnagrafica(Anagrafica a)
            {
                // A missing customer fails with the same exception type as the checks below, each
                // carrying an Italian message that says what to fill in.
                if (a == null)
                    throw new ArgumentException("Nessuna anagrafica selezionata.");
                // Every field is trimmed, and the codice fiscale, provincia and SDI code are also
                // upper-cased; a blank IdPaese becomes "IT", and " it " becomes "IT". The checks
                // below therefore see normalized values.
                var d = new DestinatarioFattura
                {
                    Identificativo = a.Identificativo,
                    RagioneSociale = a.RagioneSociale?.Trim(),
                    Nome = a.Nome?.Trim(),
                    Cognome = a.Cognome?.Trim(),
                    IdPaese = string.IsNullOrWhiteSpace(a.IdPaese) ? "IT" : a.IdPaese.Trim().ToUpperInvariant(),
                    PartitaIVA = a.PartitaIVA?.Trim(),
                    CodiceFiscale = a.CodiceFiscale?.Trim().ToUpperInvariant(),
                    Indirizzo = a.Indirizzo?.Trim(),
                    Cap = a.Cap?.Trim(),
                    Comune = a.Comune?.Trim(),
                    Provincia = a.Provincia?.Trim().ToUpperInvariant(),
                    CodiceDestinatarioSDI = a.CodiceSDI?.Trim().ToUpperInvariant(),
                    PEC = a.PEC?.Trim(),
                    Email = a.Email?.Trim(),
                    Privato = a.Privato
                };
                bool italiano = d.IdPaese == "IT";
                // Either a company name or both name parts are required; RagioneSociale empty,
                // Nome "Anna" and Cognome empty throws.
                if (string.IsNullOrEmpty(d.RagioneSociale) && (string.IsNullOrEmpty(d.Nome) || string.IsNullOrEmpty(d.Cognome)))
                    throw new ArgumentException("Indicare la ragione sociale oppure nome e cognome del cliente.");
                // An Italian customer needs a partita IVA or a codice fiscale that passes its
                // check digit, and CheckCodiceFiscale also accepts an 11-digit company code. A
                // foreign customer only needs either field to be non-empty, with no format check.
                if (italiano ? !FiscalHelpers.CheckPartitaIVA(d.PartitaIVA) && !FiscalHelpers.CheckCodiceFiscale(d.CodiceFiscale)
                             : string.IsNullOrEmpty(d.PartitaIVA) && string.IsNullOrEmpty(d.CodiceFiscale))
                    throw new ArgumentException("Indicare una partita IVA o un codice fiscale valido del cliente.");
                if (string.IsNullOrEmpty(d.Indirizzo) || string.IsNullOrEmpty(d.Comune))
                    throw new ArgumentException("Indicare indirizzo e comune del cliente.");
                // Exactly five characters that parse as a number: "0012" fails on length, and
                // "00A12" fails on parsing.
                if (italiano && (d.Cap == null || d.Cap.Length != 5 || !ulong.TryParse(d.Cap, out _)))
                    throw new ArgumentException("Indicare il CAP del cliente (5 cifre).");
                // Only the length is checked here.
                if (italiano && (d.Provincia == null || d.Provincia.Length != 2))
                    throw new ArgumentException("Indicare la sigla della provincia del cliente (2 lettere).");
                // An SDI code that is present must have 6 or 7 characters, so "ABC12" (5) throws.
                if (!string.IsNullOrEmpty(d.CodiceDestinatarioSDI) && d.CodiceDestinatarioSDI.Length != 6 && d.CodiceDestinatarioSDI.Length != 7)
                    throw new ArgumentException("Il codice SDI del cliente deve avere 7 caratteri (6 per la Pubblica Amministrazione).");
                // Without an SDI code, an Italian business must have a PEC, while private persons
                // are exempt. The code is then filled with "0000000" for Italy or "XXXXXXX"
                // abroad, so the result always has a code.
                if (string.IsNullOrEmpty(d.CodiceDestinatarioSDI))
                {
                    if (italiano && !d.Privato && string.IsNullOrEmpty(d.PEC))
                        throw new ArgumentException("Indicare il codice SDI oppure la PEC del cliente.");
                    d.CodiceDestinatarioSDI = italiano ? "0000000" : "XXXXXXX";
                }
                // A foreign customer with no CAP gets "00000"; Italian CAPs have already passed
                // the five-digit check above.
                if (!italiano)
                    d.Cap = string.IsNullOrEmpty(d.Cap) ? "00000" : d.Cap;
                return d;
            }

            public override string ToString()
            {
                return Nominativo(RagioneSociale, Nome, Cognome);
            }
        }

        public class Bollo
        {
            /// <summary>
            /// New stamp-duty data defaults to virtual stamp duty.
            /// </summary>
            public bool BolloVirtuale { get; set; } = true;
            public decimal ImportoBollo { get; set; }
        }

        public class DatiRitenutaDiAcconto
        {
            public TipoRitenutaEnum TipoRitenuta { get; set; }
            public decimal ImportoRitenuta { get; set; }
            public decimal AliquotaRitenuta { get; set; }
            /// <summary>
            /// Code of the CU form's causale (A, B, ... ZO).
            /// </summary>
            public string CausalePagamento { get; set; }
        }

        /// <summary>
        /// A related document (DatiDocumentiCorrelatiType): order, contract or receipt.
        /// </summary>
        public abstract class DatiDocumentoCorrelato
        {
            /// <summary>
            /// Starts empty rather than null, so line numbers can be added directly.
            /// </summary>
            public List<int> RiferimentoNumeroLinea { get; set; } = new List<int>();
            public string IdDocumento { get; set; }
            public DateTime? Data { get; set; }
            public string NumItem { get; set; }
            public string CodiceCommessaConvenzione { get; set; }
            public string CodiceCUP { get; set; }
            public string CodiceCIG { get; set; }
        }

        /// <summary>
        /// This subclass and the two below add no members; only the type tells which
        /// related-document block an entry belongs to.
        /// </summary>
        public class DatiOrdineAcquisto : DatiDocumentoCorrelato
        {
        }

        public class DatiContratto : DatiDocumentoCorrelato
        {
        }

        public class DatiRicezione : DatiDocumentoCorrelato
        {
        }

        internal static string Nominativo(string ragioneSociale, string nome, string cognome)
        {
            // A blank company name falls back to the joined name parts, and Trim removes the
            // separator when one part is missing. Nome "Anna" with a null Cognome gives "Anna",
            // and both null give "".
            return !string.IsNullOrWhiteSpace(ragioneSociale) ? ragioneSociale : string.Join(" ", nome, cognome).Trim();
        }
    }
}
