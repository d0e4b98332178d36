using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;

namespace PrileLix.FatturazioneElettronica.LocalDatabase.Classes
{
    /// <summary>
    /// A channel with its company and intermediary.
    /// </summary>
    public class ManagementData
    {
        public ManagementEntity Management { get; set; }
        public MittenteEntity Mittente { get; set; }
        public IntermediarioEntity Intermediario { get; set; }
    }

    /// <summary>
    /// A sent invoice with its latest outcome (null while none arrived).
    /// </summary>
    public class FatturaAttivaEsiti
    {
        public FatturaAttivaEntity FatturaAttiva { get; set; }
        public EsitoEntity Esito { get; set; }
    }
}
