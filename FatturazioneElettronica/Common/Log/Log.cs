/*
 * Appends timestamped lines to one text file per day in a Log subfolder of Cartella. The folder is
 * created if needed on every write, and the lock keeps concurrent callers in this process from
 * interleaving.
 */
using System;
using System.IO;

namespace PrileLix.FatturazioneElettronica.Common.Log
{
    /// <summary>
    /// A daily text file, Log/yyyy-MM-dd.txt under Cartella (the program's folder unless changed).
    /// </summary>
    public static class Log
    {
        private static readonly object blocco = new object();

        public static string Cartella { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public static void Write(string message)
        {
            lock (blocco)
            {
                var cartella = Path.Combine(Cartella, "Log");
                Directory.CreateDirectory(cartella);
                // Each line is the local time to the millisecond, a space, then the message.
                File.AppendAllText(Path.Combine(cartella, DateTime.Now.ToString("yyyy-MM-dd") + ".txt"),
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
