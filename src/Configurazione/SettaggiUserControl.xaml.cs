/*
 * Edits application-wide settings held in the DB object passed to Inizialize. The Loaded handler
 * reads that object, so Inizialize must run before the control loads. Text fields write their
 * values back through SetSetting. The test-mode and file-splitting toggles set properties on
 * MainClass.Management instead.
 */
using System.Windows;
using System.Windows.Controls;
using PrileLix.FatturazioneElettronica.LocalDatabase;
using UserUtility.Controlli;
using UserUtility.Utility;
using Enumeration = UserUtility.Utility.Enumeration;


namespace PrileLix.ObbeRex.Configurazione
{
    /// <summary>
    /// Interaction logic for SettaggiUserControl.xaml
    /// </summary>
    public partial class SettaggiUserControl : UserControl
    {
        /// <summary>
        /// Settings store supplied by Inizialize; null until then.
        /// </summary>
        DB settings;
        public SettaggiUserControl()
        {
            InitializeComponent();
        }
        public void Inizialize(DB sett)
        {
            settings = sett;
            toolBox.EditMode(false);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmailPecTest.Value = settings.GetSetting(DB.Settings.EmailTest, "testfe@pec.example");
            txtIdentificativoCliente.Value = settings.GetSetting(DB.Settings.IdentificativoCliente, "");
            // Both toggles read an integer setting cast to Stato, defaulting to 1 when nothing is
            // stored.
            ckModalitaTest.Initialize("Modalita Test", (Enumeration.Stato)settings.GetSetting(DB.Settings.TestMode, 1));
            ckDirMode.Initialize("Suddividi File XML per date ", (Enumeration.Stato)settings.GetSetting(DB.Settings.SuddivizioneFile, 1));
            // The timer setting defaults to 30 and is shown as text.
            txtTimerAutomatismo.Value = settings.GetSetting(DB.Settings.TimerAutomatismo, 30).ToString();

        }

        private void TxtEmailPecTest_RisultatoStringa(string res)
        {
            settings.SetSetting(DB.Settings.EmailTest, res);
        }

        private void CkModalitaTest_PressioneTasto(UserUtility.Utility.Enumeration.Stato MyStato, object obj)
        {
            MainClass.Management.TestMode = MyStato == Enumeration.Stato.Acceso;
        }

        private void txtIdentificativoCliente_RisultatoStringa(string res)
        {
            settings.SetSetting(DB.Settings.IdentificativoCliente, res);
        }

        private void CkDirMode_PressioneTasto(UserUtility.Utility.Enumeration.Stato MyStato, object obj)
        {
            MainClass.Management.SuddivizioneFile = MyStato == Enumeration.Stato.Acceso;
        }

        /// <summary>
        /// An empty value is saved as 0, and the int cast truncates fractions: 12.7 stores 12.
        /// </summary>
        private void TxtTimerAutomatismo_RisultatoIntero(double? res)
        {
            settings.SetSetting(DB.Settings.TimerAutomatismo, (res.HasValue) ? (int)res.Value : 0);
        }
    }
}
