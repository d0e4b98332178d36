/*
 * Edits four folder settings, for files to send, files to receive, sent files and bill statuses,
 * each stored under the name of its XMLFileSettingsEnum value. Inizialize loads the saved paths
 * into the pickers, passing an empty string as the default. Each picker's change handler writes
 * the new path back at once. Inizialize must run before any path changes, since the handlers use
 * the Management it stores.
 */
using System.IO;
using PrileLix.ObbeRex.Classes;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using UserUtility.Common;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;
using UserUtility.UserControls;
using System.Windows;
using System.Windows.Controls;


namespace PrileLix.ObbeRex.Configurazione.Managers
{
    /// <summary>
    /// Logica di interazione per XMLUserControl.xaml
    /// </summary>
    public partial class XMLUserControl : UserControl
    {
        private ManagementEntity Management;

        public XMLUserControl()
        {
            InitializeComponent();
        }

        public void Inizialize(ManagementEntity management)
        {
            // Stored before the paths are set, so any change handler raised by these assignments
            // already has it.
            Management = management;
            txtCartellaInvio.Path = Management.GetSetting(XMLFileSettingsEnum.CartellaInvio.ToString(), string.Empty);
            txtCartellaDaRicevere.Path = Management.GetSetting(XMLFileSettingsEnum.CartellaDaRicevere.ToString(), string.Empty);
            txtCartellainviati.Path = Management.GetSetting(XMLFileSettingsEnum.CartellaInviati.ToString(), string.Empty);
            txtCartellaStati.Path = Management.GetSetting(XMLFileSettingsEnum.CartellastatiFattura.ToString(), string.Empty);
        }

        private void TxtCartellaInvio_OnTextChanged(object sender, OnPropertyChangedEventArgs e)
        {
            // The cast throws when NewValue is not a string; a null value passes through to
            // SetSetting.
            Management.SetSetting(XMLFileSettingsEnum.CartellaInvio.ToString(), (string)e.NewValue);
        }

        private void TxtCartellainviati_OnTextChanged(object sender, OnPropertyChangedEventArgs e)
        {
            Management.SetSetting(XMLFileSettingsEnum.CartellaInviati.ToString(), (string)e.NewValue);
        }
        private void TxtCartellaStati_OnTextChanged(object sender, OnPropertyChangedEventArgs e)
        {
            Management.SetSetting(XMLFileSettingsEnum.CartellastatiFattura.ToString(), (string)e.NewValue);
        }
        private void TxtCartellaDaRicevere_OnTextChanged(object sender, OnPropertyChangedEventArgs e)
        {
            Management.SetSetting(XMLFileSettingsEnum.CartellaDaRicevere.ToString(), (string)e.NewValue);
        }
    }
}
