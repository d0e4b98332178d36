/*
 * Shows an XML document modally: the static Show builds the window and blocks in ShowDialog until
 * it closes. The constructor sets the title from the file name, sets up the exit button and hands
 * the byte content and chosen template to the embedded viewer's ReadXML.
 */
using System;
using System.Windows;
using PrileLix.ObbeRex.UserControls;
using System.Reflection;
using System.Windows.Media.Imaging;
using UserUtility.Enumerator;
using static UserUtility.Enumerator.Enumerator;

namespace PrileLix.ObbeRex
{
    /// <summary>
    /// Logica di interazione per XMLViewerDialog.xaml
    /// </summary>
    public partial class XMLViewerDialog : Window
    {
        /// <summary>
        /// Returns only after the user closes the window.
        /// </summary>
        public static void Show(string fileName, byte[] fileXML, XMLViewerUserControl.XMLViewerTemplate viewerTemplate)
        {
            var viewer = new XMLViewerDialog(fileName, fileXML, viewerTemplate);
            viewer.ShowDialog();
        }

        public XMLViewerDialog(string fileName, byte[] fileXML, XMLViewerUserControl.XMLViewerTemplate viewerTemplate)
        {
            InitializeComponent();
            this.Title = "Visualizzare " + fileName;

            btnEsci.Initialize(PosizioneImageLabel.PrimaDellaLabel, new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Resources/Exit.png")), "Esci", 20, 64, HorizontalAlignment.Left, null, null, null);

            // Rendering runs during construction, so an exception from ReadXML reaches the caller
            // of Show before the window appears.
            xmlViewer.ReadXML(viewerTemplate, fileXML);
        }

        private void BtnEsci_PressioneTasto(object sender, RoutedEventArgs e, string testo, object obj)
        {
            Close();
        }
    }
}
