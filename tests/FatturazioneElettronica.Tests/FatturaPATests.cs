/*
 * Checks FatturaPA v1.2 writing and reading against one full sample invoice. Generatore.XMLv1_2
 * writes a file or returns the bytes, and Lettore.DaFile reads the file back. The transmission
 * format follows the recipient code. The XSL sheets under src/Resources render invoices and SDI
 * notifications as HTML. Signed .p7m files, binary or Base64, are opened both by Lettore and by
 * FatturaPassivaResult, together with their attachments. Each instance works in its own temp
 * folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Common.Results;
using PrileLix.FatturazioneElettronica.GeneratoreXML;
using Xunit;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace FatturazioneElettronica.Tests
{
    public class FatturaPATests : IDisposable
    {
        private readonly string cartella = Directory.CreateTempSubdirectory("fatturapa").FullName;

        public void Dispose() => Directory.Delete(cartella, true);

        /// <summary>
        /// The figures agree. Row 1 is 2 × 500 = 1000 less 10%, so 900, with 22% tax of 198. Row 2
        /// is 100 with tax of 10. 900 + 198 + 100 + 10 = 1208, less the document discount of 50,
        /// gives 1158, which is the total and the single payment. The withholding of 180 is 20% of
        /// 900.
        /// </summary>
        private static Fattura Esempio(string codiceDestinatario = "ABC1234")
        {
            var righe = new List<RigaFattura>
            {
                new RigaFattura { Index = 1, Descrizione = "Consulenza", Quantita = 2, UnitaMisura = "ore", PrezzoUnitario = 500, TotalePrezzo = 900, PrecentualeIVA = 22,
                    ScontoPercentuale = 10, DataDDT = new DateTime(2024, 5, 2), NumeroDDT = "D7" },
                new RigaFattura { Index = 2, Descrizione = "Libro", Quantita = 1, PrezzoUnitario = 100, TotalePrezzo = 100, PrecentualeIVA = 10 }
            };
            righe[0].CodiciArticolo.Add(new RigaFattura.CodiceArticolo { CodiceTipo = "INT", CodiceValore = "C-01" });
            var iva = new List<IVA> { new IVA(22, 900, 198, 0, null, EsigibilitaIVAEnum.I, null), new IVA(10, 100, 10, 0, null, EsigibilitaIVAEnum.I, null) };
            var pagamenti = new List<Pagamenti> { new Pagamenti { DataScadenza = new DateTime(2024, 6, 30), Importo = 1158, IBAN = "IT60X0542811101000000123456" } };
            var mittente = new MittenteFattura { RagioneSociale = "Bianchi Srl", PartitaIVA = "01234567897", Indirizzo = "Via Po 2", Cap = "10100",
                Comune = "Torino", Provincia = "TO", UfficioREA = "TO", NumeroREA = "123456", StatoLiquidazione = "LN", Email = "info@bianchi.it" };
            var destinatario = new DestinatarioFattura { Nome = "Mario", Cognome = "Rossi", CodiceFiscale = "RSSMRA85T10A562S", Indirizzo = "Via Roma 1",
                Cap = "56100", Comune = "Pisa", Provincia = "PI", CodiceDestinatarioSDI = codiceDestinatario };
            var ordine = new DatiOrdineAcquisto { IdDocumento = "OA-9", Data = new DateTime(2024, 4, 1), CodiceCIG = "Z123" };
            ordine.RiferimentoNumeroLinea.Add(1);
            return new Fattura("F1", TipoDocumentoEnum.TD01_Fattura, "EUR", new DateTime(2024, 5, 10), "42", mittente, destinatario, 1158, 50, 0, 0, 0,
                righe, iva, pagamenti, new DateTime(2024, 5, 3), "D8", "Servizi di maggio", new Bollo { ImportoBollo = 2 }, "AMM1",
                new DatiRitenutaDiAcconto { TipoRitenuta = TipoRitenutaEnum.RT01, ImportoRitenuta = 180, AliquotaRitenuta = 20, CausalePagamento = "A" },
                new[] { ordine }, null, null) { ProgressivoInvio = "00007" };
        }

        [Fact]
        public void ScrittaERiletta()
        {
            var f = Esempio();
            // The file name is IT, the sender's partita IVA, an underscore and the given argument.
            // The progressive written inside stays the object's 00007, as the read-back shows.
            var path = Generatore.XMLv1_2(f, cartella, "00042");
            Assert.Equal(Path.Combine(cartella, "IT01234567897_00042.xml"), path);
            // The slash is dropped from the name part: F1/20 gives F120.
            Assert.Equal(Path.Combine(cartella, "IT01234567897_F120.xml"), Generatore.XMLv1_2(f, cartella, "F1/20"));
            // The overload without a folder returns the same bytes it would write to the file.
            Assert.Equal(File.ReadAllBytes(path), Generatore.XMLv1_2(f));

            var letta = Lettore.DaFile(path);
            Assert.Equal((new DateTime(2024, 5, 10), 50m, "00007", "ABC1234"), (letta.Data, letta.ScontoDocumento, letta.ProgressivoInvio, letta.CodiceDestinatario));
            Assert.Equal((10m, "D7", "C-01", 2d), (letta.ListaRighe[0].ScontoPercentuale, letta.ListaRighe[0].NumeroDDT, letta.ListaRighe[0].CodiciArticolo[0].CodiceValore, letta.ListaRighe[0].Quantita));
            Assert.Equal(("D8", "123456", "Mario Rossi"), (letta.NumeroDDT, letta.Mittente.NumeroREA, letta.Destinatario.ToString()));
            var pagamento = Assert.Single(letta.ListaPagamenti);
            // MP05 is expected back even though Esempio sets only an IBAN and no
            // ModalitaPagamento.
            Assert.Equal((1158m, new DateTime(2024, 6, 30), ModalitaPagamentoEnum.MP05), (pagamento.Importo, pagamento.DataScadenza, pagamento.ModalitaPagamento));
            Assert.Equal(new[] { 1 }, Assert.Single(letta.OrdineAcquisto).RiferimentoNumeroLinea);
        }

        [Theory]
        [InlineData("UFABCD", "FPA12")]
        [InlineData("ABC1234", "FPR12")]
        [InlineData("", "FPR12")]
        public void Formato(string codice, string formato)
        {
            // A six-character code is expected to give FPA12, and a seven-character or empty code
            // FPR12, both in the root versione and in FormatoTrasmissione. An empty code is
            // written as 0000000 with PECDestinatario present.
            var f = Esempio(codice);
            f.PECDestinatario = codice == "" ? "rossi@pec.it" : null;
            var root = XDocument.Parse(Encoding.UTF8.GetString(Generatore.XMLv1_2(f))).Root;
            Assert.Equal(formato, root.Attribute("versione").Value);
            Assert.Equal(formato, root.Descendants("FormatoTrasmissione").Single().Value);
            Assert.Equal(codice == "" ? "0000000" : codice, root.Descendants("CodiceDestinatario").Single().Value);
            Assert.Equal(codice == "" ? 1 : 0, root.Descendants("PECDestinatario").Count());
        }

        /// <summary>
        /// The namespace and version attributes of the SDI messages, shared by the notification
        /// samples below.
        /// </summary>
        private const string Sdi = "xmlns:types=\"http://www.fatturapa.gov.it/sdi/messaggi/v1.0\" versione=\"1.0\"";

        [Theory]
        [InlineData("FoglioStileAssoSoftware", null, "Bianchi Srl|Mario|1.158,00|Consulenza|IT60X0542811101000000123456|198,00")]
        [InlineData("fatturaordinaria_v1_2_1", null, "ImportoTotaleDocumento|1158.00|RSSMRA85T10A562S|OA-9")]
        [InlineData("RC_v1_1", "<types:RicevutaConsegna " + Sdi + "><IdentificativoSdI>111</IdentificativoSdI><NomeFile>IT01234567897_00007.xml</NomeFile>" +
            "<DataOraRicezione>2024-05-10T10:00:00.000+02:00</DataOraRicezione><DataOraConsegna>2024-05-10T10:05:00.000+02:00</DataOraConsegna>" +
            "<Destinatario><Codice>ABC1234</Codice><Descrizione>Rossi</Descrizione></Destinatario><MessageId>55</MessageId></types:RicevutaConsegna>",
            "111|IT01234567897_00007.xml|2024-05-10 10:05:00|ABC1234 - Rossi|55")]
        [InlineData("NS_v1_1", "<types:NotificaScarto " + Sdi + "><IdentificativoSdI>112</IdentificativoSdI><NomeFile>a.xml</NomeFile>" +
            "<DataOraRicezione>2024-05-10T10:00:00</DataOraRicezione><ListaErrori><Errore><Codice>00404</Codice><Descrizione>Fattura duplicata</Descrizione>" +
            "</Errore></ListaErrori><MessageId>56</MessageId><Note>Da correggere</Note></types:NotificaScarto>", "112|00404|Fattura duplicata|Da correggere")]
        [InlineData("MC_v1_1", "<types:NotificaMancataConsegna " + Sdi + "><IdentificativoSdI>113</IdentificativoSdI><NomeFile>b.xml</NomeFile>" +
            "<DataOraRicezione>2024-05-10T10:00:00</DataOraRicezione><Descrizione>Casella piena</Descrizione><MessageId>57</MessageId></types:NotificaMancataConsegna>",
            "113|b.xml|Casella piena|57")]
        [InlineData("MT_v1_1", "<types:FileMetadati " + Sdi + "><IdentificativoSdI>114</IdentificativoSdI><NomeFile>c.xml</NomeFile><Hash>ab12</Hash>" +
            "<CodiceDestinatario>ABC1234</CodiceDestinatario><Formato>FPR12</Formato><TentativiInvio>1</TentativiInvio><MessageId>58</MessageId></types:FileMetadati>",
            "114|c.xml|ABC1234|FPR12|58")]
        public void FogliDiStile(string foglio, string notifica, string attesi)
        {
            var xsl = new XslCompiledTransform();
            xsl.Load(new XmlTextReader(new StringReader(File.ReadAllText(Path.Combine(Radice.Percorso, "src", "Resources", foglio + ".xsl")))));
            // XmlResolver is null, so no external DTD or entity is fetched while the input loads.
            var documento = new XmlDocument { XmlResolver = null };
            // A null notification means the sample invoice itself is rendered.
            documento.Load(new MemoryStream(notifica == null ? Generatore.XMLv1_2(Esempio()) : Encoding.UTF8.GetBytes(notifica)));
            using var html = new MemoryStream();
            // The output must begin with <html> and contain every fragment between the '|'
            // separators. The two invoice sheets print amounts differently, one as 1.158,00 and
            // the other as 1158.00.
            xsl.Transform(documento.CreateNavigator(), null, html);
            var testo = Encoding.UTF8.GetString(html.ToArray());
            Assert.StartsWith("<html>", testo);
            foreach (var atteso in attesi.Split('|'))
                Assert.Contains(atteso, testo);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void P7MConAllegato(bool base64)
        {
            var doc = XDocument.Parse(Encoding.UTF8.GetString(Generatore.XMLv1_2(Esempio())));
            // An Allegati block with a Base64 attachment is added to the body before signing, so
            // extracting attachments from a signed file can be checked.
            doc.Root.Element("FatturaElettronicaBody").Add(new XElement("Allegati", new XElement("NomeAttachment", "ordine.txt"),
                new XElement("DescrizioneAttachment", "Ordine"), new XElement("Attachment", Convert.ToBase64String(Encoding.ASCII.GetBytes("OA-9")))));
            var xml = Encoding.UTF8.GetBytes(doc.ToString());
            using var rsa = RSA.Create(2048);
            // A throwaway self-signed RSA certificate, valid from one day before now to one day
            // after, is enough for ComputeSignature.
            using var cert = new CertificateRequest("CN=Prova", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // SignedCms over a ContentInfo is attached by default, so the XML is embedded in the
            // signature and the readers must unwrap it.
            var cms = new SignedCms(new ContentInfo(xml));
            cms.ComputeSignature(new CmsSigner(cert));
            // Both encodings a .p7m may have: binary DER, or Base64 text with line breaks.
            var p7m = base64 ? Encoding.ASCII.GetBytes(Convert.ToBase64String(cms.Encode(), Base64FormattingOptions.InsertLineBreaks)) : cms.Encode();
            var path = Path.Combine(cartella, "IT01234567897_00007.xml.p7m");
            File.WriteAllBytes(path, p7m);

            Assert.Equal(("42", 2), (Lettore.DaFile(path).Numero, Lettore.DaFile(path).ListaRighe.Count));
            // Given the raw .p7m bytes, FatturaPassivaResult must return the exact unsigned XML
            // and decode the attachment's name, description and content.
            var passiva = new FatturaPassivaResult(FormatoTrasmissione.FPR12, DateTime.Today, null, null, Path.GetFileName(path), p7m, StatoEsitiEnum.Nessuno);
            Assert.Equal(xml, passiva.FileXml);
            var allegato = Assert.Single(passiva.Allegati);
            Assert.Equal(("ordine.txt", "Ordine", "OA-9"), (allegato.NomeAttachment, allegato.DescrizioneAttachment, Encoding.ASCII.GetString(allegato.Attachment)));
        }
    }
}
