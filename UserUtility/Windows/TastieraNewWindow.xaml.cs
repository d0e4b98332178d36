using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace UserUtility.Windows
{
    /// <summary>
    /// Entry of a text; Result is the text confirmed with OK, null when the window is cancelled.
    /// </summary>
    public partial class TastieraNewWindow : Window
    {
        private bool password;
        private bool numerico;

        public TastieraNewWindow()
        {
            InitializeComponent();
        }

        public string Result { get; private set; }

        /// <param name="password">the text is masked</param>
        /// <param name="numerico">only digits, separators and the minus sign are taken</param>
        public void Initialize(string titolo, string valore, bool password, bool numerico)
        {
            this.password = password;
            this.numerico = numerico;
            Title = titolo;
            lblTitolo.Text = titolo;
            txt.Text = valore ?? string.Empty;
            pwd.Password = valore ?? string.Empty;
            txt.Visibility = password ? Visibility.Collapsed : Visibility.Visible;
            pwd.Visibility = password ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (password)
                pwd.Focus();
            else
            {
                txt.Focus();
                txt.SelectAll();
            }
        }

        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = numerico && !e.Text.All(c => char.IsDigit(c) || c == ',' || c == '.' || c == '-');
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = password ? pwd.Password : txt.Text;
            Close();
        }
    }
}
