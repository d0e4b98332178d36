/*
 * Exercises the Update class against a StandInServer that serves a version file and an update
 * package. The checks cover four cases: a newer version replaces the program's files, renaming the
 * replaced ones to .old and keeping the listed settings database; an equal or older version, or no
 * usable server, changes nothing; a failure leaves every file as it was and lets the program run;
 * and ClearOldFile removes the .old copies and the temp folder afterwards. Controlla seeds the
 * program folder, builds the Update and returns the result that CheckVersion raises through
 * OnResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using PrileLix.RandomUpdater;
using StandIn;
using Xunit;

namespace FatturazioneElettronica.Tests
{
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance, and xUnit builds one instance per test, so tests never share a
        /// program folder.
        /// </summary>
        private readonly string cartella = Path.Combine(Path.GetTempPath(), "UpdateTests_" + Guid.NewGuid().ToString("N"));
        private readonly List<StandInServer> servers = new List<StandInServer>();

        private string Programma => Path.Combine(cartella, "programma");
        private string TempUpdatePath => Path.Combine(Programma, "Temp\\AutoUpdate");

        public void Dispose()
        {
            // Every started server is stopped here, even when an assertion failed mid-test.
            servers.ForEach(s => s.Dispose());
            if (Directory.Exists(cartella)) Directory.Delete(cartella, true);
        }

        /// <summary>The stand-in on the given data folder (the repository's stubs/data when null); its /update URL.</summary>
        private string Server(string dataPath = null)
        {
            // Each call starts its own server and records it in servers, so a test may run
            // several.
            var server = new StandInServer(0, dataPath ?? Path.Combine(Radice.Percorso, "stubs", "data"));
            servers.Add(server);
            server.Start();
            return server.BaseUrl + "/update";
        }

        /// <summary>A program folder holding LEGGIMI.txt and the settings database, as MainWindow passes them.</summary>
        private Update.UpdateResult Controlla(string url, string versione, out Update update)
        {
            Directory.CreateDirectory(Programma);
            // Written only when missing; "vecchio" is the content that later checks expect to
            // survive or appear in LEGGIMI.txt.old.
            if (!File.Exists(Path.Combine(Programma, "LEGGIMI.txt"))) File.WriteAllText(Path.Combine(Programma, "LEGGIMI.txt"), "vecchio");
            File.WriteAllText(Path.Combine(Programma, "FatturaElettronicaSettings.db"), "impostazioni");
            update = new Update(url, Path.Combine(Programma, "Temp"), TempUpdatePath, new List<string> { "FatturaElettronicaSettings.db" }) { VersioneCorrente = Version.Parse(versione) };
            // Stays null unless CheckVersion raises OnResult before returning, so the tests rely
            // on a synchronous result.
            Update.UpdateResult risultato = null;
            update.OnResult += (s, r) => risultato = r;
            update.CheckVersion();
            return risultato;
        }

        private void NienteCambiato()
        {
            Assert.Equal("vecchio", File.ReadAllText(Path.Combine(Programma, "LEGGIMI.txt")));
            Assert.Equal("impostazioni", File.ReadAllText(Path.Combine(Programma, "FatturaElettronicaSettings.db")));
            Assert.Empty(Directory.GetFiles(Programma, "*.old", SearchOption.AllDirectories));
        }

        [Fact]
        public void VersioneNuovaSostituisceIFileTranneQuelliTenuti()
        {
            var risultato = Controlla(Server(), "0.9.0.0", out var update);

            Assert.True(risultato.RestartApplication);
            Assert.False(risultato.HasError, risultato.ErrorMessage);
            Assert.StartsWith("Pacchetto d'aggiornamento", File.ReadAllText(Path.Combine(Programma, "LEGGIMI.txt")));
            Assert.Equal("vecchio", File.ReadAllText(Path.Combine(Programma, "LEGGIMI.txt.old")));
            Assert.Equal("impostazioni", File.ReadAllText(Path.Combine(Programma, "FatturaElettronicaSettings.db")));

            // Cleanup after the restart: the .old backups and the TempUpdatePath folder must both
            // be gone.
            update.ClearOldFile();
            Assert.Empty(Directory.GetFiles(Programma, "*.old", SearchOption.AllDirectories));
            Assert.False(Directory.Exists(TempUpdatePath));
        }

        [Theory]
        [InlineData(true, "1.0.0.0")]
        [InlineData(false, "0.9.0.0")]
        public void StessaVersionePiuNuovaOSenzaServerNonCambiaNiente(bool conServer, string versione)
        {
            // "?" reaches no server; this must count as nothing to do, not as an error.
            var risultato = Controlla(conServer ? Server() : "?", versione, out _);

            Assert.False(risultato.RestartApplication);
            Assert.False(risultato.HasError);
            // The Temp folder passed to Update exists even when nothing was downloaded.
            Assert.True(Directory.Exists(Path.Combine(Programma, "Temp")));
            NienteCambiato();
        }

        [Theory]
        [InlineData("porta chiusa")]
        [InlineData("pacchetto rotto")]
        [InlineData("sostituzione interrotta")]
        public void ErroreLasciaIFileComeEranoEIlProgrammaParte(string caso)
        {
            // A free port with nothing listening, so the "porta chiusa" case fails on connection.
            var url = $"http://127.0.0.1:{StandInServer.FreePort()}/update";
            if (caso != "porta chiusa")
            {
                var dati = Path.Combine(cartella, "dati");
                var pacchetto = Path.Combine(cartella, "pacchetto");
                Directory.CreateDirectory(Path.Combine(pacchetto, "blocco"));
                File.WriteAllText(Path.Combine(pacchetto, "LEGGIMI.txt"), "nuovo");
                File.WriteAllText(Path.Combine(pacchetto, "blocco", "x.txt"), "nuovo");
                Directory.CreateDirectory(Path.Combine(dati, "update"));
                File.WriteAllText(Path.Combine(dati, "update", "version.txt"), "9.0.0.0");
                if (caso == "pacchetto rotto")
                    File.WriteAllText(Path.Combine(dati, "update", "update.zip"), "non è uno zip");
                else
                    ZipFile.CreateFromDirectory(pacchetto, Path.Combine(dati, "update", "update.zip"));
                // A file where the package wants a folder: the second file cannot go in place.
                Directory.CreateDirectory(Programma);
                File.WriteAllText(Path.Combine(Programma, "blocco"), "");
                url = Server(dati);
            }

            var risultato = Controlla(url, "1.0.0.0", out _);

            Assert.True(risultato.HasError);
            // CanRun stays true so the old program still starts after a failed update.
            Assert.True(risultato.CanRun);
            Assert.False(risultato.RestartApplication);
            NienteCambiato();
        }
    }
}
