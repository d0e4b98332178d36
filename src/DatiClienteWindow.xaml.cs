/*
 * Edits one Anagrafica in a dialog and turns it into a DestinatarioFattura result. The caller
 * calls Initialize with the record, which stores it in the AnagraficaSel dependency property and
 * binds grdCliente to it; the privato toggle writes straight into that record. Salva converts the
 * record through DestinatarioFattura.FromAnagrafica and closes, while Esci clears the result and
 * closes, so a null AnagraficaResult after the dialog means nothing was accepted.
 */
using PrileLix.FatturazioneElettronica.Common;
using static PrileLix.FatturazioneElettronica.Common.Fattura;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using UserUtility.Controlli;
using UserUtility.Enumerator;
using static UserUtility.Enumerator.Enumerator;
using static UserUtility.Utility.Enumeration;
using UserUtility.Utility;
using UserUtility.Windows;

namespace PrileLix.ObbeRex
{
    /// <summary>
    /// Logica di interazione per DatiClienteWindow.xaml
    /// </summary>
    public partial class DatiClienteWindow : Window
    {
        /// <summary>
        /// Stays null unless Salva converts successfully; Esci sets it back to null explicitly.
        /// </summary>
        public DestinatarioFattura AnagraficaResult { get; set; }



        /// <summary>
        /// Stored as a dependency property so bindings see changes; it is null until Initialize
        /// runs.
        /// </summary>
        public Anagrafica AnagraficaSel
        {
            get { return (Anagrafica)GetValue(AnagraficaSelezionataProperty); }
            set { SetValue(AnagraficaSelezionataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AnagraficaSelezionata.This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AnagraficaSelezionataProperty =
            DependencyProperty.Register("AnagraficaSelezionata", typeof(Anagrafica), typeof(DatiClienteWindow), new PropertyMetadata(null));


        public DatiClienteWindow()
        {
            InitializeComponent();

            // The window is its own DataContext so its bindings reach these properties; grdCliente
            // gets a separate context in Initialize.
            DataContext = this;
            // The pack URI is built from the entry assembly's name, so Exit.png and Save.png must
            // be resources of the running executable.
            btnEsci.Initialize(PosizioneImageLabel.PrimaDellaLabel, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Exit.png")), "Esci", 20, 64, HorizontalAlignment.Left, null, null, null);
            btnSalva.Initialize(PosizioneImageLabel.PrimaDellaLabel, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Save.png")), "Salva", 20, 64, HorizontalAlignment.Left, null, null, null);

        }


        private void btnSalva_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            try
            {
                // An ArgumentException from the conversion is shown as a warning and leaves the
                // dialog open for correction; any other exception goes to the central handler.
                AnagraficaResult = DestinatarioFattura.FromAnagrafica(AnagraficaSel);

                Close();
            }
            catch (ArgumentException ex)
            {
                MessageBoxWindow w = new MessageBoxWindow();

                w.Initialize("Attenzione", ex.Message);

                w.ShowDialog();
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
                AnagraficaResult = null;
                Close();
            }
            catch (Exception ex)
            {
                MainClass.ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Needs Initialize to have run first, otherwise AnagraficaSel is null and the assignment
        /// throws.
        /// </summary>
        private void ckPrivato_PressioneTasto(Stato MyStato, object obj)
        {
            if (MyStato == Stato.Attivo)
            {
                AnagraficaSel.Privato = true;

            }
            else
            {
                AnagraficaSel.Privato = false;

            }
        }

        internal void Initialize(Anagrafica anagraficaSelezionata)
        {
            AnagraficaSel = anagraficaSelezionata;

            // The grid is bound to the record itself, so its fields resolve against Anagrafica
            // members rather than against the window.
            grdCliente.DataContext = AnagraficaSel;
        }

        private void grdCliente_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
