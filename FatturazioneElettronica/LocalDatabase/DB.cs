/*
 * Stores the program's settings, companies, intermediaries, channels and invoices in one SQLite
 * file by reflection over the entity classes. The constructor creates any missing table from each
 * entity's properties. Select and Save build their SQL from the same property list, so a
 * property's name is its column name. Every read or write opens its own short-lived connection.
 * ASQL and DaSQL convert values on the way in and out, keeping DateTime and decimal as text and
 * enums and bools as integers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.LocalDatabase.Classes;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;

namespace PrileLix.FatturazioneElettronica.LocalDatabase
{
    /// <summary>
    /// The program's own SQLite database: settings, companies, intermediaries, channels and the invoices
    /// sent and received through them. Each entity's table has an Id column and one column per property.
    /// </summary>
    public class DB
    {
        /// <summary>
        /// Each member's name, from ToString, is the Chiave of its row in the Settings table, so
        /// renaming a member leaves its stored value under the old name.
        /// </summary>
        public enum Settings
        {
            EMAIL_MITTENTE, EMAIL_DOMANIO_MITTENTE, EMAIL_SMTP, EMAIL_USERNAME, EMAIL_PASSWORD, EMAIL_SSL, EMAIL_PORT, EMAIL_TIMEOUT,
            EmailTest, IdentificativoCliente, TestMode, SuddivizioneFile, TimerAutomatismo, URLAggiornamento
        }

        /// <summary>
        /// Select and Save look up the table by typeof(T), so an entity type missing here throws
        /// KeyNotFoundException; the constructor creates one table for each entry.
        /// </summary>
        private static readonly Dictionary<Type, string> tabelle = new Dictionary<Type, string>
        {
            { typeof(MittenteEntity), "Mittenti" },
            { typeof(IntermediarioEntity), "Intermediari" },
            { typeof(ManagementEntity), "Managements" },
            { typeof(FatturaAttivaEntity), "FattureAttive" },
            { typeof(EsitoEntity), "Esiti" },
            { typeof(FatturaPassivaEntity), "FatturePassive" }
        };

        /// <summary>
        /// Built once; Execute and Query open a new connection with it on each call.
        /// </summary>
        private readonly string connectionString;

        public string DatabasePath { get; }

        /// <summary>
        /// Opens (creating it and its missing tables) FatturaElettronicaSettings.db beside the program, or the file given.
        /// </summary>
        public DB(string databasePath = null)
        {
            // The default file lies in the program's base directory rather than the current
            // working directory.
            DatabasePath = databasePath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FatturaElettronicaSettings.db");
            connectionString = new SqliteConnectionStringBuilder { DataSource = DatabasePath }.ToString();
            // The composite primary keys allow one value per owner and key, and let
            // InsertFatturaSaltata's INSERT OR REPLACE overwrite an earlier row for the same
            // channel and identificativo.
            var sql = "CREATE TABLE IF NOT EXISTS Settings (Chiave TEXT PRIMARY KEY, Valore TEXT);" +
                "CREATE TABLE IF NOT EXISTS IntermediariSettings (FKeyIntermediario INTEGER, Chiave TEXT, Valore TEXT, PRIMARY KEY (FKeyIntermediario, Chiave));" +
                "CREATE TABLE IF NOT EXISTS ManagementsSettings (FKeyManagement INTEGER, Chiave TEXT, Valore TEXT, PRIMARY KEY (FKeyManagement, Chiave));" +
                "CREATE TABLE IF NOT EXISTS FattureSaltate (IdCanale INTEGER, Identificativo TEXT, DataSalto TEXT, PRIMARY KEY (IdCanale, Identificativo));";
            foreach (var tabella in tabelle)
            {
                // For example, properties Numero (string), Data (DateTime) and FileXML (byte[])
                // give "(Id INTEGER PRIMARY KEY AUTOINCREMENT, Numero TEXT, Data TEXT, FileXML
                // BLOB)"; because of IF NOT EXISTS, a table that already exists keeps its columns.
                sql += $"CREATE TABLE IF NOT EXISTS {tabella.Value} (Id INTEGER PRIMARY KEY AUTOINCREMENT" +
                    string.Concat(Colonne(tabella.Key).Select(p => $", {p.Name} {TipoSQL(p.PropertyType)}")) + ");";
            }
            // All the CREATE statements run as one command text on a single connection.
            Execute(sql);
        }

        #region Settings

        /// <summary>
        /// The stored value converted to the default's type, or the default when nothing is stored.
        /// </summary>
        public T GetSetting<T>(Settings key, T defaultValue)
        {
            // No matching row gives an empty list, so FirstOrDefault yields null; a stored NULL
            // also reads as null.
            var valore = Query("SELECT Valore FROM Settings WHERE Chiave = @p0", r => r.IsDBNull(0) ? null : r.GetString(0), key.ToString()).FirstOrDefault();
            return ImpostazioniEntity.Converti(valore, defaultValue);
        }

        public void SetSetting<T>(Settings key, T value)
        {
            // Stored as invariant text, so a decimal 1.5 is written "1.5" whatever the machine's
            // culture; the Chiave primary key makes this replace any earlier value.
            Execute("INSERT OR REPLACE INTO Settings (Chiave, Valore) VALUES (@p0, @p1)", key.ToString(), Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        #endregion

        #region Mittenti, intermediari, managements

        public List<MittenteEntity> GetMittenti()
        {
            return Select<MittenteEntity>("ORDER BY RagioneSociale");
        }

        public void InsertUpdateMittente(MittenteEntity mittente)
        {
            Save(mittente);
        }

        public void DeleteMittente(int id)
        {
            // Channels whose FKeyMittente points here keep it, and GetManagementsData then gives
            // them a null Mittente.
            Execute("DELETE FROM Mittenti WHERE Id = @p0", id);
        }

        public List<IntermediarioEntity> GetIntermediari()
        {
            var intermediari = Select<IntermediarioEntity>("ORDER BY DescIntermediario");
            // One extra query per intermediary fills its Impostazioni from IntermediariSettings.
            intermediari.ForEach(x => LeggiImpostazioni(x, "IntermediariSettings", "FKeyIntermediario"));
            return intermediari;
        }

        public void InsertUpdateIntermediario(IntermediarioEntity intermediario)
        {
            Save(intermediario);
            ScriviImpostazioni(intermediario, "IntermediariSettings", "FKeyIntermediario");
        }

        public void DeleteIntermediario(int id)
        {
            // Both statements share @p0, removing the settings rows and then the intermediary
            // itself in one command.
            Execute("DELETE FROM IntermediariSettings WHERE FKeyIntermediario = @p0; DELETE FROM Intermediari WHERE Id = @p0", id);
        }

        public List<ManagementEntity> GetManagements()
        {
            var managements = Select<ManagementEntity>("ORDER BY DescManagement");
            managements.ForEach(x => LeggiImpostazioni(x, "ManagementsSettings", "FKeyManagement"));
            return managements;
        }

        public void InsertUpdateManagement(ManagementEntity management)
        {
            Save(management);
            ScriviImpostazioni(management, "ManagementsSettings", "FKeyManagement");
        }

        public void DeleteManagement(int id)
        {
            Execute("DELETE FROM ManagementsSettings WHERE FKeyManagement = @p0; DELETE FROM Managements WHERE Id = @p0", id);
        }

        /// <summary>
        /// Every channel with its company and intermediary (null when missing).
        /// </summary>
        public List<ManagementData> GetManagementsData()
        {
            // Everything is loaded first and matched in memory; an FKey of 0 matches nothing
            // because AUTOINCREMENT Ids start at 1, so that side stays null.
            var mittenti = GetMittenti();
            var intermediari = GetIntermediari();
            return GetManagements().Select(m => new ManagementData
            {
                Management = m,
                Mittente = mittenti.FirstOrDefault(x => x.Id == m.FKeyMittente),
                Intermediario = intermediari.FirstOrDefault(x => x.Id == m.FKeyIntermediario)
            }).ToList();
        }

        #endregion

        #region Fatture attive, esiti, fatture saltate

        public void InsertFatturaAttiva(FatturaAttivaEntity fattura)
        {
            Save(fattura);
        }

        public void UpdateFatturaAttiva(FatturaAttivaEntity fattura)
        {
            Save(fattura);
        }

        /// <summary>
        /// The channel's sent invoices (sent from dal to al when given), newest first, each with its latest outcome.
        /// </summary>
        public List<FatturaAttivaEsiti> GetFattureAttive(int idCanale, DateTime? dal = null, DateTime? al = null)
        {
            // Missing bounds become DateTime.MinValue and DateTime.MaxValue so a single query
            // covers every case; DataInvio is compared as the stored text.
            var fatture = Select<FatturaAttivaEntity>("WHERE IdCanale = @p0 AND DataInvio >= @p1 AND DataInvio <= @p2 ORDER BY DataInvio DESC, Id DESC",
                idCanale, (dal ?? DateTime.MinValue).ToSQLiteDateTimeStr(), (al ?? DateTime.MaxValue).ToSQLiteDateTimeStr());
            // A single query fetches every outcome of the channel's invoices, ordered oldest first
            // and grouped by invoice, so that LastOrDefault below picks the latest.
            var esiti = Select<EsitoEntity>("WHERE FKeyFatturaAttiva IN (SELECT Id FROM FattureAttive WHERE IdCanale = @p0) ORDER BY DataRicezione, Id", idCanale)
                .ToLookup(x => x.FKeyFatturaAttiva);
            // An invoice with no outcomes gets an empty group from the lookup, so its Esito is
            // null.
            return fatture.Select(f => new FatturaAttivaEsiti { FatturaAttiva = f, Esito = esiti[f.Id].LastOrDefault() }).ToList();
        }

        public void InsertEsito(EsitoEntity esito)
        {
            Save(esito);
        }

        /// <summary>
        /// The outcomes of one sent invoice, oldest first.
        /// </summary>
        public List<EsitoEntity> GetEsiti(int idFatturaAttiva)
        {
            return Select<EsitoEntity>("WHERE FKeyFatturaAttiva = @p0 ORDER BY DataRicezione, Id", idFatturaAttiva);
        }

        public void InsertFatturaSaltata(int idCanale, string identificativo)
        {
            // Skipping the same invoice again replaces the row and moves DataSalto to now.
            Execute("INSERT OR REPLACE INTO FattureSaltate (IdCanale, Identificativo, DataSalto) VALUES (@p0, @p1, @p2)", idCanale, identificativo, DateTime.Now.ToSQLiteDateTimeStr());
        }

        /// <summary>
        /// The identificativi of the channel's invoices not to list again: sent and not resent, or skipped.
        /// </summary>
        public HashSet<string> GetIdentificativiInviatiOSaltati(int idCanale)
        {
            // UNION drops duplicates; Resended is compared with 0 because bools are stored as
            // integers.
            return new HashSet<string>(Query("SELECT Identificativo FROM FattureAttive WHERE IdCanale = @p0 AND Resended = 0 " +
                "UNION SELECT Identificativo FROM FattureSaltate WHERE IdCanale = @p0", r => r.GetString(0), idCanale));
        }

        #endregion

        #region Fatture passive

        public void InsertFatturaPassiva(FatturaPassivaEntity fattura)
        {
            Save(fattura);
        }

        public void UpdateFatturaPassiva(FatturaPassivaEntity fattura)
        {
            Save(fattura);
        }

        public List<FatturaPassivaEntity> GetFatturePassive(int idCanale)
        {
            return Select<FatturaPassivaEntity>("WHERE IdCanale = @p0 ORDER BY DataSDI DESC, Id DESC", idCanale);
        }

        public void DeleteFatturaPassiva(int id)
        {
            Execute("DELETE FROM FatturePassive WHERE Id = @p0", id);
        }

        #endregion

        #region SQL

        private List<T> Select<T>(string condizione, params object[] valori) where T : EntityBase, new()
        {
            // Id is put first so that reader column i always matches colonne[i] in the loop below.
            var colonne = Colonne(typeof(T)).Prepend(typeof(EntityBase).GetProperty("Id")).ToList();
            return Query($"SELECT {string.Join(", ", colonne.Select(p => p.Name))} FROM {tabelle[typeof(T)]} {condizione}", r =>
            {
                var entity = new T();
                for (int i = 0; i < colonne.Count; i++)
                    colonne[i].SetValue(entity, DaSQL(r.GetValue(i), colonne[i].PropertyType));
                return entity;
            }, valori);
        }

        /// <summary>
        /// Inserts the entity when its Id is 0 (then setting the new Id), otherwise updates its row.
        /// </summary>
        private void Save<T>(T entity) where T : EntityBase
        {
            var colonne = Colonne(typeof(T)).ToList();
            // Id is appended after the columns. With three columns, @p0 to @p2 hold the values and
            // @p3 holds the Id used by UPDATE's WHERE; INSERT binds @p3 but does not refer to it.
            var valori = colonne.Select(p => p.GetValue(entity)).Append(entity.Id).ToArray();
            var tabella = tabelle[typeof(T)];
            if (entity.Id == 0)
            {
                var sql = $"INSERT INTO {tabella} ({string.Join(", ", colonne.Select(p => p.Name))}) VALUES ({string.Join(", ", colonne.Select((p, i) => "@p" + i))}); SELECT last_insert_rowid()";
                // last_insert_rowid is read in the same command and connection as the INSERT, so
                // it returns this row's Id.
                entity.Id = Query(sql, r => r.GetInt32(0), valori).First();
            }
            else
                Execute($"UPDATE {tabella} SET {string.Join(", ", colonne.Select((p, i) => $"{p.Name} = @p{i}"))} WHERE Id = @p{colonne.Count}", valori);
        }

        private void LeggiImpostazioni(ImpostazioniEntity entity, string tabella, string chiaveEsterna)
        {
            entity.Impostazioni = Query($"SELECT Chiave, Valore FROM {tabella} WHERE {chiaveEsterna} = @p0",
                r => new KeyValuePair<string, string>(r.GetString(0), r.IsDBNull(1) ? null : r.GetString(1)), entity.Id).ToDictionary(x => x.Key, x => x.Value);
        }

        private void ScriviImpostazioni(ImpostazioniEntity entity, string tabella, string chiaveEsterna)
        {
            // Rewrites the whole set: keys no longer in Impostazioni disappear and each remaining
            // pair is inserted anew.
            Execute($"DELETE FROM {tabella} WHERE {chiaveEsterna} = @p0", entity.Id);
            foreach (var impostazione in entity.Impostazioni)
                Execute($"INSERT INTO {tabella} ({chiaveEsterna}, Chiave, Valore) VALUES (@p0, @p1, @p2)", entity.Id, impostazione.Key, impostazione.Value);
        }

        /// <summary>
        /// Each call opens and disposes its own connection, so no connection outlives a single
        /// statement batch.
        /// </summary>
        private void Execute(string sql, params object[] valori)
        {
            using (var connection = new SqliteConnection(connectionString))
            using (var command = Comando(connection, sql, valori))
                command.ExecuteNonQuery();
        }

        private List<T> Query<T>(string sql, Func<SqliteDataReader, T> map, params object[] valori)
        {
            var risultato = new List<T>();
            using (var connection = new SqliteConnection(connectionString))
            using (var command = Comando(connection, sql, valori))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    risultato.Add(map(reader));
            return risultato;
        }

        private static SqliteCommand Comando(SqliteConnection connection, string sql, object[] valori)
        {
            connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < valori.Length; i++)
                command.Parameters.AddWithValue("@p" + i, ASQL(valori[i]));
            return command;
        }

        /// <summary>
        /// The stored columns of an entity: its public read/write properties but Id.
        /// </summary>
        private static IEnumerable<PropertyInfo> Colonne(Type tipo)
        {
            // Read-only properties are skipped, so they are neither columns nor saved.
            return tipo.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.Name != "Id");
        }

        private static string TipoSQL(Type tipo)
        {
            tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
            // int, long, bool, enums and their nullables map to INTEGER, while DateTime and
            // decimal map to TEXT.
            return tipo == typeof(byte[]) ? "BLOB" : tipo == typeof(string) || tipo == typeof(DateTime) || tipo == typeof(decimal) ? "TEXT" : "INTEGER";
        }

        private static object ASQL(object valore)
        {
            switch (valore)
            {
                case null: return DBNull.Value;
                case DateTime data: return data.ToSQLiteDateTimeStr();
                case Enum e: return Convert.ToInt32(e);
                // Invariant text keeps the decimal point, so 12.50m is stored as "12.50" and read
                // back exactly by DaSQL.
                case decimal d: return d.ToString(CultureInfo.InvariantCulture);
                default: return valore;
            }
        }

        private static object DaSQL(object valore, Type tipo)
        {
            // NULL read into a non-nullable value type gives its default, for example 0 for int or
            // DateTime.MinValue, while strings, arrays and nullables get null.
            if (valore is DBNull) return tipo.IsValueType && Nullable.GetUnderlyingType(tipo) == null ? Activator.CreateInstance(tipo) : null;
            tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (tipo.IsEnum) return Enum.ToObject(tipo, Convert.ToInt32(valore));
            if (tipo == typeof(DateTime)) return ((string)valore).ToDateTimeFromSQLite();
            // SQLite hands back integers as long, so ChangeType turns 1 into an int or bool true,
            // and text such as "12.50" into a decimal with the invariant culture.
            return tipo == typeof(byte[]) ? valore : Convert.ChangeType(valore, tipo, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
