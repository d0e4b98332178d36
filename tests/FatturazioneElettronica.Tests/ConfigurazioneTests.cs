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
using PrileLix.FatturazioneElettronica.Common.Enums;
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
        private readonly string cartella = Path.Combine(Path.GetTempPath(), "ConfigurazioneTests_" + Guid.NewGuid().ToString("N"));

        private string Percorso => Path.Combine(cartella, "FatturaElettronicaSettings.db");

        /// <summary>A key of each panel's settings, as the panels write it.</summary>
        private static readonly Dictionary<ManagementTypeEnum, string> chiavi = new Dictionary<ManagementTypeEnum, string>
        {
            { ManagementTypeEnum.ContoTouch, ContoTouchSettingsEnum.Configurazione.ToString() },
            { ManagementTypeEnum.Gecko, GeckoSettingsEnum.Gecko_ConnectionString.ToString() },
            { ManagementTypeEnum.Octopus, OctopusSettingsEnum.ConnectionString.ToString() },
            { ManagementTypeEnum.OctopusNet, OctopusDotNetSettingsEnum.OctopusDotNet_ExportFattureEmesse.ToString() },
            { ManagementTypeEnum.RandomCrm, RandomCRMSettingsEnum.RandomCRM_TipiMovimentoFattura.ToString() },
            { ManagementTypeEnum.RistoTouch, RistoTouchSettingsEnum.Esiti.ToString() },
            { ManagementTypeEnum.Simply, SimplySettingsEnum.Simply_ImportEsiti.ToString() },
            { ManagementTypeEnum.Smart, SmartSettingsEnum.DataInizioInvioFatture.ToString() },
            { ManagementTypeEnum.XML, XMLFileSettingsEnum.CartellaInvio.ToString() },
            { ManagementTypeEnum.TordeNex, TordeNexSettingsEnum.UrlWebService.ToString() },
            { ManagementTypeEnum.SfcTicket, SfctTicketSettingsEnum.DataInizioInvio.ToString() }
        };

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
            var db = new Manage(Percorso).DB;
            var mittente = new MittenteEntity { RagioneSociale = "Rossi Srl", PartitaIVA = "01234567897", NextProgressivoInvio = 42, SocioUnico = true };
            db.InsertUpdateMittente(mittente);
            var intermediario = new IntermediarioEntity { Tipo = (int)IntermediariEnum.DueCSolution, DescIntermediario = "2C" };
            intermediario.SetSetting(DylogSettings.Username.ToString(), "utente");
            db.InsertUpdateIntermediario(intermediario);
            foreach (var chiave in chiavi)
            {
                var m = new ManagementEntity { Tipo = (int)chiave.Key, DescManagement = "Canale " + chiave.Key, Invio = true, FKeyMittente = mittente.Id };
                if (chiave.Key == ManagementTypeEnum.XML)
                {
                    m.Ricezione = m.RicezioneAutomatica = true;
                    m.FKeyIntermediario = intermediario.Id;
                }
                m.SetSetting(chiave.Value, "valore " + chiave.Key);
                m.SetSetting(RandomCRMSettingsEnum.RandomCRM_IdAzienda.ToString(), 3);
                db.InsertUpdateManagement(m);
                m.DescManagement = chiave.Key.ToString();
                db.InsertUpdateManagement(m);
            }

            var manage = new Manage(Percorso);
            manage.Inizialize();
            var configurazioni = manage.GetConfigurazioni().ToList();
            Assert.Equal(chiavi.Keys.Select(x => x.ToString()).OrderBy(x => x), configurazioni.Select(x => x.ToString()));
            var xml = configurazioni.Single(x => x.Ricezione);
            Assert.Equal("XML", xml.Descrizione);
            Assert.Same(xml, manage.GetConfigurazioneItem(xml.Id));
            Assert.True(manage.HasInvioConfigurato && manage.HasRicevimentoConfigurato && manage.HasAutomatismi);
            Assert.Equal(configurazioni.Select(x => x.Id == xml.Id), configurazioni.Select(x => manage.HasIntermediarioConfigurato(x.Id)));

            foreach (var data in manage.DB.GetManagementsData())
            {
                var tipo = (ManagementTypeEnum)data.Management.Tipo;
                Assert.Equal("valore " + tipo, data.Management.GetSetting(chiavi[tipo]));
                Assert.Equal(3, data.Management.GetSetting(RandomCRMSettingsEnum.RandomCRM_IdAzienda.ToString(), 1));
                Assert.Equal("", data.Management.GetSetting(XMLFileSettingsEnum.CartellaInviati.ToString()));
                Assert.Equal(("Rossi Srl", 42L, true, (int?)null), (data.Mittente.RagioneSociale, data.Mittente.NextProgressivoInvio, data.Mittente.SocioUnico, data.Mittente.StatoLiquidazione));
                Assert.Equal(tipo == ManagementTypeEnum.XML ? "utente" : null, data.Intermediario?.GetSetting(DylogSettings.Username.ToString(), ""));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ImpostazioniNelTipoDelDefault(bool salvate)
        {
            var db = new Manage(Percorso).DB;
            if (salvate)
            {
                db.SetSetting(DB.Settings.EMAIL_SMTP, "smtp.example.it");
                db.SetSetting(DB.Settings.EMAIL_PORT, 587);
                db.SetSetting(DB.Settings.EMAIL_SSL, true);
            }
            Assert.Equal(salvate ? "smtp.example.it" : "", db.GetSetting(DB.Settings.EMAIL_SMTP, ""));
            Assert.Equal(salvate ? 587 : 25, db.GetSetting(DB.Settings.EMAIL_PORT, 25));
            Assert.Equal(salvate, db.GetSetting(DB.Settings.EMAIL_SSL, false));
        }

        [Fact]
        public void CancellazioniTolgonoLeRigheEILegami()
        {
            var db = new Manage(Percorso).DB;
            var mittente = new MittenteEntity { RagioneSociale = "Bianchi" };
            var intermediario = new IntermediarioEntity { DescIntermediario = "Buffetti" };
            db.InsertUpdateMittente(mittente);
            db.InsertUpdateIntermediario(intermediario);
            var tenuto = new ManagementEntity { DescManagement = "Tenuto", FKeyMittente = mittente.Id, FKeyIntermediario = intermediario.Id };
            var tolto = new ManagementEntity { DescManagement = "Tolto" };
            db.InsertUpdateManagement(tenuto);
            db.InsertUpdateManagement(tolto);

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
            manage.TestModeChanged += avvisi.Add;
            Assert.True(manage.TestMode);

            manage.TestMode = false;
            manage.TestMode = false;

            Assert.Equal(new[] { false }, avvisi);
            var riaperto = new Manage(Percorso);
            Assert.False(riaperto.TestMode);
            Assert.Equal(0, riaperto.DB.GetSetting(DB.Settings.TestMode, 1));
        }

        [Fact]
        public void FattureInviateSaltateERicevuteNelleLoroTabelle()
        {
            var db = new Manage(Percorso).DB;
            var inviata = new FatturaAttivaEntity { IdCanale = 1, Identificativo = "A", NomeFile = "IT01234567897_00001.xml", FileXML = new byte[] { 60 }, DataInvio = new DateTime(2024, 3, 1, 10, 0, 0), IdSDI = 77 };
            var rimandata = new FatturaAttivaEntity { IdCanale = 1, Identificativo = "B", DataInvio = new DateTime(2024, 3, 2), Resended = true };
            db.InsertFatturaAttiva(inviata);
            db.InsertFatturaAttiva(rimandata);
            db.InsertFatturaAttiva(new FatturaAttivaEntity { IdCanale = 2, Identificativo = "D", DataInvio = new DateTime(2024, 3, 1) });
            db.InsertFatturaSaltata(1, "C");
            db.InsertEsito(new EsitoEntity { FKeyFatturaAttiva = inviata.Id, TipoMessaggio = SdiTipoNotificaAREnum.RC, DataRicezione = new DateTime(2024, 3, 2) });
            db.InsertEsito(new EsitoEntity { FKeyFatturaAttiva = inviata.Id, TipoMessaggio = SdiTipoNotificaAREnum.DT, DataRicezione = new DateTime(2024, 3, 20), FileXML = System.Text.Encoding.UTF8.GetBytes("<DT/>") });

            Assert.Equal(new[] { "A", "C" }, db.GetIdentificativiInviatiOSaltati(1).OrderBy(x => x));
            var lista = db.GetFattureAttive(1, new DateTime(2024, 3, 1), new DateTime(2024, 3, 1, 23, 59, 59));
            var riga = Assert.Single(lista);
            Assert.Equal((77L, SdiTipoNotificaAREnum.DT, "DT"), (riga.FatturaAttiva.IdSDI, riga.Esito.TipoMessaggio, riga.Esito.Document().Root.Name.LocalName));
            Assert.Equal(-1, db.GetFattureAttive(1).Single(x => x.FatturaAttiva.Identificativo == "B").FatturaAttiva.IdSDI);
            Assert.Equal(2, db.GetEsiti(inviata.Id).Count);
            Assert.True(File.Exists(riga.FatturaAttiva.SalvaXML(cartella, false)));

            var ricevuta = new FatturaPassivaEntity { IdCanale = 1, IdSdi = 5, Totale = 12.50m, NomeFile = "IT1_a.xml", FileXML = new byte[] { 1 }, StatoArchiviazione = StatoArchiviazioneEnum.DaArchiviare };
            db.InsertFatturaPassiva(ricevuta);
            ricevuta.Note = "pagata";
            ricevuta.StatoArchiviazione = StatoArchiviazioneEnum.Archiviata;
            db.UpdateFatturaPassiva(ricevuta);
            var letta = Assert.Single(db.GetFatturePassive(1));
            Assert.Equal(("pagata", StatoArchiviazioneEnum.Archiviata, 12.50m), (letta.Note, letta.StatoArchiviazione, letta.Totale));
            db.DeleteFatturaPassiva(letta.Id);
            Assert.Empty(db.GetFatturePassive(1));
        }

        [Fact]
        public void EmailDiProvaConLeImpostazioniSalvate()
        {
            var db = new Manage(Percorso).DB;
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

            var libera = new TcpListener(IPAddress.Loopback, 0);
            libera.Start();
            db.SetSetting(DB.Settings.EMAIL_PORT, ((IPEndPoint)libera.LocalEndpoint).Port);
            libera.Stop();
            Assert.Throws<SmtpException>(() => InviaComeIlPannello(db, "prova@example.it"));
        }

        /// <summary>The test button of EmailConfigUserControl.</summary>
        private static void InviaComeIlPannello(DB settings, string destinatario)
        {
            Tools.SendEmail(
                settings.GetSetting(DB.Settings.EMAIL_MITTENTE, ""),
                destinatario,
                "TEST INVIO MAIL FATTURAZIONE ELETTRONICA",
                "Success",
                settings.GetSetting(DB.Settings.EMAIL_SMTP, ""),
                settings.GetSetting(DB.Settings.EMAIL_PORT, 0),
                settings.GetSetting(DB.Settings.EMAIL_SSL, false),
                settings.GetSetting(DB.Settings.EMAIL_DOMANIO_MITTENTE, ""),
                settings.GetSetting(DB.Settings.EMAIL_USERNAME, ""),
                settings.GetSetting(DB.Settings.EMAIL_PASSWORD, ""));
        }
    }
}
