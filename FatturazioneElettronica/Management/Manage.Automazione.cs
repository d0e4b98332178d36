/*
 * Runs the channels' automatic sending, receiving and outcome checks on a System.Threading.Timer.
 * InizializeTimerAutomatismi reads the period and takes a copy of the channel list,
 * AttivaTimerAutomatismi arms the timer, and each tick calls EseguiAutomatismi, which walks that
 * copy while a flag stops two runs from overlapping. A channel is worked only while its
 * ChannelsManagement mutex is held, and that mutex is taken and released on the timer thread. Each
 * step is wrapped so that a failure is logged, raised through OnMessageAlert and added to the
 * channel's summary, which is mailed when the channel has a NotifyEmail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.LocalDatabase;
using PrileLix.FatturazioneElettronica.LocalDatabase.Classes;

namespace PrileLix.FatturazioneElettronica.Management
{
    public partial class Manage
    {
        /// <summary>
        /// Created once and then only re-armed; its callback runs on a thread-pool thread.
        /// </summary>
        private Timer timerAutomatismi;
        /// <summary>
        /// Milliseconds between runs; Timeout.Infinite means the timer does not repeat after the
        /// first run.
        /// </summary>
        private int periodoAutomatismi = Timeout.Infinite;
        /// <summary>
        /// A copy of canali taken at initialization, so channels changed later are not seen until
        /// InizializeTimerAutomatismi runs again.
        /// </summary>
        private List<ManagementData> canaliAutomatismi = new List<ManagementData>();
        /// <summary>
        /// 1 while a run is under way and 0 otherwise; it is changed only through Interlocked and
        /// Volatile, so pool threads and BackgroundTaskTimerIsBusy see the same value.
        /// </summary>
        private int timerOccupato;

        /// <summary>
        /// Whether any channel sends or receives on its own.
        /// </summary>
        public bool HasAutomatismi => canali.Any(x => x.Management.InvioAutomatico || x.Management.RicezioneAutomatica);

        /// <summary>
        /// Whether a run of the automation is under way.
        /// </summary>
        public bool BackgroundTaskTimerIsBusy => Volatile.Read(ref timerOccupato) == 1;

        /// <summary>
        /// Reads the period (TimerAutomatismo minutes, default 30; 0 runs only at activation) and the channels read by
        /// Inizialize; the timer stays off until AttivaTimerAutomatismi.
        /// </summary>
        public void InizializeTimerAutomatismi()
        {
            var minuti = DB.GetSetting(DB.Settings.TimerAutomatismo, 30);
            // For example, 30 minutes gives 1,800,000 ms, while 0 or a negative value gives
            // Timeout.Infinite, so Change(0, Infinite) fires a single run.
            periodoAutomatismi = minuti > 0 ? minuti * 60000 : Timeout.Infinite;
            canaliAutomatismi = canali.ToList();
            // The timer is created disarmed; a later call only refreshes the period and the
            // channels, and the new period applies from the next AttivaTimerAutomatismi.
            if (timerAutomatismi == null) timerAutomatismi = new Timer(EseguiAutomatismi, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Runs the automation at once, then every period.
        /// </summary>
        public void AttivaTimerAutomatismi()
        {
            // A due time of 0 starts a run at once; before InizializeTimerAutomatismi the timer is
            // null and nothing happens.
            timerAutomatismi?.Change(0, periodoAutomatismi);
        }

        /// <summary>
        /// Stops the timer; a run under way finishes (see BackgroundTaskTimerIsBusy).
        /// </summary>
        public void DisattivaTimerAutomatismi()
        {
            timerAutomatismi?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// One run over every channel; a tick that comes while a run is under way is skipped.
        /// </summary>
        private void EseguiAutomatismi(object state)
        {
            // Atomically moves the flag from 0 to 1; if it was already 1, for example because a
            // run lasts longer than the period, this tick returns without raising any event.
            if (Interlocked.CompareExchange(ref timerOccupato, 1, 0) == 1) return;
            OnBackgroundTaskTimerStatusChanged?.Invoke(true);
            try
            {
                foreach (var canale in canaliAutomatismi) EseguiAutomatismiCanale(canale);
            }
            finally
            {
                // Cleared in finally, so that a throw inside the loop cannot leave every later
                // tick skipped.
                Volatile.Write(ref timerOccupato, 0);
                OnBackgroundTaskTimerStatusChanged?.Invoke(false);
            }
        }

        /// <summary>
        /// Sends, receives and checks the outcomes of one channel while holding its lock, then mails what it did.
        /// </summary>
        private void EseguiAutomatismiCanale(ManagementData canale)
        {
            var m = canale.Management;
            // Outcomes are checked for every sending channel with an intermediary, even when
            // neither automatic flag is set.
            var verificaEsiti = m.Invio && canale.Intermediario != null;
            if (!m.InvioAutomatico && !m.RicezioneAutomatica && !verificaEsiti) return;
            // The mutex belongs to this pool thread, so RilasciaCanale below must run on the same
            // thread; this holds because every step runs synchronously.
            var stato = ChannelsManagement.IsCanaleFree(m.Id);
            if (!stato.IsFree)
            {
                // A channel held by a window or another program is skipped for this run only, and
                // the message is shown without a dialog.
                Avviso(stato.ErrorMessage, false);
                return;
            }
            var riepilogo = new List<string>();
            try
            {
                // Each step has its own Passo, so a failed login for sending still lets receiving
                // and the outcome check run.
                if (m.InvioAutomatico) Passo(m.DescManagement, riepilogo, () => InvioAutomatico(m.Id, m.DescManagement, riepilogo));
                if (m.RicezioneAutomatica) Passo(m.DescManagement, riepilogo, () => RicezioneAutomatica(m.Id, m.DescManagement, riepilogo));
                if (verificaEsiti) Passo(m.DescManagement, riepilogo, () => VerificaEsitiAutomatica(m.Id, m.DescManagement, riepilogo));
            }
            finally
            {
                // Released before the mail is sent, so the channel is not held during the SMTP
                // call.
                ChannelsManagement.RilasciaCanale(m.Id);
            }
            // Passing a null summary means that a mail failure is logged and shown but is not
            // added to the list.
            if (riepilogo.Count > 0 && !string.IsNullOrWhiteSpace(m.NotifyEmail))
                Passo(m.DescManagement, null, () => InviaRiepilogo(m, riepilogo));
        }

        private void InvioAutomatico(int idCanale, string canale, List<string> riepilogo)
        {
            var fatture = GetTestateFattureDaInviare(idCanale, DateTime.Now);
            if (fatture.Count == 0) return;
            // One session serves all the invoices, so the intermediary calls made by InvioFattura
            // reuse it; a refused login throws out to Passo and nothing is sent.
            ApriConnessioneIntermediarioInvio(idCanale);
            try
            {
                foreach (var f in fatture)
                {
                    Avviso($"{canale}: invio {f}", false);
                    var risultato = InvioFattura(idCanale, f);
                    // A failed invoice is recorded and the loop goes on with the next one.
                    if (risultato.Success) riepilogo.Add("Inviata " + f);
                    else Errore(canale, riepilogo, $"Errore invio fattura {f}: {risultato.ErrorMessage}");
                }
            }
            finally
            {
                ChiudeConnessioneIntermediario(idCanale);
            }
        }

        private void RicezioneAutomatica(int idCanale, string canale, List<string> riepilogo)
        {
            Avviso($"{canale}: ricezione fatture passive", false);
            ApriConnessioneIntermediarioRicezione(idCanale);
            try
            {
                // The search starts from the day of the last saved invoice; those already saved
                // are filtered out by IdSdi, so reading that day again brings no duplicates.
                foreach (var f in GetFatturePassiveHeaders(idCanale, GetLastImportazioneFatturePassive(idCanale), DateTime.Now))
                {
                    Avviso($"{canale}: salva {f}", false);
                    try
                    {
                        SalvaFatturaPassiva(idCanale, f);
                        riepilogo.Add("Ricevuta " + f);
                    }
                    catch (Exception ex)
                    {
                        // Caught per invoice, so one file that fails to parse or save does not
                        // stop the others.
                        Errore(canale, riepilogo, $"Errore salvataggio fattura {f}: {ex.Message}");
                    }
                }
            }
            finally
            {
                ChiudeConnessioneIntermediario(idCanale);
            }
        }

        /// <summary>
        /// Asks the intermediary about every sent invoice still open; a refusal is reported as a dialog.
        /// </summary>
        private void VerificaEsitiAutomatica(int idCanale, string canale, List<string> riepilogo)
        {
            // Only transmitted invoices in a pending state that have not been sent again.
            var aperte = GetUnclosedStates(idCanale, true).Select(x => x.FatturaAttiva).Where(x => !x.Resended).ToList();
            if (aperte.Count == 0) return;
            Avviso($"{canale}: verifica esiti", false);
            ApriConnessioneIntermediarioInvio(idCanale);
            try
            {
                foreach (var f in aperte) VerificaStato(idCanale, f.Identificativo, f.IdSDI);
            }
            finally
            {
                ChiudeConnessioneIntermediario(idCanale);
            }
            // States are read again after VerificaStato has updated the database, while aperte
            // still holds the earlier ones, so only invoices whose state changed are reported.
            var stati = DB.GetFattureAttive(idCanale).ToDictionary(x => x.FatturaAttiva.Id, x => x.FatturaAttiva.Stato);
            foreach (var f in aperte.Where(x => stati[x.Id] != x.Stato))
            {
                var esito = $"Fattura n. {f.Numero} del {f.Data:dd/MM/yyyy} - {f.Cliente}: {stati[f.Id].Description()}";
                // Refusals go through Errore, so they are shown as a dialog as well as added to
                // the summary.
                if (TipiNotificaHelper.RefusedStates().Contains(stati[f.Id])) Errore(canale, riepilogo, "Rifiutata " + esito);
                else riepilogo.Add("Esito " + esito);
            }
        }

        private void InviaRiepilogo(LocalDatabase.Entities.ManagementEntity m, List<string> riepilogo)
        {
            // The sender and SMTP settings are global; the defaults are port 25, no SSL and a
            // timeout of 10.
            Tools.SendEmail(
                DB.GetSetting(DB.Settings.EMAIL_MITTENTE, ""),
                m.NotifyEmail,
                $"Fatturazione elettronica - {m.DescManagement}: riepilogo del {DateTime.Now:dd/MM/yyyy HH:mm}",
                string.Join(Environment.NewLine, riepilogo),
                DB.GetSetting(DB.Settings.EMAIL_SMTP, ""),
                DB.GetSetting(DB.Settings.EMAIL_PORT, 25),
                DB.GetSetting(DB.Settings.EMAIL_SSL, false),
                DB.GetSetting(DB.Settings.EMAIL_DOMANIO_MITTENTE, ""),
                DB.GetSetting(DB.Settings.EMAIL_USERNAME, ""),
                DB.GetSetting(DB.Settings.EMAIL_PASSWORD, ""),
                DB.GetSetting(DB.Settings.EMAIL_TIMEOUT, 10));
        }

        /// <summary>
        /// Runs one step of a channel; what it throws is reported and the run goes on.
        /// </summary>
        private void Passo(string canale, List<string> riepilogo, Action azione)
        {
            try
            {
                azione();
            }
            catch (Exception ex)
            {
                // Only the exception's message is kept in the log, the dialog and the summary.
                Errore(canale, riepilogo, ex.Message);
            }
        }

        private void Errore(string canale, List<string> riepilogo, string messaggio)
        {
            // riepilogo is null for the mail step.
            riepilogo?.Add(messaggio);
            LogMessage($"AUTOMATISMI CANALE {canale} - {messaggio}");
            Avviso($"{canale}: {messaggio}", true);
        }

        private void Avviso(string messaggio, bool showDialog)
        {
            // With no subscriber, the message is dropped.
            OnMessageAlert?.Invoke(messaggio, showDialog);
        }
    }
}
