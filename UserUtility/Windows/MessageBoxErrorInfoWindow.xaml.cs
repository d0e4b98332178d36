using System.Windows;

namespace UserUtility.Windows
{
    /// <summary>
    /// An error message in a scrolling, selectable text box, so long details can be read and copied.
    /// </summary>
    public partial class MessageBoxErrorInfoWindow : Window
    {
        public MessageBoxErrorInfoWindow()
        {
            InitializeComponent();
        }

        public void Initialize(string messaggio, string titolo)
        {
            Title = titolo;
            txtMessaggio.Text = messaggio;
        }
    }
}
