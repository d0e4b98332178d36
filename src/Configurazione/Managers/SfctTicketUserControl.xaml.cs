/*
 * Edits the settings of a management entity: a connection string, a configuration value, three
 * invoice-related entries and a send start date. Inizialize loads every text field with
 * GetSetting, keyed by SfctTicketSettingsEnum member names. It then prepares the date picker, and
 * each RisultatoStringa handler writes its edit back with SetSetting. The date is stored as text
 * and converted in both directions. When no date is stored, today's date is saved as the default
 * before the picker is shown.
 */
namespace PrileLix.ObbeRex.Configurazione.Managers
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using PrileLix.FatturazioneElettronica.Common;
    using PrileLix.FatturazioneElettronica.Management.ManagementTypes;
    using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;

    /// <summary>
    /// Logica di interazione per SfctTicketUserControl.xaml
    /// </summary>
    public partial class SfctTicketUserControl : UserControl
    {
        /// <summary>
        /// The same text as ToSQLiteDateTimeStr produces for the read path (milliseconds after the
        /// dot).
        /// </summary>
        private const string dtFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// Entity whose settings are edited; it is set by Inizialize and used by every handler.
        /// </summary>
        private ManagementEntity Management;

        public SfctTicketUserControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The order matters: the stored date has to be present, or defaulted and saved, before the
        /// picker is initialised with it.
        /// </summary>
        public void Inizialize(ManagementEntity management) {
            Management = management;
            txtConnectionString.Value = Management.GetSetting(SfctTicketSettingsEnum.ConnectionString.ToString(), string.Empty);
            txtConfigurazione.Value = Management.GetSetting(SfctTicketSettingsEnum.Configurazione.ToString(), string.Empty);
            // The field named for sent invoices is bound to the FattureAttiveProntePerInvio key,
            // and its handler writes to that same key.
            txtFattureAttiveInviate.Value = Management.GetSetting(SfctTicketSettingsEnum.FattureAttiveProntePerInvio.ToString(), string.Empty);
            txtEsiti.Value = Management.GetSetting(SfctTicketSettingsEnum.Esiti.ToString(), string.Empty);
            txtFatturePassiveRicevute.Value = Management.GetSetting(SfctTicketSettingsEnum.FatturePassiveRicevute.ToString(), string.Empty);

            string data = Management.GetSetting(SfctTicketSettingsEnum.DataInizioInvio.ToString(), string.Empty);
            // An empty or whitespace-only stored value counts as missing and gets today's default.
            if (string.IsNullOrWhiteSpace(data))
            {
                // DateTime.Now.Date drops the time, so the default is today at midnight, e.g. time
                // part 00:00:00.000.
                data = DateTime.Now.Date.ToSQLiteDateTimeStr();
                // Saved through the same handler used for user edits, so the stored format is
                // dtFormat.
                CalDataInvio_DataModificata(data.ToDateTimeFromSQLite());
            }
            calDataInvio.Initialize("Data inizio invio fatture", data.ToDateTimeFromSQLite(),null, HorizontalAlignment.Left, VerticalAlignment.Top);
            // The handler is attached after Initialize, and each call to Inizialize adds one more
            // subscription.
            calDataInvio.DataModificata += CalDataInvio_DataModificata;
        }

        /// <summary>
        /// Invariant culture keeps digits and separators independent of the user's locale, e.g.
        /// 14:05:09.250 is saved with time part "14:05:09.250".
        /// </summary>
        private void CalDataInvio_DataModificata(DateTime data)
        {
            Management.SetSetting(SfctTicketSettingsEnum.DataInizioInvio.ToString(), data.ToString(dtFormat, CultureInfo.InvariantCulture));
        }
        private void txtConnectionString_RisultatoStringa(string res)
        {
            Management.SetSetting(SfctTicketSettingsEnum.ConnectionString.ToString(), res);
        }
        private void txtFattureAttiveInviate_RisultatoStringa(string res)
        {
            Management.SetSetting(SfctTicketSettingsEnum.FattureAttiveProntePerInvio.ToString(), res);
        }
        private void txtEsiti_RisultatoStringa(string res) {
            Management.SetSetting(SfctTicketSettingsEnum.Esiti.ToString(), res);
        }
        private void txtFatturePassiveRicevute_RisultatoStringa(string res) {
            Management.SetSetting(SfctTicketSettingsEnum.FatturePassiveRicevute.ToString(), res);
        }
        private void TxtConfigurazione_RisultatoStringa(string res)
        {
            Management.SetSetting(SfctTicketSettingsEnum.Configurazione.ToString(), res);
        }
    }
}
