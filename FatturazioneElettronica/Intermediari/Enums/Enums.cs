namespace PrileLix.FatturazioneElettronica.Intermediari.Enums
{
    /// <summary>
    /// The intermediary an account belongs to (stored as IntermediarioEntity.Tipo).
    /// </summary>
    public enum IntermediariEnum
    {
        Buffetti = 0,
        DueCSolution = 1
    }

    /// <summary>
    /// Setting keys of a Buffetti (Dylog) account.
    /// </summary>
    public enum DylogSettings { Username, Password, License, UrlWebService }
}
