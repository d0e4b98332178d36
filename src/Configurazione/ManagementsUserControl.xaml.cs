/*
 * Lets the user browse, create, edit and delete management records stored through
 * MainClass.Management.DB. Picking a button in the list makes that record current, and ReadData
 * copies its values into the form. After that, each field and toggle handler writes changes
 * straight back onto ManagementData.Management. The current record lives in toolBox.Item, so the
 * toolbox and every handler share one object. Save, Cancel and Delete each end in CleanData, which
 * empties the form and rebuilds the list from the database. SetDetailContainer swaps in a
 * type-specific panel whenever the record or its Tipo changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PrileLix.ObbeRex.Configurazione.Managers;
using PrileLix.FatturazioneElettronica.LocalDatabase.Classes;
using UserUtility.Controlli;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management;
using PrileLix.FatturazioneElettronica.Management.Classes;
using UserUtility.Enumerator;
using UserUtility.Utility;
using Enumeration = UserUtility.Utility.Enumeration;


namespace PrileLix.ObbeRex.Configurazione
{
    /// <summary>
    /// Interaction logic for ManagementsUserControl.xaml
    /// </summary>
    public partial class ManagementsUserControl : UserControl
    {

        /// <summary>
        /// Current record, stored in the toolbox's Item rather than a field. It is null when
        /// nothing is selected and after CleanData. The getter casts, so Item must hold a
        /// ManagementData or null.
        /// </summary>
        public ManagementData ManagementData
        {
            get { return (ManagementData)toolBox.Item; }
            set { toolBox.Item = value; }
        }

        public ManagementsUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds one button per management row read from the database, labelled with
        /// DescManagement. Each button is given the row's ManagementData, the same type
        /// LstManagement_ItemSel casts the selection to. An empty table gives an empty list.
        /// </summary>
        private List<ButtonItemControl> ButtonLoader()
        {
            List<ManagementData> datas = MainClass.Management.DB.GetManagementsData();
            List<ButtonItemControl> ris = new List<ButtonItemControl>();

            foreach (ManagementData data in datas)
            {
                ButtonItemControl item = new ButtonItemControl();
                item.Initialize(Enumerator.PosizioneImageLabel.Sinistra, null, data.Management.DescManagement, 18, 48, HorizontalAlignment.Center, null, data);
                ris.Add(item);
            }
            return ris;
        }

        /// <summary>
        /// Saves only the Management entity. The chosen sender and intermediary reach it only as
        /// the FKeyMittente and FKeyIntermediario values their handlers write onto it. CleanData
        /// then rebuilds the list, so a new or renamed entry appears.
        /// </summary>
        private void ToolBox_OnSalva(object sender, RoutedEventArgs e, string testo, object obj)
        {
            MainClass.Management.DB.InsertUpdateManagement(ManagementData.Management);
            SetEditMode(false);
            CleanData();
        }
        private void ToolBox_OnAnnulla(object sender, RoutedEventArgs e, string testo, object obj)
        {
            SetEditMode(false);
            CleanData();
        }
        /// <summary>
        /// Deletes by Id only when a record is current. The form is cleared and the list rebuilt
        /// either way, and edit mode is left unchanged.
        /// </summary>
        private void ToolBox_OnCancella(object sender, RoutedEventArgs e, string testo, object obj)
        {
            if (ManagementData != null)
                MainClass.Management.DB.DeleteManagement(ManagementData.Management.Id);
            CleanData();
        }
        /// <summary>
        /// Editing needs a selected record; without one, this action does nothing.
        /// </summary>
        private void ToolBox_OnModifica(object sender, RoutedEventArgs e, string testo, object obj)
        {
            if (ManagementData != null)
                SetEditMode(true);
        }
        /// <summary>
        /// Starts a blank record whose type defaults to OctopusNet, so the OctopusNet panel shows
        /// until another Programma is picked. CleanData must run before the assignment, because it
        /// sets ManagementData to null and would discard the new record.
        /// </summary>
        private void ToolBox_OnNuovo(object sender, RoutedEventArgs e, string testo, object obj)
        {
            SetEditMode(true);
            CleanData();
            ManagementData = new ManagementData() { Management = new ManagementEntity() { Tipo = (int)ManagementTypeEnum.OctopusNet } };
            SetDetailContainer();
        }

        /// <summary>
        /// One-time setup. The list loads through ButtonLoader, the form starts read-only and every
        /// toggle starts off. Azienda, Intermediario and Programma get loaders from Utils, while
        /// Descrizione gets none.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lstManagement.Initialize(ButtonLoader, false, 14, 26,true);
            SetEditMode(false);
            ckInvio.Initialize("Invio", Enumeration.Stato.Spento);
            ckRicevimento.Initialize("Ricezione", Enumeration.Stato.Spento);
            ckGeneraSoloXML.Initialize("Solo XML", Enumeration.Stato.Spento);
            ckTimerRicezione.Initialize("Auto ricezione", Enumeration.Stato.Spento);
            ckTimerInvio.Initialize("Auto Invio", Enumeration.Stato.Spento);

            txtDesc.Initialize("Descrizione", string.Empty, null, null, null, 18, 300, false, false);
            txtCliente.Initialize("Azienda", string.Empty, null, Utils.ClientiDbLoader, null, 18, 300, false, false);
            txtIntermediario.Initialize("Intermediario", string.Empty, null, Utils.IntermediariDbLoader, null, 18, 300, false, false);
            txtTipo.Initialize("Programma", string.Empty, null, Utils.ManagementTypesLoader, null, 18, 300, false, false);

        }
        /// <summary>
        /// The selected button's payload becomes the current record and fills the form. Selecting
        /// does not enter edit mode.
        /// </summary>
        private void LstManagement_ItemSel(object obj)
        {
            ManagementData = (ManagementData)obj;
            ReadData();
        }

        /// <summary>
        /// Empties the detail area first, so a null record or a Tipo with no case below leaves it
        /// blank. Otherwise it builds a fresh control for that type and hands it the current
        /// Management entity through Inizialize. For example, Tipo ContoTouch yields a new
        /// ContoTouchUserControl.
        /// </summary>
        private void SetDetailContainer()
        {
            grdManagement.Content = null;
            if (ManagementData != null)
            {
                // Tipo is stored as an int and shown as the enum member name; a value outside the
                // enum shows as its number.
                txtTipo.Value = ((ManagementTypeEnum)ManagementData.Management.Tipo).ToString();
                switch ((ManagementTypeEnum)ManagementData.Management.Tipo)
                {
                    case ManagementTypeEnum.ContoTouch:
                        var contoTouchUserControl = new ContoTouchUserControl();
                        contoTouchUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = contoTouchUserControl;
                        break;
                    case ManagementTypeEnum.Gecko:
                        var geckoUserControl = new GeckoUserControl();
                        geckoUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = geckoUserControl;
                        break;
                    case ManagementTypeEnum.Octopus:
                        var octopusUserControl = new OctopusUserControl();
                        octopusUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = octopusUserControl;
                        break;
                    case ManagementTypeEnum.OctopusNet:
                        var OctopusNetUserControl = new OctopusNetUserControl();
                        OctopusNetUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = OctopusNetUserControl;
                        break;
                    case ManagementTypeEnum.RandomCrm:
                        var RandomCRMUserControl = new RandomCRMUserControl();
                        RandomCRMUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = RandomCRMUserControl;
                        break;
                    case ManagementTypeEnum.RistoTouch:
                        var RistoTouchUserControl = new RistoTouchUserControl();
                        RistoTouchUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = RistoTouchUserControl;
                        break;
                    case ManagementTypeEnum.Simply:
                        var SimplyUserControl = new SimplyUserControl();
                        SimplyUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = SimplyUserControl;
                        break;
                    case ManagementTypeEnum.Smart:
                        var SmartUserControl = new SmartUserControl();
                        SmartUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = SmartUserControl;
                        break;
                    case ManagementTypeEnum.XML:
                        var XMLUserControl = new XMLUserControl();
                        XMLUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = XMLUserControl;
                        break;
                    case ManagementTypeEnum.TordeNex:
                        var TordeNexUserControl = new TordeNexUserControl();
                        TordeNexUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = TordeNexUserControl;
                        break;
                    case ManagementTypeEnum.SfcTicket:
                        var SfctTicketUserControl = new SfctTicketUserControl();
                        SfctTicketUserControl.Inizialize(ManagementData.Management);
                        grdManagement.Content = SfctTicketUserControl;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the current record into the form, so ManagementData must be set before calling
        /// it.
        /// </summary>
        private void ReadData()
        {
            txtDesc.Value = ManagementData.Management.DescManagement;
            txtEmail.Text = ManagementData.Management.NotifyEmail;
            ckInvio.MyStato = ManagementData.Management.Invio ? Enumeration.Stato.Acceso : Enumeration.Stato.Spento;
            ckRicevimento.MyStato = ManagementData.Management.Ricezione ? Enumeration.Stato.Acceso : Enumeration.Stato.Spento;
            txtCliente.Value = (ManagementData.Mittente != null) ? ManagementData.Mittente.RagioneSociale : null;
            txtIntermediario.Value = (ManagementData.Intermediario != null) ? ManagementData.Intermediario.DescIntermediario : null;
            // Calling the toggle handlers directly also rewrites the entity. Ricezione becomes
            // false when there is no intermediary, and RicezioneAutomatica is cleared when
            // reception is off. The auto-reception line below therefore reads the adjusted value.
            CkRicevimento_PressioneTasto(ckRicevimento.MyStato, null);
            CkInvio_PressioneTasto(ckInvio.MyStato, null);
            ckGeneraSoloXML.MyStato = ManagementData.Management.GeneraSoloXML ? Enumeration.Stato.Acceso : Enumeration.Stato.Spento;
            // Auto reception shows on only when an intermediary exists and the flag is set.
            ckTimerRicezione.MyStato = (ManagementData.Intermediario != null && ManagementData.Management.RicezioneAutomatica) ? Enumeration.Stato.Acceso : Enumeration.Stato.Spento;
            ckTimerInvio.MyStato = (ManagementData.Management.InvioAutomatico) ? Enumeration.Stato.Acceso : Enumeration.Stato.Spento;
            txtCustomFileName.Text = ManagementData.Management.CustomFileName;
            // An intermediary forces the Solo XML toggle off. The toggle stays enabled only while
            // sending is on and no intermediary is linked.
            if (ManagementData.Intermediario != null)
                ckGeneraSoloXML.MyStato = Enumeration.Stato.Spento;
            ckGeneraSoloXML.IsEnabled = ManagementData.Management.Invio && ManagementData.Intermediario == null;


            SetDetailContainer();
        }

        /// <summary>
        /// Resets to no selection. It nulls the current record, blanks every field, empties the
        /// detail area and reloads the list from the database, so saves and deletes show up.
        /// </summary>
        private void CleanData()
        {
            ManagementData = null;
            txtEmail.Text = string.Empty;
            ckInvio.MyStato = Enumeration.Stato.Spento;
            ckRicevimento.MyStato = Enumeration.Stato.Spento;
            txtDesc.Value = string.Empty;
            txtIntermediario.Value = string.Empty;
            txtCliente.Value = string.Empty;
            txtTipo.Value = string.Empty;
            txtCustomFileName.Text = string.Empty;
            ckGeneraSoloXML.MyStato = Enumeration.Stato.Spento;
            ckTimerRicezione.MyStato = Enumeration.Stato.Spento;
            ckTimerInvio.MyStato = Enumeration.Stato.Spento;
            SetDetailContainer();
            lstManagement.Initialize(ButtonLoader, false, 14, 26,true);
        }

        /// <summary>
        /// Editing enables the form and locks the list, so the selection cannot change mid-edit;
        /// browsing does the reverse. Either way, the dependent toggles are then recomputed from
        /// the current record.
        /// </summary>
        private void SetEditMode(bool mode)
        {
            grdEdit.IsEnabled = mode;
            lstManagement.IsEnabled = !mode;
            CheckTimers();
        }

        /// <summary>
        /// Derives enablement from the current record. Solo XML needs sending on and no
        /// intermediary. Custom file name and auto send need sending on, and auto reception needs
        /// reception on. The reception toggle needs an intermediary and shows on only when one
        /// exists and Ricezione is set. With no record, all of these are disabled and reception
        /// shows off.
        /// </summary>
        private void CheckTimers()
        {
            ckGeneraSoloXML.IsEnabled = ManagementData != null && ManagementData.Management.Invio && ManagementData.Intermediario == null;
            txtCustomFileName.IsEnabled = ManagementData != null && ManagementData.Management.Invio;
            ckTimerInvio.IsEnabled = ManagementData != null && ManagementData.Management.Invio;
            ckTimerRicezione.IsEnabled = ManagementData != null && ManagementData.Management.Ricezione;
            ckRicevimento.MyStato = (ManagementData != null && ManagementData.Intermediario != null && ManagementData.Management.Ricezione) ? Enumeration.Stato.Acceso : Enumeration.Stato.Spento;
            ckRicevimento.IsEnabled = ManagementData != null && ManagementData.Intermediario != null;
            // Guarded because the reception handler writes to ManagementData.Management.
            if (ManagementData != null)
                CkRicevimento_PressioneTasto(ckRicevimento.MyStato, null);


        }

        /// <summary>
        /// Stores the chosen type, shows its name and rebuilds the detail area, so the
        /// type-specific panel switches at once.
        /// </summary>
        private void TxtTipo_Risultato(object res)
        {
            ManagementData.Management.Tipo = (int)res;
            txtTipo.Value = ((ManagementTypeEnum)res).ToString();
            SetDetailContainer();
        }

        /// <summary>
        /// Links or unlinks the intermediary, with null storing 0 as FKeyIntermediario. Example:
        /// choosing one with Id 7 stores 7, and with Ricezione already true the reception toggle
        /// shows on and becomes editable. Clearing it turns reception off and disables that toggle.
        /// The handler call then writes Ricezione false and clears auto reception.
        /// </summary>
        private void TxtIntermediario_Risultato(object res)
        {
            ManagementData.Intermediario = (IntermediarioEntity)res;
            ManagementData.Management.FKeyIntermediario = (ManagementData.Intermediario != null ? ManagementData.Intermediario.Id : 0);
            if (ManagementData.Intermediario == null)
                ckGeneraSoloXML.MyStato = Enumeration.Stato.Spento;
            ckGeneraSoloXML.IsEnabled = ManagementData.Management.Invio && ManagementData.Intermediario == null;

            ckRicevimento.MyStato = (ManagementData.Intermediario != null && ManagementData.Management.Ricezione) ? Enumeration.Stato.Acceso : Enumeration.Stato.Spento;
            ckRicevimento.IsEnabled = ManagementData.Intermediario != null;
            CkRicevimento_PressioneTasto(ckRicevimento.MyStato, null);
            
        }

        /// <summary>
        /// Links the sender shown as Azienda. Null stores 0 as FKeyMittente, the same convention as
        /// for the intermediary.
        /// </summary>
        private void TxtCliente_Risultato(object res)
        {
            ManagementData.Mittente = (MittenteEntity)res;
            ManagementData.Management.FKeyMittente = (ManagementData.Mittente == null) ? 0 : ManagementData.Mittente.Id;
        }
        /// <summary>
        /// Stores the sending flag. Solo XML (only without an intermediary), custom file name and
        /// auto send are enabled only while sending is on. Turning sending off disables them but
        /// leaves their stored values unchanged.
        /// </summary>
        private void CkInvio_PressioneTasto(UserUtility.Utility.Enumeration.Stato MyStato, object obj)
        {
            ManagementData.Management.Invio = MyStato == UserUtility.Utility.Enumeration.Stato.Acceso;
            ckGeneraSoloXML.IsEnabled = MyStato == Enumeration.Stato.Acceso && ManagementData.Intermediario == null;
            txtCustomFileName.IsEnabled = MyStato == UserUtility.Utility.Enumeration.Stato.Acceso;
            ckTimerInvio.IsEnabled = MyStato == Enumeration.Stato.Acceso;
        }

        /// <summary>
        /// Reception is stored as on only when an intermediary exists, whatever the toggle shows.
        /// Turning reception off also clears auto reception in both the form and the entity.
        /// </summary>
        private void CkRicevimento_PressioneTasto(UserUtility.Utility.Enumeration.Stato MyStato, object obj)
        {
            ManagementData.Management.Ricezione = (ManagementData.Intermediario != null && MyStato == UserUtility.Utility.Enumeration.Stato.Acceso);
            ckTimerRicezione.IsEnabled = MyStato == Enumeration.Stato.Acceso;
            if (MyStato != Enumeration.Stato.Acceso)
            {
                ckTimerRicezione.MyStato = Enumeration.Stato.Spento;
                ManagementData.Management.RicezioneAutomatica = false;
            }
        }

        /// <summary>
        /// Edits go straight onto the entity. The list label changes only when the list is rebuilt
        /// after a save.
        /// </summary>
        private void TxtDesc_RisultatoStringa(string res)
        {
            ManagementData.Management.DescManagement = res;
        }

        private void ckGeneraSoloXML_PressioneTasto(UserUtility.Utility.Enumeration.Stato MyStato, object obj)
        {
            ManagementData.Management.GeneraSoloXML = MyStato == UserUtility.Utility.Enumeration.Stato.Acceso;
        }

        /// <summary>
        /// Like the other toggle handlers here, this writes to the current record without a null
        /// check.
        /// </summary>
        private void ckTimerRicezione_PressioneTasto(UserUtility.Utility.Enumeration.Stato MyStato, object obj)
        {
            ManagementData.Management.RicezioneAutomatica = MyStato == Enumeration.Stato.Acceso;
        }

        private void CkTimerInvio_PressioneTasto(UserUtility.Utility.Enumeration.Stato MyStato, object obj)
        {
            ManagementData.Management.InvioAutomatico = MyStato == Enumeration.Stato.Acceso;
        }

        /// <summary>
        /// Ignores changes while no record is current; otherwise it stores the text as the
        /// notification email.
        /// </summary>
        private void TxtEmail_OnTextChanged(object sender, UserUtility.Common.OnPropertyChangedEventArgs e)
        {
            if (ManagementData != null)
                ManagementData.Management.NotifyEmail = (string)e.NewValue;
        }

        /// <summary>
        /// Same null guard as the email box; the text becomes CustomFileName.
        /// </summary>
        private void TxtCustomFileName_OnTextChanged(object sender, UserUtility.Common.OnPropertyChangedEventArgs e)
        {
            if (ManagementData != null)
                ManagementData.Management.CustomFileName = (string)e.NewValue;
        }
    }
}
