/*
 * Tests sending, outcome checks and received invoices through Manage in the sequence the window
 * uses: open the intermediary connection, act, close. A StandInServer answers for the
 * intermediaries and the TordeNex web service, and a folder gestionale in a temporary directory
 * holds the invoices. Canale builds a channel with an optional intermediary; Fattura writes a
 * FatturaPA file into the send folder; InviaTutte and VerificaTutti wrap sending and state checks.
 * Invoices must be written before a send, and states are verified only after sending. Each test
 * instance gets its own server, folder and settings database, all released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Microsoft.Data.Sqlite;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Common.Results;
using PrileLix.FatturazioneElettronica.GeneratoreXML;
using PrileLix.FatturazioneElettronica.Intermediari.Enums;
using PrileLix.FatturazioneElettronica.Intermediari.Helpers.TwoCSolution;
using PrileLix.FatturazioneElettronica.LocalDatabase;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;
using StandIn;
using Xunit;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace FatturazioneElettronica.Tests
{
    /// <summary>
    /// Sending, outcomes and received invoices through Manage, as the window calls it, against the intermediaries'
    /// stand-in (the SDI behind it answers RC, or NS for a wrong recipient) over a folder gestionale.
    /// </summary>
    public class IntermediariTests : IDisposable
    {
        /// <summary>
        /// A per-instance folder keeps each test's files and databases separate.
        /// </summary>
        private readonly string cartella = Path.Combine(Path.GetTempPath(), "IntermediariTests_" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer server;
        private readonly Manage manage;
        private readonly MittenteEntity mittente = new MittenteEntity
        {
            RagioneSociale = "Bar Centrale S.n.c.", PartitaIVA = "02345678904", Indirizzo = "Via Po 1", Cap = "10100", Comune = "Torino", Provincia = "TO"
        };
        /// <summary>
        /// The same yyyy-MM-dd form the code uses to name its dated subfolders.
        /// </summary>
        private readonly string oggi = DateTime.Today.ToString("yyyy-MM-dd");

        public IntermediariTests()
        {
            server = new StandInServer(0, Path.Combine(Radice.Percorso, "stubs", "data"));
            server.Start();
            // Only the send folder is created here; inviati, esiti and ricevute appear only once
            // the code under test writes into them.
            Directory.CreateDirectory(Path.Combine(cartella, "invio"));
            // Test mode is off for every test except the one that turns it on before creating its
            // channel.
            manage = new Manage(Path.Combine(cartella, "FatturaElettronicaSettings.db")) { TestMode = false };
            manage.DB.InsertUpdateMittente(mittente);
        }

        public void Dispose()
        {
            server.Dispose();
            SqliteConnection.ClearAllPools();
            Directory.Delete(cartella, true);
        }

        /// <summary>
        /// A sending and receiving channel of the test company over the folders of the test: the XML gestionale
        /// (invio, inviati, esiti, ricevute) or TordeNex, through the intermediary given (none
        /// when null) with its stand-in account.
        /// </summary>
        private int Canale(IntermediariEnum? tipo, ManagementTypeEnum gestionale = ManagementTypeEnum.XML, string password = null, bool soloXml = false, string customFileName = null)
        {
            // Receiving is enabled only when an intermediary is given.
            var m = new ManagementEntity
            {
                Tipo = (int)gestionale, DescManagement = "Canale", Invio = true, Ricezione = tipo != null, GeneraSoloXML = soloXml,
                CustomFileName = customFileName, FKeyMittente = mittente.Id
            };
            // Maps an enum key to its name and a path in the test folder, e.g. (CartellaInvio,
            // "invio") stores key "CartellaInvio" with value <cartella>/invio.
            Action<Enum, string> imposta = (k, v) => m.SetSetting(k.ToString(), Path.Combine(cartella, v));
            if (gestionale == ManagementTypeEnum.TordeNex)
            {
                imposta(TordeNexSettingsEnum.FattureAttiveProntePerInvio, "invio");
                imposta(TordeNexSettingsEnum.Esiti, "esiti");
                imposta(TordeNexSettingsEnum.FatturePassiveRicevute, "ricevute");
                // The web service setting is a URL, not a folder, so it bypasses imposta.
                m.SetSetting(TordeNexSettingsEnum.UrlWebService.ToString(), server.BaseUrl + "/tordenex/");
            }
            else
            {
                imposta(XMLFileSettingsEnum.CartellaInvio, "invio");
                imposta(XMLFileSettingsEnum.CartellastatiFattura, "esiti");
                imposta(XMLFileSettingsEnum.CartellaDaRicevere, "ricevute");
                imposta(XMLFileSettingsEnum.CartellaInviati, "inviati");
            }
            if (tipo != null)
            {
                var i = new IntermediarioEntity { Tipo = (int)tipo, DescIntermediario = tipo.ToString() };
                var url = server.BaseUrl + "/intermediario/";
                // One kind uses the DylogSettings keys with a license; every other kind uses the
                // TwoCSolution keys, with the same URL for active and passive invoices.
                if (tipo == IntermediariEnum.Buffetti)
                {
                    i.SetSetting(DylogSettings.Username.ToString(), "buffetti");
                    // A null password gives the account's expected password; any other value is
                    // used as given, to trigger a credentials failure.
                    i.SetSetting(DylogSettings.Password.ToString(), password ?? "buffetti-pw");
                    i.SetSetting(DylogSettings.License.ToString(), "LIC-0001");
                    i.SetSetting(DylogSettings.UrlWebService.ToString(), url);
                }
                else
                {
                    i.SetSetting(TwoCSolutionSettings.Username.ToString(), "duecsolution");
                    i.SetSetting(TwoCSolutionSettings.Password.ToString(), password ?? "duec-pw");
                    i.SetSetting(TwoCSolutionSettings.UrlWebServiceFatturaAttiva.ToString(), url);
                    i.SetSetting(TwoCSolutionSettings.UrlWebServiceFatturaPassiva.ToString(), url);
                }
                // The intermediary is stored first so its Id exists for FKeyIntermediario.
                manage.DB.InsertUpdateIntermediario(i);
                m.FKeyIntermediario = i.Id;
            }
            manage.DB.InsertUpdateManagement(m);
            manage.Inizialize();
            return m.Id;
        }

        /// <summary>
        /// Writes an invoice of 122.00 to the customer (partita IVA given) into the folder to send; returns its identificativo.
        /// </summary>
        private string Fattura(string numero, string cliente, string partitaIva)
        {
            // The amounts agree: one row of 100 at 22% gives 22 of tax and a total of 122.
            var f = new Fattura
            {
                TipoDocumento = TipoDocumentoEnum.TD01_Fattura, Data = DateTime.Today, Numero = numero, TotaleDocumento = 122,
                Mittente = new MittenteFattura { RagioneSociale = mittente.RagioneSociale, PartitaIVA = mittente.PartitaIVA, Indirizzo = "Via Po 1", Cap = "10100", Comune = "Torino", Provincia = "TO" },
                Destinatario = new DestinatarioFattura { RagioneSociale = cliente, PartitaIVA = partitaIva, Indirizzo = "Via Roma 1", Cap = "56100", Comune = "Pisa", Provincia = "PI", CodiceDestinatarioSDI = "ABC1234" },
                ListaRighe = { new RigaFattura { Index = 1, Descrizione = "Caffè", Quantita = 1, PrezzoUnitario = 100, TotalePrezzo = 100, PrecentualeIVA = 22 } },
                ListaIva = { new IVA { IvaPercentuale = 22, Imponibile = 100, Imposta = 22, EsigibilitaIVA = EsigibilitaIVAEnum.I } }
            };
            // The generator returns the written path; the file name is the identificativo, e.g.
            // "3" becomes IT02345678904_00003.xml.
            return Path.GetFileName(Generatore.XMLv1_2(f, Path.Combine(cartella, "invio"), numero.PadLeft(5, '0')));
        }

        /// <summary>
        /// Sends every header dated up to today and asserts that each send succeeds, between
        /// opening and closing the connection.
        /// </summary>
        private void InviaTutte(int canale)
        {
            manage.ApriConnessioneIntermediarioInvio(canale);
            foreach (var h in manage.GetTestateFattureDaInviare(canale, DateTime.Today))
                Assert.True(manage.InvioFattura(canale, h).Success);
            manage.ChiudeConnessioneIntermediario(canale);
        }

        /// <summary>
        /// Checks the state of every invoice that Manage returns as still open (the true argument),
        /// passing its identificativo and IdSDI.
        /// </summary>
        private void VerificaTutti(int canale)
        {
            manage.ApriConnessioneIntermediarioInvio(canale);
            foreach (var s in manage.GetUnclosedStates(canale, true))
                manage.VerificaStato(canale, s.FatturaAttiva.Identificativo, s.FatturaAttiva.IdSDI);
            manage.ChiudeConnessioneIntermediario(canale);
        }

        /// <summary>
        /// A null state list stays null and means no state filter. Clients are sorted and joined
        /// with '|', so "" means no match.
        /// </summary>
        private string Clienti(int canale, DateTime dal, DateTime al, List<SdiTipoNotificaAREnum> stati, string descrizione)
        {
            return string.Join("|", manage.GetListaEsitiAll(canale, dal, al, stati?.Select(x => (int)x).ToList(), descrizione).Select(x => x.FatturaAttiva.Cliente).OrderBy(x => x));
        }

        [Fact]
        public void InviaVerificaRifiutataRimandaEArchivia()
        {
            var canale = Canale(IntermediariEnum.Buffetti);
            Fattura("1", "Alfa Srl", "01234567897");
            Fattura("2", "Beta Srl", "09876543217");
            // The SDI behind the StandInServer discards this invoice, so it becomes the rejected
            // case used throughout.
            var errata = Fattura("3", "Gamma Srl", "01234567890");

            InviaTutte(canale);
            // Three successful sends advance the next progressive from 1 to 4; the failed send in
            // another test leaves it at 1.
            Assert.Equal(4, manage.DB.GetMittenti().Single().NextProgressivoInvio);
            Assert.Empty(manage.GetTestateFattureDaInviare(canale, DateTime.Today));
            var inviate = manage.GetUnclosedStates(canale, true);
            // Sent files are renamed with the sender's partita IVA and a new progressive from
            // 00001 to 00003.
            Assert.Equal(new[] { "IT02345678904_00001.xml", "IT02345678904_00002.xml", "IT02345678904_00003.xml" }, inviate.Select(x => x.FatturaAttiva.NomeFile).OrderBy(x => x));
            Assert.All(inviate, x => Assert.True(server.Handler<IntermediarioHandler>().Inviati.ContainsKey(x.FatturaAttiva.IdSDI)));

            // Two passes of verification run before no open states are expected.
            VerificaTutti(canale);
            VerificaTutti(canale);
            Assert.Empty(manage.GetUnclosedStates(canale, true));
            var stati = manage.GetUnclosedStates(canale, false);
            Assert.Equal("Alfa Srl:RC Beta Srl:RC Gamma Srl:NS", string.Join(" ", stati.Select(x => x.FatturaAttiva.Cliente + ":" + x.Esito.TipoMessaggio).OrderBy(x => x)));
            // Each closed invoice has exactly one outcome, and each is also written as a file
            // under esiti for today.
            Assert.All(stati, x => Assert.Single(manage.DB.GetEsiti(x.FatturaAttiva.Id)));
            Assert.Equal(3, Directory.GetFiles(Path.Combine(cartella, "esiti", oggi)).Length);
            var scartata = stati.Single(x => x.FatturaAttiva.Identificativo == errata);
            // The rejection is stored as a NotificaScarto document.
            Assert.Equal("NotificaScarto", scartata.Esito.Document().Root.Name.LocalName);
            Assert.Contains("00305", scartata.Esito.Document().ToString());

            Assert.Equal("Gamma Srl", Clienti(canale, DateTime.Today, DateTime.Today, TipiNotificaHelper.RefusedStates(), null));
            // Resending the rejected invoice puts it back into the send list.
            manage.RimandaFattura(canale, scartata);
            Assert.Equal(new[] { errata }, manage.GetTestateFattureDaInviare(canale, DateTime.Today).Select(x => x.identificativo));
            // Archiving an outcome removes it from the open list.
            manage.ArchiviaEsitoInvioFattura(canale, stati.Single(x => x.FatturaAttiva.Cliente == "Alfa Srl"));
            Assert.Equal("Beta Srl|Gamma Srl", string.Join("|", manage.GetUnclosedStates(canale, false).Select(x => x.FatturaAttiva.Cliente).OrderBy(x => x)));

            // An empty description acts like no filter, and the archived states cover both
            // accepted invoices.
            Assert.Equal("Alfa Srl|Beta Srl", Clienti(canale, DateTime.Today, DateTime.Now, TipiNotificaHelper.ArchivedStates(), ""));
            Assert.Equal("Alfa Srl|Beta Srl|Gamma Srl", Clienti(canale, DateTime.Today, DateTime.Today, null, null));
            // No invoice is still pending after verification.
            Assert.Equal("", Clienti(canale, DateTime.Today, DateTime.Today, TipiNotificaHelper.PendingStates(), null));
            // The description filter ignores case: "BETA" finds the second customer.
            Assert.Equal("Beta Srl", Clienti(canale, DateTime.Today, DateTime.Today, null, "BETA"));
            // A window ending yesterday excludes today's sends.
            Assert.Equal("", Clienti(canale, DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1), null, null));

            // The PDF is fetched by IdSDI and named after the XML file with a .pdf extension.
            var pdf = manage.GetFatturaAttivaPDF(canale, TipoFile.PDF, scartata.FatturaAttiva.IdSDI);
            Assert.True(pdf.Success, pdf.ErrorMessage);
            Assert.Equal(("IT02345678904_00003.pdf", "%PDF"), (pdf.Files[0].NomeFile, Encoding.ASCII.GetString(pdf.Files[0].Content, 0, 4)));
            // SalvaXML writes exactly the stored FileXML bytes.
            var xml = scartata.FatturaAttiva.SalvaXML(Path.Combine(cartella, "esporta"), false);
            Assert.Equal(scartata.FatturaAttiva.FileXML, File.ReadAllBytes(xml));

            var corretta = manage.GetAnagrafica(canale, errata);
            corretta.PartitaIVA = "01234567889";
            // The corrected recipient is saved under the old partita IVA key, so the resend uses
            // the new one.
            manage.SalvaAnagrafica(canale, "01234567890", DestinatarioFattura.FromAnagrafica(corretta));
            InviaTutte(canale);
            VerificaTutti(canale);
            VerificaTutti(canale);
            // Two records now share this identificativo; the one not marked Resended is the new
            // send, accepted with RC.
            var rimandata = manage.GetUnclosedStates(canale, false).Single(x => x.FatturaAttiva.Identificativo == errata && !x.FatturaAttiva.Resended);
            Assert.Equal("RC", rimandata.Esito.TipoMessaggio.ToString());
        }

        [Fact]
        public void ModalitaTestVaAllaPecDiProvaETordeNexSaGliEsiti()
        {
            manage.TestMode = true;
            // CustomFileName replaces the IT-plus-partita-IVA prefix in file names.
            var canale = Canale(IntermediariEnum.DueCSolution, ManagementTypeEnum.TordeNex, customFileName: "BARCENTRALE");
            var identificativo = Fattura("7", "Alfa Srl", "01234567897");

            InviaTutte(canale);
            var inviata = Assert.Single(manage.GetUnclosedStates(canale, true)).FatturaAttiva;
            var file = server.Handler<IntermediarioHandler>().Inviati[inviata.IdSDI];
            Assert.Equal("BARCENTRALE_00001.xml", file.NomeFile);
            var testo = Encoding.UTF8.GetString(file.File);
            // In test mode the recipient becomes code 0000000 with the test PEC address, whatever
            // the invoice said.
            Assert.Contains("<CodiceDestinatario>0000000</CodiceDestinatario>", testo);
            Assert.Contains("<PECDestinatario>testfe@pec.example</PECDestinatario>", testo);
            // The original file is moved to invio/Inviate under today's date.
            Assert.True(File.Exists(Path.Combine(cartella, "invio", "Inviate", oggi, identificativo)));

            VerificaTutti(canale);
            var esito = Assert.Single(server.Handler<TordeNexHandler>().Esiti);
            // The outcome is forwarded to TordeNex, named after the sent file plus _RC_001.
            Assert.Equal((identificativo, inviata.IdSDI.ToString(), "RC", "BARCENTRALE_00001_RC_001.xml"), (esito.Identificativo, esito.IdSdi, esito.TipoMessaggio, esito.NomeFile));
            Assert.True(File.Exists(Path.Combine(cartella, "esiti", oggi, "BARCENTRALE_00001_RC_001.xml")));
            Assert.Contains("testfe@pec.example", manage.GetUnclosedStates(canale, false).Single().Esito.Document().ToString());
        }

        [Fact]
        public void GeneraSoloXMLSenzaIntermediario()
        {
            // Without an intermediary and with GeneraSoloXML, the send only records the invoice
            // and copies the file.
            var canale = Canale(null, soloXml: true);
            var identificativo = Fattura("1", "Alfa Srl", "01234567897");

            InviaTutte(canale);
            var inviata = Assert.Single(manage.GetUnclosedStates(canale, false)).FatturaAttiva;
            // An IdSDI of -1 marks an invoice never sent to the SDI; it has no open check and no
            // PDF.
            Assert.Equal(-1, inviata.IdSDI);
            Assert.Empty(manage.GetUnclosedStates(canale, true));
            Assert.Empty(server.Handler<IntermediarioHandler>().Inviati);
            Assert.Equal(inviata.FileXML, File.ReadAllBytes(Path.Combine(cartella, "inviati", oggi, "IT02345678904_00001.xml")));
            Assert.True(File.Exists(Path.Combine(cartella, "inviati", oggi, identificativo)));
            Assert.False(manage.GetFatturaAttivaPDF(canale, TipoFile.PDF, -1).Success);
        }

        [Theory]
        [InlineData("sbagliata", false, "Credenziali non valide")]
        [InlineData(null, true, "intermediario")]
        public void InvioNonRiuscitoDaUnResult(string password, bool senzaIntermediario, string messaggio)
        {
            var canale = Canale(senzaIntermediario ? (IntermediariEnum?)null : IntermediariEnum.Buffetti, password: password);
            Fattura("1", "Alfa Srl", "01234567897");

            // InvioFattura is called without opening a connection first; a wrong password or a
            // missing intermediary comes back as a failed result.
            var risultato = manage.InvioFattura(canale, manage.GetTestateFattureDaInviare(canale, DateTime.Today).Single());
            Assert.False(risultato.Success);
            Assert.Contains(messaggio, risultato.ErrorMessage);
            Assert.Empty(manage.GetUnclosedStates(canale, false));
            // Neither failure stores a state or uses up a progressive.
            Assert.Equal(1, manage.DB.GetMittenti().Single().NextProgressivoInvio);
            // Opening the connection with the wrong password raises HttpRequestException instead.
            if (password != null) Assert.Throws<HttpRequestException>(() => manage.ApriConnessioneIntermediarioInvio(canale));
        }

        [Fact]
        public void FatturePassiveElencaSalvaFiltraAnnotaECancella()
        {
            var canale = Canale(IntermediariEnum.Buffetti);
            manage.ApriConnessioneIntermediarioRicezione(canale);
            // Received invoices are listed by IdSdi for the year.
            var elenco = manage.GetFatturePassiveHeaders(canale, new DateTime(2025, 1, 1), new DateTime(2025, 12, 31));
            Assert.Equal(new[] { 800000101L, 800000102, 800000103, 800000104 }, elenco.Select(x => x.IdSdi));
            foreach (var h in elenco) manage.SalvaFatturaPassiva(canale, h);
            // Every saved invoice drops out of the intermediary's list.
            Assert.Empty(manage.GetFatturePassiveHeaders(canale, new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)));
            manage.ChiudeConnessioneIntermediario(canale);
            Assert.Equal(new DateTime(2025, 3, 5), manage.GetLastImportazioneFatturePassive(canale));

            // Lists invoice numbers, sorted, for one date kind and range, so each assertion shows
            // which dates that kind uses.
            string Numeri(TipiDateFatturePassive tipo, string dal, string al) =>
                string.Join(" ", manage.GetFatturePassiveRicevuteHeaders(canale, tipo, DateTime.Parse(dal), DateTime.Parse(al)).Select(x => x.NumeroFattura).OrderBy(x => x));
            Assert.Equal("2025/0107 E-2025-000331", Numeri(TipiDateFatturePassive.DataRicezioneSdi, "2025-02-01", "2025-02-28"));
            Assert.Equal("2025/0107 A/15", Numeri(TipiDateFatturePassive.DataFattura, "2025-01-01", "2025-01-31"));
            // Import date is today for all four saved invoices.
            Assert.Equal("12 2025/0107 A/15 E-2025-000331", Numeri(TipiDateFatturePassive.DataImportazione, oggi, oggi));

            var tutte = manage.GetFatturePassiveRicevuteHeaders(canale, TipiDateFatturePassive.DataRicezioneSdi, new DateTime(2025, 1, 1), new DateTime(2025, 12, 31));
            var firmata = tutte.Single(x => x.IdSdi == 800000102);
            Assert.Equal(("IT04555666777_00B07.xml", "Caffè Tostato S.p.A.", 151.16m, "STANDIN", FormatoTrasmissione.FPR12), (firmata.NomeFile, firmata.Mittente, firmata.Totale, firmata.CodiceUfficio, firmata.FormatoTrasmissione));
            Assert.Equal(firmata.FileP7M, File.ReadAllBytes(firmata.SalvaP7M(Path.Combine(cartella, "esporta"), true)));
            // A byte order mark is trimmed before checking the XML header.
            Assert.StartsWith("<?xml", Encoding.UTF8.GetString(File.ReadAllBytes(firmata.SalvaXML(Path.Combine(cartella, "esporta"), true))).TrimStart('\uFEFF'));
            Assert.True(File.Exists(Path.Combine(cartella, "ricevute", oggi, "IT04555666777_00B07.xml.p7m")));
            // This invoice has no P7M, so SalvaP7M returns null.
            Assert.Null(tutte.Single(x => x.IdSdi == 800000101).SalvaP7M(Path.Combine(cartella, "esporta"), true));

            var parcella = tutte.Single(x => x.IdSdi == 800000104);
            // Rebuilding the result parses the XML and exposes its attachments.
            var letta = new FatturaPassivaResult(parcella.FormatoTrasmissione, parcella.DataSDI, parcella.NomeFile, parcella.FileXML, parcella.NomeFileP7M, parcella.FileP7M, parcella.StatoEsiti);
            var allegato = Assert.Single(letta.Allegati);
            Assert.Equal("parcella.txt", allegato.NomeAttachment);
            Assert.StartsWith("Parcella", Encoding.UTF8.GetString(allegato.Attachment));
            var pdf = manage.GetFatturaPassivaPDF(canale, TipoFile.PDFFattura, parcella.IdSdi, parcella.CodiceUfficio);
            Assert.True(pdf.Success, pdf.ErrorMessage);
            Assert.Equal(("IT08135792466_00D02.pdf", "%PDF"), (pdf.Files[0].NomeFile, Encoding.ASCII.GetString(pdf.Files[0].Content, 0, 4)));

            parcella.Note = "Da pagare";
            parcella.StatoArchiviazione = StatoArchiviazioneEnum.Archiviata;
            manage.DB.UpdateFatturaPassiva(parcella);
            // The note and archive state persist and are read back by invoice date.
            var riletta = manage.GetFatturePassiveRicevuteHeaders(canale, TipiDateFatturePassive.DataFattura, new DateTime(2025, 3, 3), new DateTime(2025, 3, 3)).Single();
            Assert.Equal(("Da pagare", StatoArchiviazioneEnum.Archiviata), (riletta.Note, riletta.StatoArchiviazione));

            manage.CancellaFatturaPassiva(riletta);
            // A null argument is accepted without an exception.
            manage.CancellaFatturaPassiva(null);
            Assert.Equal(3, manage.GetFatturePassiveRicevuteHeaders(canale, TipiDateFatturePassive.DataImportazione, DateTime.Today, DateTime.Today).Count);
            // The deleted invoice no longer exists locally, so the intermediary lists it again.
            Assert.Equal(800000104, Assert.Single(manage.GetFatturePassiveHeaders(canale, new DateTime(2025, 1, 1), new DateTime(2025, 12, 31))).IdSdi);
        }
    }
}
