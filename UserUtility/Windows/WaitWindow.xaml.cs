using System.ComponentModel;
using System.Windows;

namespace UserUtility.Windows
{
    /// <summary>
    /// Shown and hidden around long work; one instance is reused, so closing it only hides it.
    /// </summary>
    public partial class WaitWindow : Window
    {
        public WaitWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
