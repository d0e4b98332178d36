namespace PrileLix.FatturazioneElettronica.Management.Classes
{
    /// <summary>
    /// A channel as the windows list it.
    /// </summary>
    public class ConfigurazioneItem
    {
        public ConfigurazioneItem(int id, string descrizione, bool invio, bool ricezione)
        {
            Id = id;
            Descrizione = descrizione;
            Invio = invio;
            Ricezione = ricezione;
        }

        public int Id { get; }
        public string Descrizione { get; }
        public bool Invio { get; }
        public bool Ricezione { get; }

        public override string ToString()
        {
            return Descrizione;
        }
    }

    /// <summary>
    /// Extensions of the management layer; the general ones live in Common.Estensioni.
    /// </summary>
    public static class Estensioni
    {
    }
}
