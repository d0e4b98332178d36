/*
 * Exercises the settings database behind Manage, each test on a fresh file in its own temp folder.
 * The tests cover channels, senders and intermediaries saved and then read back by a second
 * Manage; deletions and the links they clear; the stored TestMode flag; and the test email sent
 * with the stored SMTP settings. Dispose clears the SQLite connection pools before deleting the
 * folder, so no pooled connection keeps the file open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using netDumbster.smtp;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Intermediari.Enums;
using PrileLix.FatturazioneElettronica.LocalDatabase;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;
using Xunit;

namespace FatturazioneElettronica.Tests
{
    public class ConfigurazioneTests : IDisposable
    {
        /// <summary>
        /// Unique for each instance; Percorso is the settings file inside it, which the first
        /// Manage creates.
        /// </summary>
        private readonly string cartella = Path.Combine(Path.GetTempPath(), "ConfigurazioneTests_" + Guid.NewGuid().ToString("N"));

        private string Percorso => Path.Combine(cartella, "FatturaElettronicaSettings.db");

        public ConfigurazioneTests()
        {
            Directory.CreateDirectory(cartella);
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(cartella, true);
        }

        [Fact]
        public void CanaleConfiguratoDaZeroSiRilegge()
        {
            // Only the DB object is used while building. The channel is read later through a
            // separate Manage opened on the same file.
            var db = new Manage(Percorso).DB;
            var mittente = new MittenteEntity { RagioneSociale = "Rossi Srl", PartitaIVA = "01234567897", NextProgressivoInvio = 42, SocioUnico = true };
            db.InsertUpdateMittente(mittente);
            var intermediario = new IntermediarioEntity { Tipo = (int)IntermediariEnum.DueCSolution, DescIntermediario = "2C" };
            intermediario.SetSetting(DylogSettings.Username.ToString(), "utente");
            db.InsertUpdateIntermediario(intermediario);
            // A sample XML is copied into the channel's send folder, and the test expects it as
            // the only header to send, identified by its file name.
            var invio = Directory.CreateDirectory(Path.Combine(cartella, "invio")).FullName;
            File.Copy(Path.Combine(Radice.Percorso, "stubs", "data", "passive", "IT03111222331_00A01.xml"), Path.Combine(invio, "IT03111222331_00A01.xml"));
            var m = new ManagementEntity { Tipo = (int)ManagementTypeEnum.XML, DescManagement = "Canale", Invio = true, Ricezione = true, RicezioneAutomatica = true,
                FKeyMittente = mittente.Id, FKeyIntermediario = intermediario.Id };
            m.SetSetting(XMLFileSettingsEnum.CartellaInvio.ToString(), invio);
            db.InsertUpdateManagement(m);
            // Saving the same entity again, now that it has an Id, updates it rather than
            // inserting a copy: there is one configuration, named XML.
            m.DescManagement = "XML";
            db.InsertUpdateManagement(m);

            // A fresh Manage reads everything back from the file rather than from the objects
            // above.
            var manage = new Manage(Percorso);
            manage.Inizialize();
            var canale = Assert.Single(manage.GetConfigurazioni());
            Assert.Equal("XML", canale.Descrizione);
            // Assert.Same: GetConfigurazioneItem returns the very object that GetConfigurazioni
            // listed.
            Assert.Same(canale, manage.GetConfigurazioneItem(canale.Id));
            Assert.True(manage.HasInvioConfigurato && manage.HasRicevimentoConfigurato && manage.HasAutomatismi && manage.HasIntermediarioConfigurato(canale.Id));
            Assert.Equal("IT03111222331_00A01.xml", Assert.Single(manage.GetTestateFattureDaInviare(canale.Id, DateTime.Today)).identificativo);
            var data = Assert.Single(manage.DB.GetManagementsData());
            // Sender fields survive the round trip, and a StatoLiquidazione that was never set
            // stays null.
            Assert.Equal(("Rossi Srl", 42L, true, (int?)null), (data.Mittente.RagioneSociale, data.Mittente.NextProgressivoInvio, data.Mittente.SocioUnico, data.Mittente.StatoLiquidazione));
            Assert.Equal("utente", data.Intermediario.GetSetting(DylogSettings.Username.ToString(), ""));
        }

        [Fact]
        public void CancellazioniTolgonoLeRigheEILegami()
        {
            var db = new Manage(Percorso).DB;
            var mittente = new MittenteEntity { RagioneSociale = "Bianchi" };
            var intermediario = new IntermediarioEntity { DescIntermediario = "Buffetti" };
            db.InsertUpdateMittente(mittente);
            db.InsertUpdateIntermediario(intermediario);
            // Only the kept channel refers to the sender and the intermediary.
            var tenuto = new ManagementEntity { DescManagement = "Tenuto", FKeyMittente = mittente.Id, FKeyIntermediario = intermediario.Id };
            var tolto = new ManagementEntity { DescManagement = "Tolto" };
            db.InsertUpdateManagement(tenuto);
            db.InsertUpdateManagement(tolto);

            // Deleting the sender and intermediary that Tenuto still uses is allowed. The channel
            // row remains, and its data then shows null for both.
            db.DeleteManagement(tolto.Id);
            db.DeleteIntermediario(intermediario.Id);
            db.DeleteMittente(mittente.Id);

            var data = Assert.Single(db.GetManagementsData());
            Assert.Equal(("Tenuto", null, null), (data.Management.DescManagement, data.Mittente, data.Intermediario));
            Assert.Empty(db.GetIntermediari());
            Assert.Empty(db.GetMittenti());
        }

        [Fact]
        public void TestModeCambiaAvvisaEResta()
        {
            var manage = new Manage(Percorso);
            var avvisi = new List<bool>();
            // The list's Add method is the handler, so it records each new value that is reported.
            manage.TestModeChanged += avvisi.Add;
            Assert.True(manage.TestMode);

            // Two identical assignments raise the event only once. The value is stored as 0 in the
            // TestMode setting and read back by a new Manage.
            manage.TestMode = false;
            manage.TestMode = false;

            Assert.Equal(new[] { false }, avvisi);
            var riaperto = new Manage(Percorso);
            Assert.False(riaperto.TestMode);
            Assert.Equal(0, riaperto.DB.GetSetting(DB.Settings.TestMode, 1));
        }

        [Fact]
        public void EmailDiProvaConLeImpostazioniSalvate()
        {
            var db = new Manage(Percorso).DB;
            // The using block disposes this SMTP server before the second half, which needs a port
            // with nothing listening.
            using (var server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build())
            {
                db.SetSetting(DB.Settings.EMAIL_MITTENTE, "fatture@example.it");
                db.SetSetting(DB.Settings.EMAIL_SMTP, "127.0.0.1");
                db.SetSetting(DB.Settings.EMAIL_PORT, server.Configuration.Port);
                InviaComeIlPannello(db, "prova@example.it");

                var mail = Assert.Single(server.ReceivedEmail);
                Assert.Equal("fatture@example.it", mail.FromAddress.Address);
                Assert.Equal("prova@example.it", mail.ToAddresses.Single().Address);
                Assert.Equal("TEST INVIO MAIL FATTURAZIONE ELETTRONICA", mail.Headers["Subject"]);
            }

            // The port is taken by listening on port 0 and then stopping, so nothing answers there
            // and SendEmail is expected to throw SmtpException.
            var libera = new TcpListener(IPAddress.Loopback, 0);
            libera.Start();
            db.SetSetting(DB.Settings.EMAIL_PORT, ((IPEndPoint)libera.LocalEndpoint).Port);
            libera.Stop();
            Assert.Throws<SmtpException>(() => InviaComeIlPannello(db, "prova@example.it"));
        }

        /// <summary>The test button of EmailConfigUserControl.</summary>
        private static void InviaComeIlPannello(DB settings, string destinatario)
        {
            // When a setting is absent, the defaults are empty strings, port 25 and SSL off.
            Tools.SendEmail(
                settings.GetSetting(DB.Settings.EMAIL_MITTENTE, ""),
                destinatario,
                "TEST INVIO MAIL FATTURAZIONE ELETTRONICA",
                "Success",
                settings.GetSetting(DB.Settings.EMAIL_SMTP, ""),
                settings.GetSetting(DB.Settings.EMAIL_PORT, 25),
                settings.GetSetting(DB.Settings.EMAIL_SSL, false),
                settings.GetSetting(DB.Settings.EMAIL_DOMANIO_MITTENTE, ""),
                settings.GetSetting(DB.Settings.EMAIL_USERNAME, ""),
                settings.GetSetting(DB.Settings.EMAIL_PASSWORD, ""));
        }
    }
}
