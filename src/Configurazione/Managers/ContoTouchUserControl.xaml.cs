/*
 * Links a form of ContoTouch settings to a ManagementEntity. Inizialize reads each setting, using
 * the name of its ContoTouchSettingsEnum member as the key, into a text field or the calendar. The
 * handlers then write each change straight back with SetSetting under that same key. Inizialize
 * must run before any handler, because Management stays null until it is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;
using PrileLix.FatturazioneElettronica.Common;
using UserUtility.Controlli;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;

namespace PrileLix.ObbeRex.Configurazione.Managers
{
    public partial class ContoTouchUserControl : UserControl
    {
        /// <summary>
        /// Storage format for the start date, applied with the invariant culture so the stored text
        /// does not follow the user's locale; a date at midnight is stored with time part
        /// 00:00:00.000.
        /// </summary>
        const String dtFormat = "yyyy-MM-dd HH:mm:ss.fff";

        ManagementEntity Management;

        public ContoTouchUserControl()
        {
            InitializeComponent();
        }

        public void Inizialize(ManagementEntity management)
        {
            this.Management = management;

            this.txtConnectionString.Value = Management.GetSetting(ContoTouchSettingsEnum.ConnectionString.ToString());
            this.txtConfigurazione.Value = Management.GetSetting(ContoTouchSettingsEnum.Configurazione.ToString());
            this.txtFattureAttiveInviate.Value = Management.GetSetting(ContoTouchSettingsEnum.FattureAttiveInviate.ToString());
            this.txtEsiti.Value = Management.GetSetting(ContoTouchSettingsEnum.Esiti.ToString());
            this.txtFatturePassiveRicevute.Value = Management.GetSetting(ContoTouchSettingsEnum.FatturePassiveRicevute.ToString());

            // A null, empty or whitespace-only value counts as unset: today's date at midnight is
            // turned into the SQLite string form, parsed back and saved through the calendar's own
            // handler, so the stored setting and the calendar start from the same value.
            var data = Management.GetSetting(ContoTouchSettingsEnum.DataInizioInvioFatture.ToString());
            if (String.IsNullOrWhiteSpace(data))
            {
                data = DateTime.Now.Date.ToSQLiteDateTimeStr();
                CalDataInvio_DataModificata(data.ToDateTimeFromSQLite());
            }

            this.calDataInvio.Initialize("Data inizio invio fatture", data.ToDateTimeFromSQLite(), null, HorizontalAlignment.Left, VerticalAlignment.Top);
            // Attached only after the calendar has its starting date; every later change is then
            // saved by CalDataInvio_DataModificata.
            this.calDataInvio.DataModificata += CalDataInvio_DataModificata;
        }

        void CalDataInvio_DataModificata(DateTime data)
        {
            // Writes the date under DataInizioInvioFatture as text in dtFormat, replacing any
            // earlier value.
            Management.SetSetting(ContoTouchSettingsEnum.DataInizioInvioFatture.ToString(), data.ToString(dtFormat, System.Globalization.CultureInfo.InvariantCulture));
        }


        private void txtConnectionString_RisultatoStringa(String res)
        {
            // Stores the field's result unchanged under the ConnectionString key, with no check of
            // its content.
            Management.SetSetting(ContoTouchSettingsEnum.ConnectionString.ToString(), res);
        }

        private void txtFattureAttiveInviate_RisultatoStringa(String res)
        {
            Management.SetSetting(ContoTouchSettingsEnum.FattureAttiveInviate.ToString(), res);
        }

        private void txtEsiti_RisultatoStringa(String res)
        {
            Management.SetSetting(ContoTouchSettingsEnum.Esiti.ToString(), res);
        }

        private void txtFatturePassiveRicevute_RisultatoStringa(String res)
        {
            Management.SetSetting(ContoTouchSettingsEnum.FatturePassiveRicevute.ToString(), res);
        }

        private void TxtConfigurazione_RisultatoStringa(string res)
        {
            // Same pattern as the other text handlers: the Configurazione key receives the field's
            // string as given.
            Management.SetSetting(ContoTouchSettingsEnum.Configurazione.ToString(), res);
        }
    }
}
