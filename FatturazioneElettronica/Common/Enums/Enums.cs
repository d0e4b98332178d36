/*
 * Code lists used by the invoice model, each member carrying an Italian label that
 * Estensioni.Description returns. Most members are named after the code written in the FatturaPA
 * file, so ToString() yields that code directly. Some enums give explicit numbers:
 * RegimeFiscaleEnum matches each number to its code, and the state enums fix a number for each
 * state. The others number their members from 0 in declaration order, so reordering them changes
 * their integer values.
 */
using System.ComponentModel;

namespace PrileLix.FatturazioneElettronica.Common.Enums
{
    /// <summary>
    /// TipoDocumento of FatturaPA; the first four characters of the name are the code.
    /// </summary>
    public enum TipoDocumentoEnum
    {
        /// <summary>
        /// Values start at 0, so each stored integer is one less than the code's number:
        /// TD04_NotaCredito is 3.
        /// </summary>
        [Description("Fattura")] TD01_Fattura,
        [Description("Acconto/anticipo su fattura")] TD02_AccontoFattura,
        [Description("Acconto/anticipo su parcella")] TD03_AccontoParcella,
        [Description("Nota di credito")] TD04_NotaCredito,
        [Description("Nota di debito")] TD05_NotaDebito,
        [Description("Parcella")] TD06_Parcella
    }

    /// <summary>
    /// The single letter is the code itself, so ToString() gives "I", "D" or "S".
    /// </summary>
    public enum EsigibilitaIVAEnum
    {
        [Description("IVA ad esigibilità immediata")] I,
        [Description("IVA ad esigibilità differita")] D,
        [Description("Scissione dei pagamenti")] S
    }

    /// <summary>
    /// Member names are the Natura codes N1 to N7; Fattura uses this type for lines and VAT
    /// summaries, where null means no Natura.
    /// </summary>
    public enum NaturaEnum
    {
        [Description("Escluse ex art. 15")] N1,
        [Description("Non soggette")] N2,
        [Description("Non imponibili")] N3,
        [Description("Esenti")] N4,
        [Description("Regime del margine / IVA non esposta in fattura")] N5,
        [Description("Inversione contabile")] N6,
        [Description("IVA assolta in altro stato UE")] N7
    }

    /// <summary>
    /// RegimeFiscale of the sender; the value is the number of the code (stored as int).
    /// </summary>
    public enum RegimeFiscaleEnum
    {
        /// <summary>
        /// The values jump from 2 to 4, so an int 3 cast to this enum matches no member and
        /// Description() returns "3".
        /// </summary>
        [Description("RF01 Ordinario")] RF01 = 1,
        [Description("RF02 Contribuenti minimi")] RF02 = 2,
        [Description("RF04 Agricoltura e attività connesse e pesca")] RF04 = 4,
        [Description("RF05 Vendita sali e tabacchi")] RF05 = 5,
        [Description("RF06 Commercio fiammiferi")] RF06 = 6,
        [Description("RF07 Editoria")] RF07 = 7,
        [Description("RF08 Gestione servizi telefonia pubblica")] RF08 = 8,
        [Description("RF09 Rivendita documenti di trasporto pubblico e di sosta")] RF09 = 9,
        [Description("RF10 Intrattenimenti, giochi e altre attività")] RF10 = 10,
        [Description("RF11 Agenzie viaggi e turismo")] RF11 = 11,
        [Description("RF12 Agriturismo")] RF12 = 12,
        [Description("RF13 Vendite a domicilio")] RF13 = 13,
        [Description("RF14 Rivendita beni usati, oggetti d'arte, antiquariato")] RF14 = 14,
        [Description("RF15 Agenzie di vendite all'asta")] RF15 = 15,
        [Description("RF16 IVA per cassa P.A.")] RF16 = 16,
        [Description("RF17 IVA per cassa")] RF17 = 17,
        [Description("RF18 Altro")] RF18 = 18,
        [Description("RF19 Regime forfettario")] RF19 = 19
    }

    public enum CondizioniPagamentoEnum
    {
        /// <summary>
        /// TP02 is the default of Fattura.Pagamenti.CondizioniPagamento.
        /// </summary>
        [Description("Pagamento a rate")] TP01,
        [Description("Pagamento completo")] TP02,
        [Description("Anticipo")] TP03
    }

    public enum ModalitaPagamentoEnum
    {
        /// <summary>
        /// MP05 (Bonifico) is the default of Fattura.Pagamenti.ModalitaPagamento.
        /// </summary>
        [Description("Contanti")] MP01,
        [Description("Assegno")] MP02,
        [Description("Assegno circolare")] MP03,
        [Description("Contanti presso Tesoreria")] MP04,
        [Description("Bonifico")] MP05,
        [Description("Vaglia cambiario")] MP06,
        [Description("Bollettino bancario")] MP07,
        [Description("Carta di pagamento")] MP08,
        [Description("RID")] MP09,
        [Description("RID utenze")] MP10,
        [Description("RID veloce")] MP11,
        [Description("RIBA")] MP12,
        [Description("MAV")] MP13,
        [Description("Quietanza erario")] MP14,
        [Description("Giroconto su conti di contabilità speciale")] MP15,
        [Description("Domiciliazione bancaria")] MP16,
        [Description("Domiciliazione postale")] MP17,
        [Description("Bollettino di c/c postale")] MP18,
        [Description("SEPA Direct Debit")] MP19,
        [Description("SEPA Direct Debit CORE")] MP20,
        [Description("SEPA Direct Debit B2B")] MP21,
        [Description("Trattenuta su somme già riscosse")] MP22
    }

    public enum TipoRitenutaEnum
    {
        /// <summary>
        /// Type of withholding in Fattura.DatiRitenutaDiAcconto.
        /// </summary>
        [Description("Ritenuta persone fisiche")] RT01,
        [Description("Ritenuta persone giuridiche")] RT02
    }

    /// <summary>
    /// State of a sent invoice, from the SDI's notifications; the order is the order in which they come.
    /// </summary>
    public enum SdiTipoNotificaAREnum
    {
        /// <summary>
        /// Explicit numbers keep each state's integer fixed even if members are reordered.
        /// </summary>
        [Description("In attesa di esito")] InAttesa = 0,
        [Description("Ricevuta di consegna")] RC = 1,
        [Description("Notifica di scarto")] NS = 2,
        [Description("Mancata consegna")] MC = 3,
        [Description("Esito committente: accettata")] NE_Accettata = 4,
        [Description("Esito committente: rifiutata")] NE_Rifiutata = 5,
        [Description("Decorrenza termini")] DT = 6,
        [Description("Impossibilità di recapito")] AT = 7,
        [Description("Archiviata")] Archiviata = 8
    }

    /// <summary>
    /// Archive state of a received invoice in the gestionale.
    /// </summary>
    public enum StatoArchiviazioneEnum
    {
        /// <summary>
        /// Explicit numbers, starting from 0 for a received invoice not yet archived.
        /// </summary>
        [Description("Da archiviare")] DaArchiviare = 0,
        [Description("Archiviata")] Archiviata = 1,
        [Description("Errore di archiviazione")] Errore = 2
    }

    public enum FormatoTrasmissione
    {
        /// <summary>
        /// The names are the FormatoTrasmissione codes; 0 is the public-administration format.
        /// </summary>
        [Description("Fattura verso P.A.")] FPA12 = 0,
        [Description("Fattura verso privati")] FPR12 = 1
    }

    /// <summary>
    /// Outcome the recipient sent back for a received invoice.
    /// </summary>
    public enum StatoEsitiEnum
    {
        /// <summary>
        /// Nessuno is 0, so a default value means no outcome has arrived.
        /// </summary>
        [Description("Nessun esito")] Nessuno = 0,
        [Description("Accettata")] Accettata = 1,
        [Description("Rifiutata")] Rifiutata = 2,
        [Description("Decorrenza termini")] DecorrenzaTermini = 3
    }

    public enum TipiDateFatturePassive
    {
        /// <summary>
        /// Chooses which date of a received invoice is used; the default value is the SDI reception
        /// date.
        /// </summary>
        [Description("Data ricezione SDI")] DataRicezioneSdi = 0,
        [Description("Data fattura")] DataFattura = 1,
        [Description("Data importazione")] DataImportazione = 2
    }

    public enum TipoFile
    {
        /// <summary>
        /// No explicit numbers, so each value follows declaration order, starting with PDF at 0.
        /// </summary>
        [Description("PDF")] PDF,
        [Description("PDF fattura")] PDFFattura,
        [Description("Allegato")] Allegato,
        [Description("XML")] XML,
        [Description("P7M")] P7M
    }

    /// <summary>
    /// SDI message file types as the viewer tells them apart: EC opens the mancata consegna
    /// stylesheet, MT the metadati one; NE, DT and AT have no stylesheet.
    /// </summary>
    public enum TipiEsiti
    {
        /// <summary>
        /// Unlike SdiTipoNotificaAREnum these have no explicit numbers, and EC stands for mancata
        /// consegna here, where that enum uses MC.
        /// </summary>
        [Description("Ricevuta di consegna")] RC,
        [Description("Notifica di scarto")] NS,
        [Description("Mancata consegna")] EC,
        [Description("File metadati")] MT,
        [Description("Notifica esito committente")] NE,
        [Description("Decorrenza termini")] DT,
        [Description("Impossibilità di recapito")] AT
    }
}
