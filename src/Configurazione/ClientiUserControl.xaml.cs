/*
 * Lets the user browse, create, edit and delete sender records (MittenteEntity) stored through
 * MainClass.Management.DB. The record being worked on lives in toolBox.Item, exposed as Mittente,
 * so the toolbox and every input handler share one object. Picking a list button copies the record
 * into the inputs, and each input's result handler writes its value straight back into that same
 * object. Salva hands that object to InsertUpdateMittente. Salva, Annulla and Cancella then end in
 * CleanDatiCliente, which blanks the form, drops Mittente and reloads the list. Modifica only
 * unlocks the editor when a record is selected, and Nuovo installs a fresh entity after clearing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using UserUtility.Controlli;
using UserUtility.Delegate;
using UserUtility.Enumerator;
using static UserUtility.Utility.Enumeration;
using UserUtility.Windows;

namespace PrileLix.ObbeRex.Configurazione
{
    public partial class ClientiUserControl : UserControl
    {
        /// <summary>
        /// Backed by toolBox.Item rather than a field, so the toolbox and the input handlers see
        /// the same record; the getter's hard cast throws if Item holds a non-null object of
        /// another type.
        /// </summary>
        public MittenteEntity Mittente
        {
            get => (MittenteEntity) toolBox.Item;
            set => toolBox.Item = value;
        }

        public ClientiUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds one text-only button for each sender returned by GetMittenti, labelled with
        /// RagioneSociale and carrying the entity itself as its item, which comes back as the obj
        /// argument of LstClienti_ItemSel. An empty database yields an empty list.
        /// </summary>
        private List<ButtonItemControl> ButtonLoaderClienti()
        {
            List<MittenteEntity> mittenti = MainClass.Management.DB.GetMittenti();
            List<ButtonItemControl> result = new List<ButtonItemControl>();
            foreach (MittenteEntity item in mittenti)
            {
                ButtonItemControl c = new ButtonItemControl();
                c.Initialize(Enumerator.PosizioneImageLabel.SoloTesto, null, item.RagioneSociale, 18, 48, HorizontalAlignment.Center, null, item);
                result.Add(c);
            }

            return result;
        }

        /// <summary>
        /// Copies the picked record into the inputs; it can only be reached while the list is
        /// enabled, which SetEditMode allows only outside edit mode.
        /// </summary>
        private void LstClienti_ItemSel(object obj)
        {
            Mittente = (MittenteEntity) obj;
            txtMittenteRagioneSociale.Value = Mittente.RagioneSociale;
            txtMittentePartitaIVA.Value = Mittente.PartitaIVA;
            txtMittenteCodiceFiscale.Value = Mittente.CodiceFiscale;
            // The stored int is shown as its RegimeFiscaleEnum name; an int with no matching
            // member prints as the number itself.
            txtMittenteRegimeFiscale.Value = ((RegimeFiscaleEnum) Mittente.RegimeFiscale).ToString();
            txtMittenteIndirizzo.Value = Mittente.Indirizzo;
            txtMittenteCAP.Value = Mittente.Cap;
            txtMittenteComune.Value = Mittente.Comune;
            txtMittenteProvincia.Value = Mittente.Provincia;
            txtMittenteIdPaese.Value = Mittente.IdPaese;
            txtMittenteEmail.Value = Mittente.Email;
            txtMittenteTelefono.Value = Mittente.Telefono;
            // A null state is shown as Stato value 0 here, but the next call replaces the text for
            // 0, 1, 2 and null, so this text only survives for other values.
            txtStatoLiquidazione.Value = ((Stato) (Mittente.StatoLiquidazione == null ? 0 : Mittente.StatoLiquidazione)).ToString();
            // The int? widens to double? and goes through the same handler the picker uses, which
            // also rewrites a stored 2 as null on the entity.
            txtStatoLiquidazione_RisultatoIntero(Mittente.StatoLiquidazione);
            txtUfficioREA.Value = Mittente.UfficioREA;
            txtCapitaleSociale.Value = Mittente.CapitaleSociale;
            txtContatore.Value = Mittente.NextProgressivoInvio.ToString();

            ckIscrizioneREA.MyStato = Mittente.IscrizioneREA ? Stato.Attivo : Stato.NonAttivo;
            ckSocioUnico.MyStato = Mittente.SocioUnico ? Stato.Attivo : Stato.NonAttivo;
            txtNumeroREA.Value = Mittente.NumeroREA;
        }

        private void txtMittenteRagioneSociale_RisultatoStringa(string res)
        {
            Mittente.RagioneSociale = res;
        }

        /// <summary>
        /// An invalid code only shows a warning; the entity keeps its previous CodiceFiscale, so
        /// the rejected text is not what Salva persists.
        /// </summary>
        private void txtMittenteCodicefiscale_RisultatoStringa(string res)
        {
            if (!FiscalHelpers.CheckCodiceFiscale(res))
            {
                MessageBoxWindow m = new MessageBoxWindow();
                m.Initialize("Attenzione", "Codice Fiscale non valido.", true, MessageBoxImage.Asterisk);
                m.ShowDialog();
            }
            else
                Mittente.CodiceFiscale = res;
        }

        /// <summary>
        /// Same rule as the fiscal code: a rejected value leaves the entity's PartitaIVA unchanged.
        /// </summary>
        private void txtMittentePartitaIVA_RisultatoStringa(string res)
        {
            if (!FiscalHelpers.CheckPartitaIVA(res))
            {
                MessageBoxWindow m = new MessageBoxWindow();
                m.Initialize("Attenzione", "Partita IVA non valida.", true, MessageBoxImage.Asterisk);
                m.ShowDialog();
            }
            else
                Mittente.PartitaIVA = res;
        }

        private void txtMittenteIndirizzo_RisultatoStringa(string res)
        {
            Mittente.Indirizzo = res;
        }

        private void txtMittenteCAP_RisultatoStringa(string res)
        {
            Mittente.Cap = res;
        }
        
        /// <summary>
        /// The picker's boxed value is unboxed as RegimeFiscaleEnum and stored on the entity as its
        /// underlying int.
        /// </summary>
        private void txtMittenteRegimeFiscale_Risultato(object res)
        {
            Mittente.RegimeFiscale = (int)(RegimeFiscaleEnum)res;
        }

        private void txtTelefono_RisultatoStringa(string res)
        {
            Mittente.Telefono = res;
        }

        private void txtEmail_RisultatoStringa(string res)
        {
            Mittente.Email = res;
        }

        private void txtIdPaese_RisultatoStringa(string res)
        {
            Mittente.IdPaese = res;
        }

        private void txtProvincia_RisultatoStringa(string res)
        {
            Mittente.Provincia = res;
        }

        private void txtMittenteComune_RisultatoStringa(string res)
        {
            Mittente.Comune = res;
        }

        private void txtUfficioREA_RisultatoStringa(string res)
        {
            Mittente.UfficioREA = res;
        }

        private void txtNumeroREA_RisultatoStringa(string res)
        {
            Mittente.NumeroREA= res;
        }

        /// <summary>
        /// Besides storing the flag, re-applies the enabling of the REA-dependent inputs so they
        /// follow the checkbox at once.
        /// </summary>
        private void ckIscrizioneREA_PressioneTasto(Stato MyStato, object obj)
        {
            Mittente.IscrizioneREA = (MyStato==Stato.Attivo);
            ImpostaTastiPerIscrizioneREA();
        }

        private void txtStatoLiquidazione_Risultato(object res)
        {
            Mittente.StatoLiquidazione = (int?)res;
        }

        private void txtCapitaleSociale_RisultatoStringa(string res)
        {
            Mittente.CapitaleSociale = res;
        }

        private void cksocioUnico_PressioneTasto(Stato MyStato, object obj)
        {
            Mittente.SocioUnico = (MyStato == Stato.Attivo);
        }

        /// <summary>
        /// Convert.ToInt64 turns a null result into 0 and throws FormatException on non-numeric
        /// text.
        /// </summary>
        private void TxtContatore_Risultato(object res)
        {
            Mittente.NextProgressivoInvio = Convert.ToInt64(res);
        }

        /// <summary>
        /// The editor grid and the list are enabled in opposition, so the selection cannot change
        /// while a record is being edited.
        /// </summary>
        private void SetEditMode(bool mode)
        {
            grdEdit.IsEnabled = mode;
            lstClienti.IsEnabled = !mode;
            ImpostaTastiPerIscrizioneREA();
        }

        /// <summary>
        /// Reads the checkbox, not Mittente.IscrizioneREA, so the result depends on what the
        /// checkbox shows at the moment of the call.
        /// </summary>
        private void ImpostaTastiPerIscrizioneREA()
        {
            if (ckIscrizioneREA.MyStato == Stato.Attivo)
            {
                txtStatoLiquidazione.IsEnabled = true;
                txtUfficioREA.IsEnabled = true;
                txtNumeroREA.IsEnabled = true;
                txtCapitaleSociale.IsEnabled = true;
                ckSocioUnico.IsEnabled = true;
            }
            else
            {
                txtStatoLiquidazione.IsEnabled = false;
                txtUfficioREA.IsEnabled = false;
                txtNumeroREA.IsEnabled = false;
                txtCapitaleSociale.IsEnabled = false;
                ckSocioUnico.IsEnabled = false;
            }
        }

        /// <summary>
        /// Resets the form to an empty record and reloads the list; afterwards Mittente is null
        /// until a list pick or Nuovo assigns one.
        /// </summary>
        private void CleanDatiCliente()
        {
            txtMittenteRagioneSociale.Value = "";
            txtMittentePartitaIVA.Value = "";
            txtMittenteIndirizzo.Value = "";
            txtMittenteCodiceFiscale.Value = "";
            txtMittenteRegimeFiscale.Value = "";
            txtMittenteCAP.Value = "";
            txtMittenteComune.Value = "";
            txtMittenteProvincia.Value = "";
            txtMittenteIdPaese.Value = "";
            txtCapitaleSociale.Value = "";
            txtMittenteEmail.Value = "";
            txtMittenteTelefono.Value = "";
            txtStatoLiquidazione.Value = "";
            txtUfficioREA.Value = "";
            txtNumeroREA.Value = "";
            ckIscrizioneREA.MyStato = Stato.NonAttivo;
            ckSocioUnico.MyStato= Stato.NonAttivo;
            // Overrides the blank set a few lines above, so the state input reads Non Specificato
            // and the displayed counter shows 1.
            txtStatoLiquidazione.Value = "Non Specificato";
            txtContatore.Value = "1";
            Mittente = null;
            lstClienti.Initialize(ButtonLoaderClienti);
        }

        private void ToolBox_OnSalva(object sender, RoutedEventArgs e, string testo, object obj)
        {
            // Persists the object the handlers have been mutating, then leaves edit mode and
            // reloads the list.
            MainClass.Management.DB.InsertUpdateMittente(Mittente);
            SetEditMode(false);
            CleanDatiCliente();
        }

        private void ToolBox_OnAnnulla(object sender, RoutedEventArgs e, string testo, object obj)
        {
            SetEditMode(false);
            CleanDatiCliente();
        }

        private void ToolBox_OnCancella(object sender, RoutedEventArgs e, string testo, object obj)
        {
            // Deletes by Id only when a record is selected; the form is cleared either way.
            if (Mittente != null)
                MainClass.Management.DB.DeleteMittente(Mittente.Id);
            CleanDatiCliente();
        }

        private void ToolBox_OnModifica(object sender, RoutedEventArgs e, string testo, object obj)
        {
            if (Mittente != null)
                SetEditMode(true);
        }

        /// <summary>
        /// The new entity must be assigned after CleanDatiCliente, which sets Mittente to null; it
        /// starts with StatoLiquidazione null, shown as unspecified.
        /// </summary>
        private void ToolBox_OnNuovo(object sender, RoutedEventArgs e, string testo, object obj)
        {
            SetEditMode(true);
            CleanDatiCliente();
            Mittente = new MittenteEntity
            {
                StatoLiquidazione = null
            };
        }

        /// <summary>
        /// The pickers receive their choice loaders from Utils; both checkboxes start unchecked,
        /// matching what CleanDatiCliente sets.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lstClienti.Initialize(ButtonLoaderClienti);
            CleanDatiCliente();
            SetEditMode(false);
            ckIscrizioneREA.Initialize("Iscrizione REA", Stato.NonAttivo);
            txtMittenteRegimeFiscale.Initialize("Regime fiscale", String.Empty, null, Utils.RegimeFiscaleLoader);
            txtStatoLiquidazione.Initialize("Stato Liquidazione", String.Empty, null, Utils.StatoLiquidazioneLoader);
            ckSocioUnico.Initialize("Socio Unico", Stato.NonAttivo);
        }

        /// <summary>
        /// Mapping: 0 shows "In Liquidazione", 1 "Non in Liquidazione", null "Non specificato". 2
        /// is stored as null and so shows "Non specificato" too. A fractional value is truncated by
        /// the int cast.
        /// </summary>
        private void txtStatoLiquidazione_RisultatoIntero(double? res)
        {
            Mittente.StatoLiquidazione = (int?) res;
            if (Mittente.StatoLiquidazione == 2)
                Mittente.StatoLiquidazione = null;
            // Any other value leaves the text already in the input unchanged.
            switch (Mittente.StatoLiquidazione)
            {
                case 0:
                    txtStatoLiquidazione.Value = "In Liquidazione";
                    break;
                case 1:
                    txtStatoLiquidazione.Value = "Non in Liquidazione";
                    break;
                case null:
                    txtStatoLiquidazione.Value = "Non specificato";
                    break;
            }
        }
    }
}
