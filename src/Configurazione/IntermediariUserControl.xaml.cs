/*
 * Lets the user browse, create, edit and delete intermediary records (IntermediarioEntity) through
 * MainClass.Management.DB, with the current record held in toolBox.Item as Intermediario.
 * Selecting from lstIntermediari fills the description and rebuilds a detail panel for the
 * record's type. Edits write straight into the shared entity, and Salva persists it.
 * SetDetailContainerIntermediario is the one place that picks and hosts the panel, and it runs
 * after each change of record or type, so the panel follows Intermediario.Tipo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrileLix.ObbeRex.Configurazione.Intermediari;
using PrileLix.FatturazioneElettronica.Intermediari.Enums;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using UserUtility.Controlli;
using UserUtility.Delegate;
using UserUtility.Windows;

namespace PrileLix.ObbeRex.Configurazione
{
    public partial class IntermediariUserControl : UserControl
    {

        #region Property

        /// <summary>
        /// Stored in toolBox.Item so the toolbox and the handlers share one record; the getter's
        /// hard cast throws on a non-null object of another type.
        /// </summary>
        public IntermediarioEntity Intermediario
        {
            get => (IntermediarioEntity)toolBox.Item;
            set => toolBox.Item = value;
        }

        #endregion

        public IntermediariUserControl()
        {
            InitializeComponent();
        }

        #region Toolbox
        
        private void ToolBox_OnSalva(object sender, RoutedEventArgs e, string testo, object obj)
        {
            MainClass.Management.DB.InsertUpdateIntermediario(Intermediario);
            SetEditMode(false);
            CleanData();
        }

        private void ToolBox_OnAnnulla(object sender, RoutedEventArgs e, string testo, object obj)
        {
            SetEditMode(false);
            CleanData();
        }

        /// <summary>
        /// Deletes by Id only when a record is selected; the form is cleared either way.
        /// </summary>
        private void ToolBox_OnCancella(object sender, RoutedEventArgs e, string testo, object obj)
        {
            if (Intermediario != null)
                MainClass.Management.DB.DeleteIntermediario(Intermediario.Id);
            CleanData();
        }

        private void ToolBox_OnModifica(object sender, RoutedEventArgs e, string testo, object obj)
        {
            if (Intermediario != null)
                SetEditMode(true);
        }

        /// <summary>
        /// CleanData nulls Intermediario, so the new entity is created after it; it defaults to
        /// Buffetti, and the panel for that type is built immediately.
        /// </summary>
        private void ToolBox_OnNuovo(object sender, RoutedEventArgs e, string testo, object obj)
        {
            SetEditMode(true);
            CleanData();
            Intermediario = new IntermediarioEntity
            {
                Tipo=(int)IntermediariEnum.Buffetti
            };
            SetDetailContainerIntermediario();

        }
        #endregion

        private void lstIntermediari_ItemSel(object obj)
        {
            Intermediario = (IntermediarioEntity)obj;
            ReadData();
        }

        /// <summary>
        /// Changing the type swaps the detail panel for one that matches the new type and is handed
        /// the same entity.
        /// </summary>
        private void TxtTipoIntermediario_Risultato(object res)
        {
            Intermediario.Tipo = (int)res;
            SetDetailContainerIntermediario();
        }

        /// <summary>
        /// Empties the host first, so a null record or an unhandled type leaves no panel; the
        /// Buffetti and DueCSolution controls are given the entity itself.
        /// </summary>
        private void SetDetailContainerIntermediario()
        {
            grdIntermediario.Children.Clear();
            if (Intermediario!=null)
            {
                txtTipoIntermediario.Value = ((IntermediariEnum)Intermediario.Tipo).ToString();
                switch ((IntermediariEnum) Intermediario.Tipo)
                {
                    case IntermediariEnum.Buffetti:
                        BuffettiUserControl buffetti = new BuffettiUserControl();
                        buffetti.inizialize(Intermediario);
                        grdIntermediario.Children.Add(buffetti);
                        break;
                    case IntermediariEnum.DueCSolution:
                        TwoCSolutionUserControl twoCSolutionUserControl=new TwoCSolutionUserControl();
                        twoCSolutionUserControl.Inizialize(Intermediario);
                        grdIntermediario.Children.Add(twoCSolutionUserControl);
                        break;
                    default:
                        break;
                }
            }
        }

        private void TxtDescIntermediario_RisultatoStringa(string res)
        {
            Intermediario.DescIntermediario = res;
        }

        private void ReadData()
        {
            txtDescIntermediario.Value = Intermediario.DescIntermediario;
            SetDetailContainerIntermediario();

        }

        /// <summary>
        /// The editor and the list are enabled in opposition, so the selection cannot change while
        /// a record is being edited.
        /// </summary>
        private void SetEditMode(bool mode)
        {
            grdEdit.IsEnabled = mode;
            lstIntermediari.IsEnabled = !mode;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lstIntermediari.Initialize(Utils.IntermediariDbLoader);
            CleanData();
            SetEditMode(false);
            txtDescIntermediario.Initialize("Descrizione", String.Empty);
            txtTipoIntermediario.Initialize("Tipo", String.Empty, null, Utils.IntermediariLoader);
        }

        /// <summary>
        /// Runs SetDetailContainerIntermediario after nulling Intermediario so the detail panel is
        /// removed, then reloads the list through the database loader.
        /// </summary>
        private void CleanData()
        {
            Intermediario = null;
            txtDescIntermediario.Value = "";
            txtTipoIntermediario.Value = String.Empty;
            SetDetailContainerIntermediario();
            lstIntermediari.Initialize(Utils.IntermediariDbLoader);
        }
    }
}
