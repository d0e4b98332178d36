/*
 * Holds a customer's master data as plain settable properties, with no checks of its own.
 * FromDestinatarioFattura copies a recipient back into this shape field by field, renaming
 * CodiceDestinatarioSDI to CodiceSDI. ToString uses Fattura.Nominativo, reached through the using
 * static, so customers, senders and recipients display names the same way.
 */
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace PrileLix.FatturazioneElettronica.Common
{
    /// <summary>
    /// A customer as the gestionale keeps it; DestinatarioFattura.FromAnagrafica checks it for the SDI.
    /// </summary>
    public class Anagrafica
    {
        public string Identificativo { get; set; }
        public string RagioneSociale { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string PartitaIVA { get; set; }
        public string CodiceFiscale { get; set; }
        public string Indirizzo { get; set; }
        public string Cap { get; set; }
        public string Comune { get; set; }
        public string Provincia { get; set; }
        /// <summary>
        /// Defaults to "IT", so even the empty Anagrafica built from null counts as Italian and
        /// gets the CAP and province checks in FromAnagrafica.
        /// </summary>
        public string IdPaese { get; set; } = "IT";
        public string Email { get; set; }
        public string PEC { get; set; }
        public string CodiceSDI { get; set; }
        /// <summary>
        /// When true, FromAnagrafica lets an Italian customer through with neither SDI code nor
        /// PEC.
        /// </summary>
        public bool Privato { get; set; }

        /// <summary>
        /// Null gives an empty Anagrafica to fill in.
        /// </summary>
        public static Anagrafica FromDestinatarioFattura(DestinatarioFattura d)
        {
            if (d == null)
                return new Anagrafica();
            // Values are copied as they are, without trimming. After a round trip through
            // FromAnagrafica, an empty CodiceSDI comes back as "0000000" or "XXXXXXX".
            return new Anagrafica
            {
                Identificativo = d.Identificativo,
                RagioneSociale = d.RagioneSociale,
                Nome = d.Nome,
                Cognome = d.Cognome,
                PartitaIVA = d.PartitaIVA,
                CodiceFiscale = d.CodiceFiscale,
                Indirizzo = d.Indirizzo,
                Cap = d.Cap,
                Comune = d.Comune,
                Provincia = d.Provincia,
                IdPaese = d.IdPaese,
                Email = d.Email,
                PEC = d.PEC,
                CodiceSDI = d.CodiceDestinatarioSDI,
                Privato = d.Privato
            };
        }

        public override string ToString()
        {
            // A blank RagioneSociale falls back to the name and surname joined, so Nome "Anna"
            // with a null Cognome gives "Anna".
            return Nominativo(RagioneSociale, Nome, Cognome);
        }
    }
}
