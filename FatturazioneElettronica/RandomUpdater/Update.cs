using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace PrileLix.RandomUpdater
{
    /// <summary>
    /// Brings the program's files up to the version the update server offers.
    /// </summary>
    public class Update
    {
        public delegate void ResultHandler(Update sender, UpdateResult result);

        public event ResultHandler OnResult;

        public class UpdateResult
        {
            public bool RestartApplication { get; internal set; }
            public bool HasError { get; internal set; }
            public string ErrorMessage { get; internal set; }
            public bool CanRun { get; internal set; }
        }

        /// <summary>
        /// The program's folder is the one holding tempPath; tempPath is created when missing.
        /// </summary>
        public Update(string url, string tempPath, string tempUpdatePath, List<string> filesToKeep)
        {
            Url = url;
            TempPath = tempPath;
            TempUpdatePath = tempUpdatePath;
            FilesToKeep = filesToKeep;
            Directory.CreateDirectory(TempPath);
        }

        private string Url { get; }
        private string TempPath { get; }
        private string TempUpdatePath { get; }
        private List<string> FilesToKeep { get; }
        private string CartellaProgramma => Path.GetDirectoryName(TempPath);

        /// <summary>
        /// The version the program runs now, compared with the server's version.txt.
        /// </summary>
        public Version VersioneCorrente { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version;

        /// <summary>
        /// Reads {url}/version.txt and, when newer, puts {url}/update.zip in place of the program's files (all or
        /// nothing); then raises OnResult. A URL that is not http(s) means no update server.
        /// </summary>
        public void CheckVersion()
        {
            var risultato = new UpdateResult { CanRun = true };
            if (Uri.TryCreate(Url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                var sostituiti = new List<string>();
                try
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                    {
                        var indirizzo = Url.TrimEnd('/') + "/";
                        var versione = Version.Parse(client.GetStringAsync(indirizzo + "version.txt").GetAwaiter().GetResult().Trim());
                        if (versione > VersioneCorrente)
                        {
                            var pacchetto = client.GetByteArrayAsync(indirizzo + "update.zip").GetAwaiter().GetResult();
                            if (Directory.Exists(TempUpdatePath)) Directory.Delete(TempUpdatePath, true);
                            using (var zip = new ZipArchive(new MemoryStream(pacchetto)))
                                zip.ExtractToDirectory(TempUpdatePath);
                            Sostituisci(sostituiti);
                            risultato.RestartApplication = true;
                        }
                    }
                }
                catch (Exception exp)
                {
                    risultato.HasError = true;
                    risultato.ErrorMessage = $"Aggiornamento non riuscito ({Url}): {exp.Message}";
                    try
                    {
                        Ripristina(sostituiti);
                    }
                    catch (Exception)
                    {
                        risultato.CanRun = false;
                    }
                }
            }
            OnResult?.Invoke(this, risultato);
        }

        /// <summary>
        /// Copies the unpacked files over the program's, but those kept, moving each old one aside as *.old.
        /// </summary>
        private void Sostituisci(List<string> sostituiti)
        {
            foreach (var nuovo in Directory.GetFiles(TempUpdatePath, "*", SearchOption.AllDirectories))
            {
                var relativo = nuovo.Substring(TempUpdatePath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (FilesToKeep.Any(f => string.Equals(f, relativo, StringComparison.OrdinalIgnoreCase))) continue;
                var destinazione = Path.Combine(CartellaProgramma, relativo);
                Directory.CreateDirectory(Path.GetDirectoryName(destinazione));
                File.Delete(destinazione + ".old");
                if (File.Exists(destinazione)) File.Move(destinazione, destinazione + ".old");
                sostituiti.Add(destinazione);
                File.Copy(nuovo, destinazione);
            }
        }

        /// <summary>
        /// Puts back the files moved aside, newest first.
        /// </summary>
        private static void Ripristina(List<string> sostituiti)
        {
            foreach (var destinazione in Enumerable.Reverse(sostituiti))
            {
                File.Delete(destinazione);
                if (File.Exists(destinazione + ".old")) File.Move(destinazione + ".old", destinazione);
            }
        }

        /// <summary>
        /// Deletes the *.old files a past update left and the unpacked package.
        /// </summary>
        public void ClearOldFile()
        {
            foreach (var vecchio in Directory.GetFiles(CartellaProgramma, "*.old", SearchOption.AllDirectories))
                File.Delete(vecchio);
            if (Directory.Exists(TempUpdatePath)) Directory.Delete(TempUpdatePath, true);
        }
    }
}
