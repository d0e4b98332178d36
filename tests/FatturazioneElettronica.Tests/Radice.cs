using System;
using System.IO;

namespace FatturazioneElettronica.Tests
{
    /// <summary>The repository's folder (the one holding ObbeRex.sln), above the tests' output folder.</summary>
    internal static class Radice
    {
        public static readonly string Percorso = Trova();

        private static string Trova()
        {
            var radice = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(radice, "ObbeRex.sln")))
                radice = Path.GetDirectoryName(radice.TrimEnd(Path.DirectorySeparatorChar));
            return radice;
        }
    }
}
