/*
 * A progress display for a loop the caller runs. The constructor fixes the step count, and Step
 * advances the bar and the "n / max" text. The Annulla button only sets Cancelled, which the
 * caller must poll to stop.
 */
using System.Windows;

namespace UserUtility.Windows
{
    /// <summary>
    /// Progress of a loop of max steps; the caller reads Cancelled after each Step.
    /// </summary>
    public partial class ProgressBarWindow : Window
    {
        public ProgressBarWindow(string titolo, string sottotitolo, int max, bool annullabile)
        {
            InitializeComponent();
            Title = titolo;
            lblTitolo.Text = titolo;
            lblSottotitolo.Text = sottotitolo;
            pb.Maximum = max;
            btnAnnulla.Visibility = annullabile ? Visibility.Visible : Visibility.Collapsed;
            lblConta.Text = "0 / " + max;
        }

        public bool Cancelled { get; private set; }

        public void SetSubtitle(string testo)
        {
            lblSottotitolo.Text = testo;
        }

        public void Step()
        {
            // RangeBase coerces Value to Maximum, so with max 3 a fourth Step still shows "3 / 3".
            pb.Value++;
            lblConta.Text = pb.Value + " / " + pb.Maximum;
        }

        private void BtnAnnulla_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
            // Disabled after the first press; the window stays open until the caller closes it.
            btnAnnulla.IsEnabled = false;
        }
    }
}
