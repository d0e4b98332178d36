/*
 * Turns a Fattura into FatturaPA 1.2 bytes through one LINQ to XML tree built in Scrivi. Each
 * helper returns an element, a sequence or null, and XElement skips null content, so every
 * optional element simply vanishes when its value is absent. The two public XMLv1_2 overloads
 * differ only in where the bytes go and which ProgressivoInvio they use, while NomeFile builds the
 * SDI file name apart from the content. Amounts go through D and dates through Data, both
 * culture-invariant, and the output is indented UTF-8 with no byte order mark.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PrileLix.FatturazioneElettronica.Common;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace PrileLix.FatturazioneElettronica.GeneratoreXML
{
    /// <summary>
    /// Writes a Fattura as a FatturaPA 1.2 file (FPA12 for a public administration's 6-character CodiceDestinatario, else FPR12).
    /// </summary>
    public static class Generatore
    {
        /// <summary>
        /// Only the root element is created in this namespace; every child is built with a bare
        /// name and so is written unqualified, with the p prefix on the root alone.
        /// </summary>
        private static readonly XNamespace P = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2";
        /// <summary>
        /// Declared as the ds prefix on the root; no element built here uses it.
        /// </summary>
        private static readonly XNamespace Ds = "http://www.w3.org/2000/09/xmldsig#";
        /// <summary>
        /// Formats numbers and dates with a dot separator whatever the machine's culture, so no
        /// comma reaches the XML.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Writes the invoice as IT{IdCodice}_{progressivo}.xml into the folder and returns its path;
        /// progressivo stands for ProgressivoInvio when the invoice has none.
        /// </summary>
        public static string XMLv1_2(Fattura fattura, string folder, string progressivo)
        {
            // The file name always uses the progressivo argument, while the ProgressivoInvio
            // inside prefers the invoice's own value, so the two can differ when the invoice has
            // one.
            var path = Path.Combine(folder, NomeFile(fattura, progressivo));
            File.WriteAllBytes(path, Scrivi(fattura, string.IsNullOrEmpty(fattura.ProgressivoInvio) ? progressivo : fattura.ProgressivoInvio));
            return path;
        }

        /// <summary>
        /// The bytes of the FatturaPA file, as they are sent.
        /// </summary>
        public static byte[] XMLv1_2(Fattura fattura)
        {
            // With no ProgressivoInvio on the invoice the element is written empty.
            return Scrivi(fattura, fattura.ProgressivoInvio);
        }

        /// <summary>
        /// IT{IdCodice}_{progressivo}.xml, IdCodice being the sender's partita IVA; of progressivo only the letters and
        /// digits a SDI file name allows are kept (the windows pass an invoice number cut to five, e.g. "F1/20").
        /// </summary>
        public static string NomeFile(Fattura fattura, string progressivo)
        {
            // Example: progressivo "F1/20" keeps "F120". Accented letters are dropped too, because
            // only characters below 128 pass. progressivo must not be null.
            return $"{fattura.Mittente.IdPaese}{fattura.Mittente.PartitaIVA}_{new string(progressivo.Where(c => c < 128 && char.IsLetterOrDigit(c)).ToArray())}.xml";
        }

        private static byte[] Scrivi(Fattura f, string progressivoInvio)
        {
            var m = f.Mittente;
            var d = f.Destinatario;
            // Precedence: the invoice's own CodiceDestinatario, then the recipient's SDI code,
            // then the "0000000" default.
            var codice = !string.IsNullOrEmpty(f.CodiceDestinatario) ? f.CodiceDestinatario
                : !string.IsNullOrEmpty(d.CodiceDestinatarioSDI) ? d.CodiceDestinatarioSDI : "0000000";
            // An explicit PECDestinatario always wins. The recipient's PEC is used only when the
            // code is "0000000", so a recipient with a real SDI code gets no PEC element.
            var pec = !string.IsNullOrEmpty(f.PECDestinatario) ? f.PECDestinatario : codice == "0000000" ? d.PEC : null;
            // A six-character code selects FPA12 for both the versione attribute and
            // FormatoTrasmissione; any other length gives FPR12. Children are written in argument
            // order. IscrizioneREA exists only with a NumeroREA and then defaults
            // StatoLiquidazione to LN, and Contatti appears only with a phone or mail. Payments
            // are grouped by CondizioniPagamento in order of first appearance: conditions A, B, A
            // give two DatiPagamento, the first holding two DettaglioPagamento.
            var doc = new XDocument(new XElement(P + "FatturaElettronica",
                new XAttribute("versione", codice.Length == 6 ? "FPA12" : "FPR12"),
                new XAttribute(XNamespace.Xmlns + "p", P),
                new XAttribute(XNamespace.Xmlns + "ds", Ds),
                new XElement("FatturaElettronicaHeader",
                    new XElement("DatiTrasmissione",
                        new XElement("IdTrasmittente", new XElement("IdPaese", m.IdPaese), new XElement("IdCodice", m.PartitaIVA)),
                        new XElement("ProgressivoInvio", progressivoInvio),
                        new XElement("FormatoTrasmissione", codice.Length == 6 ? "FPA12" : "FPR12"),
                        new XElement("CodiceDestinatario", codice),
                        Opt("PECDestinatario", pec)),
                    new XElement("CedentePrestatore",
                        new XElement("DatiAnagrafici", Anagrafici(m.IdPaese, m.PartitaIVA, m.CodiceFiscale, m.RagioneSociale, m.Nome, m.Cognome),
                            new XElement("RegimeFiscale", m.RegimeFiscale)),
                        Sede(m.Indirizzo, m.Cap, m.Comune, m.Provincia, m.IdPaese),
                        string.IsNullOrEmpty(m.NumeroREA) ? null : new XElement("IscrizioneREA",
                            new XElement("Ufficio", m.UfficioREA),
                            new XElement("NumeroREA", m.NumeroREA),
                            m.CapitaleSociale == null ? null : new XElement("CapitaleSociale", D(m.CapitaleSociale.Value)),
                            Opt("SocioUnico", m.SocioUnico),
                            new XElement("StatoLiquidazione", string.IsNullOrEmpty(m.StatoLiquidazione) ? "LN" : m.StatoLiquidazione)),
                        string.IsNullOrEmpty(m.Telefono) && string.IsNullOrEmpty(m.Email) ? null
                            : new XElement("Contatti", Opt("Telefono", m.Telefono), Opt("Email", m.Email)),
                        Opt("RiferimentoAmministrazione", f.RiferimentoAmministrazione)),
                    new XElement("CessionarioCommittente",
                        new XElement("DatiAnagrafici", Anagrafici(d.IdPaese, d.PartitaIVA, d.CodiceFiscale, d.RagioneSociale, d.Nome, d.Cognome)),
                        Sede(d.Indirizzo, d.Cap, d.Comune, d.Provincia, d.IdPaese))),
                new XElement("FatturaElettronicaBody",
                    new XElement("DatiGenerali", DatiGeneraliDocumento(f),
                        Correlati("DatiOrdineAcquisto", f.OrdineAcquisto),
                        Correlati("DatiContratto", f.InfoContratto),
                        Correlati("DatiRicezione", f.DatiRicezionePA),
                        DatiDDT(f)),
                    new XElement("DatiBeniServizi", f.ListaRighe.Select(Linea), f.ListaIva.Select(Riepilogo)),
                    f.ListaPagamenti.GroupBy(p => p.CondizioniPagamento).Select(g => new XElement("DatiPagamento",
                        new XElement("CondizioniPagamento", g.Key),
                        g.Select(p => new XElement("DettaglioPagamento",
                            new XElement("ModalitaPagamento", p.ModalitaPagamento),
                            p.DataScadenza == null ? null : new XElement("DataScadenzaPagamento", Data(p.DataScadenza.Value)),
                            new XElement("ImportoPagamento", D(p.Importo)),
                            Opt("IstitutoFinanziario", p.IstitutoFinanziario),
                            Opt("IBAN", p.IBAN))))))));

            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                    doc.Save(writer);
                // The inner using has already disposed the writer, flushing its buffer into the
                // stream; reading earlier could cut off the end of the document.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// TipoDocumento is the first four characters of the enum name, so each member must begin
        /// with its code and have at least four characters. Causale is cut into 200-character
        /// pieces, one element each: 450 characters give (450+199)/200 = 3 elements of 200, 200 and
        /// 50, and null or empty gives none. BolloVirtuale is written as SI whenever DatiBollo is
        /// set, without reading the object's own flag.
        /// </summary>
        private static XElement DatiGeneraliDocumento(Fattura f)
        {
            var r = f.DatiRitenuta;
            var causale = f.Causale ?? string.Empty;
            return new XElement("DatiGeneraliDocumento",
                new XElement("TipoDocumento", f.TipoDocumento.ToString().Substring(0, 4)),
                new XElement("Divisa", f.Divisa),
                new XElement("Data", Data(f.Data)),
                new XElement("Numero", f.Numero),
                r == null ? null : new XElement("DatiRitenuta",
                    new XElement("TipoRitenuta", r.TipoRitenuta),
                    new XElement("ImportoRitenuta", D(r.ImportoRitenuta)),
                    new XElement("AliquotaRitenuta", D(r.AliquotaRitenuta)),
                    new XElement("CausalePagamento", r.CausalePagamento)),
                f.DatiBollo == null ? null : new XElement("DatiBollo", new XElement("BolloVirtuale", "SI"), new XElement("ImportoBollo", D(f.DatiBollo.ImportoBollo))),
                ScontoMaggiorazione("SC", f.ScontoPercentualeDocumento, f.ScontoDocumento),
                ScontoMaggiorazione("MG", f.MaggiorazioniPercentuale, f.Maggiorazioni),
                new XElement("ImportoTotaleDocumento", D(f.TotaleDocumento)),
                Enumerable.Range(0, (causale.Length + 199) / 200).Select(i => new XElement("Causale", causale.Substring(i * 200, Math.Min(200, causale.Length - i * 200)))));
        }

        /// <summary>
        /// The invoice's own DDT (no line reference), then one DatiDDT for each DDT its lines name.
        /// </summary>
        private static IEnumerable<XElement> DatiDDT(Fattura f)
        {
            // The invoice-level DDT carries no line references, and its date falls back to the
            // invoice date.
            if (!string.IsNullOrEmpty(f.NumeroDDT))
                yield return new XElement("DatiDDT", new XElement("NumeroDDT", f.NumeroDDT), new XElement("DataDDT", Data(f.DataDDT ?? f.Data)));
            foreach (var g in f.ListaRighe.Where(r => !string.IsNullOrEmpty(r.NumeroDDT)).GroupBy(r => new { r.NumeroDDT, Data = r.DataDDT ?? f.Data }))
                yield return new XElement("DatiDDT", new XElement("NumeroDDT", g.Key.NumeroDDT), new XElement("DataDDT", Data(g.Key.Data)),
                    g.Select(r => new XElement("RiferimentoNumeroLinea", r.Index)));
        }

        /// <summary>
        /// A null list writes nothing. Each document's RiferimentoNumeroLinea must be a non-null
        /// list, since it is enumerated first.
        /// </summary>
        private static IEnumerable<XElement> Correlati(string nome, IEnumerable<DatiDocumentoCorrelato> documenti)
        {
            return (documenti ?? Enumerable.Empty<DatiDocumentoCorrelato>()).Select(c => new XElement(nome,
                c.RiferimentoNumeroLinea.Select(n => new XElement("RiferimentoNumeroLinea", n)),
                new XElement("IdDocumento", c.IdDocumento),
                c.Data == null ? null : new XElement("Data", Data(c.Data.Value)),
                Opt("NumItem", c.NumItem),
                Opt("CodiceCommessaConvenzione", c.CodiceCommessaConvenzione),
                Opt("CodiceCUP", c.CodiceCUP),
                Opt("CodiceCIG", c.CodiceCIG)));
        }

        /// <summary>
        /// Quantita is left out at zero and, like PrezzoUnitario, keeps two to eight decimals: 1.5
        /// gives "1.50" and 0.125 gives "0.125". A null CodiciArticolo writes no CodiceArticolo,
        /// and Ritenuta appears only as SI.
        /// </summary>
        private static XElement Linea(RigaFattura r)
        {
            return new XElement("DettaglioLinee",
                new XElement("NumeroLinea", r.Index),
                r.TipoCessionePrestazione == null ? null : new XElement("TipoCessionePrestazione", r.TipoCessionePrestazione),
                r.CodiciArticolo?.Select(c => new XElement("CodiceArticolo", new XElement("CodiceTipo", c.CodiceTipo), new XElement("CodiceValore", c.CodiceValore))),
                new XElement("Descrizione", r.Descrizione),
                r.Quantita == 0 ? null : new XElement("Quantita", r.Quantita.ToString("0.00######", Inv)),
                Opt("UnitaMisura", r.UnitaMisura),
                new XElement("PrezzoUnitario", r.PrezzoUnitario.ToString("0.00######", Inv)),
                ScontoMaggiorazione("SC", r.ScontoPercentuale, r.ScontoUnitario),
                ScontoMaggiorazione("MG", r.MaggiorazionePercentuale, r.Maggiorazione),
                new XElement("PrezzoTotale", D(r.TotalePrezzo)),
                new XElement("AliquotaIVA", D(r.PrecentualeIVA)),
                r.Ritenuta ? new XElement("Ritenuta", "SI") : null,
                r.Natura == null ? null : new XElement("Natura", r.Natura),
                Opt("RiferimentoAmministrazione", r.RiferimentoAmministrazione));
        }

        /// <summary>
        /// Arrotondamento is left out at zero. Without an explicit RiferimentoNormativo the
        /// Natura's Description() text is written, and with neither nothing is written.
        /// </summary>
        private static XElement Riepilogo(IVA i)
        {
            return new XElement("DatiRiepilogo",
                new XElement("AliquotaIVA", D(i.IvaPercentuale)),
                i.Natura == null ? null : new XElement("Natura", i.Natura),
                i.Arrotondamento == 0 ? null : new XElement("Arrotondamento", D(i.Arrotondamento)),
                new XElement("ImponibileImporto", D(i.Imponibile)),
                new XElement("Imposta", D(i.Imposta)),
                i.EsigibilitaIVA == null ? null : new XElement("EsigibilitaIVA", i.EsigibilitaIVA),
                Opt("RiferimentoNormativo", i.RiferimentoNormativo ?? i.Natura?.Description()));
        }

        /// <summary>
        /// Returned as loose content for DatiAnagrafici, in order: IdFiscaleIVA only when there is
        /// a partita IVA, then CodiceFiscale, then Anagrafica. Anagrafica holds Denominazione when
        /// a ragione sociale exists, else Nome and Cognome.
        /// </summary>
        private static object[] Anagrafici(string idPaese, string partitaIVA, string codiceFiscale, string ragioneSociale, string nome, string cognome)
        {
            return new object[]
            {
                string.IsNullOrEmpty(partitaIVA) ? null : new XElement("IdFiscaleIVA", new XElement("IdPaese", idPaese), new XElement("IdCodice", partitaIVA)),
                Opt("CodiceFiscale", codiceFiscale),
                new XElement("Anagrafica", string.IsNullOrEmpty(ragioneSociale)
                    ? new[] { Opt("Nome", nome), Opt("Cognome", cognome) }
                    : new[] { new XElement("Denominazione", ragioneSociale) })
            };
        }

        /// <summary>
        /// Nazione is the country the caller passes, which is the party's IdPaese in Scrivi.
        /// </summary>
        private static XElement Sede(string indirizzo, string cap, string comune, string provincia, string nazione)
        {
            return new XElement("Sede", new XElement("Indirizzo", indirizzo), new XElement("CAP", cap), new XElement("Comune", comune),
                Opt("Provincia", provincia), new XElement("Nazione", nazione));
        }

        /// <summary>
        /// Returns null when both values are zero, so no empty block is written; otherwise only the
        /// nonzero values appear beside Tipo.
        /// </summary>
        private static XElement ScontoMaggiorazione(string tipo, decimal percentuale, decimal importo)
        {
            return percentuale == 0 && importo == 0 ? null : new XElement("ScontoMaggiorazione", new XElement("Tipo", tipo),
                percentuale == 0 ? null : new XElement("Percentuale", D(percentuale)),
                importo == 0 ? null : new XElement("Importo", D(importo)));
        }

        /// <summary>
        /// Null and empty strings both drop the element.
        /// </summary>
        private static XElement Opt(string nome, string valore)
        {
            return string.IsNullOrEmpty(valore) ? null : new XElement(nome, valore);
        }

        /// <summary>
        /// Always two decimals, so 22 gives "22.00".
        /// </summary>
        private static string D(decimal valore)
        {
            return valore.ToString("0.00", Inv);
        }

        private static string Data(DateTime data)
        {
            // Date only; the time part is discarded.
            return data.ToString("yyyy-MM-dd", Inv);
        }
    }
}
