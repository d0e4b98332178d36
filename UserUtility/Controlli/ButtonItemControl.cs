using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static UserUtility.Delegate.DelegateClass;
using static UserUtility.Enumerator.Enumerator;

namespace UserUtility.Controlli
{
    /// <summary>
    /// A button with an image and a label placed as PosizioneImageLabel says. It carries a payload,
    /// handed back by PressioneTasto and by the lists and windows that show it.
    /// </summary>
    public class ButtonItemControl : UserControl
    {
        private readonly Button btn = new Button { Padding = new Thickness(4) };
        private readonly DockPanel pnl = new DockPanel();
        private readonly Image img = new Image { Stretch = Stretch.Uniform, Margin = new Thickness(2) };
        private readonly TextBlock lbl = new TextBlock { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
        private PosizioneImageLabel posizione;
        private ImageSource immagine;
        private string testo;

        public event PressioneTastoEventHandler PressioneTasto;

        public ButtonItemControl()
        {
            btn.Content = pnl;
            btn.Click += (s, e) => PressioneTasto?.Invoke(this, e, testo, Payload);
            Content = btn;
        }

        /// <summary>
        /// The text of the button, for buttons placed in XAML and never initialized.
        /// </summary>
        public string Label
        {
            get => testo;
            set { testo = value; Disegna(); }
        }

        internal object Payload { get; private set; }

        /// <param name="allineamento">alignment of image and label inside the button</param>
        /// <param name="bordo">false draws a flat button, without border and background</param>
        public void Initialize(PosizioneImageLabel posizione, ImageSource immagine, string testo, double fontSize, double altezza,
            HorizontalAlignment allineamento = HorizontalAlignment.Center, Brush sfondo = null, object payload = null, Brush primoPiano = null, bool bordo = true)
        {
            this.posizione = posizione;
            this.immagine = immagine;
            this.testo = testo;
            Payload = payload;
            FontSize = fontSize;
            MinHeight = altezza;
            img.MaxHeight = System.Math.Max(8, posizione == PosizioneImageLabel.SopraTesto ? altezza - fontSize * 1.5 - 12 : altezza - 12);
            btn.HorizontalContentAlignment = allineamento;
            if (sfondo != null) btn.Background = sfondo;
            if (primoPiano != null) btn.Foreground = primoPiano;
            if (!bordo)
            {
                btn.BorderThickness = new Thickness(0);
                btn.Background = sfondo ?? Brushes.Transparent;
            }
            Disegna();
        }

        /// <summary>
        /// SolaImmagine shows the label as a tooltip, or as the content when there is no image.
        /// </summary>
        private void Disegna()
        {
            bool conImmagine = immagine != null && posizione != PosizioneImageLabel.SoloTesto && posizione != PosizioneImageLabel.NessunaImmagineLabel;
            bool conTesto = !(conImmagine && posizione == PosizioneImageLabel.SolaImmagine);
            img.Source = immagine;
            lbl.Text = testo;
            btn.ToolTip = conTesto ? null : testo;
            pnl.Children.Clear();
            if (posizione == PosizioneImageLabel.SopraTesto)
            {
                DockPanel.SetDock(lbl, Dock.Bottom);
                if (conTesto) pnl.Children.Add(lbl);
                if (conImmagine) pnl.Children.Add(img);
            }
            else
            {
                DockPanel.SetDock(img, Dock.Left);
                if (conImmagine) pnl.Children.Add(img);
                if (conTesto) pnl.Children.Add(lbl);
            }
        }
    }
}
