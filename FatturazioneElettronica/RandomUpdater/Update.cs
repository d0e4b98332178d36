using System;
using System.Collections.Generic;

namespace PrileLix.RandomUpdater
{
    /// <summary>
    /// Brings the program's files up to the version the update server offers.
    /// </summary>
    public class Update
    {
        private const string Titolo = "Start and update: RandomUpdater, the update stand-in, MainWindow's start path";

        public delegate void ResultHandler(Update sender, UpdateResult result);

        public event ResultHandler OnResult;

        public class UpdateResult
        {
            public bool RestartApplication { get; internal set; }
            public bool HasError { get; internal set; }
            public string ErrorMessage { get; internal set; }
            public bool CanRun { get; internal set; }
        }

        public Update(string url, string tempPath, string tempUpdatePath, List<string> filesToKeep)
        {
            Url = url;
            TempPath = tempPath;
            TempUpdatePath = tempUpdatePath;
            FilesToKeep = filesToKeep;
        }

        private string Url { get; }
        private string TempPath { get; }
        private string TempUpdatePath { get; }
        private List<string> FilesToKeep { get; }

        public void CheckVersion()
        {
            throw new NotImplementedException(Titolo);
        }

        public void ClearOldFile()
        {
            throw new NotImplementedException(Titolo);
        }
    }
}
