/*
 * Hosts the configuration screen: the constructor passes one DB instance to the two embedded
 * settings controls, and when the tab control loads it is handed to MainClass.ActualWithTabItem,
 * with any exception routed to MainClass.ExceptionHandler.
 */
using PrileLix.ObbeRex.Configurazione;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.LocalDatabase;
using System;
using System.Windows;
using System.Windows.Controls;
using UserUtility.Controlli;

namespace PrileLix.ObbeRex
{
    /// <summary>
    /// Logica di interazione per ConfigurazioniWindow.xaml
    /// </summary>
    public partial class ConfigurazioniWindow : Window
    {
        /// <summary>
        /// Kept from the constructor argument; both embedded controls receive this same instance.
        /// </summary>
        private DB Settings;

        public ConfigurazioniWindow(DB settings)
        {
            InitializeComponent();
            Settings = settings;

            ucSettings.Inizialize(settings);

            ucEmailCofig.Inizialize(settings);
        }

        private void tbMain_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainClass.ActualWithTabItem(tbMain);
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }
    }
}
