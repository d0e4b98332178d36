/*
 * Edits four settings of a management entity: a web-service URL and three invoice-related entries.
 * Inizialize fills each field through GetSetting, keyed by TordeNexSettingsEnum member names. Each
 * field's RisultatoStringa handler saves the edited text back with SetSetting under the same key.
 * Inizialize has to run before any edit, because the handlers use the entity it stores.
 */
namespace PrileLix.ObbeRex.Configurazione.Managers
{
    using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
    using PrileLix.FatturazioneElettronica.Management.ManagementTypes;
    using System.Windows.Controls;

    /// <summary>
    /// Logica di interazione per TordeNexUserControl.xaml
    /// </summary>
    public partial class TordeNexUserControl : UserControl
    {
        /// <summary>
        /// Entity being edited; it is null until Inizialize runs.
        /// </summary>
        private ManagementEntity Management;
        public TordeNexUserControl()
        {
            InitializeComponent();
        }
        public void Inizialize(ManagementEntity management)
        {
            Management = management;
            // The URL key is the only one here given a non-empty default when read.
            txtUrlWebService.Value = Management.GetSetting(TordeNexSettingsEnum.UrlWebService.ToString(), "http://www.invoicegateway.example/2CSolutions/server.php?wsdl");
            // The field named for sent invoices reads and writes the FattureAttiveProntePerInvio
            // key.
            txtFattureAttiveInviate.Value = Management.GetSetting(TordeNexSettingsEnum.FattureAttiveProntePerInvio.ToString(), string.Empty);
            txtEsiti.Value = Management.GetSetting(TordeNexSettingsEnum.Esiti.ToString(), string.Empty);
            txtFatturePassiveRicevute.Value = Management.GetSetting(TordeNexSettingsEnum.FatturePassiveRicevute.ToString(), string.Empty);
        }

        private void txtFattureAttiveInviate_RisultatoStringa(string res)
        {
            Management.SetSetting(TordeNexSettingsEnum.FattureAttiveProntePerInvio.ToString(), res);
        }
        private void txtEsiti_RisultatoStringa(string res)
        {
            Management.SetSetting(TordeNexSettingsEnum.Esiti.ToString(), res);
        }
        private void txtFatturePassiveRicevute_RisultatoStringa(string res)
        {
            Management.SetSetting(TordeNexSettingsEnum.FatturePassiveRicevute.ToString(), res);
        }
        /// <summary>
        /// The URL handler stores whatever text is entered, without checking it.
        /// </summary>
        private void TxtUrlWebService_RisultatoStringa(string res)
        {
            Management.SetSetting(TordeNexSettingsEnum.UrlWebService.ToString(), res);
        }
    }
}
