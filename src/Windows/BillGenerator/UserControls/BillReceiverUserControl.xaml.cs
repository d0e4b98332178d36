namespace PrileLix.ObbeRex.Windows.BillGenerator.UserControls
{
    using PrileLix.FatturazioneElettronica.Common;
    using static PrileLix.FatturazioneElettronica.Common.Fattura;
    using System.Windows.Controls;

    /// <summary>   Interaction logic for BillReceiverUserControl.xaml. </summary>
    public partial class BillReceiverUserControl : UserControl
    {
        /// <summary>   The result. </summary>
        private DestinatarioFattura _result;

        /// <summary>   Gets or set the result. </summary>
        ///
        /// <value> The result. </value>
        public DestinatarioFattura Result
        {
            get => _result;
            // Setting the value also refreshes both labels, so assigning null clears the name and
            // leaves the info block empty.
            set
            {
                _result = value;
                lbName.Content = value?.ToString();
                lbInfo.Text = GetDestinatarioInfo();
            }
        }

        /// <summary>   Gets the destinatario information. </summary>
        ///
        /// <returns>   The destinatario information. </returns>
        private string GetDestinatarioInfo()
        {
            // With no recipient there is nothing to format; returning an empty string keeps the
            // info text blank instead of showing bare labels.
            if (_result == null)
                return string.Empty;

            // One field per line; the address parts share a line separated by commas, and empty
            // parts still leave their commas.
            return string.Join(
                System.Environment.NewLine,
                "Indirizzo:",
                string.Join(", ",
                    _result.Indirizzo,
                    _result.Comune,
                    _result.Provincia,
                    _result.Cap,
                    _result.IdPaese),
                "P.IVA: " + _result.PartitaIVA,
                "C.F.: " + _result.CodiceFiscale,
                "Codice SDI: " + _result.CodiceDestinatarioSDI,
                "PEC: " + _result.PEC);
        }

        /// <summary>   Initializes a new instance of the <see cref="BillReceiverUserControl" /> class. </summary>
        public BillReceiverUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DatiClienteWindow datiClienteWindow = new DatiClienteWindow();
            // The current recipient is passed even when it is null, so the dialog opens in
            // whatever state that conversion yields.
            datiClienteWindow.Initialize(Anagrafica.FromDestinatarioFattura(_result));
            datiClienteWindow.ShowDialog();
            // A null result means the dialog produced no recipient, and the shown one is kept
            // unchanged.
            if (datiClienteWindow.AnagraficaResult != null)
            {
                Result = datiClienteWindow.AnagraficaResult;
            }
        }
    }
}
