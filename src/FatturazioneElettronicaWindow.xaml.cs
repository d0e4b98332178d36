/*
 * Runs a WPF window for electronic invoices over one communication channel at a time (a
 * ConfigurazioneItem). It has tabs for outgoing invoices (a to-send list, the unclosed outcome
 * states and a full outcome list) and for incoming invoices (headers downloaded from the
 * intermediary and records already stored). The constructor sets up only the tabs
 * MainClass.Management reports as configured, and handlers read the current channel through
 * CanaleSelezionato, so a channel change clears the grids and reloads what the new channel
 * supports. Grid reloads query Management on a new thread and assign ItemsSource back through the
 * dispatcher. Batch actions instead loop on the UI thread behind a cancellable ProgressBarWindow
 * with the window disabled, and those that talk to the intermediary open a connection and close it
 * in finally.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrileLix.FatturazioneElettronica.Management;
using PrileLix.FatturazioneElettronica.Management.Classes;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Common;
using UserUtility.Controlli;
using PrileLix.FatturazioneElettronica.Common.Results;
using UserUtility.Windows;
using UserUtility.Enumerator;
using PrileLix.FatturazioneElettronica.LocalDatabase.Classes;
using System.Threading;
using static UserUtility.Utility.Enumeration;
using PrileLix.ObbeRex.Classes;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.ObbeRex.UserControls;
using System.Windows.Threading;

namespace PrileLix.ObbeRex
{
    public partial class FatturazioneElettronicaWindow : Window
    {
        /// <summary>
        /// Filter for the full outcome list, turned by RefreshEsitiAll into an int list for
        /// GetListaEsitiAll; null means no state list is passed. It starts as the archived states
        /// set labelled "Esiti positivi" and is replaced by BtnStatiListaCompleta_Risultato.
        /// </summary>
        StatiList RisultatoStato = null;
        #region PROP

        /// <summary>
        /// The channel chosen in btnCanale, or null when nothing, or something that isn't a
        /// ConfigurazioneItem, is selected; most actions check it and its Invio/Ricezione flags
        /// before calling Management.
        /// </summary>
        public ConfigurazioneItem CanaleSelezionato { get { return btnCanale.SelectedItem as ConfigurazioneItem; } }

        #endregion

        public FatturazioneElettronicaWindow()
        {
            InitializeComponent();

            // Must run before the first use of MainClass.Management below, since the channel list,
            // the feature checks and the initial refreshes all go through it.
            MainClass.InizializeManagement();
            btnEsci.Initialize(Enumerator.PosizioneImageLabel.SolaImmagine, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Exit.png")), "Esci", 20, 64, HorizontalAlignment.Left, null, null, null, false);
            btnCanale.Initialize("Canale Comunicazione", string.Empty, null, Utils.ManagementTypes, null, 20, 200, false, false);
            // Risultato reloads the grids after a change; RisultatoChanging is wired too so a busy
            // channel can be refused before it becomes current.
            btnCanale.Risultato += BtnCanale_Risultato;
            btnCanale.RisultatoChanging += BtnCanale_RisultatoChanging;
            // Restores the channel saved by SetLastUsedChanel in BtnCanale_Risultato; the refresh
            // calls below read CanaleSelezionato, so this has to come first.
            btnCanale.SelectedItem = MainClass.Management.GetConfigurazioneItem(MainClass.GetLastUsedChanel());
            // The outgoing tab and its controls are initialized only when sending is configured;
            // otherwise the tab is collapsed and the incoming tab is selected.
            if (MainClass.Management.HasInvioConfigurato)
            {
                btnInvioFatture.Initialize(Enumerator.PosizioneImageLabel.SolaImmagine, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Indietro.png")), "Invio", 20, 64, HorizontalAlignment.Left, null, null, null, false);
                btnRefreshFattureInvio.Initialize(Enumerator.PosizioneImageLabel.SolaImmagine, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Unione.png")), "Aggiorna", 20, 64, HorizontalAlignment.Left, null, null, null, false);
                // The cut-off date of the to-send list starts at now; RefreshFattureInvio returns
                // without loading while this control has no value.
                calFattureInvio.Initialize("Visualizza fatture fino alla data", DateTime.Now, null);
                RefreshFattureInvio();
                btnCheckStati.Initialize(Enumerator.PosizioneImageLabel.SolaImmagine, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Unione.png")), "Verifica esiti", 20, 64, HorizontalAlignment.Left, null, null, null, false);
                btnRimandaFattura.Initialize(Enumerator.PosizioneImageLabel.SolaImmagine, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Cancella.png")), "Cancella invio", 20, 64, HorizontalAlignment.Left, null, null, null, false);
                // The full outcome list starts on the last day: Dal is one day before now and Al
                // is now.
                calListaCompletaDal.Initialize("Dal", DateTime.Now.AddDays(-1), null);
                calListaCompletaAl.Initialize("Al", DateTime.Now, null);
                btnStatiListaCompleta.Initialize("Stati", "Esiti positivi", null, Utils.GetListaStatiEsiti, null, 20, 150);
                // Matches the button's initial label "Esiti positivi", so the first
                // RefreshEsitiAll already filters on the archived states before the user picks
                // anything.
                RisultatoStato = new StatiList() { Descrizione = "Esiti positivi", Stati = TipiNotificaHelper.ArchivedStates(), };
                btnStatiListaCompleta.Risultato += BtnStatiListaCompleta_Risultato;
                btnDescrizione.Value = "";
                // RefreshStati also starts RefreshEsitiAll, so this loads both the unclosed states
                // grid and the full outcome list.
                RefreshStati();
            }
            else
            {
                tbFattureAttive.Visibility = Visibility.Collapsed;
                // With the outgoing tab collapsed, selecting the incoming tab makes the current
                // tab a visible one.
                tbFatturePassive.IsSelected = true;
            }

            // Incoming controls are set up only when receiving is configured; otherwise that tab
            // is collapsed.
            if (MainClass.Management.HasRicevimentoConfigurato)
            {
                btnRefreshFatturePassive.Initialize(Enumerator.PosizioneImageLabel.SolaImmagine, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Unione.png")), "Aggiorna", 20, 64, HorizontalAlignment.Left, null, null, null, false);
                btnSalvaFatturePassive.Initialize(Enumerator.PosizioneImageLabel.SolaImmagine, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Reso.png")), "Salva", 20, 64, HorizontalAlignment.Left, null, null, null, false);
                // The download range starts at the last import of incoming invoices when the
                // current channel receives; otherwise it falls back to DateTime.MinValue.
                calFatturePassiveDal.Initialize("Dal", CanaleSelezionato != null && CanaleSelezionato.Ricezione ? (DateTime?)MainClass.Management.GetLastImportazioneFatturePassive(CanaleSelezionato.Id) : DateTime.MinValue);
                calFatturePassiveAl.Initialize("al", DateTime.Now);
                // Chooses which date of the stored invoices the range below filters on, starting
                // on DataRicezioneSdi; RefreshFatturePassiveRicevute casts this selection to
                // TipiDateFatturePassive, so it must hold a value of that type.
                btnTipoDataFiltroFP.Initialize("Filtra per:", string.Empty, null, Utils.GetListaTipiDateFatturePassive, null, 20, 150);
                btnTipoDataFiltroFP.SelectedItem = TipiDateFatturePassive.DataRicezioneSdi;
                // Stored incoming invoices are shown for the last day by default, from one day
                // before now to now.
                calFatturePassiveRicDal.Initialize("Dal", DateTime.Now.AddDays(-1));
                calFatturePassiveRicAl.Initialize("al", DateTime.Now);
                btnCancellaFatturePassive.Initialize(Enumerator.PosizioneImageLabel.SolaImmagine, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Cancella.png")), "Cancella", 20, 64, HorizontalAlignment.Left, null, null, null, false);

            }
            else
            {
                tbFatturePassive.Visibility = Visibility.Collapsed;
            }
        }

        #region EVENT
        /// <summary>
        /// Runs once a new channel has been accepted. All four grids are cleared first so rows of
        /// the previous channel never stay on screen, then only the lists the new channel supports
        /// are reloaded and the choice is stored for the next opening. A null selection leaves
        /// every grid empty and stores nothing.
        /// </summary>
        private void BtnCanale_Risultato(object res)
        {
            try
            {
                dataGridFattureDaInviare.ItemsSource = null;
                dataGridStati.ItemsSource = null;
                dataGridFatturePassive.ItemsSource = null;
                dataGridFatturePassiveRicevute.ItemsSource = null;

                if (CanaleSelezionato == null) return;

                if (CanaleSelezionato.Invio)
                {
                    RefreshFattureInvio();
                    RefreshStati();
                }

                if (CanaleSelezionato.Ricezione)
                {
                    RefreshFatturePassiveRicevute();
                    // Moves the download start to the new channel's last import date, as the
                    // constructor does for the initial channel.
                    calFatturePassiveDal.DataSelezionata = MainClass.Management.GetLastImportazioneFatturePassive(CanaleSelezionato.Id);
                }

                // Read back by GetLastUsedChanel in the constructor the next time the window
                // opens.
                MainClass.SetLastUsedChanel(CanaleSelezionato.Id);
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Asks ChannelsManagement whether the proposed channel is free; when it isn't, its error
        /// message is shown and e.Cancel refuses the change. A null proposed value is never
        /// refused.
        /// </summary>
        private void BtnCanale_RisultatoChanging(object sender, RisultatoChangingEventArgs e)
        {
            if (e.NewValue != null)
            {
                var status = MainClass.Management.ChannelsManagement.IsCanaleFree(((ConfigurazioneItem)e.NewValue).Id);
                if (!status.IsFree)
                {
                    MessageBoxErrorInfoWindow w1 = new MessageBoxErrorInfoWindow();
                    w1.Initialize(status.ErrorMessage, "Dettagli dell'errore");
                    w1.ShowDialog();
                }
                e.Cancel = !status.IsFree;
            }
        }

        /// <summary>
        /// Stores the state filter picked for the full outcome list and reloads it. A selection
        /// made only of Archiviata becomes null, so RefreshEsitiAll passes no state list at all;
        /// any other selection, e.g. Archiviata plus one more state, is kept as it is.
        /// </summary>
        private void BtnStatiListaCompleta_Risultato(object res)
        {
            StatiList stato = (StatiList)res;
            if (stato.Stati.Count == 1 && stato.Stati.Contains(SdiTipoNotificaAREnum.Archiviata)) stato = null;
            RisultatoStato = stato;
            RefreshEsitiAll();
        }

        private void tbMain_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // MainClass.ActualWithTabItem gets the tab control only after it has loaded; any
                // failure goes to ExceptionHandler.
                MainClass.ActualWithTabItem(tbMain);
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        private void btnEsci_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);

            }
        }

        // FATTURE PASSIVE

        private void btnRefreshFatturePassive_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            RefreshFatturePassive();
        }

        /// <summary>
        /// Deletes the selected stored incoming invoice through Management and reloads the stored
        /// list; the selection is passed as it is, so with no row selected CancellaFatturaPassiva
        /// receives null.
        /// </summary>
        private void btnCancellaFatturePassive_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            MainClass.Management.CancellaFatturaPassiva((FatturaPassivaEntity)dataGridFatturePassiveRicevute.SelectedItem);
            RefreshFatturePassiveRicevute();
        }

        /// <summary>
        /// Downloads incoming invoice headers for the Dal–Al range into dataGridFatturePassive. The
        /// wait window is shown on the UI thread and the query runs on a new thread, which hides
        /// the wait window through the dispatcher on success or failure. Nothing happens without a
        /// channel that receives.
        /// </summary>
        private void RefreshFatturePassive()
        {
            if (CanaleSelezionato == null || !CanaleSelezionato.Ricezione) return;
            MainClass.waitWindow.Show();
            // Dal may not be later than the last import, so the range always reaches back to it:
            // if Dal shows today and the last import was three days ago, Dal is moved back three
            // days. If Dal has no value the lifted comparison is false, it stays empty, and the
            // .Value read below throws inside the worker, which reports it through
            // ExceptionHandler.
            var min = MainClass.Management.GetLastImportazioneFatturePassive(CanaleSelezionato.Id);
            if (calFatturePassiveDal.DataSelezionata > min) calFatturePassiveDal.DataSelezionata = min;
            Thread t = new Thread(() =>
            {
                try
                {
                    // The intermediary connection is opened and closed on the worker thread, on
                    // both the success and the failure path.
                    MainClass.Management.ApriConnessioneIntermediarioRicezione(CanaleSelezionato.Id);
                    var res = MainClass.Management.GetFatturePassiveHeaders(CanaleSelezionato.Id, calFatturePassiveDal.DataSelezionata.Value, calFatturePassiveAl.DataSelezionata.Value);
                    // Dispatcher.Invoke waits until the UI thread has assigned the rows, so the
                    // connection is closed only after the grid update.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        dataGridFatturePassive.ItemsSource = res;
                        MainClass.waitWindow.Hide();
                    }));
                    MainClass.Management.ChiudeConnessioneIntermediario(CanaleSelezionato.Id);
                }
                catch (Exception ex)
                {
                    MainClass.Management.ChiudeConnessioneIntermediario(CanaleSelezionato.Id);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainClass.waitWindow.Hide();
                        MainClass.ExceptionHandler(ex);
                    }));
                }
            });
            t.Start();
        }

        /// <summary>
        /// Loads stored incoming invoices for the chosen date kind and Dal–Al range into
        /// dataGridFatturePassiveRicevute. It uses a worker thread and the same wait-window
        /// handling as RefreshFatturePassive, but opens no intermediary connection.
        /// </summary>
        private void RefreshFatturePassiveRicevute()
        {
            if (CanaleSelezionato == null || !CanaleSelezionato.Ricezione) return;
            MainClass.waitWindow.Show();
            Thread t = new Thread(() =>
            {
                try
                {
                    var res = MainClass.Management.GetFatturePassiveRicevuteHeaders(CanaleSelezionato.Id, (TipiDateFatturePassive)btnTipoDataFiltroFP.SelectedItem, calFatturePassiveRicDal.DataSelezionata.Value, calFatturePassiveRicAl.DataSelezionata.Value);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        dataGridFatturePassiveRicevute.ItemsSource = res;
                        MainClass.waitWindow.Hide();
                    }));
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainClass.waitWindow.Hide();
                        MainClass.ExceptionHandler(ex);
                    }));
                }
            });
            t.Start();
        }

        /// <summary>
        /// Saves every downloaded header in dataGridFatturePassive through one intermediary
        /// connection, on the UI thread behind a cancellable progress window. A failing invoice is
        /// recorded and the loop goes on, and all failures are listed together at the end. The
        /// finally block always closes the progress window and the connection and reloads all four
        /// lists before enabling the window again.
        /// </summary>
        private void btnSalvaFatturePassive_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            ProgressBarWindow pb = null;
            try
            {
                if (CanaleSelezionato == null || !CanaleSelezionato.Ricezione) return;
                if (dataGridFatturePassive.ItemsSource == null) return;
                List<string> errori = new List<string>();
                // The array is a fixed snapshot for the loop; the cast needs ItemsSource to be a
                // List<FatturaPassivaHeader>.
                var headers = ((List<FatturaPassivaHeader>)dataGridFatturePassive.ItemsSource).ToArray();
                MainClass.Management.ApriConnessioneIntermediarioRicezione(CanaleSelezionato.Id);
                // The bar's maximum is the header count, e.g. 12 headers give 12 steps, one per
                // pb.Step below.
                pb = new ProgressBarWindow(string.Format("Salva {0} fatture passive", headers.Count()), "", headers.Count(), true);
                pb.Topmost = false;
                // Input to this window stays blocked until the finally block sets IsEnabled back.
                IsEnabled = false;
                pb.Show();
                foreach (var f in headers)
                {
                    pb.SetSubtitle("Salva: " + f);
                    MainClass.DoEvents();
                    try
                    {
                        MainClass.Management.SalvaFatturaPassiva(CanaleSelezionato.Id, f);
                    }
                    catch (Exception ex)
                    {
                        // Failures are caught per invoice, so e.g. two failures out of ten give a
                        // two-line message while the other eight are saved.
                        errori.Add("Errore salvataggio fattura " + f + " - " + ex.Message);
                    }
                    MainClass.DoEvents();
                    pb.Step();
                    // Cancel is checked after each invoice, so the current one always completes
                    // and only the remaining ones are skipped.
                    if (pb.Cancelled) break;
                }
                if (errori.Count > 0)
                {
                    MessageBoxErrorInfoWindow w1 = new MessageBoxErrorInfoWindow();
                    w1.Initialize(string.Join(Environment.NewLine, errori.ToArray()), "Dettagli dell'errore");
                    w1.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                // The null check is needed because the early return above, taken when there is no
                // channel, still runs this finally block.
                if (CanaleSelezionato != null)
                    MainClass.Management.ChiudeConnessioneIntermediario(CanaleSelezionato.Id);
                // These refreshes also run after an early return, e.g. when the grid is empty;
                // each returns by itself when the channel doesn't support its list.
                RefreshFattureInvio();
                RefreshFatturePassiveRicevute();
                RefreshFatturePassive();
                RefreshStati();
                IsEnabled = true;
            }
        }

        // INVIO

        private void btnInvioFatture_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            // Sends the selected invoices of the to-send grid one by one behind a cancellable
            // progress window. These three checks throw before the try, so their exceptions leave
            // the handler instead of reaching ExceptionHandler. InvioFattura reports failure
            // through its Result rather than throwing, and failed sends are gathered into one
            // dialog.
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            if (dataGridFattureDaInviare.ItemsSource == null) throw new Exception("Nessuna fattura da inviare");
            ProgressBarWindow pb = null;
            try
            {
                List<string> errori = new List<string>();
                // Only rows whose Selected flag is set are sent, e.g. 20 rows with 5 ticked send
                // 5; the select and deselect menus below set this flag on every row.
                var fatture = ((List<FatturaHeader>)dataGridFattureDaInviare.ItemsSource).Where(x => x.Selected).ToArray();
                MainClass.Management.ApriConnessioneIntermediarioInvio(CanaleSelezionato.Id);
                pb = new ProgressBarWindow(string.Format("Invio {0} fatture", fatture.Count()), "", fatture.Count(), true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                foreach (var f in fatture)
                {
                    pb.SetSubtitle("Invio: " + f);
                    MainClass.DoEvents();
                    Result result = MainClass.Management.InvioFattura(CanaleSelezionato.Id, f);
                    if (!result.Success)
                    {
                        // Each entry holds the invoice, the error message and a trailing blank
                        // line, so entries stay apart once joined below.
                        errori.Add("Errore invio fattura " + f + " " + Environment.NewLine + result.ErrorMessage + " " + Environment.NewLine + Environment.NewLine);
                    }
                    MainClass.DoEvents();
                    pb.Step();
                    if (pb.Cancelled) break;
                }
                // The progress window is closed before the error summary opens; the finally block
                // closes it again on every path.
                pb.Close();
                if (errori.Count > 0)
                {
                    MessageBoxErrorInfoWindow w1 = new MessageBoxErrorInfoWindow();
                    w1.Initialize(string.Join(Environment.NewLine, errori.ToArray()), "Dettagli dell'errore");
                    w1.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                // The to-send list and the unclosed states are reloaded whether the batch
                // finished, was cancelled or failed.
                MainClass.Management.ChiudeConnessioneIntermediario(CanaleSelezionato.Id);
                RefreshFattureInvio();
                RefreshStati();
                IsEnabled = true;
            }
        }

        private void btnRefreshFattureInvio_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                RefreshFattureInvio();
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Loads headers of invoices to send up to the calFattureInvio date, on a worker thread
        /// with the shared wait window. It returns early, leaving the grid as it was, when there is
        /// no sending channel or no date. It is called at start-up, on channel change and after
        /// actions that change what is left to send.
        /// </summary>
        private void RefreshFattureInvio()
        {
            if (CanaleSelezionato == null || !CanaleSelezionato.Invio) return;
            if (!calFattureInvio.DataSelezionata.HasValue) return;
            MainClass.waitWindow.Show();
            Thread t = new Thread(() =>
            {
                try
                {
                    var res = MainClass.Management.GetTestateFattureDaInviare(CanaleSelezionato.Id, calFattureInvio.DataSelezionata.Value);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        dataGridFattureDaInviare.ItemsSource = res;
                        MainClass.waitWindow.Hide();
                    }));
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                     {
                         MainClass.waitWindow.Hide();
                         MainClass.ExceptionHandler(ex);
                     }));
                }
            });
            t.Start();
        }

        /// <summary>
        /// Opens DatiClienteWindow for the selected to-send invoice and saves what it returns. Data
        /// is read with fattura.identificativo and saved with fattura.identificativoDestinatario;
        /// when AnagraficaResult is null nothing is saved and the list is not reloaded.
        /// </summary>
        private void MenuFatturaDaInviareModificaAnagrafica_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            if (dataGridFattureDaInviare.SelectedItem == null) throw new Exception("Nessun record selezionato");
            try
            {
                FatturaHeader fattura = (FatturaHeader)dataGridFattureDaInviare.SelectedItem;

                if (fattura == null)
                {
                    MessageBoxWindow w1 = new MessageBoxWindow();
                    w1.Initialize("Attenzione", "Selezionare una Fattura.", true, MessageBoxImage.Information);
                    w1.ShowDialog();
                    return;
                }
                DatiClienteWindow w = new DatiClienteWindow();
                var anag = MainClass.Management.GetAnagrafica(CanaleSelezionato.Id, fattura.identificativo);
                w.Initialize(anag);
                w.ShowDialog();
                if (w.AnagraficaResult != null)
                {
                    MainClass.Management.SalvaAnagrafica(CanaleSelezionato.Id, fattura.identificativoDestinatario, w.AnagraficaResult);
                    RefreshFattureInvio();
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Ticks every row for sending. ItemsSource is detached and reattached so the grid rebuilds
        /// its rows and shows the new Selected values even when the rows raise no change
        /// notification.
        /// </summary>
        private void MenuFatturaDaInviareSelezionaTutte_Click(object sender, RoutedEventArgs e)
        {
            var itemSource = dataGridFattureDaInviare.ItemsSource;
            dataGridFattureDaInviare.ItemsSource = null;
            foreach (FatturaHeader row in itemSource)
                row.Selected = true;
            dataGridFattureDaInviare.ItemsSource = itemSource;
        }

        /// <summary>
        /// Same rebuild as select-all, but clears the Selected flag on every row.
        /// </summary>
        private void MenuFatturaDaInviareDeselezionaTutte_Click(object sender, RoutedEventArgs e)
        {
            var itemSource = dataGridFattureDaInviare.ItemsSource;
            dataGridFattureDaInviare.ItemsSource = null;
            foreach (FatturaHeader row in itemSource)
                row.Selected = false;
            dataGridFattureDaInviare.ItemsSource = itemSource;
        }

        /// <summary>
        /// Marks the selected invoice as not to be sent, after two confirmations, the second
        /// warning that the step can't be undone. The skip is logged with the invoice and the
        /// channel description, then the to-send list is reloaded.
        /// </summary>
        private void MenuFatturaDaInviareSaltaInvio_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            if (dataGridFattureDaInviare.SelectedItem == null) throw new Exception("Nessun record selezionato");
            try
            {
                FatturaHeader fatturaHeader = (FatturaHeader)dataGridFattureDaInviare.SelectedItem;
                if (fatturaHeader == null)
                {
                    MessageBoxWindow.Show("Attenzione", "Selezionare una Fattura.", true, MessageBoxImage.Information);
                    return;
                }
                if (MessageBoxWindow.Show("ATTENZIONE !!!", "Sei sicuro di non inviare la fattura?", false, MessageBoxImage.Question) == MessageBoxResponse.Yes)
                {
                    if (MessageBoxWindow.Show("ATTENZIONE !!!", "Questa operazione è IRREVERSIBILE! " + Environment.NewLine + "Sei proprio sicuro di non voler inviare alla Agenzia delle Entrate questa fattura?", false, MessageBoxImage.Question) == MessageBoxResponse.Yes)
                    {
                        MainClass.Management.SaltaInvioFattura(CanaleSelezionato.Id, fatturaHeader);
                        MainClass.Management.LogMessage("NON INVIO FATTURA " + fatturaHeader + " - CANALE " + CanaleSelezionato.Descrizione);
                        RefreshFattureInvio();
                    }
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        // STATI

        private void btnCheckStati_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            // Asks for the current outcome of each unclosed invoice that hasn't been resent.
            // GetUnclosedStates gets true here and false in RefreshStati. The loop runs on the UI
            // thread, and the connection is opened only after the progress window is shown.
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            // Nothing is checked while the states grid has no list, e.g. before it has been loaded
            // for this channel.
            if (dataGridStati.ItemsSource == null) return;
            List<FatturaAttivaEsiti> stati = MainClass.Management.GetUnclosedStates(CanaleSelezionato.Id, true).Where(x => !x.FatturaAttiva.Resended).ToList();
            // The bar is sized on the whole filtered list, including entries the loop skips below.
            ProgressBarWindow pb = new ProgressBarWindow("Verifica esiti fatture inviate", "", stati.Count, true);
            try
            {
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                MainClass.Management.ApriConnessioneIntermediarioInvio(CanaleSelezionato.Id);
                foreach (var stato in stati)
                {
                    // Entries with IdSDI -1 are skipped with continue, which also skips pb.Step,
                    // so e.g. 10 entries with 2 such ones advance the bar 8 times.
                    if (stato.FatturaAttiva.IdSDI == -1) continue;
                    MainClass.Management.VerificaStato(CanaleSelezionato.Id, stato.FatturaAttiva.Identificativo, stato.FatturaAttiva.IdSDI);
                    pb.Step();
                    // An empty action queued at Background priority returns only after
                    // higher-priority dispatcher work, such as rendering and input, has run, so
                    // the bar repaints and Cancel can be pressed between checks.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                    if (pb.Cancelled) break;
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb.Close();
                // The connection is closed and the states reloaded whether the loop ended, was
                // cancelled or failed.
                MainClass.Management.ChiudeConnessioneIntermediario(CanaleSelezionato.Id);
                RefreshStati();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Reloads unclosed, not resent outcome states into dataGridStati on a worker thread,
        /// clearing the grid through the dispatcher first so old rows vanish while loading. It then
        /// starts RefreshEsitiAll, whose own worker runs in parallel; both hide the shared wait
        /// window when done.
        /// </summary>
        private void RefreshStati()
        {
            if (CanaleSelezionato == null || !CanaleSelezionato.Invio) return;
            MainClass.waitWindow.Show();
            Thread t = new Thread(() =>
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => dataGridStati.ItemsSource = null));
                    var res = MainClass.Management.GetUnclosedStates(CanaleSelezionato.Id, false).Where(x => !x.FatturaAttiva.Resended).ToList();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        dataGridStati.ItemsSource = res;
                        MainClass.waitWindow.Hide();
                    }));
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainClass.waitWindow.Hide();
                        MainClass.ExceptionHandler(ex);
                    }));
                }
            });
            t.Start();
            // Runs on the calling thread right after t.Start, so the full list is reloaded every
            // time the states are.
            RefreshEsitiAll();
        }

        /// <summary>
        /// Resends the invoice of the selected outcome after a confirmation, then reloads both the
        /// states and the to-send list. Nothing happens without a sending channel or a selected
        /// row.
        /// </summary>
        private void btnRimandaFattura_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                if (CanaleSelezionato == null || !CanaleSelezionato.Invio) return;
                if (dataGridStati.SelectedItem != null)
                {
                    MessageBoxWindow m = new MessageBoxWindow();
                    m.Initialize("Rinvio fattura", "Sei sicuro di rinviare la fattura?", false, MessageBoxImage.Question);
                    m.ShowDialog();
                    if (m.Response == MessageBoxResponse.Yes)
                    {
                        FatturaAttivaEsiti fatturaHeader = (FatturaAttivaEsiti)dataGridStati.SelectedItem;
                        MainClass.Management.RimandaFattura(CanaleSelezionato.Id, fatturaHeader);
                        RefreshStati();
                        RefreshFattureInvio();
                    }
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        private void MenuFatturaAttivaEsitiAllSelectAll_Click(object sender, RoutedEventArgs e)
        {
            dataGridListaCompleta.SelectAll();
        }

        /// <summary>
        /// Writes the outcome XML of each selected full-list row into a folder picked by the user,
        /// one subfolder per send date in yyyy-MM-dd form. The progress window opens before the
        /// folder dialog and is sized on the selection count. Rows with no outcome or no document
        /// are skipped without a step, and picking no existing folder writes nothing. E.g. four
        /// rows sent on two different days produce two date subfolders.
        /// </summary>
        private void MenuFatturaAttivaEsitiAllEsportaXML_Click(object sender, RoutedEventArgs e)
        {
            ProgressBarWindow pb = null;
            try
            {
                if (dataGridListaCompleta.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} Esiti", dataGridListaCompleta.SelectedItems.Count), "", dataGridListaCompleta.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaAttivaEsiti fatturaAttiva in dataGridListaCompleta.SelectedItems)
                    {
                        if (fatturaAttiva.Esito == null || fatturaAttiva.Esito.Document() == null) continue;
                        var directory = Path.Combine(folder, fatturaAttiva.FatturaAttiva.DataInvio.ToString("yyyy-MM-dd"));
                        if (!Directory.Exists(directory))
                            Directory.CreateDirectory(directory);
                        pb.SetSubtitle("Salva: " + fatturaAttiva.Esito.NomeFile);
                        // The file name is Esito.NomeFile passed through FixFileName, inside the
                        // row's date subfolder.
                        fatturaAttiva.Esito.Document()?.Save(Path.Combine(directory, fatturaAttiva.Esito.NomeFile.FixFileName()));
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }

                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Saves the invoice XML of each selected full-list row through FatturaAttiva.SalvaXML,
        /// straight into the chosen folder without date subfolders; after a cancel the current row
        /// still completes.
        /// </summary>
        private void MenuFatturaAttivaAllEsportaXML_Click(object sender, RoutedEventArgs e)
        {
            ProgressBarWindow pb = null;
            try
            {
                if (dataGridListaCompleta.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} Fatture attive", dataGridListaCompleta.SelectedItems.Count), "", dataGridListaCompleta.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaAttivaEsiti fatturaAttiva in dataGridListaCompleta.SelectedItems)
                    {
                        pb.SetSubtitle("Salva: " + fatturaAttiva.FatturaAttiva.NomeFile);
                        fatturaAttiva.FatturaAttiva.SalvaXML(folder, false);
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Fetches the PDF of each selected full-list invoice by IdSDI and saves the first returned
        /// file. The name is NomeFile without its extension plus ".pdf", e.g. "fattura.xml" gives
        /// "fattura.pdf", passed through FixFileName. A failed call or an empty file list adds an
        /// error and the loop goes on.
        /// </summary>
        private void MenuFatturaAttiveAllSalvaPDF_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            ProgressBarWindow pb = null;
            List<string> errori = new List<string>();
            try
            {
                if (dataGridListaCompleta.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} pdf Fatture attive", dataGridListaCompleta.SelectedItems.Count), "", dataGridListaCompleta.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaAttivaEsiti fatturaAttiva in dataGridListaCompleta.SelectedItems)
                    {
                        var fileName = Path.GetFileNameWithoutExtension(fatturaAttiva.FatturaAttiva.NomeFile) + ".pdf";
                        pb.SetSubtitle("Salva: " + fileName);
                        var result = MainClass.Management.GetFatturaAttivaPDF(CanaleSelezionato.Id, TipoFile.PDF, fatturaAttiva.FatturaAttiva.IdSDI);
                        if (result.Success)
                        {
                            if (result.Files.Count == 0) errori.Add("Errore Creazione pdf" + fileName + " " + Environment.NewLine + "Nessun file disponibile " + Environment.NewLine + Environment.NewLine);
                            else
                            {
                                var finalPath = Path.Combine(folder, fileName.FixFileName());
                                File.WriteAllBytes(finalPath, result.Files[0].Content);
                            }
                        }
                        else
                        {
                            errori.Add("Errore Creazione pdf" + fileName + " " + Environment.NewLine + result.ErrorMessage + " " + Environment.NewLine + Environment.NewLine);
                        }
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
            // Runs after the finally block, once the progress window is closed and the window
            // enabled again, and also after an exception, showing the errors collected up to that
            // point.
            if (errori.Count > 0)
            {
                MessageBoxErrorInfoWindow w1 = new MessageBoxErrorInfoWindow();
                w1.Initialize(string.Join(Environment.NewLine, errori.ToArray()), "Dettagli dell'errore");
                w1.ShowDialog();
            }
        }

        /// <summary>
        /// Fetches the PDF of the single selected full-list invoice and opens it. The first
        /// returned file is written into a Temp folder beside the entry executable, which must
        /// already exist, and the path is handed to Process.Start. An unsuccessful result goes to
        /// ExceptionHandler, while an empty file list throws out of the handler.
        /// </summary>
        private void MenuFatturaAttiveAllVisualizzaPDF_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            FatturaAttivaEsiti record = (FatturaAttivaEsiti)dataGridListaCompleta.SelectedItem;
            if (record == null) return;
            var result = MainClass.Management.GetFatturaAttivaPDF(CanaleSelezionato.Id, TipoFile.PDF, record.FatturaAttiva.IdSDI);
            if (result.Success)
            {
                if (result.Files.Count == 0) throw new Exception("Nessun file disponibile");
                string directory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Temp");
                FileFE f = result.Files[0];
                string fileTmp = Path.Combine(directory, f.NomeFile.FixFileName());
                File.WriteAllBytes(fileTmp, f.Content);
                System.Diagnostics.Process.Start(fileTmp);
            }
            else
            {
                MainClass.ExceptionHandler(new Exception(result.ErrorMessage));
            }
        }

        /// <summary>
        /// Shows the selected invoice's XML with the FatturaMinisteriale template; with no
        /// selection nothing happens, and unlike the states-grid variant there is no channel check.
        /// </summary>
        private void MenuFatturaAttiveAllVisualizzaMinXML_Click(object sender, RoutedEventArgs e)
        {
            FatturaAttivaEsiti record = (FatturaAttivaEsiti)dataGridListaCompleta.SelectedItem;
            if (record != null) XMLViewerDialog.Show(record.FatturaAttiva.NomeFile, record.FatturaAttiva.FileXML, UserControls.XMLViewerUserControl.XMLViewerTemplate.FatturaMinisteriale);
        }

        private void MenuFatturaAttiveAllVisualizzaStdXML_Click(object sender, RoutedEventArgs e)
        {
            FatturaAttivaEsiti record = (FatturaAttivaEsiti)dataGridListaCompleta.SelectedItem;
            if (record != null) XMLViewerDialog.Show(record.FatturaAttiva.NomeFile, record.FatturaAttiva.FileXML, UserControls.XMLViewerUserControl.XMLViewerTemplate.FatturaNormale);
        }

        /// <summary>
        /// Runs when the full-list menu opens: the PDF item is shown only when the channel has an
        /// intermediary configured, and the handler throws when there is no sending channel.
        /// </summary>
        private void AttiveAllContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            menuFatturaAttiveAllPDF.Visibility = MainClass.Management.HasIntermediarioConfigurato(CanaleSelezionato.Id) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the selected row's outcome XML with the template chosen by GetTemplateEsito from
        /// the message type; nothing is shown when no template is found or the outcome has no XML.
        /// </summary>
        private void MenuFatturaAttiveAllVisualizzaEsito_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            FatturaAttivaEsiti record = (FatturaAttivaEsiti)dataGridListaCompleta.SelectedItem;
            if (record != null)
            {
                var template = GetTemplateEsito(record.Esito?.TipoMessaggio);
                if (template != null && record.Esito.FileXML != null) XMLViewerDialog.Show(record.Esito.NomeFile, record.Esito.FileXML, (XMLViewerUserControl.XMLViewerTemplate)template);
            }
        }

        /// <summary>
        /// Exports the whole full list as text. All cells are copied with headers through the
        /// grid's Copy command, and the clipboard's Text content, tab-separated as the DataGrid
        /// produces it, is written to an .xls file in the chosen folder. The user's clipboard is
        /// replaced along the way. The name carries the range, e.g. "Fatture inviate intervallo
        /// &lt;Dal&gt;_&lt;Al&gt;.xls" with yyyy-MM-dd dates, and StreamWriter overwrites an
        /// existing file.
        /// </summary>
        private void MenuFatturaAttiveAllEsportaXLS_Click(object sender, RoutedEventArgs e)
        {
            var folder = GetDirectory();
            if (!string.IsNullOrWhiteSpace(folder))
            {
                dataGridListaCompleta.SelectAllCells();
                dataGridListaCompleta.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                ApplicationCommands.Copy.Execute(null, dataGridListaCompleta);
                string s = (string)Clipboard.GetData(DataFormats.Text);
                // Cell selection is cleared again so the grid looks as before the export.
                dataGridListaCompleta.UnselectAllCells();
                var path = Path.Combine(folder, "Fatture inviate intervallo " + calListaCompletaDal.DataSelezionata?.ToString("yyyy-MM-dd") + "_" + calListaCompletaAl.DataSelezionata?.ToString("yyyy-MM-dd") + ".xls");
                using (StreamWriter w1 = new StreamWriter(path))
                    w1.WriteLine(s);
                MainClass.ShowMessagge("File esportato", "Dettagli dell'errore");

            }
        }

        /// <summary>
        /// Same outcome XML export as the full-list version, with date subfolders and skipped rows,
        /// but for the selected rows of the states grid.
        /// </summary>
        private void menuFatturaAttivaEsitiEsportaXML_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            ProgressBarWindow pb = null;
            try
            {
                if (dataGridStati.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} Esiti", dataGridStati.SelectedItems.Count), "", dataGridStati.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaAttivaEsiti fatturaAttiva in dataGridStati.SelectedItems)
                    {
                        if (fatturaAttiva.Esito == null || fatturaAttiva.Esito.Document() == null) continue;
                        var directory = Path.Combine(folder, fatturaAttiva.FatturaAttiva.DataInvio.ToString("yyyy-MM-dd"));
                        if (!Directory.Exists(directory))
                            Directory.CreateDirectory(directory);
                        pb.SetSubtitle("Salva: " + fatturaAttiva.Esito.NomeFile);
                        fatturaAttiva.Esito.Document()?.Save(Path.Combine(directory, fatturaAttiva.Esito.NomeFile.FixFileName()));
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }

                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Saves the invoice XML of each selected states-grid row through SalvaXML into the chosen
        /// folder, without subfolders.
        /// </summary>
        private void menuFatturaAttivaEsportaXML_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            ProgressBarWindow pb = null;
            try
            {
                if (dataGridStati.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} Fatture Attive", dataGridStati.SelectedItems.Count), "", dataGridStati.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaAttivaEsiti fatturaAttiva in dataGridStati.SelectedItems)
                    {
                        pb.SetSubtitle("Salva: " + fatturaAttiva.FatturaAttiva.NomeFile);
                        fatturaAttiva.FatturaAttiva.SalvaXML(folder, false);
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
        }

        private void MenuFatturaAttivaEsitiSelectAll_Click(object sender, RoutedEventArgs e)
        {
            dataGridStati.SelectAll();
        }

        /// <summary>
        /// States-grid counterpart of the full-list PDF batch, with the same file naming,
        /// per-invoice error collection and summary shown after the finally block.
        /// </summary>
        private void MenuFatturaAttiveSalvaPDF_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            ProgressBarWindow pb = null;
            List<string> errori = new List<string>();
            try
            {
                if (dataGridStati.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} pdf Fatture attive", dataGridStati.SelectedItems.Count), "", dataGridStati.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaAttivaEsiti fatturaAttiva in dataGridStati.SelectedItems)
                    {
                        var fileName = Path.GetFileNameWithoutExtension(fatturaAttiva.FatturaAttiva.NomeFile) + ".pdf";
                        pb.SetSubtitle("Salva: " + fileName);
                        var result = MainClass.Management.GetFatturaAttivaPDF(CanaleSelezionato.Id, TipoFile.PDF, fatturaAttiva.FatturaAttiva.IdSDI);
                        if (result.Success)
                        {
                            if (result.Files.Count == 0) errori.Add("Errore Creazione pdf" + fileName + " " + Environment.NewLine + "Nessun file disponibile " + Environment.NewLine + Environment.NewLine);
                            else
                            {
                                var finalPath = Path.Combine(folder, fileName.FixFileName());
                                File.WriteAllBytes(finalPath, result.Files[0].Content);
                            }
                        }
                        else
                        {
                            errori.Add("Errore Creazione pdf" + fileName + " " + Environment.NewLine + result.ErrorMessage + " " + Environment.NewLine + Environment.NewLine);
                        }
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
            if (errori.Count > 0)
            {
                MessageBoxErrorInfoWindow w1 = new MessageBoxErrorInfoWindow();
                w1.Initialize(string.Join(Environment.NewLine, errori.ToArray()), "Dettagli dell'errore");
                w1.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the PDF of the selected states-grid invoice from the Temp folder, with the same
        /// handling of empty or failed results as the full-list viewer.
        /// </summary>
        private void MenuFatturaAttiveVisualizzaPDF_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            FatturaAttivaEsiti record = (FatturaAttivaEsiti)dataGridStati.SelectedItem;
            if (record == null) return;
            var result = MainClass.Management.GetFatturaAttivaPDF(CanaleSelezionato.Id, TipoFile.PDF, record.FatturaAttiva.IdSDI);
            if (result.Success)
            {
                if (result.Files.Count == 0) throw new Exception("Nessun file disponibile");
                string directory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Temp");
                FileFE f = result.Files[0];
                string fileTmp = Path.Combine(directory, f.NomeFile.FixFileName());
                File.WriteAllBytes(fileTmp, f.Content);
                System.Diagnostics.Process.Start(fileTmp);
            }
            else
            {
                MainClass.ExceptionHandler(new Exception(result.ErrorMessage));
            }
        }

        /// <summary>
        /// Shows the selected states-grid invoice XML with the FatturaMinisteriale template, after
        /// the sending-channel checks.
        /// </summary>
        private void MenuFatturaAttiveVisualizzaMinXML_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            FatturaAttivaEsiti record = (FatturaAttivaEsiti)dataGridStati.SelectedItem;
            if (record != null) XMLViewerDialog.Show(record.FatturaAttiva.NomeFile, record.FatturaAttiva.FileXML, UserControls.XMLViewerUserControl.XMLViewerTemplate.FatturaMinisteriale);
        }

        private void MenuFatturaAttiveVisualizzaStdXML_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            FatturaAttivaEsiti record = (FatturaAttivaEsiti)dataGridStati.SelectedItem;
            if (record != null) XMLViewerDialog.Show(record.FatturaAttiva.NomeFile, record.FatturaAttiva.FileXML, UserControls.XMLViewerUserControl.XMLViewerTemplate.FatturaNormale);
        }

        /// <summary>
        /// Shows the states menu PDF item only for a sending channel with an intermediary
        /// configured; unlike the full-list menu it doesn't throw when there is no channel.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            menuFatturaAttivePDF.Visibility = CanaleSelezionato != null && CanaleSelezionato.Invio && MainClass.Management.HasIntermediarioConfigurato(CanaleSelezionato.Id) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the outcome XML of the selected states-grid row, with the same template lookup and
        /// conditions as the full-list version.
        /// </summary>
        private void MenuFatturaAttiveVisualizzaEsito_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Invio) throw new Exception("Canale non configurato come invio");
            FatturaAttivaEsiti record = (FatturaAttivaEsiti)dataGridStati.SelectedItem;
            if (record != null)
            {
                var template = GetTemplateEsito(record.Esito?.TipoMessaggio);
                if (template != null && record.Esito.FileXML != null) XMLViewerDialog.Show(record.Esito.NomeFile, record.Esito.FileXML, (XMLViewerUserControl.XMLViewerTemplate)template);
            }
        }

        /// <summary>
        /// Saves the P7M file of each selected stored incoming invoice through SalvaP7M into the
        /// chosen folder, one progress step per invoice.
        /// </summary>
        private void MenuFatturaRicevutaEsportaP7M_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Ricezione) throw new Exception("Canale non configurato come ricezione");
            ProgressBarWindow pb = null;
            try
            {
                if (dataGridFatturePassiveRicevute.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} Fatture passive firmate", dataGridFatturePassiveRicevute.SelectedItems.Count), "", dataGridFatturePassiveRicevute.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaPassivaEntity fatturaPassiva in dataGridFatturePassiveRicevute.SelectedItems)
                    {
                        pb.SetSubtitle("Salva: " + fatturaPassiva.NomeFileP7M);
                        fatturaPassiva.SalvaP7M(folder, true);
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }

                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Saves the XML of each selected stored incoming invoice through SalvaXML, passing true
        /// like the P7M export does.
        /// </summary>
        private void MenuFatturaRicevutaEsportaXML_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Ricezione) throw new Exception("Canale non configurato come ricezione");
            ProgressBarWindow pb = null;
            try
            {
                if (dataGridFatturePassiveRicevute.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} Fatture passive", dataGridFatturePassiveRicevute.SelectedItems.Count), "", dataGridFatturePassiveRicevute.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaPassivaEntity fatturaPassiva in dataGridFatturePassiveRicevute.SelectedItems)
                    {
                        pb.SetSubtitle("Salva: " + fatturaPassiva.NomeFile);
                        fatturaPassiva.SalvaXML(folder, true);
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }

                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Fetches the selected stored invoice's PDF by IdSdi and CodiceUfficio with
        /// TipoFile.PDFFattura and opens the first file from the Temp folder, as the outgoing PDF
        /// viewers do.
        /// </summary>
        private void MenuFatturaRicevutaPDF_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Ricezione) throw new Exception("Canale non configurato come ricezione");
            FatturaPassivaEntity record = (FatturaPassivaEntity)dataGridFatturePassiveRicevute.SelectedItem;
            if (record == null) return;
            var result = MainClass.Management.GetFatturaPassivaPDF(CanaleSelezionato.Id, TipoFile.PDFFattura, record.IdSdi, record.CodiceUfficio);
            if (result.Success)
            {
                if (result.Files.Count == 0) throw new Exception("Nessun file disponibile");
                string directory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Temp");
                FileFE f = result.Files[0];
                string fileTmp = Path.Combine(directory, f.NomeFile.FixFileName());
                File.WriteAllBytes(fileTmp, f.Content);
                System.Diagnostics.Process.Start(fileTmp);
            }
            else
            {
                MainClass.ExceptionHandler(new Exception(result.ErrorMessage));
            }
        }

        /// <summary>
        /// PDF batch for selected stored incoming invoices; naming, error collection and the
        /// summary after finally follow the outgoing PDF batch.
        /// </summary>
        private void MenuFatturaRicevutaSalvaPDF_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Ricezione) throw new Exception("Canale non configurato come ricezione");
            ProgressBarWindow pb = null;
            List<string> errori = new List<string>();
            try
            {
                if (dataGridFatturePassiveRicevute.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} pdf Fatture attive", dataGridFatturePassiveRicevute.SelectedItems.Count), "", dataGridFatturePassiveRicevute.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaPassivaEntity fatturaPassiva in dataGridFatturePassiveRicevute.SelectedItems)
                    {
                        var fileName = Path.GetFileNameWithoutExtension(fatturaPassiva.NomeFile) + ".pdf";
                        pb.SetSubtitle("Salva: " + fileName);
                        var result = MainClass.Management.GetFatturaPassivaPDF(CanaleSelezionato.Id, TipoFile.PDFFattura, fatturaPassiva.IdSdi, fatturaPassiva.CodiceUfficio);
                        if (result.Success)
                        {
                            if (result.Files.Count == 0) errori.Add("Errore Creazione pdf" + fileName + " " + Environment.NewLine + "Nessun file disponibile " + Environment.NewLine + Environment.NewLine);
                            else
                            {
                                var finalPath = Path.Combine(folder, fileName.FixFileName());
                                File.WriteAllBytes(finalPath, result.Files[0].Content);
                            }
                        }
                        else
                        {
                            errori.Add("Errore Creazione pdf" + fileName + " " + Environment.NewLine + result.ErrorMessage + " " + Environment.NewLine + Environment.NewLine);
                        }
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
            if (errori.Count > 0)
            {
                MessageBoxErrorInfoWindow w1 = new MessageBoxErrorInfoWindow();
                w1.Initialize(string.Join(Environment.NewLine, errori.ToArray()), "Dettagli dell'errore");
                w1.ShowDialog();
            }
        }

        private void MenuFatturaRicevutaSelectAll_Click(object sender, RoutedEventArgs e)
        {
            dataGridFatturePassiveRicevute.SelectAll();
        }

        private void MenuFatturaPassiveVisualizzaMinXML_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Ricezione) throw new Exception("Canale non configurato come ricezione");
            FatturaPassivaEntity record = (FatturaPassivaEntity)dataGridFatturePassiveRicevute.SelectedItem;
            // Shows the stored invoice XML with the FatturaMinisteriale template; the next handler
            // does the same with FatturaNormale.
            if (record != null) XMLViewerDialog.Show(record.NomeFile, record.FileXML, UserControls.XMLViewerUserControl.XMLViewerTemplate.FatturaMinisteriale);
        }

        private void MenuFatturaPassiveVisualizzaStdXML_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Ricezione) throw new Exception("Canale non configurato come ricezione");
            FatturaPassivaEntity record = (FatturaPassivaEntity)dataGridFatturePassiveRicevute.SelectedItem;
            if (record != null) XMLViewerDialog.Show(record.NomeFile, record.FileXML, UserControls.XMLViewerUserControl.XMLViewerTemplate.FatturaNormale);
        }

        private void PassiveContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Shows the incoming menu PDF item only for a receiving channel with an intermediary
            // configured.
            menuFatturePassivePDF.Visibility = CanaleSelezionato != null && CanaleSelezionato.Ricezione && MainClass.Management.HasIntermediarioConfigurato(CanaleSelezionato.Id) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs when an on/off toggle in a stored invoice row is pressed. The row's
        /// FatturaPassivaEntity, taken from the toggle's DataContext, is written back with
        /// UpdateFatturaPassiva, then the grid re-reads its items. A toggle bound to something else
        /// only refreshes the grid.
        /// </summary>
        private void OnOffButtonControl_PressioneTasto(Stato MyStato, object obj)
        {
            try
            {
                var record = ((OnOffButtonControl)obj).DataContext as FatturaPassivaEntity;
                if (record != null) MainClass.Management.DB.UpdateFatturaPassiva(record);
                dataGridFatturePassiveRicevute.Items.Refresh();
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Edits the internal note of the selected stored invoice in TastieraNewWindow; a null
        /// Result leaves the record untouched, otherwise the note is saved to the database and the
        /// list reloaded.
        /// </summary>
        private void MenuFatturaRicevutaNote_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Ricezione) throw new Exception("Canale non configurato come ricezione");
            FatturaPassivaEntity record = (FatturaPassivaEntity)dataGridFatturePassiveRicevute.SelectedItem;
            if (record != null)
            {
                TastieraNewWindow t = new TastieraNewWindow();
                t.Initialize("Note interne", record.Note, false, false);
                t.ShowDialog();
                if (t.Result != null)
                {
                    record.Note = t.Result;
                    MainClass.Management.DB.UpdateFatturaPassiva(record);
                    RefreshFatturePassiveRicevute();
                }
            }
        }

        #endregion

        /// <summary>
        /// Reloads the full outcome list for the Dal–Al range, the RisultatoStato filter and the
        /// description filter, on a worker thread. It hides the shared wait window when done but
        /// doesn't show it; RefreshStati shows it before calling here. Changes to the start date,
        /// state filter and description also call it.
        /// </summary>
        public void RefreshEsitiAll()
        {
            if (CanaleSelezionato == null || !CanaleSelezionato.Invio) return;
            // Read on the calling thread before the worker starts, so the worker uses the value as
            // it was at call time.
            var filtroDesc = btnDescrizione.Value;
            Thread t = new Thread(() =>
            {
                try
                {
                    // The grid is emptied on the UI thread first, so old rows are gone while the
                    // query runs.
                    Application.Current.Dispatcher.Invoke(new Action(() => dataGridListaCompleta.ItemsSource = null));
                    // A null RisultatoStato passes null; otherwise each enum value is cast to int,
                    // e.g. a two-state filter becomes a two-item int list.
                    var res = MainClass.Management.GetListaEsitiAll(
                        CanaleSelezionato.Id,
                        calListaCompletaDal.DataSelezionata.Value,
                        calListaCompletaAl.DataSelezionata.Value,
                        RisultatoStato?.Stati.Select(x => (int)x).ToList(),
                        filtroDesc);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        dataGridListaCompleta.ItemsSource = res;
                        MainClass.waitWindow.Hide();
                    }));
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainClass.waitWindow.Hide();
                        MainClass.ExceptionHandler(ex);
                    }));
                }
            });
            t.Start();
        }

        /// <summary>
        /// Asks for a folder with PathSelectorWindow and returns it only if it exists; a cancelled
        /// dialog or a missing path gives string.Empty, which the export handlers treat as "write
        /// nothing".
        /// </summary>
        private string GetDirectory()
        {
            PathSelectorWindow w = new PathSelectorWindow();
            w.Initialize(true, "");
            w.ShowDialog();
            if (Directory.Exists(w.Result?.ToString()))
                return w.Result?.ToString();
            else
                return string.Empty;
        }

        /// <summary>
        /// Numbers row headers as position/total, e.g. the first of 25 rows reads "1/25"; a header
        /// is set when its row loads, so it shows the count at that moment.
        /// </summary>
        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = string.Format("{0}/{1}", e.Row.GetIndex() + 1, ((DataGrid)sender).Items.Count.ToString());
        }

        /// <summary>
        /// Maps an outcome message type to a viewer template through
        /// TipiNotificaHelper.GetTipoEsito: EC gives EsitoMC, MT, NS and RC give EsitoMT, EsitoNS
        /// and EsitoRC, and any other kind gives null so callers show nothing.
        /// </summary>
        private XMLViewerUserControl.XMLViewerTemplate? GetTemplateEsito(SdiTipoNotificaAREnum? sdiTipoNotificaAR)
        {
            var tipoEsito = TipiNotificaHelper.GetTipoEsito(sdiTipoNotificaAR);
            switch (tipoEsito)
            {
                case TipiEsiti.EC:
                    return XMLViewerUserControl.XMLViewerTemplate.EsitoMC;
                case TipiEsiti.MT:
                    return XMLViewerUserControl.XMLViewerTemplate.EsitoMT;
                case TipiEsiti.NS:
                    return XMLViewerUserControl.XMLViewerTemplate.EsitoNS;
                case TipiEsiti.RC:
                    return XMLViewerUserControl.XMLViewerTemplate.EsitoRC;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A new start date of the full list reloads it.
        /// </summary>
        private void CalListaCompletaDal_DataModificata(DateTime data)
        {
            RefreshEsitiAll();
        }

        /// <summary>
        /// A new description filter reloads the full list, which picks it up from
        /// btnDescrizione.Value.
        /// </summary>
        private void BtnDescrizione_RisultatoStringa(string res)
        {
            RefreshEsitiAll();
        }

        /// <summary>
        /// A new date kind, or a new start date below, reloads the stored incoming invoices.
        /// </summary>
        private void BtnTipoDataFiltroFP_Risultato(object res)
        {
            RefreshFatturePassiveRicevute();
        }

        private void CalFatturePassiveRicDal_DataModificata(DateTime data)
        {
            RefreshFatturePassiveRicevute();
        }

        /// <summary>
        /// Lists the attachments of the selected stored incoming invoice and opens the one picked.
        /// The invoice is rebuilt as a FatturaPassivaResult from the stored fields to read its
        /// Allegati, and each becomes a FileFE whose name goes through FixFileName. Each option
        /// button carries its FileFE, which comes back as the dialog Result and is written to Temp
        /// and opened; with no attachments an info message is shown.
        /// </summary>
        private void MenuFatturaRicevutaAllegati_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Ricezione) throw new Exception("Canale non configurato come ricezione");
            FatturaPassivaEntity record = (FatturaPassivaEntity)dataGridFatturePassiveRicevute.SelectedItem;
            if (record == null) return;
            var fatturaPassiva = new FatturaPassivaResult(record.FormatoTrasmissione, record.DataSDI, record.NomeFile, record.FileXML, record.NomeFileP7M, record.FileP7M, record.StatoEsiti);
            var allegati = new List<FileFE>();
            foreach (var allegato in fatturaPassiva.Allegati)
            {
                allegati.Add(new FileFE { Tipo = TipoFile.Allegato, Description = allegato.DescrizioneAttachment, Content = allegato.Attachment, NomeFile = allegato.NomeAttachment.FixFileName() });
            }
            if (allegati.Count > 0)
            {
                List<ButtonItemControl> options = new List<ButtonItemControl>();
                foreach (FileFE allegato in allegati)
                {
                    ButtonItemControl b = new ButtonItemControl();
                    b.Initialize(Enumerator.PosizioneImageLabel.SolaImmagine, null, allegato.NomeFile + Environment.NewLine + allegato.Description, 18, 48, HorizontalAlignment.Center, null, allegato);
                    options.Add(b);
                }
                OptionButtonWindow w = new OptionButtonWindow();
                w.Initialize(options, string.Format("Allegati fattura passiva {0} del {1}", record.NumeroFattura, record.DataFattura), false);
                w.ShowDialog();
                if (w.Result != null)
                {
                    FileFE allegato = (FileFE)w.Result;
                    string directory = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Temp");
                    string fileTmp = Path.Combine(directory, allegato.NomeFile.FixFileName());
                    File.WriteAllBytes(fileTmp, allegato.Content);
                    System.Diagnostics.Process.Start(fileTmp);
                }
            }
            else
            {
                MessageBoxWindow.Show("Attenzione", "Nessun allegato presente", true, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Saves every attachment of the selected stored incoming invoices, each invoice in a
        /// subfolder named after its NomeFile without extension. E.g. "fattura.xml" with two
        /// attachments gives folder "fattura" with two files, while an invoice with none creates no
        /// folder but still advances the bar.
        /// </summary>
        private void MenuFatturaRicevutaEsportaAllegati_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleSelezionato == null) throw new Exception("Nessun canale selezionato");
            if (!CanaleSelezionato.Ricezione) throw new Exception("Canale non configurato come ricezione");
            ProgressBarWindow pb = null;
            try
            {
                if (dataGridFatturePassiveRicevute.ItemsSource == null) return;
                pb = new ProgressBarWindow(string.Format("Salva {0} allegati fatture passive ", dataGridFatturePassiveRicevute.SelectedItems.Count), "", dataGridFatturePassiveRicevute.SelectedItems.Count, true);
                pb.Topmost = false;
                IsEnabled = false;
                pb.Show();
                string folder = GetDirectory();
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    foreach (FatturaPassivaEntity record in dataGridFatturePassiveRicevute.SelectedItems)
                    {
                        var fatturaPassiva = new FatturaPassivaResult(record.FormatoTrasmissione, record.DataSDI, record.NomeFile, record.FileXML, record.NomeFileP7M, record.FileP7M, record.StatoEsiti);
                        foreach (var allegato in fatturaPassiva.Allegati)
                        {
                            pb.SetSubtitle("Salva allegati : " + record.NomeFile);
                            var finalfolder = Path.Combine(folder, Path.GetFileNameWithoutExtension(record.NomeFile));
                            if (!Directory.Exists(finalfolder)) Directory.CreateDirectory(finalfolder);
                            File.WriteAllBytes(Path.Combine(finalfolder, allegato.NomeAttachment.FixFileName()), allegato.Attachment);
                        }
                        MainClass.DoEvents();
                        pb.Step();
                        if (pb.Cancelled) break;
                    }

                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
            finally
            {
                pb?.Close();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Archives the selected outcome after a confirmation, then reloads both the states and the
        /// to-send list; nothing happens without a sending channel or a selected row.
        /// </summary>
        private void MenuFatturaAttiveArchiviaEsito_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CanaleSelezionato == null || !CanaleSelezionato.Invio) return;
                if (dataGridStati.SelectedItem != null)
                {
                    MessageBoxWindow m = new MessageBoxWindow();
                    m.Initialize("Archivia esito", "Sei sicuro di archiviare l'esito?", false, MessageBoxImage.Question);
                    m.ShowDialog();
                    if (m.Response == MessageBoxResponse.Yes)
                    {
                        FatturaAttivaEsiti fatturaHeader = (FatturaAttivaEsiti)dataGridStati.SelectedItem;
                        MainClass.Management.ArchiviaEsitoInvioFattura(CanaleSelezionato.Id, fatturaHeader);
                        RefreshStati();
                        RefreshFattureInvio();
                    }
                }
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Opens DocumentoWindow modally for the current channel, passing null as its second
        /// argument; nothing is reloaded after it closes.
        /// </summary>
        private void BtnNuovo_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            if (CanaleSelezionato == null) return;
            PrileLix.ObbeRex.BillGenerator.DocumentoWindow w = new PrileLix.ObbeRex.BillGenerator.DocumentoWindow(CanaleSelezionato.Id, null);
            w.ShowDialog();
        }
    }
}
