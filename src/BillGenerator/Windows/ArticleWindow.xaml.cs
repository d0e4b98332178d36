using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using PrileLix.FatturazioneElettronica.Common.Enums;

using RigaFattura = PrileLix.FatturazioneElettronica.Common.Fattura.RigaFattura;

namespace PrileLix.ObbeRex.BillGenerator.Windows
{
    /// <summary>
    /// Shows and edits the fields of one row; the row is changed only when the user confirms.
    /// </summary>
    public partial class ArticleWindow : Window
    {
        public RigaFattura Riga { get; private set; }

        public ArticleWindow()
        {
            InitializeComponent();
            cmbNatura.ItemsSource = new NaturaEnum?[] { null }.Concat(Enum.GetValues(typeof(NaturaEnum)).Cast<NaturaEnum?>()).ToList();
        }

        public void Initialize(RigaFattura riga)
        {
            Riga = riga;
            DataContext = riga;
        }

        private void BtnConferma_Click(object sender, RoutedEventArgs e)
        {
            foreach (FrameworkElement campo in pnlCampi.Children)
            {
                BindingOperations.GetBindingExpression(campo, TextBox.TextProperty)?.UpdateSource();
                BindingOperations.GetBindingExpression(campo, Selector.SelectedItemProperty)?.UpdateSource();
                BindingOperations.GetBindingExpression(campo, DatePicker.SelectedDateProperty)?.UpdateSource();
                BindingOperations.GetBindingExpression(campo, ToggleButton.IsCheckedProperty)?.UpdateSource();
            }
            DialogResult = true;
        }
    }
}
