/*
 * Shows an XML document from raw bytes by running an XSLT transform on it and streaming the output
 * into the webB browser control. The template chooses which stylesheet is taken from the string
 * resources. Parsing, the transform and display all happen in one ReadXML call.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using Microsoft.Win32;

namespace PrileLix.ObbeRex.UserControls
{
    /// <summary>
    /// Logica di interazione per XMLViewerUserControl.xaml
    /// </summary>
    public partial class XMLViewerUserControl : UserControl
    {
        /// <summary>
        /// Each value selects one stylesheet resource in the switch inside ReadXML.
        /// </summary>
        public enum XMLViewerTemplate
        { 
            FatturaNormale,
            FatturaMinisteriale,
            EsitoNS, 
            EsitoMC, 
            EsitoRC,
            EsitoMT
        }
        public XMLViewerUserControl()
        {
            InitializeComponent();
        }

        public void ReadXML(XMLViewerTemplate template, byte[] fileXML)
        {
            XmlDocument document = new XmlDocument();
            // A null XmlResolver keeps the loader from fetching external DTDs or entities during
            // parsing.
            document.XmlResolver = null;

            using (MemoryStream documentMemoryStream = new MemoryStream(fileXML))
            {
                document.Load(documentMemoryStream);

                System.Xml.XPath.XPathNavigator docNavigator = document.CreateNavigator();
                XslCompiledTransform style = new XslCompiledTransform();
                // A value outside the six named ones leaves style unloaded, and the Transform call
                // below then throws.
                switch (template)
                {
                    case XMLViewerTemplate.FatturaNormale :                     
                        style.Load(new XmlTextReader(new System.IO.StringReader(Properties.Resources.FoglioStileAssoSoftware))); 
                        break;
                    case XMLViewerTemplate.FatturaMinisteriale:
                        style.Load(new XmlTextReader(new System.IO.StringReader(Properties.Resources.fatturaordinaria_v1_2_1)));                         
                        break;
                    case XMLViewerTemplate.EsitoMC:
                        style.Load(new XmlTextReader(new System.IO.StringReader(Properties.Resources.MC_v1_1)));
                        break;
                    case XMLViewerTemplate.EsitoMT:
                        style.Load(new XmlTextReader(new System.IO.StringReader(Properties.Resources.MT_v1_1)));
                        break;
                    case XMLViewerTemplate.EsitoNS:
                        style.Load(new XmlTextReader(new System.IO.StringReader(Properties.Resources.NS_v1_1)));
                        break;
                    case XMLViewerTemplate.EsitoRC:
                        style.Load(new XmlTextReader(new System.IO.StringReader(Properties.Resources.RC_v1_1)));                        
                        break;
                }                
                using (MemoryStream outDocMemoryStream = new MemoryStream())
                {
                    style.Transform(docNavigator, null, outDocMemoryStream);
                    // fileXML is reused to hold the transform output, which replaces the input
                    // bytes.
                    fileXML = outDocMemoryStream.ToArray();
                }
            }

            // The output stream is passed to the browser and is not disposed here.
            webB.NavigateToStream(new MemoryStream(fileXML));
        }
    }
}
