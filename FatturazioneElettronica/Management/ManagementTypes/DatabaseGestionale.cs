/*
 * Reads a gestionale's invoices and customers from its SQLite file and saves customer edits back
 * to it. The constructor reads the connection string, start date and folders from the channel's
 * settings, and subclasses pick the setting keys and may set IdAzienda or Configurazione.
 * GetTestateFatture and GetFattura pass a condition to Documenti, which runs it through Leggi and
 * Comando and keeps only rows that Tipo maps to a document type. Parameters are named by position
 * (@p0, @p1, …), so each SQL text and its value array must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace PrileLix.FatturazioneElettronica.Management.ManagementTypes
{
    /// <summary>
    /// The database gestionali: an SQLite file (ConnectionString: a path or "Data Source=...") with the schema of
    /// stubs/gestionale.sql. The invoices are the documents dated from the start date on whose movement type has a
    /// TipoDocumento; each kind names its setting keys, RandomCrm and the kinds with a Configurazione narrow them further.
    /// </summary>
    public abstract class DatabaseGestionale : Gestionale
    {
        /// <summary>
        /// The column order is a contract with Cliente, which reads these 15 columns by offset. In
        /// SelectDocumenti they start at index 7; in Anagrafiche they start at 0. Reordering or
        /// adding columns here shifts every field Cliente fills.
        /// </summary>
        private const string ColonneClienti = "c.Id, c.RagioneSociale, c.Nome, c.Cognome, c.PartitaIVA, c.CodiceFiscale, c.Indirizzo, c.Cap, " +
            "c.Comune, c.Provincia, c.IdPaese, c.Email, c.PEC, c.CodiceSDI, c.Privato";

        // @p0 the company, @p1 the configuration (each null for all); the condition that follows starts at @p2.
        private const string SelectDocumenti = "SELECT d.Id, d.Numero, d.Data, d.Totale, d.Causale, d.IdTipoMovimento, t.TipoDocumento, " + ColonneClienti +
            " FROM Documenti d JOIN TipiMovimento t ON t.Id = d.IdTipoMovimento JOIN Clienti c ON c.Id = d.IdCliente" +
            " WHERE (@p0 IS NULL OR d.IdAzienda = @p0) AND (@p1 IS NULL OR d.IdConfigurazione = @p1) AND ";

        /// <summary>
        /// Either the setting as given, when it already holds key=value pairs, or a connection
        /// string built from a bare file path.
        /// </summary>
        private readonly string connectionString;
        private readonly DateTime dataInizio;

        /// <summary>
        /// The company whose documents are listed (RandomCrm); null for all.
        /// </summary>
        protected int? IdAzienda;

        /// <summary>
        /// The Id of the configuration whose documents are listed (ContoTouch, RistoTouch, SfcTicket); empty for all.
        /// </summary>
        protected string Configurazione;

        protected DatabaseGestionale(ManagementEntity management, bool suddivisioneFile, Enum connectionString, Enum dataInizio,
            Enum cartellaInviate, Enum cartellaEsiti, Enum cartellaRicevute) : base(management, suddivisioneFile)
        {
            var cs = Impostazione(connectionString);
            // A value with '=' is taken as a full connection string. A plain path becomes a Data
            // Source in ReadWrite mode, so a missing file fails to open instead of being created
            // empty.
            this.connectionString = cs.Contains("=") ? cs : new SqliteConnectionStringBuilder { DataSource = cs, Mode = SqliteOpenMode.ReadWrite }.ToString();
            this.dataInizio = Impostazione(dataInizio).ToDateTimeFromSQLite();
            CartellaInviate = Impostazione(cartellaInviate);
            CartellaEsiti = Impostazione(cartellaEsiti);
            CartellaRicevute = Impostazione(cartellaRicevute);
        }

        /// <summary>
        /// The FatturaPA type of the documents of a movement type, null when they are not invoiced.
        /// </summary>
        protected virtual TipoDocumentoEnum? Tipo(int idTipoMovimento, string tipoDocumento)
        {
            // Picks the first TipoDocumentoEnum value whose name starts with the stored text, so
            // "TD04" gives TD04_NotaCredito. The cast to a nullable type makes no match, or a null
            // text, yield null rather than the enum's first value.
            return Enum.GetValues(typeof(TipoDocumentoEnum)).Cast<TipoDocumentoEnum?>().FirstOrDefault(x => tipoDocumento != null && x.ToString().StartsWith(tipoDocumento));
        }

        public override List<FatturaHeader> GetTestateFatture(DateTime finoAl)
        {
            // Both bounds are inclusive and are compared as yyyy-MM-dd text against SQLite's
            // date() of the stored value, so the time of day is ignored. Ordering by Id after date
            // keeps documents of the same day in a stable order.
            return Documenti("date(d.Data) BETWEEN @p2 AND @p3 ORDER BY d.Data, d.Id", dataInizio.ToString("yyyy-MM-dd"), finoAl.ToString("yyyy-MM-dd"))
                .Select(Testata).ToList();
        }

        public override Fattura GetFattura(string identificativo)
        {
            // Here the id is bound as @p2, after the company and configuration filters, so an
            // invoice outside those filters is not found.
            var f = Documenti("d.Id = @p2", identificativo).FirstOrDefault();
            // Also null when the document's movement type has no Tipo, because Documenti drops
            // such rows.
            if (f == null) return null;
            // This query has no filters, so the id is bound as @p0. The line total is quantity ×
            // unit price, rounded to 2 places away from zero: 3 × 1.335 = 4.005 gives 4.01.
            f.ListaRighe = Leggi("SELECT Descrizione, Quantita, UnitaMisura, PrezzoUnitario, AliquotaIVA FROM RigheDocumento WHERE IdDocumento = @p0 ORDER BY Id", r => new RigaFattura
            {
                Descrizione = r.GetString(0),
                Quantita = r.GetDouble(1),
                UnitaMisura = Testo(r, 2),
                PrezzoUnitario = r.GetDecimal(3),
                TotalePrezzo = Math.Round((decimal)r.GetDouble(1) * r.GetDecimal(3), 2, MidpointRounding.AwayFromZero),
                PrecentualeIVA = r.GetDecimal(4)
            }, identificativo).ToList();
            // Lines are numbered from 1 in row-Id order.
            for (int i = 0; i < f.ListaRighe.Count; i++)
                f.ListaRighe[i].Index = i + 1;
            // One summary per distinct VAT rate. The tax is computed once on the rate's summed
            // line totals, not per line: lines of 10.00 and 5.50 at 22 give a taxable amount of
            // 15.50 and tax of 15.50 × 22 / 100 = 3.41. Esigibilità is always I.
            f.ListaIva = f.ListaRighe.GroupBy(r => r.PrecentualeIVA).Select(g => new IVA(g.Key, g.Sum(r => r.TotalePrezzo),
                Math.Round(g.Sum(r => r.TotalePrezzo) * g.Key / 100, 2, MidpointRounding.AwayFromZero), 0, null, EsigibilitaIVAEnum.I, null)).ToList();
            // Modalita must hold an exact ModalitaPagamentoEnum name. Enum.Parse throws on any
            // other text, and the whole GetFattura call fails. A NULL due date stays null.
            f.ListaPagamenti = Leggi("SELECT Modalita, DataScadenza, Importo, IBAN FROM Pagamenti WHERE IdDocumento = @p0 ORDER BY Id", r => new Pagamenti
            {
                ModalitaPagamento = (ModalitaPagamentoEnum)Enum.Parse(typeof(ModalitaPagamentoEnum), r.GetString(0)),
                DataScadenza = r.IsDBNull(1) ? (DateTime?)null : r.GetString(1).ToDateTimeFromSQLite(),
                Importo = r.GetDecimal(2),
                IBAN = Testo(r, 3)
            }, identificativo).ToList();
            // Only when there are several payments does each one get TP01. A single payment keeps
            // the default conditions.
            if (f.ListaPagamenti.Count > 1)
                f.ListaPagamenti.ForEach(p => p.CondizioniPagamento = CondizioniPagamentoEnum.TP01);
            return f;
        }

        protected override IEnumerable<Anagrafica> Anagrafiche()
        {
            // Rows are sorted by company name, or by "Nome Cognome" when there is none. In SQLite,
            // || with a NULL gives NULL, and NULLs sort first. Id breaks ties. The customer
            // columns start at offset 0 here.
            return Leggi($"SELECT {ColonneClienti} FROM Clienti c ORDER BY coalesce(c.RagioneSociale, c.Nome || ' ' || c.Cognome), c.Id",
                r => Anagrafica.FromDestinatarioFattura(Cliente(r, 0)));
        }

        public override void SalvaAnagrafica(string identificativo, DestinatarioFattura d)
        {
            // The id is @p0 for the WHERE clause, and the fields are @p1 to @p14 in the order of
            // the SET list. Null fields are written as NULL. An unknown id updates no row and
            // raises no error.
            using (var connection = new SqliteConnection(connectionString))
            using (var command = Comando(connection, "UPDATE Clienti SET RagioneSociale = @p1, Nome = @p2, Cognome = @p3, PartitaIVA = @p4, " +
                "CodiceFiscale = @p5, Indirizzo = @p6, Cap = @p7, Comune = @p8, Provincia = @p9, IdPaese = @p10, Email = @p11, PEC = @p12, " +
                "CodiceSDI = @p13, Privato = @p14 WHERE Id = @p0", identificativo, d.RagioneSociale, d.Nome, d.Cognome, d.PartitaIVA, d.CodiceFiscale,
                d.Indirizzo, d.Cap, d.Comune, d.Provincia, d.IdPaese, d.Email, d.PEC, d.CodiceDestinatarioSDI, d.Privato))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// The channel's documents meeting the condition (parameters from @p2), as invoices with their customer only.
        /// </summary>
        private IEnumerable<Fattura> Documenti(string condizione, params object[] valori)
        {
            // A blank configuration becomes null, so the "@p1 IS NULL" branch disables that
            // filter. Otherwise the trimmed value must equal IdConfigurazione.
            var configurazione = string.IsNullOrWhiteSpace(Configurazione) ? null : Configurazione.Trim();
            // The bound values are IdAzienda as @p0, the configuration as @p1, then the caller's
            // values from @p2. Rows mapped to null (no document type) are filtered out after
            // reading.
            return Leggi(SelectDocumenti + condizione, r =>
            {
                // Column 5 is the movement type's Id and column 6 is its TipoDocumento text;
                // RandomCrm's override ignores the text.
                var tipo = Tipo(r.GetInt32(5), Testo(r, 6));
                return tipo == null ? null : new Fattura
                {
                    Identificativo = r.GetInt64(0).ToString(),
                    Numero = r.GetString(1),
                    Data = r.GetString(2).ToDateTimeFromSQLite(),
                    TotaleDocumento = r.GetDecimal(3),
                    Causale = Testo(r, 4),
                    TipoDocumento = tipo.Value,
                    Destinatario = Cliente(r, 7)
                };
            }, new object[] { IdAzienda, configurazione }.Concat(valori).ToArray()).Where(f => f != null);
        }

        /// <summary>
        /// Reads 15 consecutive columns starting at i, in ColonneClienti order. Privato is read
        /// with GetBoolean, so a NULL there throws, unlike the text fields.
        /// </summary>
        private static DestinatarioFattura Cliente(SqliteDataReader r, int i)
        {
            return new DestinatarioFattura
            {
                Identificativo = r.GetInt64(i).ToString(),
                RagioneSociale = Testo(r, i + 1),
                Nome = Testo(r, i + 2),
                Cognome = Testo(r, i + 3),
                PartitaIVA = Testo(r, i + 4),
                CodiceFiscale = Testo(r, i + 5),
                Indirizzo = Testo(r, i + 6),
                Cap = Testo(r, i + 7),
                Comune = Testo(r, i + 8),
                Provincia = Testo(r, i + 9),
                IdPaese = Testo(r, i + 10),
                Email = Testo(r, i + 11),
                PEC = Testo(r, i + 12),
                CodiceDestinatarioSDI = Testo(r, i + 13),
                Privato = r.GetBoolean(i + 14)
            };
        }

        private static string Testo(SqliteDataReader r, int i)
        {
            // Maps SQL NULL to null, since GetString would throw on it.
            return r.IsDBNull(i) ? null : r.GetString(i);
        }

        /// <summary>
        /// Runs as an iterator, so nothing opens until the result is enumerated. The connection and
        /// reader stay open for the whole enumeration and are disposed when it ends or is
        /// abandoned. This lets GetAnagrafiche stop after 100 matches, and FirstOrDefault stop
        /// after one row.
        /// </summary>
        private IEnumerable<T> Leggi<T>(string sql, Func<SqliteDataReader, T> map, params object[] valori)
        {
            using (var connection = new SqliteConnection(connectionString))
            using (var command = Comando(connection, sql, valori))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    yield return map(reader);
        }

        private static SqliteCommand Comando(SqliteConnection connection, string sql, params object[] valori)
        {
            connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < valori.Length; i++)
                command.Parameters.AddWithValue("@p" + i, valori[i] ?? DBNull.Value);
            return command;
        }
    }

    public class ContoTouchGestionale : DatabaseGestionale
    {
        public ContoTouchGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile,
            ContoTouchSettingsEnum.ConnectionString, ContoTouchSettingsEnum.DataInizioInvioFatture, ContoTouchSettingsEnum.FattureAttiveInviate,
            ContoTouchSettingsEnum.Esiti, ContoTouchSettingsEnum.FatturePassiveRicevute)
        {
            // Setting Configurazione after the base constructor is enough, because it is read only
            // when Documenti runs.
            Configurazione = Impostazione(ContoTouchSettingsEnum.Configurazione);
        }
    }

    public class GeckoGestionale : DatabaseGestionale
    {
        public GeckoGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile,
            GeckoSettingsEnum.Gecko_ConnectionString, GeckoSettingsEnum.Gecko_DataInizioInvioFatture, GeckoSettingsEnum.Gecko_ExportFattureEmesse,
            GeckoSettingsEnum.Gecko_ImportEsiti, GeckoSettingsEnum.Gecko_ImportFattureRicevute)
        {
        }
    }

    public class OctopusGestionale : DatabaseGestionale
    {
        public OctopusGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile,
            OctopusSettingsEnum.ConnectionString, OctopusSettingsEnum.DataInizioInvioFatture, OctopusSettingsEnum.FattureAttiveInviate,
            OctopusSettingsEnum.Esiti, OctopusSettingsEnum.FatturePassiveRicevute)
        {
        }
    }

    public class OctopusNetGestionale : DatabaseGestionale
    {
        public OctopusNetGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile,
            OctopusDotNetSettingsEnum.OctopusDotNet_ConnectionString, OctopusDotNetSettingsEnum.OctopusDotNet_DataInizioInvioFatture,
            OctopusDotNetSettingsEnum.OctopusDotNet_ExportFattureEmesse, OctopusDotNetSettingsEnum.OctopusDotNet_ImportEsiti,
            OctopusDotNetSettingsEnum.OctopusDotNet_ImportFattureRicevute)
        {
        }
    }

    /// <summary>
    /// RandomCrm: the documents of its IdAzienda whose movement type is in TipiMovimentoFattura (TD01) or
    /// TipiMovimentoNDC (TD04), both comma lists of Ids; the panel's defaults when unset.
    /// </summary>
    public class RandomCrmGestionale : DatabaseGestionale
    {
        private readonly List<int> tipiFattura;
        private readonly List<int> tipiNDC;

        public RandomCrmGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile,
            RandomCRMSettingsEnum.RandomCRM_ConnectionString, RandomCRMSettingsEnum.RandomCRM_DataInizioInvioFatture,
            RandomCRMSettingsEnum.RandomCRM_ExportFattureEmesse, RandomCRMSettingsEnum.RandomCRM_ImportEsiti, RandomCRMSettingsEnum.RandomCRM_ImportFattureRicevute)
        {
            // Defaults to company 1 when unset, so for RandomCrm the company filter is never
            // disabled.
            IdAzienda = management.GetSetting(RandomCRMSettingsEnum.RandomCRM_IdAzienda.ToString(), 1);
            // An unset setting uses the panel's default list as given here.
            tipiFattura = Tipi(management.GetSetting(RandomCRMSettingsEnum.RandomCRM_TipiMovimentoFattura.ToString(), "0, 14, 15, 16,-1"));
            tipiNDC = Tipi(management.GetSetting(RandomCRMSettingsEnum.RandomCRM_TipiMovimentoNDC.ToString(), "14"));
        }

        /// <summary>
        /// The document-type column is ignored. Only the movement type's Id, matched against the
        /// two lists, decides the type.
        /// </summary>
        protected override TipoDocumentoEnum? Tipo(int idTipoMovimento, string tipoDocumento)
        {
            // The credit-note list is checked first, so an Id in both lists becomes TD04. With the
            // defaults, 14 is a credit note, not an invoice.
            return tipiNDC.Contains(idTipoMovimento) ? TipoDocumentoEnum.TD04_NotaCredito
                : tipiFattura.Contains(idTipoMovimento) ? TipoDocumentoEnum.TD01_Fattura : (TipoDocumentoEnum?)null;
        }

        private static List<int> Tipi(string lista)
        {
            // Splits on commas, skips blank entries and trims each one: "0, 14, 15, 16,-1" gives
            // [0, 14, 15, 16, -1]. A non-numeric entry makes int.Parse throw, so the constructor
            // fails.
            return lista.Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => int.Parse(x.Trim())).ToList();
        }
    }

    public class RistoTouchGestionale : DatabaseGestionale
    {
        public RistoTouchGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile,
            RistoTouchSettingsEnum.ConnectionString, RistoTouchSettingsEnum.DataInizioInvioFatture, RistoTouchSettingsEnum.FattureAttiveInviate,
            RistoTouchSettingsEnum.Esiti, RistoTouchSettingsEnum.FatturePassiveRicevute)
        {
            // As for ContoTouch, the configuration filter applies only when this setting is not
            // blank.
            Configurazione = Impostazione(RistoTouchSettingsEnum.Configurazione);
        }
    }

    public class SimplyGestionale : DatabaseGestionale
    {
        public SimplyGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile,
            SimplySettingsEnum.Simply_ConnectionString, SimplySettingsEnum.Simply_DataInizioInvioFatture, SimplySettingsEnum.Simply_ExportFattureEmesse,
            SimplySettingsEnum.Simply_ImportEsiti, SimplySettingsEnum.Simply_ImportFattureRicevute)
        {
        }
    }

    public class SmartGestionale : DatabaseGestionale
    {
        public SmartGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile,
            SmartSettingsEnum.ConnectionString, SmartSettingsEnum.DataInizioInvioFatture, SmartSettingsEnum.FattureAttiveInviate,
            SmartSettingsEnum.Esiti, SmartSettingsEnum.FatturePassiveRicevute)
        {
        }
    }

    /// <summary>
    /// SfcTicket: its sent invoices go to FattureAttiveProntePerInvio (the panel's sent folder).
    /// </summary>
    public class SfcTicketGestionale : DatabaseGestionale
    {
        /// <summary>
        /// Same as the other kinds, but the start date comes from the DataInizioInvio key.
        /// </summary>
        public SfcTicketGestionale(ManagementEntity management, bool suddivisioneFile) : base(management, suddivisioneFile,
            SfctTicketSettingsEnum.ConnectionString, SfctTicketSettingsEnum.DataInizioInvio, SfctTicketSettingsEnum.FattureAttiveProntePerInvio,
            SfctTicketSettingsEnum.Esiti, SfctTicketSettingsEnum.FatturePassiveRicevute)
        {
            Configurazione = Impostazione(SfctTicketSettingsEnum.Configurazione);
        }
    }
}
