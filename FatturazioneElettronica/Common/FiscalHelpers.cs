using System.Linq;

namespace PrileLix.FatturazioneElettronica.Common
{
    /// <summary>
    /// Check characters of the Italian codice fiscale and partita IVA.
    /// </summary>
    public static class FiscalHelpers
    {
        // Values of the characters in odd positions (1st, 3rd, ...), digits and letters alike (0=A ... 9=J).
        private static readonly int[] Dispari = { 1, 0, 5, 7, 9, 13, 15, 17, 19, 21, 2, 4, 18, 20, 11, 3, 6, 8, 12, 14, 16, 10, 22, 25, 24, 23 };

        /// <summary>
        /// A 16-character personal code with its check letter, or an 11-digit code of a company (checked as a partita IVA).
        /// </summary>
        public static bool CheckCodiceFiscale(string value)
        {
            if (value == null)
                return false;
            value = value.Trim().ToUpperInvariant();
            if (value.Length == 11)
                return CheckPartitaIVA(value);
            if (value.Length != 16 || !value.All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z')))
                return false;
            int somma = 0;
            for (int i = 0; i < 15; i++)
            {
                int n = char.IsDigit(value[i]) ? value[i] - '0' : value[i] - 'A';
                somma += i % 2 == 0 ? Dispari[n] : n;
            }
            return value[15] == (char)('A' + somma % 26);
        }

        /// <summary>
        /// Eleven digits, the last being the Luhn check digit of the first ten.
        /// </summary>
        public static bool CheckPartitaIVA(string value)
        {
            if (value == null)
                return false;
            value = value.Trim();
            if (value.Length != 11 || !value.All(c => c >= '0' && c <= '9'))
                return false;
            int somma = 0;
            for (int i = 0; i < 10; i++)
            {
                int n = value[i] - '0';
                if (i % 2 == 1)
                {
                    n *= 2;
                    if (n > 9)
                        n -= 9;
                }
                somma += n;
            }
            return (10 - somma % 10) % 10 == value[10] - '0';
        }
    }
}
