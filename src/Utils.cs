/*
 * Builds lists of ButtonItemControl entries for selector controls, one button per choice. Every
 * button is set up the same way: no image, a text label, numeric arguments 18 and 48, centred, and
 * the chosen value as the last Initialize argument so the consumer can read back the underlying
 * object. Choices come from the configurations held by MainClass.Management, from the local
 * database through MainClass.Management.DB, or from enum values and fixed entries. Each call
 * creates new controls, so lists are never shared between callers.
 */
using PrileLix.ObbeRex.Classes;
using PrileLix.ObbeRex.Configurazione;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Intermediari.Enums;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;
using PrileLix.FatturazioneElettronica.Management;
using PrileLix.FatturazioneElettronica.Management.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UserUtility.Controlli;
using UserUtility.Enumerator;
using static UserUtility.Enumerator.Enumerator;

namespace PrileLix.ObbeRex 
{
    /// <summary>
    /// Holds no state of its own; all members are static.
    /// </summary>
    internal class Utils
    {

        /// <summary>
        /// One button per configuration from GetConfigurazioni, in that order, labelled with the
        /// item's ToString and carrying the ConfigurazioneItem itself.
        /// </summary>
        public static List<ButtonItemControl> ManagementTypes()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            foreach (ConfigurazioneItem MyManagement in MainClass.Management.GetConfigurazioni())
            {
                ButtonItemControl btnItem = new ButtonItemControl();
                btnItem.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, MyManagement.ToString(),
                                    18, 48, HorizontalAlignment.Center,null, MyManagement);
                items.Add(btnItem);
            }

            return items;
        }

        /// <summary>
        /// Same as ManagementTypes but keeps only configurations whose Invio flag is true; with
        /// none, the list is empty.
        /// </summary>
        public static List<ButtonItemControl> InvioManagementTypes()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            foreach (ConfigurazioneItem MyManagement in MainClass.Management.GetConfigurazioni().Where(x=>x.Invio))
            {
                ButtonItemControl btnItem = new ButtonItemControl();
                btnItem.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, MyManagement.ToString(),
                                    18, 48, HorizontalAlignment.Center, null, MyManagement);
                items.Add(btnItem);
            }

            return items;
        }

        /// <summary>
        /// Three grouped entries come first, then one per SdiTipoNotificaAREnum value. Every button
        /// carries a StatiList, so a consumer treats a group and a single state alike by reading
        /// its Stati list; a single-state button holds a one-element list with just that value.
        /// </summary>
        public static List<ButtonItemControl> GetListaStatiEsiti()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            #region stati cumulativi
            ButtonItemControl btnItemPositivi = new ButtonItemControl();
            // The group state sets come from TipiNotificaHelper, so a state may appear both in a
            // group and among the single entries below.
            btnItemPositivi.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, "Esiti positivi",
                                18, 48, HorizontalAlignment.Center, null, new StatiList() { Descrizione = "Esiti positivi", Stati = TipiNotificaHelper.ArchivedStates() });
            items.Add(btnItemPositivi);

            ButtonItemControl btnItemAttesa = new ButtonItemControl();
            btnItemAttesa.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, "In attesa",
                                18, 48, HorizontalAlignment.Center, null, new StatiList() { Descrizione = "In attesa", Stati = TipiNotificaHelper.PendingStates() });
            items.Add(btnItemAttesa);

            ButtonItemControl btnItemNegativi = new ButtonItemControl();
            btnItemNegativi.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, "Esiti negativi",
                                18, 48, HorizontalAlignment.Center, null, new StatiList() { Descrizione = "Esiti negativi", Stati = TipiNotificaHelper.RefusedStates() });
            items.Add(btnItemNegativi);
            #endregion

            #region stati singoli
            // Enum.GetValues returns values sorted by their underlying number, so button order
            // follows the numeric values, not declaration order.
            foreach (SdiTipoNotificaAREnum value in Enum.GetValues(typeof(SdiTipoNotificaAREnum)))
            {
                ButtonItemControl btnItem = new ButtonItemControl();
                // Description() supplies both the label and the StatiList description, so the two
                // always match.
                btnItem.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, value.Description(),
                                    18, 48, HorizontalAlignment.Center, null, new StatiList() { Descrizione = value.Description(), Stati = new List<SdiTipoNotificaAREnum>() { value } });
                items.Add(btnItem);
            }
            #endregion
            return items;
        }

        /// <summary>
        /// The button carries the TipiDateFatturePassive value itself, labelled by its description.
        /// </summary>
        public static List<ButtonItemControl> GetListaTipiDateFatturePassive()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            foreach (TipiDateFatturePassive item in Enum.GetValues(typeof(TipiDateFatturePassive)))
            {
                ButtonItemControl btnItem = new ButtonItemControl();
                btnItem.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, item.Description(), 18, 48, HorizontalAlignment.Center, null, item);
                items.Add(btnItem);
            }

            return items;
        }

        /// <summary>
        /// Each RegimeFiscaleEnum value becomes a button labelled by its description and carrying
        /// the value.
        /// </summary>
        public static List<ButtonItemControl> RegimeFiscaleLoader()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            foreach (RegimeFiscaleEnum item in Enum.GetValues(typeof(RegimeFiscaleEnum)))
            {
                ButtonItemControl btnItem = new ButtonItemControl();
                btnItem.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, item.Description(), 18, 48, HorizontalAlignment.Center, null, item);
                items.Add(btnItem);
            }

            return items;
        }

        /// <summary>
        /// Labels use ToString, so the button text is the enum member's name rather than a
        /// description.
        /// </summary>
        public static List<ButtonItemControl> ManagementTypesLoader()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            foreach (ManagementTypeEnum item in Enum.GetValues(typeof(ManagementTypeEnum)))
            {
                ButtonItemControl btnItem = new ButtonItemControl();
                btnItem.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, item.ToString(), 18, 48, HorizontalAlignment.Center, null, item);
                items.Add(btnItem);
            }

            return items;
        }

        /// <summary>
        /// Like ManagementTypesLoader, buttons show the member name and carry the IntermediariEnum
        /// value.
        /// </summary>
        public static List<ButtonItemControl> IntermediariLoader()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            foreach (IntermediariEnum item in Enum.GetValues(typeof(IntermediariEnum)))
            {
                ButtonItemControl btnItem = new ButtonItemControl();
                btnItem.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, item.ToString(), 18, 48, HorizontalAlignment.Center, null, item);
                items.Add(btnItem);
            }

            return items;
        }

        /// <summary>
        /// Queries the database on every call; each button shows DescIntermediario and carries its
        /// IntermediarioEntity.
        /// </summary>
        public static List<ButtonItemControl> IntermediariDbLoader()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            List<IntermediarioEntity> MyIntermediari = MainClass.Management.DB.GetIntermediari();

            foreach (IntermediarioEntity item in MyIntermediari)
            {
                ButtonItemControl btnItem = new ButtonItemControl();
                btnItem.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, item.DescIntermediario, 18, 48, HorizontalAlignment.Center, null, item);
                items.Add(btnItem);
            }

            return items;
        }

        /// <summary>
        /// Queries the database on every call; buttons show RagioneSociale and carry the
        /// MittenteEntity.
        /// </summary>
        public static List<ButtonItemControl> ClientiDbLoader()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            List<MittenteEntity> MyClienti = MainClass.Management.DB.GetMittenti();

            foreach (MittenteEntity item in MyClienti)
            {
                ButtonItemControl btnItem = new ButtonItemControl();
                btnItem.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, item.RagioneSociale, 18, 48, HorizontalAlignment.Center, null, item);
                items.Add(btnItem);
            }

            return items;
        }

        /// <summary>
        /// Unlike the other loaders these buttons carry plain ints: 0 for "In Liquidazione", 1 for
        /// "Non in Liquidazione", 2 for "Non specificato"; consumers must read the object as an int
        /// and keep this mapping.
        /// </summary>
        internal static List<ButtonItemControl> StatoLiquidazioneLoader()
        {
            List<ButtonItemControl> items = new List<ButtonItemControl>();

            ButtonItemControl InLiquidazione = new ButtonItemControl();
            InLiquidazione.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, "In Liquidazione", 18, 48, HorizontalAlignment.Center, null, 0);
            items.Add(InLiquidazione);

            ButtonItemControl NonInLiquidazione = new ButtonItemControl();
            NonInLiquidazione.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, "Non in Liquidazione", 18, 48, HorizontalAlignment.Center, null, 1);
            items.Add(NonInLiquidazione);

            ButtonItemControl NonSpecificato = new ButtonItemControl();
            NonSpecificato.Initialize(PosizioneImageLabel.NessunaImmagineLabel, null, "Non specificato", 18, 48, HorizontalAlignment.Center, null, 2);
            items.Add(NonSpecificato);

            return items;
        }
    }
}
