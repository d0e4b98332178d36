using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PrileLix.FatturazioneElettronica.Common;

namespace PrileLix.FatturazioneElettronica.LocalDatabase.Entities
{
    /// <summary>
    /// A row of the local database; Id is 0 until it is first saved.
    /// </summary>
    public abstract class EntityBase
    {
        public int Id { get; internal set; }

        /// <summary>
        /// Writes the content as the named file into the folder (created when missing) and returns its path;
        /// an existing file is kept unless overwrite. Nothing is written without content.
        /// </summary>
        protected static string SalvaFile(string folder, string nomeFile, byte[] contenuto, bool overwrite)
        {
            if (contenuto == null) return null;
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, nomeFile.FixFileName());
            if (overwrite || !File.Exists(path)) File.WriteAllBytes(path, contenuto);
            return path;
        }
    }

    /// <summary>
    /// An entity with key/value settings, saved together with it.
    /// </summary>
    public abstract class ImpostazioniEntity : EntityBase
    {
        internal Dictionary<string, string> Impostazioni = new Dictionary<string, string>();

        public string GetSetting(string key)
        {
            return GetSetting(key, string.Empty);
        }

        /// <summary>
        /// The stored value converted to the default's type, or the default when nothing is stored.
        /// </summary>
        public T GetSetting<T>(string key, T defaultValue)
        {
            return Converti(Impostazioni.TryGetValue(key, out var valore) ? valore : null, defaultValue);
        }

        public void SetSetting<T>(string key, T value)
        {
            Impostazioni[key] = System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static T Converti<T>(string valore, T defaultValue)
        {
            return valore == null ? defaultValue : (T)System.Convert.ChangeType(valore, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
