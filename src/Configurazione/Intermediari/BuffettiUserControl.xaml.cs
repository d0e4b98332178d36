/*
 * Shows three settings of an intermediary entity in editable fields and saves each edit straight
 * back to that entity. Inizialize reads username, password and license through GetSetting, keyed
 * by the DylogSettings member names with an empty default. Each RisultatoStringa handler writes
 * its field's new text with SetSetting under the same key. Inizialize must run before any handler
 * fires, because the handlers use the stored entity.
 */
namespace PrileLix.ObbeRex.Configurazione.Intermediari
{
    using PrileLix.FatturazioneElettronica.Intermediari.Enums;
    using PrileLix.FatturazioneElettronica.Intermediari.Helpers.TwoCSolution;
    using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
    using PrileLix.FatturazioneElettronica.Management;
    using PrileLix.FatturazioneElettronica.Management.ManagementTypes;
    using System.Windows.Controls;

    /// <summary>
    /// Logica di interazione per BuffettiUserControl.xaml
    /// </summary>
    public partial class BuffettiUserControl : UserControl
    {
        /// <summary>
        /// Entity whose settings this control reads and writes; it stays null until inizialize
        /// assigns it.
        /// </summary>
        private IntermediarioEntity Intermediario;

        public BuffettiUserControl()
        {
            InitializeComponent();
        }

        public void inizialize(IntermediarioEntity intermediario) {
            Intermediario = intermediario;
            // The null-conditional reads leave each field's Value null when no entity is passed.
            this.txtUsername.Value = Intermediario?.GetSetting(DylogSettings.Username.ToString(), string.Empty);
            this.txtPassword.Value = Intermediario?.GetSetting(DylogSettings.Password.ToString(), string.Empty);
            this.txtLicense.Value = Intermediario?.GetSetting(DylogSettings.License.ToString(), string.Empty);
        }

        /// <summary>
        /// Each handler stores the edited text under the same key its field was loaded from.
        /// </summary>
        private void txtUsername_RisultatoStringa(string res) {
            Intermediario.SetSetting(DylogSettings.Username.ToString(), res);
        }
        private void txtPassword_RisultatoStringa(string res) {
            Intermediario.SetSetting(DylogSettings.Password.ToString(), res);
        }
        private void txtLicense_RisultatoStringa(string res) {
            Intermediario.SetSetting(DylogSettings.License.ToString(), res);
        }
    }
}
