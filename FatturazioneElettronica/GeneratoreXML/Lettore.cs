/*
 * Rebuilds a Fattura from FatturaPA bytes, undoing what Generatore writes. DaFile reads a path and
 * unwraps a .p7m, then DaXML finds each header and body block once and fills the object in a
 * single initializer. Afterwards DaXML shares the DatiDDT between the invoice and its lines. When
 * a lookup yields null, Dec gives zero while Dt and Enumerato give null. A code that names no enum
 * member, or a date not in yyyy-MM-dd form, raises an exception instead of being skipped.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Attributes;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Common.Results;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace PrileLix.FatturazioneElettronica.GeneratoreXML
{
    /// <summary>
    /// Reads a FatturaPA file (its first body) back into a Fattura; elements are matched by local name, whatever their namespace.
    /// </summary>
    public static class Lettore
    {
        /// <summary>
        /// Reads an .xml file, or the XML inside a .p7m.
        /// </summary>
        public static Fattura DaFile(string path)
        {
            var bytes = File.ReadAllBytes(path);
            // The extension test ignores case, so ".P7M" is unwrapped too; any other name is
            // parsed as plain XML.
            return DaXML(path.EndsWith(".p7m", StringComparison.OrdinalIgnoreCase) ? FatturaPassivaResult.EstraiXml(bytes) : bytes);
        }

        public static Fattura DaXML(byte[] xml)
        {
            XElement root;
            using (var stream = new MemoryStream(xml))
                root = XDocument.Load(stream).Root;
            // Each block is looked up once and reused by the initializer and the DDT loop below.
            var header = root.E("FatturaElettronicaHeader");
            var trasmissione = header.E("DatiTrasmissione");
            var cedente = header.E("CedentePrestatore");
            var cessionario = header.E("CessionarioCommittente");
            var body = root.E("FatturaElettronicaBody");
            var generali = body.E("DatiGenerali");
            var doc = generali.E("DatiGeneraliDocumento");
            var beni = body.E("DatiBeniServizi");

            var datiMittente = cedente.E("DatiAnagrafici");
            var anagraficaMittente = datiMittente.E("Anagrafica");
            var sedeMittente = cedente.E("Sede");
            var rea = cedente.E("IscrizioneREA");
            var datiDestinatario = cessionario.E("DatiAnagrafici");
            var anagraficaDestinatario = datiDestinatario.E("Anagrafica");
            var sedeDestinatario = cessionario.E("Sede");
            var ritenuta = doc.E("DatiRitenuta");
            var bollo = doc.E("DatiBollo");
            // Matched below against enum names by prefix, mirroring the four-character cut in
            // Generatore; an unmatched code leaves TipoDocumento at the enum's default value.
            var tipo = doc.T("TipoDocumento");

            // Data is required: .Value throws when Dt yields null, as do the TipoRitenuta,
            // CondizioniPagamento and ModalitaPagamento lookups. The sender's IdPaese comes from
            // Sede/Nazione, not from IdFiscaleIVA, and RegimeFiscale falls back to RF01.
            // CapitaleSociale stays null without its element, so zero and absent differ.
            // NumeroLinea is cast to int, dropping any fraction. Causale pieces are joined back
            // together. Each payment takes the CondizioniPagamento of its parent DatiPagamento,
            // undoing Generatore's grouping.
            var f = new Fattura
            {
                TipoDocumento = Enum.GetValues(typeof(TipoDocumentoEnum)).Cast<TipoDocumentoEnum>().FirstOrDefault(t => t.ToString().StartsWith(tipo)),
                Divisa = doc.T("Divisa"),
                Data = doc.Dt("Data").Value,
                Numero = doc.T("Numero"),
                ProgressivoInvio = trasmissione.T("ProgressivoInvio"),
                CodiceDestinatario = trasmissione.T("CodiceDestinatario"),
                PECDestinatario = trasmissione.T("PECDestinatario"),
                Mittente = new MittenteFattura
                {
                    RagioneSociale = anagraficaMittente.T("Denominazione"),
                    Nome = anagraficaMittente.T("Nome"),
                    Cognome = anagraficaMittente.T("Cognome"),
                    IdPaese = sedeMittente.T("Nazione"),
                    PartitaIVA = datiMittente.E("IdFiscaleIVA").T("IdCodice"),
                    CodiceFiscale = datiMittente.T("CodiceFiscale"),
                    RegimeFiscale = Enumerato<RegimeFiscaleEnum>(datiMittente.T("RegimeFiscale")) ?? RegimeFiscaleEnum.RF01,
                    Indirizzo = sedeMittente.T("Indirizzo"),
                    Cap = sedeMittente.T("CAP"),
                    Comune = sedeMittente.T("Comune"),
                    Provincia = sedeMittente.T("Provincia"),
                    UfficioREA = rea.T("Ufficio"),
                    NumeroREA = rea.T("NumeroREA"),
                    CapitaleSociale = rea.E("CapitaleSociale") == null ? (decimal?)null : rea.Dec("CapitaleSociale"),
                    SocioUnico = rea.T("SocioUnico"),
                    StatoLiquidazione = rea.T("StatoLiquidazione"),
                    Telefono = cedente.E("Contatti").T("Telefono"),
                    Email = cedente.E("Contatti").T("Email")
                },
                Destinatario = new DestinatarioFattura
                {
                    RagioneSociale = anagraficaDestinatario.T("Denominazione"),
                    Nome = anagraficaDestinatario.T("Nome"),
                    Cognome = anagraficaDestinatario.T("Cognome"),
                    IdPaese = sedeDestinatario.T("Nazione"),
                    PartitaIVA = datiDestinatario.E("IdFiscaleIVA").T("IdCodice"),
                    CodiceFiscale = datiDestinatario.T("CodiceFiscale"),
                    Indirizzo = sedeDestinatario.T("Indirizzo"),
                    Cap = sedeDestinatario.T("CAP"),
                    Comune = sedeDestinatario.T("Comune"),
                    Provincia = sedeDestinatario.T("Provincia"),
                    CodiceDestinatarioSDI = trasmissione.T("CodiceDestinatario"),
                    PEC = trasmissione.T("PECDestinatario")
                },
                TotaleDocumento = doc.Dec("ImportoTotaleDocumento"),
                ScontoDocumento = Sconto(doc, "SC", "Importo"),
                ScontoPercentualeDocumento = Sconto(doc, "SC", "Percentuale"),
                Maggiorazioni = Sconto(doc, "MG", "Importo"),
                MaggiorazioniPercentuale = Sconto(doc, "MG", "Percentuale"),
                Causale = doc.Es("Causale").Any() ? string.Concat(doc.Es("Causale").Select(c => c.Value)) : null,
                RiferimentoAmministrazione = cedente.T("RiferimentoAmministrazione"),
                DatiBollo = bollo == null ? null : new Bollo { BolloVirtuale = bollo.T("BolloVirtuale") == "SI", ImportoBollo = bollo.Dec("ImportoBollo") },
                DatiRitenuta = ritenuta == null ? null : new DatiRitenutaDiAcconto
                {
                    TipoRitenuta = Enumerato<TipoRitenutaEnum>(ritenuta.T("TipoRitenuta")).Value,
                    ImportoRitenuta = ritenuta.Dec("ImportoRitenuta"),
                    AliquotaRitenuta = ritenuta.Dec("AliquotaRitenuta"),
                    CausalePagamento = ritenuta.T("CausalePagamento")
                },
                OrdineAcquisto = Correlati<DatiOrdineAcquisto>(generali, "DatiOrdineAcquisto"),
                InfoContratto = Correlati<DatiContratto>(generali, "DatiContratto"),
                DatiRicezionePA = Correlati<DatiRicezione>(generali, "DatiRicezione"),
                ListaRighe = beni.Es("DettaglioLinee").Select(l => new RigaFattura
                {
                    Index = (int)l.Dec("NumeroLinea"),
                    TipoCessionePrestazione = Enumerato<TipoCessionePrestazioneEnum>(l.T("TipoCessionePrestazione")),
                    CodiciArticolo = l.Es("CodiceArticolo").Select(c => new RigaFattura.CodiceArticolo { CodiceTipo = c.T("CodiceTipo"), CodiceValore = c.T("CodiceValore") }).ToList(),
                    Descrizione = l.T("Descrizione"),
                    Quantita = (double)l.Dec("Quantita"),
                    UnitaMisura = l.T("UnitaMisura"),
                    PrezzoUnitario = l.Dec("PrezzoUnitario"),
                    ScontoUnitario = Sconto(l, "SC", "Importo"),
                    ScontoPercentuale = Sconto(l, "SC", "Percentuale"),
                    Maggiorazione = Sconto(l, "MG", "Importo"),
                    MaggiorazionePercentuale = Sconto(l, "MG", "Percentuale"),
                    TotalePrezzo = l.Dec("PrezzoTotale"),
                    PrecentualeIVA = l.Dec("AliquotaIVA"),
                    Ritenuta = l.T("Ritenuta") == "SI",
                    Natura = Natura(l.T("Natura")),
                    RiferimentoAmministrazione = l.T("RiferimentoAmministrazione")
                }).ToList(),
                ListaIva = beni.Es("DatiRiepilogo").Select(r => new IVA
                {
                    IvaPercentuale = r.Dec("AliquotaIVA"),
                    Natura = Natura(r.T("Natura")),
                    Arrotondamento = r.Dec("Arrotondamento"),
                    Imponibile = r.Dec("ImponibileImporto"),
                    Imposta = r.Dec("Imposta"),
                    EsigibilitaIVA = Enumerato<EsigibilitaIVAEnum>(r.T("EsigibilitaIVA")),
                    EsigibilitaDescrizione = Enumerato<EsigibilitaIVAEnum>(r.T("EsigibilitaIVA"))?.Description(),
                    RiferimentoNormativo = r.T("RiferimentoNormativo")
                }).ToList(),
                ListaPagamenti = body.Es("DatiPagamento").SelectMany(dp => dp.Es("DettaglioPagamento").Select(p => new Pagamenti
                {
                    CondizioniPagamento = Enumerato<CondizioniPagamentoEnum>(dp.T("CondizioniPagamento")).Value,
                    ModalitaPagamento = Enumerato<ModalitaPagamentoEnum>(p.T("ModalitaPagamento")).Value,
                    DataScadenza = p.Dt("DataScadenzaPagamento"),
                    Importo = p.Dec("ImportoPagamento"),
                    IstitutoFinanziario = p.T("IstitutoFinanziario"),
                    IBAN = p.T("IBAN")
                })).ToList()
            };

            // A DDT without line references is the invoice's own; the others belong to the lines they name.
            foreach (var ddt in generali.Es("DatiDDT"))
            {
                // References are kept as text and matched against each row's Index written in the
                // invariant culture.
                var linee = ddt.Es("RiferimentoNumeroLinea").Select(n => n.Value).ToList();
                // When several DDTs lack references, the last one read stays on the invoice.
                if (linee.Count == 0)
                {
                    f.NumeroDDT = ddt.T("NumeroDDT");
                    f.DataDDT = ddt.Dt("DataDDT");
                }
                // A row named by several DDTs ends up with the last one in document order.
                foreach (var riga in f.ListaRighe.Where(r => linee.Contains(r.Index.ToString(CultureInfo.InvariantCulture))))
                {
                    riga.NumeroDDT = ddt.T("NumeroDDT");
                    riga.DataDDT = ddt.Dt("DataDDT");
                }
            }
            return f;
        }

        /// <summary>
        /// Line references are parsed as invariant integers, and a non-numeric value throws.
        /// </summary>
        private static T[] Correlati<T>(XElement generali, string nome) where T : DatiDocumentoCorrelato, new()
        {
            var documenti = generali.Es(nome).Select(c => new T
            {
                RiferimentoNumeroLinea = c.Es("RiferimentoNumeroLinea").Select(n => int.Parse(n.Value, CultureInfo.InvariantCulture)).ToList(),
                IdDocumento = c.T("IdDocumento"),
                Data = c.Dt("Data"),
                NumItem = c.T("NumItem"),
                CodiceCommessaConvenzione = c.T("CodiceCommessaConvenzione"),
                CodiceCUP = c.T("CodiceCUP"),
                CodiceCIG = c.T("CodiceCIG")
            }).ToArray();
            // No documents gives null rather than an empty array; Generatore's Correlati writes
            // either as nothing.
            return documenti.Length == 0 ? null : documenti;
        }

        private static decimal Sconto(XElement padre, string tipo, string campo)
        {
            // Adds every ScontoMaggiorazione of that Tipo: SC blocks with Importo 5 and 3 give 8,
            // and none gives 0.
            return padre.Es("ScontoMaggiorazione").Where(s => s.T("Tipo") == tipo).Sum(s => s.Dec(campo));
        }

        /// <summary>
        /// N2.1, N3.5 ... (later versions of the codes) read as their family N2, N3 ...
        /// </summary>
        private static NaturaEnum? Natura(string valore)
        {
            // A null value passes through; "N2.1" splits to "N2" before parsing.
            return Enumerato<NaturaEnum>(valore?.Split('.')[0]);
        }

        private static T? Enumerato<T>(string valore) where T : struct
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name no member
            // has.
            return valore == null ? (T?)null : (T)Enum.Parse(typeof(T), valore);
        }

        private static decimal Dec(this XElement padre, string nome)
        {
            var valore = padre.T(nome);
            // A null lookup gives 0, so absent amounts and quantities read as zero. Text is parsed
            // with a dot separator, so "12.50" gives 12.50.
            return valore == null ? 0 : decimal.Parse(valore, CultureInfo.InvariantCulture);
        }

        private static DateTime? Dt(this XElement padre, string nome)
        {
            var valore = padre.T(nome);
            // Only yyyy-MM-dd is accepted; any other form throws FormatException.
            return valore == null ? (DateTime?)null : DateTime.ParseExact(valore, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
