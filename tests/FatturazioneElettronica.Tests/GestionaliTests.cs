/*
 * Runs the gestionali through Manage against a SQLite database built from a SQL script, using a
 * new temporary folder for each test instance, since xUnit creates one instance per test. The
 * constructor loads the script into a gestionale database file and stores the test company in a
 * separate settings database. Each test first registers a channel through Canale, which stores a
 * ManagementEntity and reinitialises Manage, and only then queries it by the returned Id. The
 * folder kinds are fed FatturaPA files generated from a database channel, then read back through a
 * second channel owned by another company. Dispose stops any server, releases pooled SQLite
 * handles and deletes the whole folder.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.GeneratoreXML;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;
using StandIn;
using Xunit;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace FatturazioneElettronica.Tests
{
    /// <summary>
    /// The gestionali through Manage: the nine database kinds over stubs/gestionale.sql, loaded into a temporary file,
    /// and the two folder kinds over FatturaPA files written from it.
    /// </summary>
    public class GestionaliTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per instance keeps concurrent or repeated runs from sharing database
        /// files.
        /// </summary>
        private readonly string cartella = Path.Combine(Path.GetTempPath(), "GestionaliTests_" + Guid.NewGuid().ToString("N"));
        private readonly Manage manage;
        /// <summary>
        /// Canale links channels to this company through its Id, which is read after the
        /// constructor has stored the entity with InsertUpdateMittente.
        /// </summary>
        private readonly MittenteEntity mittente = new MittenteEntity { RagioneSociale = "Bar Centrale Srl", PartitaIVA = "01234567897" };
        /// <summary>
        /// Only the TordeNex case of the folder test starts a server, so this stays null elsewhere
        /// and Dispose uses the null-conditional call.
        /// </summary>
        private StandInServer server;

        /// <summary>
        /// The gestionale's own data, kept apart from Manage's settings file in the same folder.
        /// </summary>
        private string Database => Path.Combine(cartella, "gestionale.db");

        public GestionaliTests()
        {
            // The folder must exist before SQLite creates either database file inside it.
            Directory.CreateDirectory(cartella);
            // The whole script goes through one command, so every table and row the tests read
            // exists before Manage is created.
            Sql(File.ReadAllText(Path.Combine(Radice.Percorso, "stubs", "gestionale.sql")));
            manage = new Manage(Path.Combine(cartella, "FatturaElettronicaSettings.db"));
            manage.DB.InsertUpdateMittente(mittente);
        }

        public void Dispose()
        {
            server?.Dispose();
            // Pooled connections keep the SQLite files open, and deleting the folder while they
            // are held can fail, so the pools are cleared first.
            SqliteConnection.ClearAllPools();
            Directory.Delete(cartella, true);
        }

        /// <summary>
        /// Opens a short-lived connection per call; with the default open mode a missing database
        /// file is created, which is how the constructor's first call brings the database into
        /// being.
        /// </summary>
        private void Sql(string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + Database))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>A sending channel of the company given (the test's by default) with the settings "key=value;...";
        /// {db} stands for the stand-in database, {dir} for the test's folder.</summary>
        private int Canale(ManagementTypeEnum tipo, string impostazioni, MittenteEntity azienda = null)
        {
            // Tipo is stored as the enum's int, and the company defaults to the test's own, so
            // only the folder test passes another.
            var m = new ManagementEntity { Tipo = (int)tipo, DescManagement = tipo.ToString(), Invio = true, FKeyMittente = (azienda ?? mittente).Id };
            // Example: "ConnectionString=Data Source={db};DataInizioInvioFatture=..." first gets
            // its placeholders replaced, then splits on ';' into pairs; Split('=', 2) keeps later
            // '=' inside the value, so the key is ConnectionString and the value is "Data
            // Source=<path>". "RandomCRM_TipiMovimentoNDC=" gives an empty value, and a piece
            // without '=' leaves no kv[1].
            foreach (var kv in impostazioni.Replace("{db}", Database).Replace("{dir}", cartella).Split(';').Select(x => x.Split('=', 2)))
                m.SetSetting(kv[0], kv[1]);
            manage.DB.InsertUpdateManagement(m);
            // Manage is reinitialised after every insert, and the tests query a channel only after
            // this call.
            manage.Inizialize();
            // The Id is read after InsertUpdateManagement has stored the entity.
            return m.Id;
        }

        private string Elenco(int canale, DateTime finoAl)
        {
            // Each header becomes its identificativo plus the first four characters of the
            // TipoDocumento name, so TD04 stays from its enum name. The pieces are joined by
            // spaces in Manage's order, so the expected strings check order as well as membership.
            return string.Join(" ", manage.GetTestateFattureDaInviare(canale, finoAl).Select(h => h.identificativo + ":" + h.TipoDocumento.ToString().Substring(0, 4)));
        }

        /// <summary>
        /// Each row gives a kind, its settings, the cutoff and the expected list; the setting keys
        /// vary by kind, bare or prefixed. The start date and cutoff bound the list: Octopus from
        /// February to 2024-02-28 yields only 2 and 3. The RandomCrm rows filter by IdAzienda and
        /// by movement type lists for invoices and credit notes, and the third row has no start
        /// date and an empty NDC list. Configurazione 1 and 2 give disjoint sets for the touch
        /// kinds.
        /// </summary>
        [Theory]
        [InlineData(ManagementTypeEnum.Gecko, "Gecko_ConnectionString={db};Gecko_DataInizioInvioFatture=2024-01-01 00:00:00.00", "2024-03-31", "1:TD01 2:TD01 3:TD04 5:TD01")]
        [InlineData(ManagementTypeEnum.Octopus, "ConnectionString=Data Source={db};DataInizioInvioFatture=2024-02-01 00:00:00.00", "2024-02-28", "2:TD01 3:TD04")]
        [InlineData(ManagementTypeEnum.OctopusNet, "OctopusDotNet_ConnectionString={db};OctopusDotNet_DataInizioInvioFatture=2024-03-01 00:00:00.00", "2024-12-31", "5:TD01 6:TD01")]
        [InlineData(ManagementTypeEnum.Simply, "Simply_ConnectionString={db};Simply_DataInizioInvioFatture=2024-04-10 00:00:00.00", "2024-04-10", "6:TD01")]
        [InlineData(ManagementTypeEnum.Smart, "ConnectionString={db};DataInizioInvioFatture=2024-01-10 00:00:00.00", "2024-01-10", "1:TD01")]
        [InlineData(ManagementTypeEnum.RandomCrm, "RandomCRM_ConnectionString={db};RandomCRM_DataInizioInvioFatture=2024-01-01 00:00:00.00;RandomCRM_IdAzienda=1;RandomCRM_TipiMovimentoFattura=0, 14, 15, 16,-1;RandomCRM_TipiMovimentoNDC=14", "2024-12-31", "1:TD01 2:TD01 3:TD04 6:TD01")]
        [InlineData(ManagementTypeEnum.RandomCrm, "RandomCRM_ConnectionString={db};RandomCRM_IdAzienda=2;RandomCRM_TipiMovimentoFattura=0;RandomCRM_TipiMovimentoNDC=15", "2024-12-31", "5:TD04")]
        [InlineData(ManagementTypeEnum.RandomCrm, "RandomCRM_ConnectionString={db};RandomCRM_TipiMovimentoFattura=20, 0;RandomCRM_TipiMovimentoNDC=", "2024-03-31", "1:TD01 2:TD01 4:TD01")]
        [InlineData(ManagementTypeEnum.ContoTouch, "ConnectionString={db};Configurazione=1;DataInizioInvioFatture=2024-01-01 00:00:00.00", "2024-12-31", "1:TD01 3:TD04 5:TD01")]
        [InlineData(ManagementTypeEnum.RistoTouch, "ConnectionString={db};Configurazione=2;DataInizioInvioFatture=2024-01-01 00:00:00.00", "2024-12-31", "2:TD01 6:TD01")]
        [InlineData(ManagementTypeEnum.SfcTicket, "ConnectionString={db};Configurazione=1;DataInizioInvio=2024-02-01 00:00:00.00", "2024-12-31", "3:TD04 5:TD01")]
        public void DatabaseElencaPerDateEFiltri(ManagementTypeEnum tipo, string impostazioni, string finoAl, string atteso)
        {
            Assert.Equal(atteso, Elenco(Canale(tipo, impostazioni), DateTime.Parse(finoAl)));
        }

        [Fact]
        public void InviataOSaltataNonSiElencaPiuMaRimandataSi()
        {
            // No start date is set, so only the 2024-12-31 cutoff bounds the list.
            var canale = Canale(ManagementTypeEnum.Gecko, "Gecko_ConnectionString={db}");
            var lista = manage.GetTestateFattureDaInviare(canale, new DateTime(2024, 12, 31));
            Assert.Equal(("Alfa Forniture Srl", "1", 186.10m), (lista[0].DescAnagrafica, lista[0].identificativoDestinatario, lista[0].Totale));

            // Skipping the second header removes it from later lists.
            manage.SaltaInvioFattura(canale, lista[1]);
            // A sent record for "1" on this channel hides it.
            manage.DB.InsertFatturaAttiva(new FatturaAttivaEntity { IdCanale = canale, Identificativo = "1", DataInvio = DateTime.Now });
            // "3" is recorded too but marked Resended, so it stays listed.
            manage.DB.InsertFatturaAttiva(new FatturaAttivaEntity { IdCanale = canale, Identificativo = "3", DataInvio = DateTime.Now, Resended = true });
            // This record belongs to another channel Id, so "5" is still listed on this one.
            manage.DB.InsertFatturaAttiva(new FatturaAttivaEntity { IdCanale = canale + 1, Identificativo = "5", DataInvio = DateTime.Now });

            // Only the Resended invoice, the one sent elsewhere, and "6" remain.
            Assert.Equal("3:TD04 5:TD01 6:TD01", Elenco(canale, new DateTime(2024, 12, 31)));
        }

        [Fact]
        public void DatabaseLeggeLaFatturaInteraColMittenteDelCanale()
        {
            var canale = Canale(ManagementTypeEnum.RandomCrm, "RandomCRM_ConnectionString={db}");
            // Invoices are looked up by their identificativo as a string.
            var f = manage.GetFatturaDaInviare(canale, "1");

            Assert.Equal(("1", TipoDocumentoEnum.TD01_Fattura, "F1/2024", new DateTime(2024, 1, 10), 186.10m, "Fornitura gennaio"),
                (f.Identificativo, f.TipoDocumento, f.Numero, f.Data, f.TotaleDocumento, f.Causale));
            // Each row's total is quantity times price, e.g. 2 × 15 = 30 and 10 × 2.5 = 25; the
            // second row has no unit of measure.
            Assert.Equal(new[] { (1, "Caffè in grani 1 kg", 2d, "PZ", 15m, 30m, 22m), (2, "Manutenzione macchina caffè", 1d, null, 100m, 100m, 22m), (3, "Pasticceria mignon", 10d, "PZ", 2.5m, 25m, 10m) },
                f.ListaRighe.Select(r => (r.Index, r.Descrizione, r.Quantita, r.UnitaMisura, r.PrezzoUnitario, r.TotalePrezzo, r.PrecentualeIVA)));
            // The VAT summary groups rows by rate: at 22%, 30 + 100 = 130 gives 28.60; at 10%, 25
            // gives 2.50. Together, 130 + 28.60 + 25 + 2.50 = 186.10, the document total.
            Assert.Equal(new[] { (22m, 130m, 28.60m), (10m, 25m, 2.50m) }, f.ListaIva.Select(i => (i.IvaPercentuale, i.Imponibile, i.Imposta)));
            // Two instalments of 93.05 add up to the same 186.10.
            Assert.Equal(new[] { (CondizioniPagamentoEnum.TP01, ModalitaPagamentoEnum.MP05, (DateTime?)new DateTime(2024, 2, 10), 93.05m), (CondizioniPagamentoEnum.TP01, ModalitaPagamentoEnum.MP05, new DateTime(2024, 3, 10), 93.05m) },
                f.ListaPagamenti.Select(p => (p.CondizioniPagamento, p.ModalitaPagamento, p.DataScadenza, p.Importo)));
            Assert.Equal(("1", "Alfa Forniture Srl", "09876543217", "M5UXCR1", "Via Roma 1", "20121", "MI"),
                (f.Destinatario.Identificativo, f.Destinatario.RagioneSociale, f.Destinatario.PartitaIVA, f.Destinatario.CodiceDestinatarioSDI, f.Destinatario.Indirizzo, f.Destinatario.Cap, f.Destinatario.Provincia));
            // The sender comes from the channel's company, not the gestionale database; RF01 is
            // returned even though the test entity sets no regime.
            Assert.Equal(("Bar Centrale Srl", "01234567897", RegimeFiscaleEnum.RF01), (f.Mittente.RagioneSociale, f.Mittente.PartitaIVA, f.Mittente.RegimeFiscale));
            Assert.Equal((CondizioniPagamentoEnum.TP02, ModalitaPagamentoEnum.MP01), TipoCondizione(manage.GetFatturaDaInviare(canale, "2")));
            // With the default RandomCrm settings, "5" is not readable on this channel, and an
            // unknown identificativo also gives null rather than an exception.
            Assert.Null(manage.GetFatturaDaInviare(canale, "5"));
            Assert.Null(manage.GetFatturaDaInviare(canale, "999"));
        }

        /// <summary>
        /// Asserts that exactly one payment exists and returns its condition and mode.
        /// </summary>
        private static (CondizioniPagamentoEnum, ModalitaPagamentoEnum) TipoCondizione(Fattura f)
        {
            var p = Assert.Single(f.ListaPagamenti);
            return (p.CondizioniPagamento, p.ModalitaPagamento);
        }

        /// <summary>
        /// The filters are ragione sociale, partita IVA, codice fiscale, email and SDI code. The
        /// rows show partial matches that ignore case ("alfa", "m5u", "h501"), a digit matching
        /// three customers, and filters that combine so that the last row finds nothing. Results
        /// are joined through each anagrafica's ToString.
        /// </summary>
        [Theory]
        [InlineData("alfa", "", "", "", "", "Alfa Forniture Srl")]
        [InlineData("", "", "", "", "m5u", "Alfa Forniture Srl")]
        [InlineData("", "1", "", "", "", "Alfa Forniture Srl|Beta Servizi Snc|Gamma Ristorazione Srl")]
        [InlineData("", "", "h501", "mario", "", "Mario Rossi")]
        [InlineData("alfa", "", "", "mail", "", "")]
        public void AnagraficheFiltrate(string ragioneSociale, string partitaIVA, string codiceFiscale, string email, string codiceSDI, string attese)
        {
            var canale = Canale(ManagementTypeEnum.Simply, "Simply_ConnectionString={db}");
            Assert.Equal(attese, string.Join("|", manage.GetAnagrafiche(canale, ragioneSociale, partitaIVA, codiceFiscale, email, codiceSDI)));
        }

        [Fact]
        public void AnagraficheAlPiuCentoESalvataSiRilegge()
        {
            // A recursive CTE inserts 120 customers, "Cliente 1" to "Cliente 120", all matching
            // the search below.
            Sql("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 120) INSERT INTO Clienti (RagioneSociale) SELECT 'Cliente ' || i FROM n");
            var canale = Canale(ManagementTypeEnum.Smart, "ConnectionString={db}");
            // Only 100 of the 120 matches are returned.
            Assert.Equal(100, manage.GetAnagrafiche(canale, "cliente", "", "", "", "").Count);

            var a = manage.GetAnagrafica(canale, "2");
            // Customer "2" is a private person identified by codice fiscale.
            Assert.Equal(("2", "RSSMRA80A01H501U", true), (a.Identificativo, a.CodiceFiscale, a.Privato));
            a.Indirizzo = "Via Nuova 7";
            a.PEC = "mario@pec.example";
            a.Privato = false;
            // Saved back under its own identificativo through the DestinatarioFattura form.
            manage.SalvaAnagrafica(canale, a.Identificativo, DestinatarioFattura.FromAnagrafica(a));
            var b = Assert.Single(manage.GetAnagrafiche(canale, "rossi", "", "", "", ""));
            // The SDI code reads back as "0000000" though this test never sets it, and Privato =
            // false persists.
            Assert.Equal(("Via Nuova 7", "mario@pec.example", "0000000", false), (b.Indirizzo, b.PEC, b.CodiceSDI, b.Privato));
        }

        [Theory]
        [InlineData(ManagementTypeEnum.XML)]
        [InlineData(ManagementTypeEnum.TordeNex)]
        public void CartellaElencaLeggeSalvaESposta(ManagementTypeEnum tipo)
        {
            // This database channel serves only as the source of invoices 1, 2 and 6. The
            // generator's third argument is padded to five digits ("1" becomes "00001"), giving
            // IT01234567897_00001.xml.
            var daDatabase = Canale(ManagementTypeEnum.Gecko, "Gecko_ConnectionString={db}");
            var invio = Path.Combine(cartella, "invio");
            Directory.CreateDirectory(invio);
            foreach (var id in new[] { "1", "2", "6" })
                Generatore.XMLv1_2(manage.GetFatturaDaInviare(daDatabase, id), invio, id.PadLeft(5, '0'));
            // A second company owns the folder channel, so the sender read back below is this one
            // and not the one written in the files.
            var altra = new MittenteEntity { RagioneSociale = "Altra Srl", PartitaIVA = "09876543217" };
            manage.DB.InsertUpdateMittente(altra);
            string inviati;
            int canale;
            if (tipo == ManagementTypeEnum.XML)
            {
                // For the XML kind, sent files go to inviati and outcomes to esiti.
                canale = Canale(tipo, "CartellaInvio={dir}/invio;CartellaInviati={dir}/inviati;CartellastatiFattura={dir}/esiti", altra);
                inviati = Path.Combine(cartella, "inviati");
            }
            else
            {
                // The server serves the stubs/data folder, and its BaseUrl becomes the channel's
                // web service address.
                server = new StandInServer(0, Path.Combine(Radice.Percorso, "stubs", "data"));
                server.Start();
                canale = Canale(tipo, "FattureAttiveProntePerInvio={dir}/invio;Esiti={dir}/esiti;FatturePassiveRicevute={dir}/ricevute;UrlWebService=" + server.BaseUrl + "/tordenex/", altra);
                // The TordeNex kind moves sent files into an Inviate subfolder of the send folder.
                inviati = Path.Combine(invio, "Inviate");
            }
            const string prima = "IT01234567897_00001.xml", seconda = "IT01234567897_00002.xml";

            // Up to 2024-03-31 only the first two files are listed; the identificativo is the file
            // name, and the recipient is identified by partita IVA or, for the private customer,
            // by codice fiscale.
            var lista = manage.GetTestateFattureDaInviare(canale, new DateTime(2024, 3, 31));
            Assert.Equal(new[] { (prima, "09876543217", 186.10m), (seconda, "RSSMRA80A01H501U", 55m) }, lista.Select(h => (h.identificativo, h.identificativoDestinatario, h.Totale)));
            var f = manage.GetFatturaDaInviare(canale, prima);
            Assert.Equal((3, 2, 2, "Alfa Forniture Srl", "Altra Srl"), (f.ListaRighe.Count, f.ListaIva.Count, f.ListaPagamenti.Count, f.Destinatario.RagioneSociale, f.Mittente.RagioneSociale));
            Assert.Equal("Mario Rossi", Assert.Single(manage.GetAnagrafiche(canale, "", "", "RSSMRA", "", "")).ToString());

            var a = manage.GetAnagrafica(canale, seconda);
            a.Indirizzo = "Via Nuova 7";
            a.PEC = "mario@pec.example";
            // A null SDI code is read back as "0000000".
            a.CodiceSDI = null;
            // The save is keyed by the recipient's codice fiscale, while reads use the file name.
            manage.SalvaAnagrafica(canale, "RSSMRA80A01H501U", DestinatarioFattura.FromAnagrafica(a));
            var b = manage.GetAnagrafica(canale, seconda);
            Assert.Equal(("Mario Rossi", "Via Nuova 7", "mario@pec.example", "0000000"), (b.ToString(), b.Indirizzo, b.PEC, b.CodiceSDI));

            // The gestionale is built directly from the stored channel; the flag is true here and
            // false where the received invoice is written below.
            var gestionale = Gestionale.Crea(manage.DB.GetManagements().Single(m => m.Id == canale), true);
            var oggi = DateTime.Today.ToString("yyyy-MM-dd");
            // FatturaInviata writes the content under a folder named for today with the new name
            // and returns that path, and it also moves the original file there, so it drops out of
            // the list.
            Assert.Equal(Path.Combine(inviati, oggi, "IT09876543217_00042.xml"), gestionale.FatturaInviata(prima, "IT09876543217_00042.xml", new byte[] { 1 }));
            Assert.True(File.Exists(Path.Combine(inviati, oggi, prima)));
            Assert.Equal(new[] { seconda }, manage.GetTestateFattureDaInviare(canale, new DateTime(2024, 3, 31)).Select(h => h.identificativo));
            // The outcome goes to esiti under today's date with its own name.
            Assert.Equal(Path.Combine(cartella, "esiti", oggi, "esito.xml"), gestionale.NotificaEsito(prima, 123, SdiTipoNotificaAREnum.NE_Accettata, "esito.xml", new byte[] { 1 }));
            if (server != null)
            {
                // The TordeNex kind also posts the outcome to the web service, with IdSdi sent as
                // text and NE_Accettata reported as "NE".
                var esito = Assert.Single(server.Handler<TordeNexHandler>().Esiti);
                Assert.Equal((prima, "123", "NE", "esito.xml"), (esito.Identificativo, esito.IdSdi, esito.TipoMessaggio, esito.NomeFile));
                // A received invoice is written straight into ricevute, with no dated subfolder.
                Assert.Equal(Path.Combine(cartella, "ricevute", "ricevuta.p7m"), Gestionale.Crea(manage.DB.GetManagements().Single(m => m.Id == canale), false).ScriviFatturaRicevuta("ricevuta.p7m", new byte[] { 1 }));
            }
        }
    }
}
