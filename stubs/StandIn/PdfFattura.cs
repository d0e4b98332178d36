// Stand-in: the intermediaries' printable copy of an invoice: a one-page PDF 1.4 (Helvetica text) written from the
// FatturaPA XML.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using static StandIn.ControlliSdi;

namespace StandIn
{
    public static class PdfFattura
    {
        /// <summary>The text lines of the invoice: document, sender, recipient, lines, VAT summary, totals.</summary>
        public static List<string> Righe(XDocument doc)
        {
            var header = E(doc.Root, "FatturaElettronicaHeader");
            var righe = new List<string>();
            foreach (var parte in new[] { "CedentePrestatore", "CessionarioCommittente" })
            {
                var p = E(header, parte);
                var sede = E(p, "Sede");
                var id = E(p, "DatiAnagrafici", "IdFiscaleIVA");
                righe.Add($"{(parte == "CedentePrestatore" ? "Cedente" : "Cessionario")}: {Nome(E(p, "DatiAnagrafici"))}"
                    + (id != null ? $"  P.IVA {V(id, "IdPaese")}{V(id, "IdCodice")}" : "")
                    + (V(p, "DatiAnagrafici", "CodiceFiscale") is string cf ? $"  C.F. {cf}" : ""));
                righe.Add("    " + string.Join(" ", new[] { "Indirizzo", "NumeroCivico", "CAP", "Comune", "Provincia", "Nazione" }.Select(n => V(sede, n)).Where(v => !string.IsNullOrEmpty(v))));
            }
            righe.Add($"Codice destinatario: {V(header, "DatiTrasmissione", "CodiceDestinatario")} {V(header, "DatiTrasmissione", "PECDestinatario")}");
            foreach (var body in doc.Root.Elements().Where(x => x.Name.LocalName == "FatturaElettronicaBody"))
            {
                var dgd = E(body, "DatiGenerali", "DatiGeneraliDocumento");
                righe.Add("");
                righe.Add($"Documento {V(dgd, "TipoDocumento")} n. {V(dgd, "Numero")} del {V(dgd, "Data")}  ({V(dgd, "Divisa")})");
                righe.Add("N.  Descrizione / Quantita' x Prezzo = Totale  (IVA)");
                foreach (var l in Tutti(body, "DettaglioLinee"))
                    righe.Add($"{V(l, "NumeroLinea")}  {V(l, "Descrizione")} / {V(l, "Quantita") ?? "1"} x {V(l, "PrezzoUnitario")} = {V(l, "PrezzoTotale")}  ({V(l, "AliquotaIVA")}% {V(l, "Natura")})");
                foreach (var r in Tutti(body, "DatiRiepilogo"))
                    righe.Add($"Riepilogo IVA {V(r, "AliquotaIVA")}% {V(r, "Natura")}: imponibile {V(r, "ImponibileImporto")}, imposta {V(r, "Imposta")}");
                righe.Add($"Totale documento: {V(dgd, "ImportoTotaleDocumento")}");
                foreach (var a in Tutti(body, "Allegati"))
                    righe.Add($"Allegato: {V(a, "NomeAttachment")} {V(a, "DescrizioneAttachment")}");
            }
            return righe;
        }

        /// <summary>A one-page PDF holding the lines (cut to what fits the page).</summary>
        public static byte[] Pdf(IEnumerable<string> righe)
        {
            var testo = new StringBuilder("BT /F1 9 Tf 12 TL 36 806 Td\n");
            foreach (var r in righe.Take(64))
            {
                string s = r.Length > 110 ? r.Substring(0, 110) : r;
                testo.Append('(').Append(s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace('\u20ac', '\u0080')).Append(") Tj T*\n");
            }
            testo.Append("ET");
            var oggetti = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {testo.Length} >>\nstream\n{testo}\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offset = new List<int>();
            for (int i = 0; i < oggetti.Length; i++)
            {
                offset.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{oggetti[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {oggetti.Length + 1}\n0000000000 65535 f \n");
            foreach (int o in offset) pdf.Append($"{o:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {oggetti.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            // one byte per character (WinAnsi): what it cannot hold becomes '?'
            return pdf.ToString().Select(c => c > '\u00ff' ? (byte)'?' : (byte)c).ToArray();
        }
    }
}
