using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace PrileLix.FatturazioneElettronica.Management.ManagementTypes
{
    /// <summary>
    /// A channel's gestionale as Manage uses it, one adapter per ManagementTypeEnum value (Crea), each reading its own
    /// panel's settings. It lists the invoices to send up to a date, reads one (without its sender, the channel's
    /// company) and finds, reads and saves customers. Its folders get, in a yyyy-MM-dd subfolder when SuddivisioneFile
    /// (nothing is written where the folder is not set; each returns the path written, or null):
    /// FatturaInviata(identificativo, nomeFile, xml), the XML of an invoice sent or only generated (XML and TordeNex
    /// also move the source file out of the invoices to send); NotificaEsito(identificativo, idSdi, tipo, nomeFile, xml),
    /// an outcome (TordeNex also posts it to its web service); ScriviFatturaRicevuta(nomeFile, contenuto), a received file.
    /// </summary>
    public abstract class Gestionale
    {
        private const int MaxAnagrafiche = 100;

        protected readonly ManagementEntity Management;
        protected string CartellaInviate;
        protected string CartellaEsiti;
        protected string CartellaRicevute;

        protected Gestionale(ManagementEntity management, bool suddivisioneFile)
        {
            Management = management;
            SuddivisioneFile = suddivisioneFile;
        }

        public bool SuddivisioneFile { get; }

        /// <summary>
        /// The adapter of the channel's kind (ManagementEntity.Tipo), with its settings as they are now.
        /// </summary>
        public static Gestionale Crea(ManagementEntity management, bool suddivisioneFile)
        {
            switch ((ManagementTypeEnum)management.Tipo)
            {
                case ManagementTypeEnum.ContoTouch: return new ContoTouchGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.Gecko: return new GeckoGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.Octopus: return new OctopusGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.OctopusNet: return new OctopusNetGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.RandomCrm: return new RandomCrmGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.RistoTouch: return new RistoTouchGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.Simply: return new SimplyGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.Smart: return new SmartGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.SfcTicket: return new SfcTicketGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.XML: return new XMLGestionale(management, suddivisioneFile);
                case ManagementTypeEnum.TordeNex: return new TordeNexGestionale(management, suddivisioneFile);
                default: throw new NotSupportedException("Gestionale sconosciuto: " + management.Tipo);
            }
        }

        /// <summary>
        /// The channel's invoices dated from its start date (when it has one) up to finoAl, sent ones included.
        /// </summary>
        public abstract List<FatturaHeader> GetTestateFatture(DateTime finoAl);

        /// <summary>
        /// The invoice with its lines, VAT summaries, payments and customer (Destinatario.Identificativo set), or null.
        /// </summary>
        public abstract Fattura GetFattura(string identificativo);

        public abstract void SalvaAnagrafica(string identificativo, DestinatarioFattura dati);

        /// <summary>
        /// Every customer, in the gestionale's order.
        /// </summary>
        protected abstract IEnumerable<Anagrafica> Anagrafiche();

        /// <summary>
        /// The customers whose fields contain each filter given (blank filters are not applied, case is ignored),
        /// at most 100.
        /// </summary>
        public List<Anagrafica> GetAnagrafiche(string ragioneSociale, string partitaIVA, string codiceFiscale, string email, string codiceSDI)
        {
            return Anagrafiche().Where(a => Contiene(a.ToString(), ragioneSociale) && Contiene(a.PartitaIVA, partitaIVA) &&
                Contiene(a.CodiceFiscale, codiceFiscale) && Contiene(a.Email, email) && Contiene(a.CodiceSDI, codiceSDI)).Take(MaxAnagrafiche).ToList();
        }

        /// <summary>
        /// The customer of an invoice; an empty Anagrafica when the invoice is unknown.
        /// </summary>
        public Anagrafica GetAnagrafica(string identificativoFattura)
        {
            return Anagrafica.FromDestinatarioFattura(GetFattura(identificativoFattura)?.Destinatario);
        }

        public virtual string FatturaInviata(string identificativo, string nomeFile, byte[] xml)
        {
            return Scrivi(CartellaInviate, nomeFile, xml);
        }

        public virtual string NotificaEsito(string identificativo, long idSdi, SdiTipoNotificaAREnum tipo, string nomeFile, byte[] xml)
        {
            return Scrivi(CartellaEsiti, nomeFile, xml);
        }

        public string ScriviFatturaRicevuta(string nomeFile, byte[] contenuto)
        {
            return Scrivi(CartellaRicevute, nomeFile, contenuto);
        }

        protected static FatturaHeader Testata(Fattura f)
        {
            return new FatturaHeader
            {
                identificativo = f.Identificativo,
                identificativoDestinatario = f.Destinatario.Identificativo,
                TipoDocumento = f.TipoDocumento,
                Data = f.Data,
                Numero = f.Numero,
                DescAnagrafica = f.Destinatario.ToString(),
                Totale = f.TotaleDocumento
            };
        }

        protected string Impostazione(Enum chiave)
        {
            return Management.GetSetting(chiave.ToString());
        }

        /// <summary>
        /// The folder, or its subfolder of today when SuddivisioneFile; created when missing.
        /// </summary>
        protected string Cartella(string cartella)
        {
            var path = SuddivisioneFile ? Path.Combine(cartella, DateTime.Today.ToString("yyyy-MM-dd")) : cartella;
            Directory.CreateDirectory(path);
            return path;
        }

        private string Scrivi(string cartella, string nomeFile, byte[] contenuto)
        {
            if (string.IsNullOrWhiteSpace(cartella)) return null;
            var path = Path.Combine(Cartella(cartella), nomeFile.FixFileName());
            File.WriteAllBytes(path, contenuto);
            return path;
        }

        private static bool Contiene(string valore, string filtro)
        {
            return string.IsNullOrWhiteSpace(filtro) || (valore ?? string.Empty).IndexOf(filtro.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
