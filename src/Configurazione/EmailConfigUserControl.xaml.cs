namespace PrileLix.ObbeRex.Configurazione
{
    using PrileLix.FatturazioneElettronica.Common;
    using PrileLix.FatturazioneElettronica.LocalDatabase;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using UserUtility;
    using UserUtility.Common;

    public partial class EmailConfigUserControl : UserControl
    {
        /// <summary>   The Settings Database. </summary>
        private DB settings;

        /// <summary>   Initializes a new instance of the <see cref="EmailConfigUserControl"/> class. </summary>
        public EmailConfigUserControl()
        {
            InitializeComponent();
        }

        /// <summary>   Initializes this object. </summary>
        ///
        /// <param name="sett"> The sett. </param>
        public void Inizialize(DB sett)
        {
            // Must be called before the control loads, because the Loaded handler and every change
            // handler read or write this database.
            settings = sett;
            // The tool box starts out of edit mode each time the control is initialized.
            toolBox.EditMode(false);
        }

        #region Events

        /// <summary>   Executes the 'user control loaded' action. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Routed event information. </param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults apply only when a key is missing: empty strings for text, SSL off, port 25,
            // timeout 10.
            txtEmailMittente.Text = settings.GetSetting(DB.Settings.EMAIL_MITTENTE, "");
            txtSenderDomain.Text = settings.GetSetting(DB.Settings.EMAIL_DOMANIO_MITTENTE, "");
            txtSMTP.Text = settings.GetSetting(DB.Settings.EMAIL_SMTP, "");
            txtUserName.Text = settings.GetSetting(DB.Settings.EMAIL_USERNAME, "");
            txtPassword.Text = settings.GetSetting(DB.Settings.EMAIL_PASSWORD, "");
            SSL.IsChecked = settings.GetSetting(DB.Settings.EMAIL_SSL, false);
            txtPort.Value = settings.GetSetting(DB.Settings.EMAIL_PORT, 25);
            txtTimeOutSendemail.Value = settings.GetSetting(DB.Settings.EMAIL_TIMEOUT, 10);
        }

        /// <summary>   Txts sender domain on changing. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Onchanging event information. </param>
        private void TxtSenderDomain_OnChanging(object sender, OnChangingEventArgs e)
        {
            // Each handler writes straight to the database on every change, so there is no
            // separate save step and no way to cancel an edit.
            settings.SetSetting(DB.Settings.EMAIL_DOMANIO_MITTENTE, (string)e.NewValue);
        }

        /// <summary>   Txt smtp on changing. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Onchanging event information. </param>
        private void TxtSMTP_OnChanging(object sender, OnChangingEventArgs e)
        {
            settings.SetSetting(DB.Settings.EMAIL_SMTP, (string)e.NewValue);
        }

        /// <summary>   Txt password on changing. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Onchanging event information. </param>
        private void TxtPassword_OnChanging(object sender, OnChangingEventArgs e)
        {
            // The password is kept in the settings database as the same plain string the text box
            // holds.
            settings.SetSetting(DB.Settings.EMAIL_PASSWORD, (string)e.NewValue);
        }

        /// <summary>   Txt user name on changing. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Onchanging event information. </param>
        private void TxtUserName_OnChanging(object sender, OnChangingEventArgs e)
        {
            settings.SetSetting(DB.Settings.EMAIL_USERNAME, (string)e.NewValue);
        }

        /// <summary>   Txt email mittente on text changed. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Onpropertychanged event information. </param>
        private void TxtEmailMittente_OnTextChanged(object sender, OnPropertyChangedEventArgs e)
        {
            // The sender address listens to the text-changed event instead of the changing event
            // used by the other text fields.
            settings.SetSetting(DB.Settings.EMAIL_MITTENTE, (string)e.NewValue);
        }

        /// <summary>   Txt emails on changing. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Onchanging event information. </param>
        private void TxtEmails_OnChanging(object sender, OnChangingEventArgs e)
        {
        }

        /// <summary>   Txt port on changing. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Onchanging event information. </param>
        private void TxtPort_OnChanging(object sender, OnChangingEventArgs e)
        {
            // The numeric box hands over a double; Convert.ToInt32 rounds to the nearest integer,
            // with ties to even, so 587.5 is stored as 588.
            settings.SetSetting(DB.Settings.EMAIL_PORT, System.Convert.ToInt32((double)e.NewValue));
        }

        /// <summary>   Executes the 'button verifica click' action. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Routed event information. </param>
        private void BtnVerifica_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The test address is the only field checked here; the server values are sent as
                // stored, even when they are empty.
                if (string.IsNullOrWhiteSpace(txtEmailTest.Text))
                {
                    MainClass.ShowMessagge("Inserisci l'indirizzo email di test", "Attenzione!");
                    return;
                }

                // Values are read back from the database, not from the text boxes, so the test
                // uses exactly what has been saved.
                Tools.SendEmail(
                    settings.GetSetting(DB.Settings.EMAIL_MITTENTE, ""),
                    txtEmailTest.Text,
                    "TEST INVIO MAIL FATTURAZIONE ELETTRONICA",
                    "Success",
                    settings.GetSetting(DB.Settings.EMAIL_SMTP, ""),
                    settings.GetSetting(DB.Settings.EMAIL_PORT, 25),
                    settings.GetSetting(DB.Settings.EMAIL_SSL, false),
                    settings.GetSetting(DB.Settings.EMAIL_DOMANIO_MITTENTE, ""),
                    settings.GetSetting(DB.Settings.EMAIL_USERNAME, ""),
                    settings.GetSetting(DB.Settings.EMAIL_PASSWORD, ""));

                MainClass.ShowMessagge("Email di test inviato", "Informazione");
            }
            catch (Exception ex)
            {
                // Any send failure, such as a bad host, port or credentials, goes to the shared
                // handler, and the success message is skipped.
                MainClass.ExceptionHandler(ex);
            }
        }

        /// <summary>   Ssl on state changed. </summary>
        ///
        /// <param name="Checked">  true to checked. </param>
        /// <param name="e">        Routed event information. </param>

        private void SSL_OnStateChanged(bool Checked, RoutedEventArgs e)
        {
            settings.SetSetting(DB.Settings.EMAIL_SSL, Checked);
        }

        /// <summary>   Txt time out sendemail on changing. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Onchanging event information. </param>
        private void txtTimeOutSendemail_OnChanging(object sender, OnChangingEventArgs e)
        {
            // Unlike the port, the timeout is converted from the object directly, so the
            // conversion depends on the runtime type of the value.
            settings.SetSetting(DB.Settings.EMAIL_TIMEOUT, System.Convert.ToInt32(e.NewValue));
        }

        #endregion Events
    }
}
