/*
 * Static helpers shared by the whole program around one Manage instance, which MainWindow creates
 * and assigns. InizializeManagement must run before the channel getters and setters, because it
 * creates the registry helper they rely on. The timer methods forward to Management, and
 * DisattivaTimers also waits for a running background task. Errors are routed through
 * ExceptionHandler, which logs them and shows a modal window.
 */
using PrileLix.FatturazioneElettronica.Management;
using System;
using System.Windows;
using System.Windows.Controls;
using UserUtility.Windows;
using System.Drawing.Imaging;
using System.Windows.Threading;
using System.Threading;
using PrileLix.FatturazioneElettronica.Common.Log;
using PrileLix.FatturazioneElettronica.Common.Classes;
using PrileLix.RandomUpdater;
using PrileLix.FatturazioneElettronica.LocalDatabase;

namespace PrileLix.ObbeRex
{
    class MainClass
    {
        /// <summary>
        /// Assigned from outside; only ExceptionHandler checks it for null, so every other method
        /// needs it set first.
        /// </summary>
        public static Manage Management;
        public static WaitWindow waitWindow = new WaitWindow();       
        public static RegistryHelper registryHelper { get; private set; }

        #region METODI

        public static void InizializeManagement()
        {
            registryHelper = new RegistryHelper(RegistryHelper.RootKeys.HKEY_CURRENT_USER, @"Software\PrileLix\EllaVelFatturazioneElettronica");
            Management.Inizialize();
        }

        public static int GetLastUsedChanel()
        {
            // Reads LastChanel from the key root, with 0 passed as the fallback value.
            return registryHelper.ReadValue("", "LastChanel", 0);
        }

        public static void SetLastUsedChanel(int chanelID)
        {
            registryHelper.Write("", "LastChanel", chanelID);
        }

        public static void InizializeTimers()
        {
            Management.InizializeTimerAutomatismi();
        }

        public static void AttivaTimers()
        {
            Management.AttivaTimerAutomatismi();
        }

        public static void DisattivaTimers()
        {
            Management.DisattivaTimerAutomatismi();
            // Waits for the background task while pumping the dispatcher every 500 ms. The task's
            // handlers call Dispatcher.Invoke onto this UI thread, so blocking without pumping
            // would deadlock.
            while (Management.BackgroundTaskTimerIsBusy)
            {
                Thread.Sleep(500);
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
        }

        public static void ExceptionHandler(Exception ex)
        {
            try
            {
                Management?.LogMessage(ex.ToString());
                ShowMessagge(ex.Message);
            }
            catch (Exception excp)
            {
                Management?.LogMessage(excp.ToString());
                MessageBox.Show(excp.ToString());
            }
        }

        public static void ShowMessagge(string msg, string title = "Dettagli dell'errore")
        {
            MessageBoxErrorInfoWindow err = new MessageBoxErrorInfoWindow();
            err.Initialize(msg, title);
            err.ShowDialog();
        }

        public static void ActualWithTabItem(TabControl tabControlMenu)
        {
            foreach (var item in tabControlMenu.Items)
            {
                TabItem tab = (TabItem)item;
                // Splits the width evenly after a 5-pixel margin: with ActualWidth 505 and 5 tabs,
                // each tab gets (505-5)/5 = 100. Any item that is not a TabItem makes the cast
                // throw.
                tab.Width = ((tabControlMenu.ActualWidth - 5) / tabControlMenu.Items.Count);

            }
        }

        public static void DoEvents()
        {
            // Running an empty action synchronously at Background priority first drains the
            // pending dispatcher work of higher priority.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        public static void CloseApp()
        {
            // Mutexes are released first, because Environment.Exit ends the process without normal
            // window closing.
            Management.ChannelsManagement.DisposeAllMutex();
            Environment.Exit(0);
        }

        #endregion
    }
}
