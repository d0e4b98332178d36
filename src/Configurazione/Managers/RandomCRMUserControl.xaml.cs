/*
 * Loads and saves the RandomCRM settings of one ManagementEntity through a WPF user control:
 * connection string, two movement-type lists, company id, three paths and the send start date.
 * Inizialize stores the entity and fills each field from its setting, falling back to the defaults
 * given in the GetSetting calls. Each result handler then writes its field back with SetSetting
 * under the matching RandomCRMSettingsEnum key. Management is only assigned in Inizialize, so it
 * must be called before any handler runs.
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
	/// Logica di interazione per RandomCRMUserControl.xaml
	/// </summary>
	public partial class RandomCRMUserControl : UserControl
	{
		const string dtFormat = "yyyy-MM-dd HH:mm:ss.fff";
		ManagementEntity Management;


		public RandomCRMUserControl()
		{
			InitializeComponent();
		}

		public void Inizialize(ManagementEntity management)
		{
			Management = management;

			txtConnectionString.Value = Management.GetSetting(RandomCRMSettingsEnum.RandomCRM_ConnectionString.ToString(), string.Empty);
			txtTipiMovimento.Value = Management.GetSetting(RandomCRMSettingsEnum.RandomCRM_TipiMovimentoFattura.ToString(), @"0, 14, 15, 16,-1");
			txtTipiMovimentoNDC.Value = Management.GetSetting(RandomCRMSettingsEnum.RandomCRM_TipiMovimentoNDC.ToString(), "14");
			// The id is read with an integer default of 1 and turned into text for the field; the
			// handler below stores it back as an integer.
			txtIDAzienda.Value = Management.GetSetting(RandomCRMSettingsEnum.RandomCRM_IdAzienda.ToString(), 1).ToString();
			txtFattureAttiveInviate.Value = Management.GetSetting(RandomCRMSettingsEnum.RandomCRM_ExportFattureEmesse.ToString(), string.Empty);
			txtEsiti.Value = Management.GetSetting(RandomCRMSettingsEnum.RandomCRM_ImportEsiti.ToString(), string.Empty);
			txtFatturePassiveRicevute.Value = Management.GetSetting(RandomCRMSettingsEnum.RandomCRM_ImportFattureRicevute.ToString(), string.Empty);

			var dtStr = Management.GetSetting(RandomCRMSettingsEnum.RandomCRM_DataInizioInvioFatture.ToString(), string.Empty);
			// When the start date is missing, today at midnight is both shown and saved at once,
			// so later reads find a value.
			if (string.IsNullOrWhiteSpace(dtStr))
			{
				// Data di iniziodi ultimogiorno corrente
				dtStr = DateTime.Now.Date.ToSQLiteDateTimeStr();
				CalDataInvio_DataModificata(dtStr.ToDateTimeFromSQLite());
			}
			calDataInvio.Initialize(@"Data inizio invio fatture", dtStr.ToDateTimeFromSQLite(), null, HorizontalAlignment.Left,
				VerticalAlignment.Top);
			// Subscribing after Initialize keeps any event raised during calendar setup away from
			// the handler.
			calDataInvio.DataModificata += CalDataInvio_DataModificata;
		}
		
		private void CalDataInvio_DataModificata(DateTime data)
		{
			Management.SetSetting(RandomCRMSettingsEnum.RandomCRM_DataInizioInvioFatture.ToString(), data.ToString(dtFormat, CultureInfo.InvariantCulture));
		}

		private void txtConnectionString_RisultatoStringa(string res)
		{
			Management.SetSetting(RandomCRMSettingsEnum.RandomCRM_ConnectionString.ToString(), res);
		}

		private void txtTipiMovimento_RisultatoStringa(string res)
		{
			Management.SetSetting(RandomCRMSettingsEnum.RandomCRM_TipiMovimentoFattura.ToString(), res);
		}

		private void txtTipiMovimentoNDC_RisultatoStringa(string res)
		{
			Management.SetSetting(RandomCRMSettingsEnum.RandomCRM_TipiMovimentoNDC.ToString(), res);
		}

		private void txtIDAzienda_RisultatoIntero(double? res)
		{
			// A cleared field falls back to 1, matching the read default; other values are
			// truncated toward zero by the cast, so 3.9 is stored as 3.
			Management.SetSetting(RandomCRMSettingsEnum.RandomCRM_IdAzienda.ToString(), res == null ? 1 : (int)res);
		}

		private void txtFattureAttiveInviate_RisultatoStringa(string res)
		{
			Management.SetSetting(RandomCRMSettingsEnum.RandomCRM_ExportFattureEmesse.ToString(), res);
		}

		private void txtEsiti_RisultatoStringa(string res)
		{
			Management.SetSetting(RandomCRMSettingsEnum.RandomCRM_ImportEsiti.ToString(), res);
		}

		private void txtFatturePassiveRicevute_RisultatoStringa(string res)
		{
			Management.SetSetting(RandomCRMSettingsEnum.RandomCRM_ImportFattureRicevute.ToString(), res);
		}
	}
}
