using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PrileLix.FatturazioneElettronica.Common
{
    public static class Estensioni
    {
        private const string FormatoSQLite = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly string[] FormatiSQLite = { FormatoSQLite, "yyyy-MM-dd HH:mm:ss.sss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };

        /// <summary>
        /// The [Description] text of the value, or its name when it has none.
        /// </summary>
        public static string Description(this Enum value)
        {
            var campo = value.GetType().GetField(value.ToString());
            var attributo = campo == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(campo, typeof(DescriptionAttribute));
            return attributo?.Description ?? value.ToString();
        }

        /// <summary>
        /// Replaces with '_' every character a file name cannot hold (on any system the files travel to).
        /// </summary>
        public static string FixFileName(this string fileName)
        {
            var invalidi = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();
            return new string(fileName.Select(c => invalidi.Contains(c) ? '_' : c).ToArray());
        }

        public static string MaxLenght(this string s, int max)
        {
            return s == null || s.Length <= max ? s : s.Substring(0, max);
        }

        public static string ToSQLiteDateTimeStr(this DateTime d)
        {
            return d.ToString(FormatoSQLite, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.sss" (seconds written twice, as the panels once stored it),
        /// a time without fraction or a plain date;
        /// null or empty gives DateTime.MinValue.
        /// </summary>
        public static DateTime ToDateTimeFromSQLite(this string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return DateTime.MinValue;
            return DateTime.ParseExact(s.Trim(), FormatiSQLite, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>
        /// The first child of that local name (FatturaPA files are read whatever their namespace), or null.
        /// </summary>
        internal static XElement E(this XElement padre, string nome)
        {
            return padre?.Elements().FirstOrDefault(x => x.Name.LocalName == nome);
        }

        internal static IEnumerable<XElement> Es(this XElement padre, string nome)
        {
            return padre == null ? Enumerable.Empty<XElement>() : padre.Elements().Where(x => x.Name.LocalName == nome);
        }

        internal static string T(this XElement padre, string nome)
        {
            return padre.E(nome)?.Value;
        }
    }
}
