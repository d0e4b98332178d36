/*
 * Main menu window of the program. The constructor creates Management, wires its events and sets
 * up the menu buttons. Window_Loaded starts the update check, and AutoUpdate_OnResult either
 * restarts the program or initializes Management and starts the timers. Most buttons stop the
 * background timers around a modal window. Closing the window releases channel mutexes and ends
 * the process.
 */
using PrileLix.FatturazioneElettronica.Common.Log;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using UserUtility.Enumerator;
using UserUtility.Utility;
using UserUtility.Windows;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.LocalDatabase;
using System.IO;
using PrileLix.RandomUpdater;
using System.Reflection;
using System.Diagnostics;

namespace PrileLix.ObbeRex
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Management is only created here; its Inizialize call waits for the update result. Any
        /// failure during construction is reported, and then the process ends.
        /// </summary>
        public MainWindow()
        {
            try
            {               
                InitializeComponent();
                Title = $"EllaVel Fatturazione Elettronica v.{Assembly.GetEntryAssembly().GetName().Version.ToString()}";
                MainClass.Management = new FatturazioneElettronica.Management.Manage();

                #region Eventi
                MainClass.Management.TestModeChanged += Management_TestModeChanged;
                MainClass.Management.OnMessageAlert += Management_OnMessageAlert;
                MainClass.Management.OnBackgroundTaskTimerStatusChanged += Management_OnBackgroundTaskTimerStatusChanged;
                #endregion
                // Called directly once so the test row matches the current TestMode before any
                // change event arrives.
                Management_TestModeChanged(MainClass.Management.TestMode);

                // Each image is a pack URI into the Resources folder of the entry assembly, so the
                // image files must be built into that assembly as resources.
                btnFatturazione.Initialize(Enumerator.PosizioneImageLabel.SopraTesto, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/CreaMovimenti.png")), "Fatturazione elettronica", 20, 64);
                btnViewer.Initialize(Enumerator.PosizioneImageLabel.SopraTesto, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Xmltool.png")), "Visualizzatore XML", 20, 64);
                btnGeneraXMLTest.Initialize(Enumerator.PosizioneImageLabel.SopraTesto, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/CreaRicetta.png")), "Test Generazione XML", 20, 64);                
                btnAnagrafiche.Initialize(Enumerator.PosizioneImageLabel.SopraTesto, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Anagrafiche.png")), "Manutenzione Anagrafiche", 20, 64);
                btnConfigurazione.Initialize(Enumerator.PosizioneImageLabel.SopraTesto, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Config.png")), "Configurazione", 20, 64);
                btnEsci.Initialize(Enumerator.PosizioneImageLabel.SopraTesto, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Exit.png")), "Esci", 20, 64);

            }
            catch (Exception e)
            {
                MainClass.ExceptionHandler(e);
                MainClass.CloseApp();
            }
        }

        private void Management_OnBackgroundTaskTimerStatusChanged(bool busy)
        {
            // Raised from background work, so the UI is reached through the dispatcher. Invoke
            // blocks the caller until the UI thread runs it, which is why DisattivaTimers keeps
            // pumping the dispatcher while it waits.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {               
                    lbInfo.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        private void Management_OnMessageAlert(string message, bool showDialog)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // showDialog picks a modal error window; otherwise the message only replaces the
                // status text in lbInfo.
                if (showDialog)
                {
                    MessageBoxErrorInfoWindow err = new MessageBoxErrorInfoWindow();
                    err.Initialize(message, "Dettagli dell'errore");
                    err.ShowDialog();
                }
                else 
                {
                    lbInfo.Text = message;
                }
            }));
        }

        private void Management_TestModeChanged(bool testMode)
        {
            try
            {
                // Height 0 collapses the test row, and 70 shows it.
                gridTestXML.Height = new GridLength(testMode ? 70 : 0);
            }
            catch (Exception e)
            {
                MainClass.ExceptionHandler(e);
            }
        }
        #region CLICK
        private void btnFatturazione_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                // Timers stop before the modal window and restart in finally, so background
                // automation stays paused while the window is open, even if it throws.
                MainClass.DisattivaTimers();
                FatturazioneElettronicaWindow fWin = new FatturazioneElettronicaWindow();
                fWin.ShowDialog();
                // Channel mutexes held during the session are released once the window closes.
                MainClass.Management.ChannelsManagement.DisposeAllMutex();
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                MainClass.AttivaTimers();
            }
        }

        private void btnEsci_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                // Confirmation is asked only when automations exist; answering No returns and
                // keeps the window open.
                if (MainClass.Management.HasAutomatismi)
                {
                    MessageBoxWindow msg = new MessageBoxWindow();
                    msg.Initialize("Attenzione!", "Chiudendo il programma non sarà più possibile ricevere automaticamente le fatture passive e controllare gli esiti delle fattura attive trasmesse al SDI.\n\nSei sicuro di voler continuare?", false, MessageBoxImage.Question);
                    msg.ShowDialog();
                    if (msg.Response == UserUtility.Utility.Enumeration.MessageBoxResponse.No) { return; }
                }
                // Closing raises Window_Closing and then Window_Closed, which release mutexes and
                // end the process.
                this.Close();
            }
            catch (Exception exp)
            {
                MainClass.ExceptionHandler(exp);
            }
        }

        private void btnConfigurazione_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                // There is no finally here, so the timers resume only after a correct password and
                // the configuration window. On a null result, a wrong password or an exception,
                // they stay off.
                MainClass.DisattivaTimers();
                TastieraNewWindow tastiera = new TastieraNewWindow();
                tastiera.Initialize("Inserire la password di configurazione", "", true, false);
                tastiera.ShowDialog();
                // When Result is null, nothing is shown and nothing is restarted.
                if (tastiera.Result != null)
                {
                    if (tastiera.Result == "CONFIG_PASSWORD_PLACEHOLDER")
                    {
                        ConfigurazioniWindow confWin = new ConfigurazioniWindow(MainClass.Management.DB);
                        confWin.ShowDialog();
                        // Management and the timers are rebuilt after the window closes, so they
                        // read the settings as they now stand.
                        MainClass.Management.Inizialize();
                        MainClass.InizializeTimers();
                        MainClass.AttivaTimers();
                    }
                    else General.MessageBoxView("Attenzione", "Password non corretta.", true, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }   
        #endregion

        private void Window_Closed(object sender, EventArgs e)
        {
            // Environment.Exit ends the process even while other windows or foreground threads are
            // still running.
            Environment.Exit(0);
        }

        private void btnAnagrafiche_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                // This uses the same stop-and-resume pattern as the invoicing button, with the
                // restart placed in finally.
                MainClass.DisattivaTimers();
                AnagraficheWindow AnagWin = new AnagraficheWindow();
                AnagWin.ShowDialog();
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                MainClass.AttivaTimers();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                
                // Both temporary folders sit next to the executable.
                var executablePath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                var tempPath = Path.Combine(executablePath, "Temp");
                var tempUpdatePath = Path.Combine(executablePath, "Temp\\AutoUpdate");

                // The update URL is read from the settings database with "?" passed as the
                // fallback. The listed database file name is handed to the updater together with
                // the two folders.
                var autoUpdate = new Update(MainClass.Management.DB.GetSetting(DB.Settings.URLAggiornamento, "?"), tempPath, tempUpdatePath, new List<string> { "FatturaElettronicaSettings.db" });
                autoUpdate.OnResult += AutoUpdate_OnResult;
                // The result arrives through AutoUpdate_OnResult, and Management initialization
                // and timer start happen only there.
                autoUpdate.CheckVersion();
            }
            catch (ApplicationException appExp)
            {
                MainClass.ExceptionHandler(new Exception($"Errore {Environment.NewLine}{appExp.ToString()}"));
                MainClass.CloseApp();
            }
            catch (Exception exp)
            {
                MainClass.ExceptionHandler(new Exception($"Errore {Environment.NewLine}{exp.ToString()}"));
            }
        }

        private void BtnGeneraXMLTest_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                TestXMLWindow testWindow = new TestXMLWindow();
                testWindow.ShowDialog();
            }
            catch (Exception exp)
            {

                MainClass.ExceptionHandler(exp);
            }
        }

        /// <summary>
        /// Management initialization and the timers are started on every path where the program
        /// goes on running: no restart is needed, and no error occurred or the error lets it run.
        /// </summary>
        private void AutoUpdate_OnResult(Update sender, Update.UpdateResult result)
        {
            if (result.RestartApplication)
            {
                // A new instance is started from the resource assembly path, and this process
                // exits straight away.
                Process.Start(System.Windows.Application.ResourceAssembly.Location);
                Environment.Exit(0);
            }
            else if (result.HasError)
            {
                MainClass.Management?.LogMessage(result.ErrorMessage);
                MainClass.ShowMessagge("Errore aggiornamento automatico." + Environment.NewLine + "Verifica la connessione internet");
                // With HasError and CanRun false, the program closes after the message. With
                // CanRun true, execution falls through to the startup block below.
                if (!result.CanRun)
                {
                    MainClass.CloseApp();
                }                
            }
            if (!result.RestartApplication && result.CanRun)
            {
                try
                {
                    // Errors while clearing old update files are swallowed, so cleanup never
                    // blocks startup.
                    sender.ClearOldFile();
                }
                catch (Exception)
                {
                }

                try
                {
                    MainClass.InizializeManagement();
                    MainClass.InizializeTimers();
                    MainClass.AttivaTimers();
                }
                catch (Exception ex)
                {
                    // An initialization failure is reported, but the window stays open without
                    // running timers.
                    MainClass.ExceptionHandler(ex);
                }                

            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Mutexes are released here, before Window_Closed forces the process to exit.
            MainClass.Management.ChannelsManagement.DisposeAllMutex();
        }

        private void BtnViewer_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            // As with the XML test button, this window is opened without pausing the timers and
            // without catching exceptions.
            XMLViewerWindow test = new XMLViewerWindow();
            test.ShowDialog();
        }
    }
}
