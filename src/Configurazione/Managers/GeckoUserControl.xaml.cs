/*
 * Loads and saves the Gecko connection and path settings of one ManagementEntity through a WPF
 * user control. Inizialize stores the entity and fills each text field from its setting, with an
 * empty-string default. It also prepares the send start date calendar. After that, each edit
 * handler writes its field straight back with SetSetting under the matching GeckoSettingsEnum key.
 * Management is only assigned in Inizialize, so it must be called before any handler runs.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using PrileLix.FatturazioneElettronica.Common;
using UserUtility.Controlli;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;

namespace PrileLix.ObbeRex.Configurazione.Managers
{
	/// <summary>
	/// Logica di interazione per GeckoUserControl.xaml
	/// </summary>
	public partial class GeckoUserControl : UserControl
	{
		/// <summary>
		/// Invariant-culture layout used when writing the send start date, so the stored text does
		/// not depend on the user's regional settings.
		/// </summary>
		const string dtFormat = "yyyy-MM-dd HH:mm:ss.fff";
		ManagementEntity Management;


		public GeckoUserControl()
		{
			InitializeComponent();
		}

		public void Inizialize(ManagementEntity management)
		{
			Management = management;

			txtConnectionString.Value = Management.GetSetting(GeckoSettingsEnum.Gecko_ConnectionString.ToString(), string.Empty);
			txtFattureAttiveInviate.Value = Management.GetSetting(GeckoSettingsEnum.Gecko_ExportFattureEmesse.ToString(), string.Empty);
			txtEsiti.Value = Management.GetSetting(GeckoSettingsEnum.Gecko_ImportEsiti.ToString(), string.Empty);
			txtFatturePassiveRicevute.Value = Management.GetSetting(GeckoSettingsEnum.Gecko_ImportFattureRicevute.ToString(), string.Empty);

			var dtStr = Management.GetSetting(GeckoSettingsEnum.Gecko_DataInizioInvioFatture.ToString(), string.Empty);
			// When no start date is stored yet, today's date at midnight is used and written back
			// at once, so the setting exists even if the user never touches the calendar.
			if (string.IsNullOrWhiteSpace(dtStr))
			{
				// Data di iniziodi ultimogiorno corrente
				dtStr = DateTime.Now.Date.ToSQLiteDateTimeStr();
				CalDataInvio_DataModificata(dtStr.ToDateTimeFromSQLite());
			}
			calDataInvio.Initialize(@"Data inizio invio fatture", dtStr.ToDateTimeFromSQLite(), null, HorizontalAlignment.Left,
				VerticalAlignment.Top);
			// Subscribed only after Initialize, so any DataModificata raised while the calendar is
			// being set up does not reach the handler.
			calDataInvio.DataModificata += CalDataInvio_DataModificata;
		}
		
		private void CalDataInvio_DataModificata(DateTime data)
		{
			Management.SetSetting(GeckoSettingsEnum.Gecko_DataInizioInvioFatture.ToString(), data.ToString(dtFormat, CultureInfo.InvariantCulture));
		}

		private void txtConnectionString_RisultatoStringa(string res)
		{
			Management.SetSetting(GeckoSettingsEnum.Gecko_ConnectionString.ToString(), res);
		}

		private void txtFattureAttiveInviate_RisultatoStringa(string res)
		{
			Management.SetSetting(GeckoSettingsEnum.Gecko_ExportFattureEmesse.ToString(), res);
		}

		private void txtEsiti_RisultatoStringa(string res)
		{
			Management.SetSetting(GeckoSettingsEnum.Gecko_ImportEsiti.ToString(), res);
		}

		private void txtFatturePassiveRicevute_RisultatoStringa(string res)
		{
			Management.SetSetting(GeckoSettingsEnum.Gecko_ImportFattureRicevute.ToString(), res);
		}

	}
}
