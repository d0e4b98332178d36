namespace PrileLix.FatturazioneElettronica.Management
{
    /// <summary>
    /// The gestionale a channel reads its invoices from (stored as ManagementEntity.Tipo).
    /// </summary>
    public enum ManagementTypeEnum
    {
        OctopusNet = 0,
        Octopus = 1,
        ContoTouch = 2,
        Gecko = 3,
        RandomCrm = 4,
        RistoTouch = 5,
        Simply = 6,
        Smart = 7,
        XML = 8,
        TordeNex = 9,
        SfcTicket = 10
    }
}
