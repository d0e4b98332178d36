/*
 * Edits four connection settings of an intermediary entity: username, password, and the
 * web-service URLs for outgoing and incoming invoices. Inizialize loads each value with
 * GetSetting, keyed by the TwoCSolutionSettings member name. Each field's RisultatoStringa handler
 * writes the edited text back with SetSetting under that same key. Inizialize must be called
 * first, since the handlers rely on the entity it stores.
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
    /// Logica di interazione per TwoCSolutionUserControl.xaml
    /// </summary>
    public partial class TwoCSolutionUserControl : UserControl
    {
        /// <summary>
        /// Entity holding the settings; it is assigned only by Inizialize.
        /// </summary>
        private IntermediarioEntity Intermediario;

        public TwoCSolutionUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The argument is dereferenced without a null check, so it must not be null.
        /// </summary>
        public void Inizialize(IntermediarioEntity intermediario) {
            Intermediario = intermediario;
            this.txtUsername.Value = Intermediario.GetSetting(TwoCSolutionSettings.Username.ToString(), string.Empty);
            this.txtPassword.Value = Intermediario.GetSetting(TwoCSolutionSettings.Password.ToString(), string.Empty);
            // For the two URL keys, the second argument passed to GetSetting is a non-empty
            // default address instead of an empty string.
            this.txtUrlWebServiceFatturaAttiva.Value = Intermediario.GetSetting(TwoCSolutionSettings.UrlWebServiceFatturaAttiva.ToString(), "https://hubfe.solutiondocondemand.com/solutiondoc_hub.asmx");
            this.txtUrlWebServiceFatturaPassiva.Value = Intermediario.GetSetting(TwoCSolutionSettings.UrlWebServiceFatturaPassiva.ToString(), "https://fppa.solutiondocondemand.com/FatturaPassivaPA.svc");
        }

        private void txtUsername_RisultatoStringa(string res) {
            Intermediario.SetSetting(TwoCSolutionSettings.Username.ToString(), res);
        }
        private void txtPassword_RisultatoStringa(string res) {
            Intermediario.SetSetting(TwoCSolutionSettings.Password.ToString(), res);
        }
        /// <summary>
        /// Each URL handler writes to the key that its own field was loaded from.
        /// </summary>
        private void txtUrlWebServiceFatturaPassiva_RisultatoStringa(string res) {
            Intermediario.SetSetting(TwoCSolutionSettings.UrlWebServiceFatturaPassiva.ToString(), res);
        }
        private void txtUrlWebServiceFatturaAttiva_RisultatoStringa(string res) {
            Intermediario.SetSetting(TwoCSolutionSettings.UrlWebServiceFatturaAttiva.ToString(), res);
        }
    }
}
