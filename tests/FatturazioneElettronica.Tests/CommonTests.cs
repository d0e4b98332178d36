using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Common.Results;
using Xunit;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace FatturazioneElettronica.Tests
{
    public class CommonTests
    {
        [Theory]
        [InlineData("RSSMRA85T10A562S", true)]
        [InlineData("rssmra85t10a562s", true)]
        [InlineData("RSSMRA85T10A562T", false)]
        [InlineData("RSSMRA85T10A562", false)]
        [InlineData("12345678903", true)]
        [InlineData("12345678904", false)]
        [InlineData(null, false)]
        public void CodiceFiscale(string codice, bool valido)
        {
            Assert.Equal(valido, FiscalHelpers.CheckCodiceFiscale(codice));
        }

        [Theory]
        [InlineData("12345678903", true)]
        [InlineData("01234567897", true)]
        [InlineData("01234567890", false)]
        [InlineData("1234567890", false)]
        [InlineData("1234567890A", false)]
        public void PartitaIVA(string partitaIva, bool valida)
        {
            Assert.Equal(valida, FiscalHelpers.CheckPartitaIVA(partitaIva));
        }

        [Fact]
        public void GruppiStatiSonoDisgiuntiECopronoTuttiGliStati()
        {
            var gruppi = new[] { TipiNotificaHelper.ArchivedStates(), TipiNotificaHelper.PendingStates(), TipiNotificaHelper.RefusedStates() };
            var tutti = gruppi.SelectMany(x => x).ToList();
            Assert.Equal(tutti.Count, tutti.Distinct().Count());
            Assert.Equal(Enum.GetValues(typeof(SdiTipoNotificaAREnum)).Cast<SdiTipoNotificaAREnum>().OrderBy(x => x), tutti.OrderBy(x => x));
            Assert.Contains(SdiTipoNotificaAREnum.MC, gruppi[1]);
            Assert.Equal(new[] { SdiTipoNotificaAREnum.NS, SdiTipoNotificaAREnum.NE_Rifiutata }, gruppi[2]);
        }

        [Theory]
        [InlineData(SdiTipoNotificaAREnum.RC, TipiEsiti.RC)]
        [InlineData(SdiTipoNotificaAREnum.NS, TipiEsiti.NS)]
        [InlineData(SdiTipoNotificaAREnum.MC, TipiEsiti.EC)]
        [InlineData(SdiTipoNotificaAREnum.NE_Rifiutata, TipiEsiti.NE)]
        [InlineData(SdiTipoNotificaAREnum.InAttesa, null)]
        [InlineData(null, null)]
        public void TipoEsito(SdiTipoNotificaAREnum? stato, TipiEsiti? atteso)
        {
            Assert.Equal(atteso, TipiNotificaHelper.GetTipoEsito(stato));
        }

        [Fact]
        public void DateSQLite()
        {
            var data = new DateTime(2024, 3, 5, 14, 7, 9, 123);
            Assert.Equal("2024-03-05 14:07:09.123", data.ToSQLiteDateTimeStr());
            Assert.Equal(data, data.ToSQLiteDateTimeStr().ToDateTimeFromSQLite());
            // the panels write "yyyy-MM-dd HH:mm:ss.sss": the seconds twice
            Assert.Equal(data.AddMilliseconds(-123), data.ToString("yyyy-MM-dd HH:mm:ss.sss").ToDateTimeFromSQLite());
            Assert.Equal(data.Date, "2024-03-05".ToDateTimeFromSQLite());
            Assert.Equal(DateTime.MinValue, "".ToDateTimeFromSQLite());
        }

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
                case "fiscale": a.PartitaIVA = "12345678904"; a.CodiceFiscale = "RSSMRA85T10A562T"; break;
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
            Assert.Equal("0000000", d.CodiceDestinatarioSDI);
            Assert.Equal("PI", d.Provincia);
            Assert.Equal("IT", d.IdPaese);
            Assert.Equal("Rossi Srl", d.ToString());
            var privato = Cliente();
            privato.RagioneSociale = null; privato.Nome = "Mario"; privato.Cognome = "Rossi"; privato.PartitaIVA = null;
            privato.CodiceFiscale = "RSSMRA85T10A562S"; privato.PEC = null; privato.Privato = true;
            Assert.Equal("Mario Rossi", DestinatarioFattura.FromAnagrafica(privato).ToString());
        }

        [Theory]
        [InlineData("xml")]
        [InlineData("p7m")]
        [InlineData("p7m base64")]
        public void FatturaPassivaAllegati(string formato)
        {
            var xml = Encoding.UTF8.GetBytes(
                "<p:FatturaElettronica xmlns:p=\"http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2\" versione=\"FPR12\"><FatturaElettronicaHeader>" +
                "<CedentePrestatore><DatiAnagrafici><IdFiscaleIVA><IdPaese>IT</IdPaese><IdCodice>12345678903</IdCodice></IdFiscaleIVA>" +
                "<Anagrafica><Denominazione>Fornitore Spa</Denominazione></Anagrafica></DatiAnagrafici></CedentePrestatore></FatturaElettronicaHeader>" +
                "<FatturaElettronicaBody><DatiGenerali><DatiGeneraliDocumento><TipoDocumento>TD01</TipoDocumento><Divisa>EUR</Divisa><Data>2024-02-01</Data>" +
                "<Numero>7/A</Numero><ImportoTotaleDocumento>122.00</ImportoTotaleDocumento></DatiGeneraliDocumento></DatiGenerali>" +
                "<Allegati><NomeAttachment>ddt.txt</NomeAttachment><DescrizioneAttachment>DDT</DescrizioneAttachment><Attachment>" +
                Convert.ToBase64String(Encoding.ASCII.GetBytes("ciao")) + "</Attachment></Allegati></FatturaElettronicaBody></p:FatturaElettronica>");
            byte[] p7m = null;
            if (formato != "xml")
            {
                using var rsa = RSA.Create(2048);
                using var cert = new CertificateRequest("CN=Test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                var cms = new SignedCms(new ContentInfo(xml));
                cms.ComputeSignature(new CmsSigner(cert));
                p7m = cms.Encode();
                if (formato == "p7m base64")
                    p7m = Encoding.ASCII.GetBytes(Convert.ToBase64String(p7m, Base64FormattingOptions.InsertLineBreaks));
            }
            var r = new FatturaPassivaResult(FormatoTrasmissione.FPR12, DateTime.Today, "IT12345678903_1.xml", p7m == null ? xml : null, "IT12345678903_1.xml.p7m", p7m, StatoEsitiEnum.Nessuno);
            Assert.Equal(xml, r.FileXml);
            Assert.Equal(("Fornitore Spa", "7/A", new DateTime(2024, 2, 1), 122m), (r.Mittente, r.Numero, r.Data, r.Totale));
            var allegato = Assert.Single(r.Allegati);
            Assert.Equal(("ddt.txt", "DDT", "ciao"), (allegato.NomeAttachment, allegato.DescrizioneAttachment, Encoding.ASCII.GetString(allegato.Attachment)));
        }
    }
}
