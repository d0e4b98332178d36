// Stand-in: the SDI's checks on a received FatturaPA file (the part of them that decides RC or NS), and the reading
// of a FatturaPA file (XML or signed .p7m) by the local names of its elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace StandIn
{
    public static class ControlliSdi
    {
        /// <summary>The first descendant path by local names (namespace-agnostic), or null.</summary>
        public static XElement E(XElement e, params string[] path)
        {
            foreach (var name in path)
                e = e?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return e;
        }

        public static string V(XElement e, params string[] path) => E(e, path)?.Value.Trim();

        public static IEnumerable<XElement> Tutti(XElement e, string name) => e.Descendants().Where(x => x.Name.LocalName == name);

        public static decimal? D(XElement e, params string[] path)
        {
            string v = V(e, path);
            return decimal.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d) ? d : (decimal?)null;
        }

        public static string Importo(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>The XML inside a signed file (.p7m, DER); the bytes themselves when not signed.</summary>
        public static byte[] Estrai(byte[] file)
        {
            if (file.Length == 0 || file[0] != 0x30) return file;
            // Decode only parses the signed envelope and does not verify the signature or
            // certificate; the SDI also verifies the signature of a signed file.
            var cms = new SignedCms();
            cms.Decode(file);
            return cms.ContentInfo.Content;
        }

        public static bool PartitaIvaValida(string p)
        {
            if (p == null || !Regex.IsMatch(p, "^[0-9]{11}$")) return false;
            int s = 0;
            for (int i = 0; i < 10; i++)
            {
                int c = p[i] - '0';
                if (i % 2 == 1) c = c * 2 > 9 ? c * 2 - 9 : c * 2;
                s += c;
            }
            return (10 - s % 10) % 10 == p[10] - '0';
        }

        /// <summary>Company name, or first and last name.</summary>
        public static string Nome(XElement anagrafici)
            => V(anagrafici, "Anagrafica", "Denominazione") ?? $"{V(anagrafici, "Anagrafica", "Nome")} {V(anagrafici, "Anagrafica", "Cognome")}".Trim();

        /// <summary>Checks a received file the way the SDI does before delivering it: an empty list means RC.</summary>
        public static List<(string Codice, string Descrizione)> Controlla(byte[] file, out XDocument doc)
        {
            // Only the content is checked: no file name is taken, so the SDI's checks on the file
            // name and on files already received have no counterpart here.
            var err = new List<(string Codice, string Descrizione)>();
            doc = null;
            try { doc = XDocument.Load(new MemoryStream(Estrai(file))); }
            catch (Exception e)
            {
                err.Add(("00200", "File non conforme al formato: " + e.Message));
                return err;
            }
            var root = doc.Root;
            var header = E(root, "FatturaElettronicaHeader");
            var dt = E(header, "DatiTrasmissione");
            var bodies = root.Elements().Where(x => x.Name.LocalName == "FatturaElettronicaBody").ToList();
            if (root.Name.LocalName != "FatturaElettronica" || dt == null || bodies.Count == 0)
            {
                err.Add(("00200", "File non conforme al formato: attesa FatturaElettronica con header e body"));
                return err;
            }
            string versione = (string)root.Attribute("versione");
            if (versione != "FPA12" && versione != "FPR12")
                err.Add(("00200", $"File non conforme al formato: versione '{versione}' non ammessa"));
            if (V(dt, "FormatoTrasmissione") != versione)
                err.Add(("00428", $"Attributo versione {versione} non coerente con FormatoTrasmissione"));
            string codice = V(dt, "CodiceDestinatario");
            if (codice == null || !Regex.IsMatch(codice, "^[A-Z0-9]{6,7}$"))
                err.Add(("00311", $"1.1.4 CodiceDestinatario '{codice}' non valido"));
            else if ((versione == "FPA12") != (codice.Length == 6))
                err.Add(("00427", $"1.1.4 CodiceDestinatario {codice} non ammesso con {versione}"));
            if (codice == "0000000" && string.IsNullOrEmpty(V(dt, "PECDestinatario")))
                err.Add(("00426", "1.1.6 PECDestinatario assente con CodiceDestinatario 0000000"));

            var cedente = E(header, "CedentePrestatore", "DatiAnagrafici");
            var idCedente = E(cedente, "IdFiscaleIVA");
            if (idCedente == null)
                err.Add(("00200", "File non conforme al formato: IdFiscaleIVA del cedente assente"));
            else if (V(idCedente, "IdPaese") == "IT" && !PartitaIvaValida(V(idCedente, "IdCodice")))
                err.Add(("00301", $"1.2.1.1.2 IdCodice del cedente '{V(idCedente, "IdCodice")}' non valido"));

            var cessionario = E(header, "CessionarioCommittente", "DatiAnagrafici");
            var idCessionario = E(cessionario, "IdFiscaleIVA");
            string cf = V(cessionario, "CodiceFiscale");
            if (cessionario == null || idCessionario == null && string.IsNullOrEmpty(cf))
                err.Add(("00417", "1.4.1.1 IdFiscaleIVA e 1.4.1.2 CodiceFiscale del cessionario assenti"));
            if (idCessionario != null && V(idCessionario, "IdPaese") == "IT" && !PartitaIvaValida(V(idCessionario, "IdCodice")))
                err.Add(("00305", $"1.4.1.1.2 IdCodice del cessionario '{V(idCessionario, "IdCodice")}' non valido"));
            if (cf != null && !Regex.IsMatch(cf, "^([0-9]{11}|[A-Z0-9]{16})$"))
                err.Add(("00306", $"1.4.1.2 CodiceFiscale del cessionario '{cf}' non valido"));

            foreach (var body in bodies)
                ControllaImporti(body, err);
            return err;
        }

        private static void Somma(Dictionary<string, decimal> d, string k, decimal v) => d[k] = (d.TryGetValue(k, out decimal t) ? t : 0) + v;

        private static string Chiave(decimal aliquota, string natura) => Importo(aliquota) + "%" + (aliquota == 0 ? " " + natura : "").TrimEnd();

        private static void ControllaImporti(XElement body, List<(string Codice, string Descrizione)> err)
        {
            var dgd = E(body, "DatiGenerali", "DatiGeneraliDocumento");
            string numero = V(dgd, "Numero");
            var linee = new Dictionary<string, decimal>();
            foreach (var l in Tutti(body, "DettaglioLinee"))
            {
                decimal prezzo = D(l, "PrezzoUnitario") ?? 0, totale = D(l, "PrezzoTotale") ?? 0, aliquota = D(l, "AliquotaIVA") ?? 0;
                foreach (var s in l.Elements().Where(x => x.Name.LocalName == "ScontoMaggiorazione"))
                {
                    decimal segno = V(s, "Tipo") == "SC" ? -1 : 1;
                    prezzo = D(s, "Percentuale") is decimal p ? prezzo * (1 + segno * p / 100) : prezzo + segno * (D(s, "Importo") ?? 0);
                }
                if (Math.Abs(prezzo * (D(l, "Quantita") ?? 1) - totale) > 0.01m)
                    err.Add(("00423", $"2.2.1.11 PrezzoTotale della linea {V(l, "NumeroLinea")} del documento {numero} errato"));
                if (aliquota == 0 && string.IsNullOrEmpty(V(l, "Natura")))
                    err.Add(("00400", $"2.2.1.14 Natura assente nella linea {V(l, "NumeroLinea")} al 0%"));
                Somma(linee, Chiave(aliquota, V(l, "Natura")), totale);
            }
            var riepiloghi = new Dictionary<string, decimal>();
            decimal imponibili = 0, imposte = 0;
            foreach (var r in Tutti(body, "DatiRiepilogo"))
            {
                decimal aliquota = D(r, "AliquotaIVA") ?? 0, imponibile = D(r, "ImponibileImporto") ?? 0, imposta = D(r, "Imposta") ?? 0;
                if (aliquota == 0 && string.IsNullOrEmpty(V(r, "Natura")))
                    err.Add(("00429", $"2.2.2.2 Natura assente nel riepilogo al 0% del documento {numero}"));
                if (Math.Abs(Math.Round(imponibile * aliquota / 100, 2, MidpointRounding.AwayFromZero) - imposta) > 0.01m)
                    err.Add(("00421", $"2.2.2.6 Imposta al {Importo(aliquota)}% del documento {numero} errata"));
                Somma(riepiloghi, Chiave(aliquota, V(r, "Natura")), imponibile - (D(r, "Arrotondamento") ?? 0));
                imponibili += imponibile;
                imposte += imposta;
            }
            foreach (var k in linee.Keys.Union(riepiloghi.Keys))
            {
                if (!riepiloghi.TryGetValue(k, out decimal imponibile))
                    err.Add(("00443", $"Aliquota {k} del documento {numero} senza DatiRiepilogo"));
                else if (Math.Abs((linee.TryGetValue(k, out decimal l) ? l : 0) - imponibile) > 0.01m)
                    err.Add(("00422", $"2.2.2.5 ImponibileImporto al {k} del documento {numero} errato"));
            }
            if (D(dgd, "ImportoTotaleDocumento") is decimal totaleDocumento
                && Math.Abs(imponibili + imposte - totaleDocumento) > 0.01m)
                err.Add(("00460", $"2.1.1.9 ImportoTotaleDocumento del documento {numero} diverso da imponibile + imposta ({Importo(imponibili + imposte)})"));
        }
    }
}
