using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.GeneratoreXML;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace PrileLix.FatturazioneElettronica.Management.ManagementTypes
{
    /// <summary>
    /// A folder of FatturaPA files: each .xml file in CartellaInvio is an invoice to send, its name the identificativo,
    /// the recipient's partita IVA (else codice fiscale) the customer's; a sent one moves to CartellaInviati, and back when sent again. The
    /// transmission data of the file (ProgressivoInvio, CodiceDestinatario, PECDestinatario) are left to the sending.
    /// </summary>
    public class XMLGestionale : Gestionale
    {
        protected string CartellaInvio;

        public XMLGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile)
        {
            CartellaInvio = Impostazione(XMLFileSettingsEnum.CartellaInvio);
            CartellaInviate = Impostazione(XMLFileSettingsEnum.CartellaInviati);
            CartellaEsiti = Impostazione(XMLFileSettingsEnum.CartellastatiFattura);
            CartellaRicevute = Impostazione(XMLFileSettingsEnum.CartellaDaRicevere);
        }

        public override List<FatturaHeader> GetTestateFatture(DateTime finoAl)
        {
            return Fatture().Where(f => f.Data.Date <= finoAl.Date).Select(Testata).ToList();
        }

        public override Fattura GetFattura(string identificativo)
        {
            var path = Path.Combine(CartellaInvio, identificativo);
            return File.Exists(path) ? Leggi(path) : null;
        }

        protected override IEnumerable<Anagrafica> Anagrafiche()
        {
            return Fatture().Select(f => Anagrafica.FromDestinatarioFattura(f.Destinatario)).GroupBy(a => a.Identificativo).Select(g => g.First());
        }

        /// <summary>
        /// Rewrites the recipient (CessionarioCommittente, CodiceDestinatario, PECDestinatario) of the customer's files.
        /// </summary>
        public override void SalvaAnagrafica(string identificativo, DestinatarioFattura d)
        {
            foreach (var f in Fatture().Where(x => x.Destinatario.Identificativo == identificativo).ToList())
            {
                var path = Path.Combine(CartellaInvio, f.Identificativo);
                var doc = XDocument.Load(path);
                var trasmissione = doc.Descendants().First(x => x.Name.LocalName == "DatiTrasmissione");
                var cessionario = doc.Descendants().First(x => x.Name.LocalName == "CessionarioCommittente");
                var ns = cessionario.Name.Namespace;
                XElement E(string nome, params object[] contenuto) => new XElement(ns + nome, contenuto);
                XElement Opt(string nome, string valore) => string.IsNullOrEmpty(valore) ? null : E(nome, valore);
                var codice = string.IsNullOrEmpty(d.CodiceDestinatarioSDI) ? "0000000" : d.CodiceDestinatarioSDI;
                trasmissione.Element(ns + "CodiceDestinatario").Value = codice;
                trasmissione.Element(ns + "PECDestinatario")?.Remove();
                trasmissione.Add(codice == "0000000" ? Opt("PECDestinatario", d.PEC) : null);
                cessionario.Element(ns + "DatiAnagrafici").ReplaceWith(E("DatiAnagrafici",
                    string.IsNullOrEmpty(d.PartitaIVA) ? null : E("IdFiscaleIVA", E("IdPaese", d.IdPaese), E("IdCodice", d.PartitaIVA)),
                    Opt("CodiceFiscale", d.CodiceFiscale),
                    E("Anagrafica", string.IsNullOrEmpty(d.RagioneSociale) ? new[] { Opt("Nome", d.Nome), Opt("Cognome", d.Cognome) } : new[] { E("Denominazione", d.RagioneSociale) })));
                cessionario.Element(ns + "Sede").ReplaceWith(E("Sede", E("Indirizzo", d.Indirizzo), E("CAP", d.Cap), E("Comune", d.Comune),
                    Opt("Provincia", d.Provincia), E("Nazione", d.IdPaese)));
                doc.Save(path);
            }
        }

        /// <summary>
        /// Moves the source file to the sent folder (when one is set), then writes the XML sent there.
        /// </summary>
        public override string FatturaInviata(string identificativo, string nomeFile, byte[] xml)
        {
            if (!string.IsNullOrWhiteSpace(CartellaInviate))
            {
                var destinazione = Path.Combine(Cartella(CartellaInviate), identificativo);
                File.Delete(destinazione);
                File.Move(Path.Combine(CartellaInvio, identificativo), destinazione);
            }
            return base.FatturaInviata(identificativo, nomeFile, xml);
        }

        /// <summary>
        /// Puts the source file of an invoice to send again back into CartellaInvio, from the sent folder or one of its
        /// date subfolders, unless a file of that name is already there.
        /// </summary>
        public void FatturaRimandata(string identificativo)
        {
            var destinazione = Path.Combine(CartellaInvio, identificativo);
            if (string.IsNullOrWhiteSpace(CartellaInviate) || !Directory.Exists(CartellaInviate) || File.Exists(destinazione)) return;
            var origine = Directory.GetFiles(CartellaInviate, identificativo, SearchOption.AllDirectories).FirstOrDefault();
            if (origine != null) File.Move(origine, destinazione);
        }

        private IEnumerable<Fattura> Fatture()
        {
            return Directory.GetFiles(CartellaInvio, "*.xml").OrderBy(x => x).Select(Leggi);
        }

        private static Fattura Leggi(string path)
        {
            Fattura f;
            try
            {
                f = Lettore.DaFile(path);
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(Path.GetFileName(path) + ": " + ex.Message, ex);
            }
            f.Identificativo = Path.GetFileName(path);
            f.Destinatario.Identificativo = string.IsNullOrEmpty(f.Destinatario.PartitaIVA) ? f.Destinatario.CodiceFiscale : f.Destinatario.PartitaIVA;
            f.ProgressivoInvio = f.CodiceDestinatario = f.PECDestinatario = null;
            return f;
        }
    }

    /// <summary>
    /// TordeNex: its ready invoices are the FatturaPA files in FattureAttiveProntePerInvio, read as XML reads them; a
    /// sent one moves to its Inviate subfolder. Each outcome is also posted to UrlWebService + "esiti" (an Esito XML:
    /// Identificativo, IdSdi, TipoMessaggio, NomeFile); a refusal or an unreachable service throws.
    /// </summary>
    public class TordeNexGestionale : XMLGestionale
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private readonly string url;

        public TordeNexGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile)
        {
            CartellaInvio = Impostazione(TordeNexSettingsEnum.FattureAttiveProntePerInvio);
            CartellaInviate = Path.Combine(CartellaInvio, "Inviate");
            CartellaEsiti = Impostazione(TordeNexSettingsEnum.Esiti);
            CartellaRicevute = Impostazione(TordeNexSettingsEnum.FatturePassiveRicevute);
            url = Impostazione(TordeNexSettingsEnum.UrlWebService);
        }

        public override string NotificaEsito(string identificativo, long idSdi, SdiTipoNotificaAREnum tipo, string nomeFile, byte[] xml)
        {
            var path = base.NotificaEsito(identificativo, idSdi, tipo, nomeFile, xml);
            var esito = new XElement("Esito", new XElement("Identificativo", identificativo), new XElement("IdSdi", idSdi),
                new XElement("TipoMessaggio", tipo.ToString().Split('_')[0]), new XElement("NomeFile", nomeFile));
            using (var risposta = client.PostAsync(url.TrimEnd('/') + "/esiti", new StringContent(esito.ToString(), Encoding.UTF8, "application/xml")).GetAwaiter().GetResult())
                risposta.EnsureSuccessStatusCode();
            return path;
        }
    }
}
