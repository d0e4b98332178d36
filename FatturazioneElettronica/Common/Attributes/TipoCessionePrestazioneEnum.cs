/*
 * Codes for the kind of a line (discount, premium, rebate or ancillary cost); Description()
 * returns their Italian labels.
 */
using System.ComponentModel;

namespace PrileLix.FatturazioneElettronica.Common.Attributes
{
    /// <summary>
    /// TipoCessionePrestazione of a line.
    /// </summary>
    public enum TipoCessionePrestazioneEnum
    {
        [Description("Sconto")] SC,
        [Description("Premio")] PR,
        [Description("Abbuono")] AB,
        [Description("Spesa accessoria")] AC
    }
}
