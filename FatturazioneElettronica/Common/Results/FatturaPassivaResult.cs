/*
 * Holds one received invoice as the SDI delivered it, and reads its attachments from the FatturaPA
 * XML while it is being built. The constructor uses the plain XML when one is given and otherwise
 * pulls it out of the .p7m through EstraiXml, so FileXml or FileP7M must carry data. The XML is
 * parsed at once, so malformed input makes construction throw. EstraiXml is static and also serves
 * readers that only hold a signed file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Xml.Linq;
using PrileLix.FatturazioneElettronica.Common.Enums;

namespace PrileLix.FatturazioneElettronica.Common.Results
{
    /// <summary>
    /// A received FatturaPA: the attachments read from its XML, which is taken
    /// out of the signed .p7m envelope when only that is given.
    /// </summary>
    public class FatturaPassivaResult
    {
        public FormatoTrasmissione Formato { get; }
        public DateTime DataSdi { get; }
        public string NomeFile { get; }
        public byte[] FileXml { get; }
        public string NomeFileP7M { get; }
        public byte[] FileP7M { get; }
        public StatoEsitiEnum StatoEsiti { get; }

        public List<Allegato> Allegati { get; } = new List<Allegato>();

        public FatturaPassivaResult(FormatoTrasmissione formato, DateTime dataSdi, string nomeFile, byte[] fileXml, string nomeFileP7M, byte[] fileP7M, StatoEsitiEnum statoEsiti)
        {
            Formato = formato;
            DataSdi = dataSdi;
            NomeFile = nomeFile;
            NomeFileP7M = nomeFileP7M;
            FileP7M = fileP7M;
            StatoEsiti = statoEsiti;
            // A null or zero-length fileXml counts as absent, and FileXml then holds the bytes
            // extracted from fileP7M instead.
            FileXml = fileXml != null && fileXml.Length > 0 ? fileXml : EstraiXml(fileP7M);

            XDocument doc;
            using (var stream = new MemoryStream(FileXml))
            {
                doc = XDocument.Load(stream);
            }
            // Attachments of every FatturaElettronicaBody are gathered, in document order, into
            // one list.
            foreach (var a in doc.Root.Es("FatturaElettronicaBody").SelectMany(x => x.Es("Allegati")))
            {
                // When the Attachment lookup gives null, the empty string decodes to an empty byte
                // array; text that is not base64 still throws FormatException.
                Allegati.Add(new Allegato
                {
                    NomeAttachment = a.T("NomeAttachment"),
                    DescrizioneAttachment = a.T("DescrizioneAttachment"),
                    Attachment = Convert.FromBase64String(a.T("Attachment") ?? string.Empty)
                });
            }
        }

        /// <summary>
        /// The XML signed inside a .p7m, given as DER bytes or as their base64 text.
        /// </summary>
        public static byte[] EstraiXml(byte[] p7m)
        {
            var cms = new SignedCms();
            try
            {
                cms.Decode(p7m);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // DER decoding failed, so the bytes are read as base64 text. Each line is trimmed,
                // which also drops any \r, and blank lines and PEM-style "-----" markers are
                // removed. The rest is joined for a second decode, whose exception, if any,
                // reaches the caller.
                var testo = Encoding.ASCII.GetString(p7m);
                var righe = testo.Split('\n').Select(r => r.Trim()).Where(r => r.Length > 0 && !r.StartsWith("-----"));
                cms.Decode(Convert.FromBase64String(string.Concat(righe)));
            }
            return cms.ContentInfo.Content;
        }

        public class Allegato
        {
            public string NomeAttachment { get; set; }
            public string DescrizioneAttachment { get; set; }
            public byte[] Attachment { get; set; }
        }
    }
}
