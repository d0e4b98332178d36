/*
 * Unit checks of the shared helpers. They cover codice fiscale and partita IVA validation, how SDI
 * notification states are grouped and mapped to esito types, and conversion of SQLite date
 * strings. They also cover the checks DestinatarioFattura.FromAnagrafica makes when it turns a
 * customer record into an invoice recipient.
 */
using System;
using System.Linq;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using Xunit;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace FatturazioneElettronica.Tests
{
    public class CommonTests
    {
        [Theory]
        [InlineData("RSSMRA85T10A562S", true)]
        [InlineData("RSSMRA85T10A562", false)]
        [InlineData("12345678903", true)]
        [InlineData(null, false)]
        public void CodiceFiscale(string codice, bool valido)
        {
            Assert.Equal(valido, FiscalHelpers.CheckCodiceFiscale(codice));
        }

        [Theory]
        [InlineData("12345678903", true)]
        [InlineData("1234567890A", false)]
        public void PartitaIVA(string partitaIva, bool valida)
        {
            Assert.Equal(valida, FiscalHelpers.CheckPartitaIVA(partitaIva));
        }

        [Fact]
        public void GruppiStatiSonoDisgiuntiECopronoTuttiGliStati()
        {
            // The three groups must not overlap and together must cover every
            // SdiTipoNotificaAREnum value, so a new enum value fails this test until it is put in
            // exactly one group.
            var gruppi = new[] { TipiNotificaHelper.ArchivedStates(), TipiNotificaHelper.PendingStates(), TipiNotificaHelper.RefusedStates() };
            var tutti = gruppi.SelectMany(x => x).ToList();
            Assert.Equal(tutti.Count, tutti.Distinct().Count());
            Assert.Equal(Enum.GetValues(typeof(SdiTipoNotificaAREnum)).Cast<SdiTipoNotificaAREnum>().OrderBy(x => x), tutti.OrderBy(x => x));
            Assert.Contains(SdiTipoNotificaAREnum.MC, gruppi[1]);
            // The refused group is exactly NS and NE_Rifiutata, in that order.
            Assert.Equal(new[] { SdiTipoNotificaAREnum.NS, SdiTipoNotificaAREnum.NE_Rifiutata }, gruppi[2]);
        }

        [Theory]
        [InlineData(SdiTipoNotificaAREnum.RC, TipiEsiti.RC)]
        [InlineData(SdiTipoNotificaAREnum.NS, TipiEsiti.NS)]
        [InlineData(SdiTipoNotificaAREnum.MC, TipiEsiti.EC)]
        [InlineData(SdiTipoNotificaAREnum.NE_Rifiutata, TipiEsiti.NE)]
        [InlineData(SdiTipoNotificaAREnum.InAttesa, null)]
        public void TipoEsito(SdiTipoNotificaAREnum? stato, TipiEsiti? atteso)
        {
            Assert.Equal(atteso, TipiNotificaHelper.GetTipoEsito(stato));
        }

        [Fact]
        public void DateSQLite()
        {
            var data = new DateTime(2024, 3, 5, 14, 7, 9, 123);
            // The written form keeps milliseconds, so the round trip is exact.
            Assert.Equal("2024-03-05 14:07:09.123", data.ToSQLiteDateTimeStr());
            Assert.Equal(data, data.ToSQLiteDateTimeStr().ToDateTimeFromSQLite());
            // the panels once stored "yyyy-MM-dd HH:mm:ss.sss": the seconds twice
            Assert.Equal(data.AddMilliseconds(-123), data.ToString("yyyy-MM-dd HH:mm:ss.sss").ToDateTimeFromSQLite());
            // A date alone parses to midnight, and an empty string gives DateTime.MinValue instead
            // of throwing.
            Assert.Equal(data.Date, "2024-03-05".ToDateTimeFromSQLite());
            Assert.Equal(DateTime.MinValue, "".ToDateTimeFromSQLite());
        }

        /// <summary>
        /// A valid company recipient with a lower-case province, no SDI code and a PEC; each
        /// DestinatarioRifiutato case breaks one field of it.
        /// </summary>
        private static Anagrafica Cliente()
        {
            return new Anagrafica { Identificativo = "C1", RagioneSociale = "Rossi Srl", PartitaIVA = "12345678903", Indirizzo = "Via Roma 1",
                Cap = "56100", Comune = "Pisa", Provincia = "pi", CodiceSDI = "", PEC = "rossi@pec.it" };
        }

        [Theory]
        [InlineData("nome", "ragione sociale")]
        [InlineData("fiscale", "partita IVA")]
        [InlineData("sdi", "PEC")]
        [InlineData("cap", "CAP")]
        [InlineData("provincia", "provincia")]
        public void DestinatarioRifiutato(string difetto, string messaggio)
        {
            var a = Cliente();
            switch (difetto)
            {
                case "nome": a.RagioneSociale = " "; a.Nome = "Mario"; break;
                // Both identifiers are made invalid: the partita IVA has a changed last digit and
                // the codice fiscale a changed last character. The message is expected to name the
                // partita IVA.
                case "fiscale": a.PartitaIVA = "12345678904"; a.CodiceFiscale = "RSSMRA85T10A562T"; break;
                // With an empty CodiceSDI and no PEC the recipient has no delivery channel, and
                // the message names PEC.
                case "sdi": a.PEC = null; break;
                case "cap": a.Cap = ""; break;
                case "provincia": a.Provincia = null; break;
            }
            var ex = Assert.Throws<ArgumentException>(() => DestinatarioFattura.FromAnagrafica(a));
            Assert.Contains(messaggio, ex.Message);
        }

        [Fact]
        public void DestinatarioAccettato()
        {
            var d = DestinatarioFattura.FromAnagrafica(Cliente());
            // The empty SDI code becomes 0000000, the province is upper-cased and the country is
            // IT; ToString gives the ragione sociale.
            Assert.Equal("0000000", d.CodiceDestinatarioSDI);
            Assert.Equal("PI", d.Provincia);
            Assert.Equal("IT", d.IdPaese);
            Assert.Equal("Rossi Srl", d.ToString());
            var privato = Cliente();
            // A private person has no ragione sociale and no partita IVA, only a codice fiscale
            // with Privato set, and ToString joins Nome and Cognome.
            privato.RagioneSociale = null; privato.Nome = "Mario"; privato.Cognome = "Rossi"; privato.PartitaIVA = null;
            privato.CodiceFiscale = "RSSMRA85T10A562S"; privato.PEC = null; privato.Privato = true;
            Assert.Equal("Mario Rossi", DestinatarioFattura.FromAnagrafica(privato).ToString());
        }
    }
}
