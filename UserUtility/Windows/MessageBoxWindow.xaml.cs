/*
 * A modal message box. Response starts as No, and only the Sì/OK button's handler sets it to Yes,
 * so any other way of closing leaves No. Initialize must run before the window is shown. Show
 * wraps the create, initialize, ShowDialog sequence and returns the answer.
 */
using System.Windows;
using static UserUtility.Utility.Enumeration;

namespace UserUtility.Windows
{
    /// <summary>
    /// A message with OK, or with Sì/No; Response tells which was pressed (No when closed).
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxWindow()
        {
            InitializeComponent();
        }

        public MessageBoxResponse Response { get; private set; } = MessageBoxResponse.No;

        /// <param name="soloOk">only an OK button, instead of Sì and No</param>
        /// <param name="proprietario">window to center on</param>
        public void Initialize(string titolo, string messaggio, bool soloOk = true, MessageBoxImage immagine = MessageBoxImage.Information, Window proprietario = null)
        {
            Title = titolo;
            lblMessaggio.Text = messaggio;
            // MessageBoxImage.Error shares its value with Hand and Stop, Warning with Exclamation,
            // and Information with Asterisk, so those names pick the same icon; None gives no
            // icon.
            lblIcona.Text = immagine == MessageBoxImage.Question ? "?" : immagine == MessageBoxImage.Warning ? "⚠"
                : immagine == MessageBoxImage.Error ? "✖" : immagine == MessageBoxImage.Information ? "ℹ" : "";
            if (soloOk)
            {
                // In OK-only mode the Sì button is reused as OK, so pressing it still gives Yes.
                btnSi.Content = "OK";
                btnNo.Visibility = Visibility.Collapsed;
            }
            if (proprietario != null)
            {
                // CenterOwner only takes effect with an Owner, so both are set together before the
                // window is shown.
                Owner = proprietario;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        public static MessageBoxResponse Show(string titolo, string messaggio, bool soloOk, MessageBoxImage immagine)
        {
            MessageBoxWindow w = new MessageBoxWindow();
            w.Initialize(titolo, messaggio, soloOk, immagine);
            // ShowDialog returns only once the window is closed, so Response holds the final
            // answer.
            w.ShowDialog();
            return w.Response;
        }

        private void BtnSi_Click(object sender, RoutedEventArgs e)
        {
            Response = MessageBoxResponse.Yes;
            Close();
        }
    }
}
