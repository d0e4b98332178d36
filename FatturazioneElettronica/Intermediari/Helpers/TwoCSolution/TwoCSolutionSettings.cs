namespace PrileLix.FatturazioneElettronica.Intermediari.Helpers.TwoCSolution
{
    /// <summary>
    /// Setting keys of a 2C Solution account.
    /// </summary>
    public enum TwoCSolutionSettings { Username, Password, UrlWebServiceFatturaAttiva, UrlWebServiceFatturaPassiva }
}
