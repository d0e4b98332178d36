/*
 * Loads and saves the OctopusDotNet settings of one ManagementEntity through a WPF user control.
 * Inizialize stores the entity and fills the connection string field and three path fields from
 * their settings, with an empty-string default. It also prepares the send start date, and each
 * change handler then writes its value back with SetSetting. The path fields report changes
 * through OnPropertyChangedEventArgs rather than a string result, so their handlers read
 * e.NewValue. Management is only assigned in Inizialize, so it must be called before any handler
 * runs.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using PrileLix.FatturazioneElettronica.Common;
using UserUtility.Common;
using UserUtility.Controlli;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;

namespace PrileLix.ObbeRex.Configurazione.Managers
{
	/// <summary>
	/// Logica di interazione per OctopusNetUserControl.xaml
	/// </summary>
	public partial class OctopusNetUserControl : UserControl
	{
		/// <summary>
		/// Invariant layout for the stored start date; a date picked at midnight is written with a
		/// 00:00:00.000 time part.
		/// </summary>
		const string dtFormat = "yyyy-MM-dd HH:mm:ss.fff";
		ManagementEntity Management;


		public OctopusNetUserControl()
		{
			InitializeComponent();
		}

		public void Inizialize(ManagementEntity management)
		{
			Management = management;

			txtConnectionString.Value = Management.GetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_ConnectionString.ToString(), string.Empty);
			txtFattureAttiveInviate.Path = Management.GetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_ExportFattureEmesse.ToString(), string.Empty);
			txtEsiti.Path = Management.GetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_ImportEsiti.ToString(), string.Empty);
			txtFatturePassiveRicevute.Path = Management.GetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_ImportFattureRicevute.ToString(), string.Empty);

			var dtStr = Management.GetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_DataInizioInvioFatture.ToString(), string.Empty);
			// For an empty or whitespace setting, default to today at midnight and persist it
			// immediately through the same handler used for user changes.
			if (string.IsNullOrWhiteSpace(dtStr))
			{
				// Data di iniziodi ultimogiorno corrente
				dtStr = DateTime.Now.Date.ToSQLiteDateTimeStr();
				CalDataInvio_DataModificata(dtStr.ToDateTimeFromSQLite());
			}
			calDataInvio.Initialize(@"Data inizio invio fatture", dtStr.ToDateTimeFromSQLite(), null, HorizontalAlignment.Left, VerticalAlignment.Top);
			calDataInvio.DataModificata += CalDataInvio_DataModificata;
		}
		
		private void CalDataInvio_DataModificata(DateTime data)
		{
			Management.SetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_DataInizioInvioFatture.ToString(), data.ToString(dtFormat, CultureInfo.InvariantCulture));
		}

		private void txtConnectionString_RisultatoStringa(string res)
		{
			Management.SetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_ConnectionString.ToString(), res);
		}

		private void TxtFattureAttiveInviate_OnTextChanged(object sender, OnPropertyChangedEventArgs e)
		{
			// The cast throws if NewValue is not a string; a null NewValue is stored as null.
			Management.SetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_ExportFattureEmesse.ToString(), (string)e.NewValue);
		}

		private void TxtEsiti_OnTextChanged(object sender, OnPropertyChangedEventArgs e)
		{
			Management.SetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_ImportEsiti.ToString(), (string)e.NewValue);
		}

		private void TxtFatturePassiveRicevute_OnTextChanged(object sender, OnPropertyChangedEventArgs e)
		{
			Management.SetSetting(OctopusDotNetSettingsEnum.OctopusDotNet_ImportFattureRicevute.ToString(), (string)e.NewValue);
		}
	}
}
