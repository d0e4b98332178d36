using System.Collections.Generic;
using System.Linq;
using PrileLix.FatturazioneElettronica.Common.Log;
using PrileLix.FatturazioneElettronica.LocalDatabase;
using PrileLix.FatturazioneElettronica.LocalDatabase.Classes;
using PrileLix.FatturazioneElettronica.Management.Classes;

namespace PrileLix.FatturazioneElettronica.Management
{
    /// <summary>
    /// The one object the windows use: the local database, the channels read from it, and the jobs run on them.
    /// </summary>
    public partial class Manage
    {
        public delegate void TestModeChangedHandler(bool testMode);
        public delegate void MessageAlertHandler(string message, bool showDialog);
        public delegate void BackgroundTaskTimerStatusChangedHandler(bool busy);

        public event TestModeChangedHandler TestModeChanged;
        public event MessageAlertHandler OnMessageAlert;
        public event BackgroundTaskTimerStatusChangedHandler OnBackgroundTaskTimerStatusChanged;

        private List<ManagementData> canali = new List<ManagementData>();
        private List<ConfigurazioneItem> configurazioni = new List<ConfigurazioneItem>();

        public DB DB { get; }

        public ChannelsManagement ChannelsManagement { get; } = new ChannelsManagement();

        /// <summary>
        /// Opens the local database beside the program, or the file given; the channels are read by Inizialize.
        /// </summary>
        public Manage(string databasePath = null)
        {
            DB = new DB(databasePath);
        }

        /// <summary>
        /// (Re)reads the channels from the database.
        /// </summary>
        public void Inizialize()
        {
            canali = DB.GetManagementsData();
            configurazioni = canali.Select(x => new ConfigurazioneItem(x.Management.Id, x.Management.DescManagement, x.Management.Invio, x.Management.Ricezione)).ToList();
        }

        public IEnumerable<ConfigurazioneItem> GetConfigurazioni()
        {
            return configurazioni;
        }

        public ConfigurazioneItem GetConfigurazioneItem(int id)
        {
            return configurazioni.FirstOrDefault(x => x.Id == id);
        }

        public bool HasInvioConfigurato => configurazioni.Any(x => x.Invio);

        public bool HasRicevimentoConfigurato => configurazioni.Any(x => x.Ricezione);

        public bool HasIntermediarioConfigurato(int idCanale)
        {
            return GetCanale(idCanale)?.Intermediario != null;
        }

        /// <summary>
        /// Stored as the settings panel reads it (TestMode, 1 = on, the default); a change raises TestModeChanged.
        /// </summary>
        public bool TestMode
        {
            get => DB.GetSetting(DB.Settings.TestMode, 1) == 1;
            set
            {
                if (value == TestMode) return;
                DB.SetSetting(DB.Settings.TestMode, value ? 1 : 0);
                TestModeChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Whether XML files written into a gestionale's folders go into a yyyy-MM-dd subfolder (default on).
        /// </summary>
        public bool SuddivizioneFile
        {
            get => DB.GetSetting(DB.Settings.SuddivizioneFile, 1) == 1;
            set => DB.SetSetting(DB.Settings.SuddivizioneFile, value ? 1 : 0);
        }

        public void LogMessage(string message)
        {
            Log.Write(message);
        }

        private ManagementData GetCanale(int idCanale)
        {
            return canali.FirstOrDefault(x => x.Management.Id == idCanale);
        }
    }
}
