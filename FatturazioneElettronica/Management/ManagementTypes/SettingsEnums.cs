/*
 * Eleven enums whose member names serve as setting keys. XMLGestionale passes XMLFileSettingsEnum
 * members to Impostazione, and TordeNexGestionale passes TordeNexSettingsEnum members, so renaming
 * or respelling a member changes the key that is looked up.
 */
namespace PrileLix.FatturazioneElettronica.Management.ManagementTypes
{
    // The member names are the keys of the channels' stored settings.

    public enum ContoTouchSettingsEnum { ConnectionString, Configurazione, FattureAttiveInviate, Esiti, FatturePassiveRicevute, DataInizioInvioFatture }

    /// <summary>
    /// Unlike ContoTouchSettingsEnum, these members carry a channel prefix, so their stored keys
    /// include it.
    /// </summary>
    public enum GeckoSettingsEnum { Gecko_ConnectionString, Gecko_ExportFattureEmesse, Gecko_ImportEsiti, Gecko_ImportFattureRicevute, Gecko_DataInizioInvioFatture }

    public enum OctopusSettingsEnum { ConnectionString, FattureAttiveInviate, Esiti, FatturePassiveRicevute, DataInizioInvioFatture }

    public enum OctopusDotNetSettingsEnum { OctopusDotNet_ConnectionString, OctopusDotNet_ExportFattureEmesse, OctopusDotNet_ImportEsiti, OctopusDotNet_ImportFattureRicevute, OctopusDotNet_DataInizioInvioFatture }

    public enum RandomCRMSettingsEnum { RandomCRM_ConnectionString, RandomCRM_TipiMovimentoFattura, RandomCRM_TipiMovimentoNDC, RandomCRM_IdAzienda, RandomCRM_ExportFattureEmesse, RandomCRM_ImportEsiti, RandomCRM_ImportFattureRicevute, RandomCRM_DataInizioInvioFatture }

    public enum RistoTouchSettingsEnum { ConnectionString, Configurazione, FattureAttiveInviate, Esiti, FatturePassiveRicevute, DataInizioInvioFatture }

    public enum SfctTicketSettingsEnum { ConnectionString, Configurazione, FattureAttiveProntePerInvio, Esiti, FatturePassiveRicevute, DataInizioInvio }

    public enum SimplySettingsEnum { Simply_ConnectionString, Simply_ExportFattureEmesse, Simply_ImportEsiti, Simply_ImportFattureRicevute, Simply_DataInizioInvioFatture }

    public enum SmartSettingsEnum { ConnectionString, FattureAttiveInviate, Esiti, FatturePassiveRicevute, DataInizioInvioFatture }

    /// <summary>
    /// TordeNexGestionale reads all four: the send folder, the outcomes and received folders, and
    /// the URL to which each outcome is posted under "/esiti".
    /// </summary>
    public enum TordeNexSettingsEnum { UrlWebService, FattureAttiveProntePerInvio, Esiti, FatturePassiveRicevute }

    /// <summary>
    /// XMLGestionale reads CartellaInvio as the send folder, CartellaInviati as the sent one,
    /// CartellastatiFattura as the outcomes folder and CartellaDaRicevere as the received one.
    /// </summary>
    public enum XMLFileSettingsEnum { CartellaInvio, CartellaDaRicevere, CartellaInviati, CartellastatiFattura }
}
