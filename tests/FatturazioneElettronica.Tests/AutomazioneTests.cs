/*
 * Drives one immediate pass of the automation timer from start to finish. The constructor builds a
 * gestionale SQLite database from its SQL script, starts StandInServer for the intermediary's web
 * service and a netDumbster SMTP server on loopback, and points a Manage settings database in a
 * private temp folder at both servers. Canale registers a channel that both sends and receives.
 * Esegui starts the timer and blocks until the busy flag drops back to false. The assertions then
 * read what the pass left in the database, in the collected alerts and in the received mail.
 * Channel locking is checked through ChannelsManagement, whose IsCanaleFree takes a free channel
 * for the calling thread until that thread calls DisposeAllMutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Data.Sqlite;
using netDumbster.smtp;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Intermediari.Enums;
using PrileLix.FatturazioneElettronica.LocalDatabase;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;
using StandIn;
using Xunit;

namespace FatturazioneElettronica.Tests
{
    /// <summary>
    /// The automation timer's immediate run over channels on the stand-in database gestionale (stubs/gestionale.sql,
    /// whose only invoice from 2024-04-01 is F4/2024), the intermediaries' stand-in and a fake SMTP server.
    /// </summary>
    public class AutomazioneTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder for both
        /// SQLite files, and Dispose deletes it.
        /// </summary>
        private readonly string cartella = Path.Combine(Path.GetTempPath(), "AutomazioneTests_" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer server;
        /// <summary>
        /// The SMTP server listens on loopback at a random port; the constructor copies that port
        /// into EMAIL_PORT so the summary mails from a pass arrive here.
        /// </summary>
        private readonly SimpleSmtpServer smtp = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();
        private readonly Manage manage;
        /// <summary>
        /// Filled by the OnMessageAlert handler. Dialogo is the alert's second argument, and the
        /// tests use it to tell errors and rejections (true) from progress and skip messages
        /// (false).
        /// </summary>
        private readonly List<(string Messaggio, bool Dialogo)> avvisi = new List<(string, bool)>();
        /// <summary>
        /// Every busy value the status event reports, in order; one pass shows up as exactly true
        /// followed by false.
        /// </summary>
        private readonly List<bool> stati = new List<bool>();
        /// <summary>
        /// Set when the status event reports not busy; Esegui waits on it.
        /// </summary>
        private readonly ManualResetEventSlim finito = new ManualResetEventSlim();

        private string Gestionale => Path.Combine(cartella, "gestionale.db");

        public AutomazioneTests()
        {
            // Radice.Percorso is the folder that holds both stubs and src; every sample file is
            // resolved from it.
            var radice = Radice.Percorso;
            Directory.CreateDirectory(cartella);
            // The whole gestionale.sql script runs in one ExecuteNonQuery, which in
            // Microsoft.Data.Sqlite executes each statement in turn; opening the connection
            // creates the file.
            using (var connection = new SqliteConnection("Data Source=" + Gestionale))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = File.ReadAllText(Path.Combine(radice, "stubs", "gestionale.sql"));
                command.ExecuteNonQuery();
            }
            // Canale builds the intermediary URL from server.BaseUrl, not from this port argument.
            server = new StandInServer(0, Path.Combine(radice, "stubs", "data"));
            server.Start();
            // TestMode defaults to true, as ConfigurazioneTests shows, so it is switched off here
            // for the run.
            manage = new Manage(Path.Combine(cartella, "FatturaElettronicaSettings.db")) { TestMode = false };
            manage.DB.SetSetting(DB.Settings.EMAIL_MITTENTE, "fatture@example.it");
            manage.DB.SetSetting(DB.Settings.EMAIL_SMTP, "127.0.0.1");
            manage.DB.SetSetting(DB.Settings.EMAIL_PORT, smtp.Configuration.Port);
            manage.DB.SetSetting(DB.Settings.EMAIL_TIMEOUT, 5);
            manage.DB.SetSetting(DB.Settings.TimerAutomatismo, 600);
            // Alerts can come from the timer's thread rather than the test thread, so additions to
            // the shared list are locked.
            manage.OnMessageAlert += (messaggio, dialogo) => { lock (avvisi) avvisi.Add((messaggio, dialogo)); };
            // Records each change of the busy flag and releases Esegui once the pass reports that
            // it is no longer busy; stati is read only after that signal.
            manage.OnBackgroundTaskTimerStatusChanged += occupato =>
            {
                stati.Add(occupato);
                if (!occupato) finito.Set();
            };
        }

        public void Dispose()
        {
            // The timer is stopped before the servers are disposed, so no pass is still using
            // them. ClearAllPools then closes pooled SQLite connections that would otherwise keep
            // the files open and make the recursive delete fail.
            manage.DisattivaTimerAutomatismi();
            smtp.Dispose();
            server.Dispose();
            SqliteConnection.ClearAllPools();
            Directory.Delete(cartella, true);
        }

        /// <summary>
        /// A channel sending and receiving on its own through the Buffetti account (the password given), its company's
        /// partita IVA given; one received invoice, of 2025-02-01, is already saved, so the stand-in's 101 is older.
        /// </summary>
        private int Canale(string nome, string password = "buffetti-pw", string partitaIva = "02345678904")
        {
            // The sender and the intermediary are saved first, so that their Ids are set when they
            // are copied into FKeyMittente and FKeyIntermediario.
            var azienda = new MittenteEntity { RagioneSociale = "Bar Centrale S.n.c.", PartitaIVA = partitaIva, Indirizzo = "Via Po 1", Cap = "10100", Comune = "Torino", Provincia = "TO" };
            manage.DB.InsertUpdateMittente(azienda);
            var i = new IntermediarioEntity { Tipo = (int)IntermediariEnum.Buffetti, DescIntermediario = nome };
            i.SetSetting(DylogSettings.Username.ToString(), "buffetti");
            i.SetSetting(DylogSettings.Password.ToString(), password);
            i.SetSetting(DylogSettings.License.ToString(), "LIC-0001");
            // The web-service URL points at the server's /intermediario/ prefix, so this channel's
            // send and receive calls go to the local server.
            i.SetSetting(DylogSettings.UrlWebService.ToString(), server.BaseUrl + "/intermediario/");
            manage.DB.InsertUpdateIntermediario(i);
            // Both the Invio/Ricezione flags and their automatic counterparts are set, so a timer
            // pass both sends and receives for this channel.
            var m = new ManagementEntity
            {
                Tipo = (int)ManagementTypeEnum.Gecko, DescManagement = nome, NotifyEmail = nome + "@example.it", Invio = true, Ricezione = true,
                InvioAutomatico = true, RicezioneAutomatica = true, FKeyMittente = azienda.Id, FKeyIntermediario = i.Id
            };
            // The gestionale source is the SQLite file built in the constructor. The start date
            // limits which of its invoices are candidates for sending.
            m.SetSetting(GeckoSettingsEnum.Gecko_ConnectionString.ToString(), Gestionale);
            m.SetSetting(GeckoSettingsEnum.Gecko_DataInizioInvioFatture.ToString(), "2024-04-01 00:00:00.00");
            manage.DB.InsertUpdateManagement(m);
            // Seeds one received invoice with IdSdi 1; the first test expects it to remain next to
            // the newly imported ones.
            manage.DB.InsertFatturaPassiva(new FatturaPassivaEntity { IdCanale = m.Id, IdSdi = 1, DataSDI = new DateTime(2025, 2, 1) });
            return m.Id;
        }

        /// <summary>As the main window starts the automation; returns once the immediate run has ended.</summary>
        private void Esegui()
        {
            // The same three calls in the same order: load the configurations, prepare the timer,
            // then activate it, which starts a pass at once.
            manage.Inizialize();
            manage.InizializeTimerAutomatismi();
            manage.AttivaTimerAutomatismi();
            // The test fails instead of hanging if the pass has not ended within 60 seconds.
            Assert.True(finito.Wait(TimeSpan.FromSeconds(60)));
            // Stopping the timer here means no later tick changes the state while the assertions
            // run.
            manage.DisattivaTimerAutomatismi();
        }

        private string Riepilogo(string nome)
        {
            // Single fails if the channel received no mail or more than one; the summary text is
            // the body of the first message part.
            var mail = smtp.ReceivedEmail.Single(x => x.ToAddresses.Single().Address == nome + "@example.it");
            return mail.MessageParts[0].BodyData;
        }

        [Fact]
        public void UnaAttivazioneInviaRiceveVerificaGliEsitiEMandaIlRiepilogo()
        {
            var canale = Canale("bar");
            Esegui();

            Assert.Equal(new[] { true, false }, stati);
            Assert.False(manage.BackgroundTaskTimerIsBusy);
            Assert.True(manage.HasAutomatismi);
            // Nothing is left to send as of now, so F4/2024 was sent and recorded, and the next
            // assertion finds it in state RC.
            Assert.Empty(manage.GetTestateFattureDaInviare(canale, DateTime.Now));
            var inviata = Assert.Single(manage.DB.GetFattureAttive(canale)).FatturaAttiva;
            Assert.Equal(("F4/2024", SdiTipoNotificaAREnum.RC), (inviata.Numero, inviata.Stato));
            // The seeded IdSdi 1 plus three imported invoices, sorted.
            Assert.Equal(new long[] { 1, 800000102, 800000103, 800000104 }, manage.DB.GetFatturePassive(canale).Select(x => x.IdSdi).OrderBy(x => x));
            Assert.DoesNotContain(avvisi, x => x.Dialogo);
            Assert.Contains(avvisi, x => x.Messaggio.StartsWith("bar: invio"));
            // Each summary line starts with a word for its event. Splitting on the first space
            // gives one sent, three received and one outcome, in that order.
            var riepilogo = Riepilogo("bar").Split(Environment.NewLine);
            Assert.Equal(new[] { "Inviata", "Ricevuta", "Ricevuta", "Ricevuta", "Esito" }, riepilogo.Select(x => x.Split(' ')[0]));
            Assert.StartsWith("Inviata Fattura n. F4/2024 del 10/04/2024", riepilogo[0]);
            Assert.EndsWith(": Ricevuta di consegna", riepilogo[4]);
            Assert.Single(smtp.ReceivedEmail);
            // The timer's thread released the channel.
            Assert.True(manage.ChannelsManagement.IsCanaleFree(canale).IsFree);
            manage.ChannelsManagement.DisposeAllMutex();
        }

        [Fact]
        public void ErroriEScartiSiAvvisanoConDialogoEGliAltriCanaliProcedono()
        {
            // Three channels share one pass: one with a wrong password, one whose partita IVA
            // differs from the good one only in its last digit, and a correct one. The test checks
            // that trouble on the first two does not stop the third.
            var guasto = Canale("guasto", password: "sbagliata");
            var scartato = Canale("scartato", partitaIva: "02345678900");
            var buono = Canale("buono");
            Esegui();

            // The credential failure reaches a dialog, and nothing is recorded as sent for that
            // channel.
            Assert.Contains(avvisi, x => x.Dialogo && x.Messaggio.StartsWith("guasto:"));
            Assert.Empty(manage.DB.GetFattureAttive(guasto));
            // The rejected channel still records its invoice, in state NS. It reports the
            // rejection both in a dialog and in its summary mail.
            Assert.Contains(avvisi, x => x.Dialogo && x.Messaggio.StartsWith("scartato: Rifiutata Fattura n. F4/2024"));
            Assert.Equal(SdiTipoNotificaAREnum.NS, Assert.Single(manage.DB.GetFattureAttive(scartato)).FatturaAttiva.Stato);
            Assert.DoesNotContain(avvisi, x => x.Dialogo && x.Messaggio.StartsWith("buono"));
            Assert.Equal(SdiTipoNotificaAREnum.RC, Assert.Single(manage.DB.GetFattureAttive(buono)).FatturaAttiva.Stato);
            // Three mails in all for the three channels.
            Assert.Equal(3, smtp.ReceivedEmail.Length);
            Assert.Contains("Rifiutata Fattura n. F4/2024", Riepilogo("scartato"));
        }

        [Fact]
        public void UnCanaleBloccatoDaUnAltroThreadSiSaltaFinoAlRilascio()
        {
            var canale = Canale("bar");
            bool presoDallaFinestra = false;
            var preso = new ManualResetEventSlim();
            var rilascia = new ManualResetEventSlim();
            // A second thread takes the channel and signals preso. It then holds the channel until
            // rilascia is set, and releases it through DisposeAllMutex on its own thread, since
            // the hold belongs to the thread that took it.
            var finestra = new Thread(() =>
            {
                presoDallaFinestra = manage.ChannelsManagement.IsCanaleFree(canale).IsFree;
                // presoDallaFinestra is written before preso.Set and read after preso.Wait, so the
                // event orders the write before the read.
                preso.Set();
                rilascia.Wait();
                manage.ChannelsManagement.DisposeAllMutex();
            });
            finestra.Start();
            preso.Wait();

            Assert.True(presoDallaFinestra);
            // Seen from this thread the channel is busy. ErrorMessage is the exact text the pass
            // is expected to report when it skips the channel.
            var stato = manage.ChannelsManagement.IsCanaleFree(canale);
            Assert.False(stato.IsFree);
            Esegui();
            Assert.Empty(manage.DB.GetFattureAttive(canale));
            // The skipped channel gets no invoices and no mail, only a non-dialog alert equal to
            // ErrorMessage.
            Assert.Contains(avvisi, x => !x.Dialogo && x.Messaggio == stato.ErrorMessage);
            Assert.Empty(smtp.ReceivedEmail);

            // Once the other thread releases the channel it is free again. The check takes it for
            // this thread, and the next line releases that hold.
            rilascia.Set();
            finestra.Join();
            Assert.True(manage.ChannelsManagement.IsCanaleFree(canale).IsFree);
            manage.ChannelsManagement.DisposeAllMutex();
        }
    }
}
