using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Common.Results;
using PrileLix.FatturazioneElettronica.GeneratoreXML;
using PrileLix.FatturazioneElettronica.Intermediari;
using PrileLix.FatturazioneElettronica.LocalDatabase;
using PrileLix.FatturazioneElettronica.LocalDatabase.Classes;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;

namespace PrileLix.FatturazioneElettronica.Management
{
    public partial class Manage
    {
        /// <summary>
        /// The intermediary sessions opened by ApriConnessioneIntermediario*, by channel, until ChiudeConnessioneIntermediario.
        /// </summary>
        private readonly Dictionary<int, Intermediario> connessioni = new Dictionary<int, Intermediario>();

        /// <summary>
        /// Logs in on the channel's intermediary for sending; nothing when the channel has none. A refused login throws.
        /// </summary>
        public void ApriConnessioneIntermediarioInvio(int idCanale)
        {
            ApriConnessione(idCanale, false);
        }

        /// <summary>
        /// Logs in on the channel's intermediary for the invoices received; nothing when the channel has none.
        /// </summary>
        public void ApriConnessioneIntermediarioRicezione(int idCanale)
        {
            ApriConnessione(idCanale, true);
        }

        public void ChiudeConnessioneIntermediario(int idCanale)
        {
            Intermediario intermediario;
            lock (connessioni)
            {
                if (!connessioni.TryGetValue(idCanale, out intermediario)) return;
                connessioni.Remove(idCanale);
            }
            intermediario.Chiudi();
        }

        /// <summary>
        /// Sends the gestionale's invoice as FatturaPA from the channel's company with its next ProgressivoInvio (in test
        /// mode to the EmailTest PEC), through the intermediary, or only writes it when the channel GeneraSoloXML (IdSDI -1);
        /// then records it and hands it to the gestionale's sent folder. Every failure is the Result's message.
        /// </summary>
        public Result InvioFattura(int idCanale, FatturaHeader fattura)
        {
            try
            {
                var canale = GetCanale(idCanale);
                var management = canale.Management;
                if (canale.Intermediario == null && !management.GeneraSoloXML)
                    return Result.Errore("Il canale non ha un intermediario e non genera solo l'XML: la fattura non può essere inviata.");
                var f = GetFatturaDaInviare(idCanale, fattura.identificativo);
                if (f == null) return Result.Errore("Fattura non trovata nel gestionale: " + fattura);
                if (TestMode)
                {
                    f.CodiceDestinatario = "0000000";
                    f.PECDestinatario = DB.GetSetting(DB.Settings.EmailTest, "testfe@pec.example");
                    if (string.IsNullOrWhiteSpace(f.PECDestinatario)) return Result.Errore("Modalità test: nessuna PEC di test (EmailTest) impostata.");
                }
                var mittente = canale.Mittente;
                f.ProgressivoInvio = mittente.NextProgressivoInvio.ToString("D5");
                var prefisso = string.IsNullOrWhiteSpace(management.CustomFileName) ? mittente.IdPaese + mittente.PartitaIVA : management.CustomFileName.Trim();
                var inviata = new FatturaAttivaEntity
                {
                    IdCanale = idCanale,
                    Identificativo = f.Identificativo,
                    Numero = f.Numero,
                    Data = f.Data,
                    Cliente = f.Destinatario.ToString(),
                    NomeFile = $"{prefisso}_{f.ProgressivoInvio}.xml",
                    FileXML = Generatore.XMLv1_2(f),
                    DataInvio = DateTime.Now,
                    Stato = SdiTipoNotificaAREnum.InAttesa
                };
                var gestionale = GetGestionale(idCanale);
                if (canale.Intermediario != null)
                    inviata.IdSDI = ConIntermediario(idCanale, i => i.Invia(inviata.NomeFile, inviata.FileXML));
                else if (gestionale.FatturaInviata(f.Identificativo, inviata.NomeFile, inviata.FileXML) == null)
                    return Result.Errore("Genera solo XML: cartella delle fatture inviate del gestionale non impostata.");
                mittente.NextProgressivoInvio++;
                DB.InsertUpdateMittente(mittente);
                DB.InsertFatturaAttiva(inviata);
                try
                {
                    if (canale.Intermediario != null) gestionale.FatturaInviata(f.Identificativo, inviata.NomeFile, inviata.FileXML);
                }
                catch (Exception ex)
                {
                    return Result.Errore($"Fattura inviata (IdSdi {inviata.IdSDI}) ma non consegnata al gestionale: {ex.Message}");
                }
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Errore(ex.Message);
            }
        }

        /// <summary>
        /// Asks the intermediary about a sent invoice: each new notification goes to the gestionale's outcomes folder (and
        /// to TordeNex), is stored as an outcome and becomes the invoice's state.
        /// </summary>
        public void VerificaStato(int idCanale, string identificativo, long idSdi)
        {
            var fattura = DB.GetFattureAttive(idCanale).Select(x => x.FatturaAttiva).First(x => x.Identificativo == identificativo && x.IdSDI == idSdi);
            var ricevute = new HashSet<string>(DB.GetEsiti(fattura.Id).Select(x => x.NomeFile));
            var nuove = ConIntermediario(idCanale, i => i.GetNotifiche(idSdi)).Where(x => !ricevute.Contains(x.NomeFile)).ToList();
            if (nuove.Count == 0) return;
            var gestionale = GetGestionale(idCanale);
            foreach (var n in nuove)
            {
                gestionale.NotificaEsito(identificativo, idSdi, n.Tipo, n.NomeFile, n.File);
                DB.InsertEsito(new EsitoEntity { FKeyFatturaAttiva = fattura.Id, TipoMessaggio = n.Tipo, NomeFile = n.NomeFile, FileXML = n.File, DataRicezione = n.DataOra, IdSDI = idSdi });
                fattura.Stato = n.Tipo;
                DB.UpdateFatturaAttiva(fattura);
            }
        }

        /// <summary>
        /// daVerificare: the transmitted invoices whose outcome can still change; otherwise every one not archived.
        /// </summary>
        public List<FatturaAttivaEsiti> GetUnclosedStates(int idCanale, bool daVerificare)
        {
            var pendenti = TipiNotificaHelper.PendingStates();
            return DB.GetFattureAttive(idCanale).Where(x => daVerificare
                ? x.FatturaAttiva.IdSDI != -1 && pendenti.Contains(x.FatturaAttiva.Stato)
                : x.FatturaAttiva.Stato != SdiTipoNotificaAREnum.Archiviata).ToList();
        }

        /// <summary>
        /// The invoice is listed to send again (XML and TordeNex get its source file back among the invoices to send).
        /// </summary>
        public void RimandaFattura(int idCanale, FatturaAttivaEsiti fattura)
        {
            fattura.FatturaAttiva.Resended = true;
            DB.UpdateFatturaAttiva(fattura.FatturaAttiva);
            (GetGestionale(idCanale) as XMLGestionale)?.FatturaRimandata(fattura.FatturaAttiva.Identificativo);
        }

        /// <summary>
        /// The user closes the invoice: it leaves the open states, its outcomes stay.
        /// </summary>
        public void ArchiviaEsitoInvioFattura(int idCanale, FatturaAttivaEsiti fattura)
        {
            fattura.FatturaAttiva.Stato = SdiTipoNotificaAREnum.Archiviata;
            DB.UpdateFatturaAttiva(fattura.FatturaAttiva);
        }

        /// <summary>
        /// The invoices sent from dal to al (days included) whose SDI state (the last outcome's, for those archived) is
        /// one of stati (all when null) and whose customer contains descrizione.
        /// </summary>
        public List<FatturaAttivaEsiti> GetListaEsitiAll(int idCanale, DateTime dal, DateTime al, List<int> stati, string descrizione)
        {
            return DB.GetFattureAttive(idCanale, dal.Date, al.Date.AddDays(1).AddTicks(-1))
                .Where(x => stati == null || stati.Contains((int)(x.Esito?.TipoMessaggio ?? x.FatturaAttiva.Stato)))
                .Where(x => string.IsNullOrWhiteSpace(descrizione) || (x.FatturaAttiva.Cliente ?? string.Empty).IndexOf(descrizione.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }

        /// <summary>
        /// The intermediary's PDF of a sent invoice.
        /// </summary>
        public FilesResult GetFatturaAttivaPDF(int idCanale, TipoFile tipo, long idSdi)
        {
            if (idSdi == -1) return new FilesResult { ErrorMessage = "Fattura non trasmessa allo SDI (solo XML): nessun PDF dell'intermediario." };
            var nomeFile = DB.GetFattureAttive(idCanale).FirstOrDefault(x => x.FatturaAttiva.IdSDI == idSdi)?.FatturaAttiva.NomeFile;
            return Pdf(idCanale, tipo, false, idSdi, nomeFile);
        }

        /// <summary>
        /// The intermediary's PDF of a received invoice (the intermediary finds it by IdSdi alone).
        /// </summary>
        public FilesResult GetFatturaPassivaPDF(int idCanale, TipoFile tipo, long idSdi, string codiceUfficio)
        {
            var nomeFile = DB.GetFatturePassive(idCanale).FirstOrDefault(x => x.IdSdi == idSdi)?.NomeFile;
            return Pdf(idCanale, tipo, true, idSdi, nomeFile);
        }

        /// <summary>
        /// The day the last invoice saved was received at the SDI (a month ago when none is saved): where to look from.
        /// </summary>
        public DateTime GetLastImportazioneFatturePassive(int idCanale)
        {
            var salvate = DB.GetFatturePassive(idCanale);
            return salvate.Count == 0 ? DateTime.Today.AddMonths(-1) : salvate.Max(x => x.DataSDI).Date;
        }

        /// <summary>
        /// The invoices received at the intermediary from dal to al and not saved yet.
        /// </summary>
        public List<FatturaPassivaHeader> GetFatturePassiveHeaders(int idCanale, DateTime dal, DateTime al)
        {
            var salvate = new HashSet<long>(DB.GetFatturePassive(idCanale).Select(x => x.IdSdi));
            return ConIntermediario(idCanale, i => i.GetFatturePassive(dal, al)).Where(x => !salvate.Contains(x.IdSdi)).ToList();
        }

        /// <summary>
        /// Downloads the invoice, writes it as received into the gestionale's received folder and stores it with its
        /// XML (taken out of the .p7m when signed) and header fields.
        /// </summary>
        public void SalvaFatturaPassiva(int idCanale, FatturaPassivaHeader header)
        {
            var file = ConIntermediario(idCanale, i => i.ScaricaFatturaPassiva(header.IdSdi));
            var firmata = file.NomeFile.EndsWith(".p7m", StringComparison.OrdinalIgnoreCase);
            var xml = firmata ? FatturaPassivaResult.EstraiXml(file.Content) : file.Content;
            var trasmissione = XDocument.Load(new MemoryStream(xml)).Descendants().First(x => x.Name.LocalName == "DatiTrasmissione");
            GetGestionale(idCanale).ScriviFatturaRicevuta(file.NomeFile, file.Content);
            DB.InsertFatturaPassiva(new FatturaPassivaEntity
            {
                IdCanale = idCanale,
                IdSdi = header.IdSdi,
                CodiceUfficio = trasmissione.T("CodiceDestinatario"),
                Mittente = header.Mittente,
                NumeroFattura = header.Numero,
                DataFattura = header.Data,
                Totale = header.Totale,
                DataSDI = header.DataRicezione,
                FormatoTrasmissione = (FormatoTrasmissione)Enum.Parse(typeof(FormatoTrasmissione), trasmissione.T("FormatoTrasmissione")),
                NomeFile = firmata ? Path.GetFileNameWithoutExtension(file.NomeFile) : file.NomeFile,
                FileXML = xml,
                NomeFileP7M = firmata ? file.NomeFile : null,
                FileP7M = firmata ? file.Content : null,
                DataImportazione = DateTime.Now
            });
        }

        /// <summary>
        /// The invoices saved whose date of the kind given falls from dal to al (days included).
        /// </summary>
        public List<FatturaPassivaEntity> GetFatturePassiveRicevuteHeaders(int idCanale, TipiDateFatturePassive tipoData, DateTime dal, DateTime al)
        {
            Func<FatturaPassivaEntity, DateTime> data = tipoData == TipiDateFatturePassive.DataFattura ? x => x.DataFattura
                : tipoData == TipiDateFatturePassive.DataImportazione ? (Func<FatturaPassivaEntity, DateTime>)(x => x.DataImportazione) : x => x.DataSDI;
            return DB.GetFatturePassive(idCanale).Where(x => data(x).Date >= dal.Date && data(x).Date <= al.Date).ToList();
        }

        /// <summary>
        /// Deletes the saved invoice (the window passes its grid's selection, null when none).
        /// </summary>
        public void CancellaFatturaPassiva(FatturaPassivaEntity fattura)
        {
            if (fattura != null) DB.DeleteFatturaPassiva(fattura.Id);
        }

        private void ApriConnessione(int idCanale, bool ricezione)
        {
            var intermediario = GetCanale(idCanale).Intermediario;
            if (intermediario == null) return;
            Intermediario connessione;
            lock (connessioni)
            {
                if (!connessioni.TryGetValue(idCanale, out connessione))
                    connessioni[idCanale] = connessione = Intermediario.Crea(intermediario, DB.GetSetting(DB.Settings.IdentificativoCliente, string.Empty));
            }
            try
            {
                connessione.Apri(ricezione);
            }
            catch (Exception)
            {
                ChiudeConnessioneIntermediario(idCanale);
                throw;
            }
        }

        /// <summary>
        /// Runs the call on the channel's open session, or on one opened and closed for it.
        /// </summary>
        private T ConIntermediario<T>(int idCanale, Func<Intermediario, T> chiamata)
        {
            Intermediario aperta;
            lock (connessioni) connessioni.TryGetValue(idCanale, out aperta);
            var intermediario = GetCanale(idCanale).Intermediario;
            if (aperta == null && intermediario == null) throw new InvalidOperationException("Nessun intermediario impostato per il canale.");
            var connessione = aperta ?? Intermediario.Crea(intermediario, DB.GetSetting(DB.Settings.IdentificativoCliente, string.Empty));
            try
            {
                return chiamata(connessione);
            }
            finally
            {
                if (aperta == null) connessione.Chiudi();
            }
        }

        private FilesResult Pdf(int idCanale, TipoFile tipo, bool ricevuta, long idSdi, string nomeFile)
        {
            try
            {
                var pdf = ConIntermediario(idCanale, i => i.GetPdf(ricevuta, idSdi));
                var nome = Path.GetFileNameWithoutExtension(nomeFile ?? idSdi.ToString()) + ".pdf";
                return new FilesResult { Success = true, Files = { new FileFE { Tipo = tipo, NomeFile = nome, Description = tipo.Description(), Content = pdf } } };
            }
            catch (Exception ex)
            {
                return new FilesResult { ErrorMessage = ex.Message };
            }
        }
    }
}
