using System;
using System.IO;
using System.Xml.Linq;
using PrileLix.FatturazioneElettronica.Common.Enums;

namespace PrileLix.FatturazioneElettronica.LocalDatabase.Entities
{
    /// <summary>
    /// A company that sends invoices (CedentePrestatore); NextProgressivoInvio numbers its files.
    /// </summary>
    public class MittenteEntity : EntityBase
    {
        public string RagioneSociale { get; set; }
        public string PartitaIVA { get; set; }
        public string CodiceFiscale { get; set; }
        public int RegimeFiscale { get; set; } = (int)RegimeFiscaleEnum.RF01;
        public string Indirizzo { get; set; }
        public string Cap { get; set; }
        public string Comune { get; set; }
        public string Provincia { get; set; }
        public string IdPaese { get; set; } = "IT";
        public string Email { get; set; }
        public string Telefono { get; set; }
        public bool IscrizioneREA { get; set; }
        public string UfficioREA { get; set; }
        public string NumeroREA { get; set; }
        public string CapitaleSociale { get; set; }
        public bool SocioUnico { get; set; }
        public int? StatoLiquidazione { get; set; }
        public long NextProgressivoInvio { get; set; } = 1;
    }

    /// <summary>
    /// An intermediary account; Tipo is an IntermediariEnum, the credentials are its settings.
    /// </summary>
    public class IntermediarioEntity : ImpostazioniEntity
    {
        public int Tipo { get; set; }
        public string DescIntermediario { get; set; }
    }

    /// <summary>
    /// A channel: one gestionale (Tipo, a ManagementTypeEnum, with its settings), the company sending
    /// and the intermediary (FKey 0 when none).
    /// </summary>
    public class ManagementEntity : ImpostazioniEntity
    {
        public int Tipo { get; set; }
        public string DescManagement { get; set; }
        public string NotifyEmail { get; set; }
        public string CustomFileName { get; set; }
        public bool Invio { get; set; }
        public bool Ricezione { get; set; }
        public bool GeneraSoloXML { get; set; }
        public bool InvioAutomatico { get; set; }
        public bool RicezioneAutomatica { get; set; }
        public int FKeyMittente { get; set; }
        public int FKeyIntermediario { get; set; }
    }

    /// <summary>
    /// An invoice sent through a channel; IdSDI is -1 when it was not transmitted (XML only).
    /// </summary>
    public class FatturaAttivaEntity : EntityBase
    {
        public int IdCanale { get; set; }
        public string Identificativo { get; set; }
        public string Numero { get; set; }
        public DateTime Data { get; set; }
        public string Cliente { get; set; }
        public string NomeFile { get; set; }
        public byte[] FileXML { get; set; }
        public DateTime DataInvio { get; set; }
        public long IdSDI { get; set; } = -1;
        public bool Resended { get; set; }
        public SdiTipoNotificaAREnum Stato { get; set; }

        public string SalvaXML(string folder, bool overwrite)
        {
            return SalvaFile(folder, NomeFile, FileXML, overwrite);
        }
    }

    /// <summary>
    /// A notification of the SDI about a sent invoice.
    /// </summary>
    public class EsitoEntity : EntityBase
    {
        public int FKeyFatturaAttiva { get; set; }
        public SdiTipoNotificaAREnum TipoMessaggio { get; set; }
        public string NomeFile { get; set; }
        public byte[] FileXML { get; set; }
        public DateTime DataRicezione { get; set; }
        public long IdSDI { get; set; }

        /// <summary>
        /// The notification's XML, or null when there is no file.
        /// </summary>
        public XDocument Document()
        {
            return FileXML == null || FileXML.Length == 0 ? null : XDocument.Load(new MemoryStream(FileXML));
        }
    }

    /// <summary>
    /// A received invoice saved from a channel's intermediary, with its files, archive state and notes.
    /// </summary>
    public class FatturaPassivaEntity : EntityBase
    {
        public int IdCanale { get; set; }
        public long IdSdi { get; set; }
        public string CodiceUfficio { get; set; }
        public string Mittente { get; set; }
        public string NumeroFattura { get; set; }
        public DateTime DataFattura { get; set; }
        public decimal Totale { get; set; }
        public DateTime DataSDI { get; set; }
        public FormatoTrasmissione FormatoTrasmissione { get; set; }
        public StatoEsitiEnum StatoEsiti { get; set; }
        public string NomeFile { get; set; }
        public byte[] FileXML { get; set; }
        public string NomeFileP7M { get; set; }
        public byte[] FileP7M { get; set; }
        public StatoArchiviazioneEnum StatoArchiviazione { get; set; }
        public string Note { get; set; }
        public DateTime DataImportazione { get; set; }

        public string SalvaXML(string folder, bool overwrite)
        {
            return SalvaFile(folder, NomeFile, FileXML, overwrite);
        }

        public string SalvaP7M(string folder, bool overwrite)
        {
            return SalvaFile(folder, NomeFileP7M, FileP7M, overwrite);
        }
    }
}
