/*
 * A window titled "Visualizzatore XML" whose only logic is an exit button, built with the same
 * icon and layout arguments as the other windows, that closes it.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Media.Imaging;
using UserUtility.Enumerator;
using static UserUtility.Enumerator.Enumerator;

namespace PrileLix.ObbeRex
{
    /// <summary>
    /// Logica di interazione per XMLViewerWindow.xaml
    /// </summary>
    public partial class XMLViewerWindow : Window
    {
        public XMLViewerWindow()
        {
            InitializeComponent();
            this.Title = "Visualizzatore XML";

            // Exit.png is loaded from the entry assembly's resources, so the icon depends on the
            // executable that launched the window.
            btnEsci.Initialize(PosizioneImageLabel.PrimaDellaLabel, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Exit.png")), "Esci", 20, 64, HorizontalAlignment.Left, null, null, null);

        }

        private void BtnEsci_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            Close();
        }
    }
}
