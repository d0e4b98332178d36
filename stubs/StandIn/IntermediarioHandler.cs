// Stand-in: the intermediaries (Buffetti, 2C Solution) with the SDI behind them, under /intermediario/.
//
// Protocol. The intermediary's URL settings hold {BaseUrl}/intermediario/; routes are relative to it. Bodies are
// UTF-8 XML without namespace (application/xml) unless said otherwise. Errors answer <Errore><Descrizione>text
// </Descrizione></Errore> with 400 bad request, 401 no/unknown token or wrong credentials, 404 unknown route or
// IdSdi, 405 wrong method. POSTs carry a Content-Length (0 for an empty body).
// POST login   body <Login><Username/><Password/><License/><IdentificativoCliente/></Login> (last two may be empty)
//   Accepted when a user of Utenti (data/intermediario/utenti.txt: Username;Password;License;IdentificativoCliente)
//   has that Username and Password and the same License and IdentificativoCliente where it configures them
//   non-empty. 200 <Sessione><Token>32 hex</Token></Sessione>; else 401.
// Every other call: header "Authorization: Bearer {Token}", else 401.
// POST logout   200 <Logout/>; the token is no longer valid.
// POST fatture?nome={file name}   (400 without nome)   body: the file's bytes (.xml, or signed .xml.p7m)
//   The SDI checks it at once (ControlliSdi.cs) and makes its notification: RC when all checks pass, NS listing each
//   failed one. 200 <Invio><IdSdi>n</IdSdi></Invio>
//   IdSdi: increasing integers below 2^31 from a time-based seed, per server instance.
// GET fatture/{idSdi}/notifiche
//   200 <Notifiche><Notifica><Tipo>RC|NS</Tipo><NomeFile>{nome up to its first '.'}_RC_001.xml</NomeFile>
//   <DataOra/><File>base64 of the message's UTF-8 XML</File></Notifica>...</Notifiche>. The messages, in
//   xmlns:ns2="http://www.fatturapa.gov.it/sdi/messaggi/v1.0", versione="1.0", children unqualified:
//   ns2:RicevutaConsegna: IdentificativoSdI, NomeFile, DataOraRicezione, DataOraConsegna, Destinatario (Codice: the
//     CodiceDestinatario, or the PECDestinatario for 0000000; Descrizione: the recipient's name), MessageId
//   ns2:NotificaScarto: IdentificativoSdI, NomeFile, DataOraRicezione, ListaErrori (Errore: Codice, Descrizione), MessageId
// GET fatture/{idSdi}/pdf   200 application/pdf, one page written from the sent XML (400 when it is not XML).
// GET passive?dal=yyyy-MM-dd&al=yyyy-MM-dd   (inclusive; 400 when either is missing or not a date)
//   The invoices of data/passive (index.txt: idSdi;fileName;yyyy-MM-dd of reception) received in the range:
//   200 <FatturePassive><Fattura><IdSdi/><NomeFile/><DataRicezione>yyyy-MM-dd</DataRicezione><Mittente>sender's name
//   </Mittente><Numero/><Data>yyyy-MM-dd</Data><Totale>ImportoTotaleDocumento</Totale></Fattura>...</FatturePassive>
//   (document data of the first body)
// GET passive/{idSdi}   200 the file as received, application/xml or application/pkcs7-mime (.p7m),
//   Content-Disposition: attachment; filename="{NomeFile}".
// GET passive/{idSdi}/pdf   200 application/pdf, one page written from the received XML (taken out of the .p7m).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using static StandIn.ControlliSdi;

namespace StandIn
{
    /// <summary>A user the intermediary accepts; empty License/IdentificativoCliente accept any value.</summary>
    public class Utente
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string License { get; set; }
        public string IdentificativoCliente { get; set; }
    }

    /// <summary>A notification of the SDI about a sent file.</summary>
    public class NotificaSdi
    {
        public string Tipo { get; set; }
        public string NomeFile { get; set; }
        public DateTimeOffset DataOra { get; set; }
        public byte[] File { get; set; }
    }

    /// <summary>A file sent to the SDI, with what it answered.</summary>
    public class FileInviato
    {
        public long IdSdi { get; set; }
        public string NomeFile { get; set; }
        public byte[] File { get; set; }
        public DateTimeOffset DataOraRicezione { get; set; }
        public List<NotificaSdi> Notifiche { get; } = new List<NotificaSdi>();
    }

    public class IntermediarioHandler : IStandInHandler
    {
        private static readonly XNamespace Messaggi = "http://www.fatturapa.gov.it/sdi/messaggi/v1.0";
        private readonly string dataPath;
        private readonly ConcurrentDictionary<string, Utente> sessioni = new ConcurrentDictionary<string, Utente>();
        private long idSdi = 1_000_000_000 + DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 100_000_000;
        private long messageId = DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 1_000_000 * 1000;

        /// <summary>The accepted users (read from data/intermediario/utenti.txt).</summary>
        public List<Utente> Utenti { get; }

        /// <summary>The files received, by IdSdi.</summary>
        public ConcurrentDictionary<long, FileInviato> Inviati { get; } = new ConcurrentDictionary<long, FileInviato>();

        public IntermediarioHandler(string dataPath)
        {
            this.dataPath = dataPath;
            string utenti = Path.Combine(dataPath, "intermediario", "utenti.txt");
            Utenti = (File.Exists(utenti) ? File.ReadAllLines(utenti) : new string[0])
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(';').Concat(new[] { "", "", "" }).ToArray())
                .Select(f => new Utente { Username = f[0], Password = f[1], License = f[2], IdentificativoCliente = f[3] })
                .ToList();
        }

        public string Prefix => "/intermediario/";

        public void Handle(HttpListenerContext context, string path)
        {
            string[] parti = path.Trim('/').Split('/');
            long id = 0;
            if (parti.Length > 1 && !long.TryParse(parti[1], out id)) { Errore(context, 404, "IdSdi non valido"); return; }
            string rotta = parti[0] + (parti.Length > 1 ? "/id" : "") + (parti.Length > 2 ? "/" + parti[2] : "");
            bool post = rotta == "login" || rotta == "logout" || rotta == "fatture";
            if (context.Request.HttpMethod != (post ? "POST" : "GET")) { Errore(context, 405, "Metodo non ammesso"); return; }
            if (rotta == "login") { Login(context); return; }
            string auth = context.Request.Headers["Authorization"] ?? "";
            string token = auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : "";
            if (!sessioni.ContainsKey(token)) { Errore(context, 401, "Sessione assente o scaduta"); return; }
            switch (rotta)
            {
                case "logout":
                    sessioni.TryRemove(token, out _);
                    Xml(context, new XElement("Logout"));
                    break;
                case "fatture":
                    Invia(context);
                    break;
                case "fatture/id/notifiche":
                case "fatture/id/pdf":
                    if (!Inviati.TryGetValue(id, out var inviato)) { Errore(context, 404, $"IdSdi {id} sconosciuto"); return; }
                    if (parti[2] == "pdf")
                        Pdf(context, inviato.File);
                    else
                        Xml(context, new XElement("Notifiche", inviato.Notifiche.Select(n => new XElement("Notifica",
                            new XElement("Tipo", n.Tipo), new XElement("NomeFile", n.NomeFile), new XElement("DataOra", Data(n.DataOra)),
                            new XElement("File", Convert.ToBase64String(n.File))))));
                    break;
                case "passive":
                    Passive(context);
                    break;
                case "passive/id":
                case "passive/id/pdf":
                    var riga = Indice().FirstOrDefault(r => r.IdSdi == id);
                    if (riga.NomeFile == null) { Errore(context, 404, $"IdSdi {id} sconosciuto"); return; }
                    byte[] file = File.ReadAllBytes(Path.Combine(dataPath, "passive", riga.NomeFile));
                    if (parti.Length > 2)
                        Pdf(context, file);
                    else
                    {
                        context.Response.AddHeader("Content-Disposition", $"attachment; filename=\"{riga.NomeFile}\"");
                        StandInServer.Reply(context, 200, riga.NomeFile.EndsWith(".p7m", StringComparison.OrdinalIgnoreCase) ? "application/pkcs7-mime" : "application/xml", file);
                    }
                    break;
                default:
                    Errore(context, 404, "Percorso sconosciuto");
                    break;
            }
        }

        private void Login(HttpListenerContext context)
        {
            XElement login;
            try { login = XElement.Parse(StandInServer.ReadBody(context.Request)); }
            catch (XmlException e) { Errore(context, 400, e.Message); return; }
            string user = V(login, "Username"), password = V(login, "Password"), license = V(login, "License") ?? "", cliente = V(login, "IdentificativoCliente") ?? "";
            var utente = Utenti.FirstOrDefault(u => u.Username == user && u.Password == password
                && (string.IsNullOrEmpty(u.License) || u.License == license)
                && (string.IsNullOrEmpty(u.IdentificativoCliente) || u.IdentificativoCliente == cliente));
            if (utente == null) { Errore(context, 401, "Credenziali non valide"); return; }
            string token = Guid.NewGuid().ToString("N");
            sessioni[token] = utente;
            Xml(context, new XElement("Sessione", new XElement("Token", token)));
        }

        private void Invia(HttpListenerContext context)
        {
            string nome = context.Request.QueryString["nome"];
            if (string.IsNullOrEmpty(nome)) { Errore(context, 400, "Parametro nome mancante"); return; }
            var inviato = new FileInviato
            {
                IdSdi = Interlocked.Increment(ref idSdi),
                NomeFile = nome,
                File = StandInServer.ReadBytes(context.Request),
                DataOraRicezione = DateTimeOffset.Now,
            };
            var errori = Controlla(inviato.File, out XDocument doc);
            string tipo = errori.Count == 0 ? "RC" : "NS";
            var messaggio = new XElement(Messaggi + (tipo == "RC" ? "RicevutaConsegna" : "NotificaScarto"),
                new XAttribute(XNamespace.Xmlns + "ns2", Messaggi), new XAttribute("versione", "1.0"),
                new XElement("IdentificativoSdI", inviato.IdSdi), new XElement("NomeFile", nome),
                new XElement("DataOraRicezione", Data(inviato.DataOraRicezione)));
            if (tipo == "RC")
            {
                var dt = E(doc.Root, "FatturaElettronicaHeader", "DatiTrasmissione");
                string codice = V(dt, "CodiceDestinatario");
                messaggio.Add(new XElement("DataOraConsegna", Data(DateTimeOffset.Now)),
                    new XElement("Destinatario", new XElement("Codice", codice == "0000000" ? V(dt, "PECDestinatario") : codice),
                        new XElement("Descrizione", Nome(E(doc.Root, "FatturaElettronicaHeader", "CessionarioCommittente", "DatiAnagrafici")))));
            }
            else
                messaggio.Add(new XElement("ListaErrori", errori.Select(e => new XElement("Errore", new XElement("Codice", e.Codice), new XElement("Descrizione", e.Descrizione)))));
            messaggio.Add(new XElement("MessageId", Interlocked.Increment(ref messageId)));
            inviato.Notifiche.Add(new NotificaSdi
            {
                Tipo = tipo,
                NomeFile = $"{nome.Split('.')[0]}_{tipo}_001.xml",
                DataOra = DateTimeOffset.Now,
                File = Bytes(new XDocument(new XDeclaration("1.0", "UTF-8", null), messaggio)),
            });
            Inviati[inviato.IdSdi] = inviato;
            Xml(context, new XElement("Invio", new XElement("IdSdi", inviato.IdSdi)));
        }

        /// <summary>data/passive/index.txt: idSdi;fileName;yyyy-MM-dd.</summary>
        private IEnumerable<(long IdSdi, string NomeFile, DateTime DataRicezione)> Indice()
            => File.ReadAllLines(Path.Combine(dataPath, "passive", "index.txt"))
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(';'))
                .Select(f => (long.Parse(f[0]), f[1].Trim(), DateTime.ParseExact(f[2].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture)));

        private void Passive(HttpListenerContext context)
        {
            if (!DateTime.TryParseExact(context.Request.QueryString["dal"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dal)
                || !DateTime.TryParseExact(context.Request.QueryString["al"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime al))
            {
                Errore(context, 400, "dal e al nel formato yyyy-MM-dd");
                return;
            }
            var lista = new XElement("FatturePassive");
            foreach (var r in Indice().Where(r => r.DataRicezione >= dal && r.DataRicezione <= al))
            {
                var root = XDocument.Load(new MemoryStream(Estrai(File.ReadAllBytes(Path.Combine(dataPath, "passive", r.NomeFile))))).Root;
                var dgd = E(root, "FatturaElettronicaBody", "DatiGenerali", "DatiGeneraliDocumento");
                lista.Add(new XElement("Fattura",
                    new XElement("IdSdi", r.IdSdi),
                    new XElement("NomeFile", r.NomeFile),
                    new XElement("DataRicezione", r.DataRicezione.ToString("yyyy-MM-dd")),
                    new XElement("Mittente", Nome(E(root, "FatturaElettronicaHeader", "CedentePrestatore", "DatiAnagrafici"))),
                    new XElement("Numero", V(dgd, "Numero")),
                    new XElement("Data", V(dgd, "Data")),
                    new XElement("Totale", V(dgd, "ImportoTotaleDocumento"))));
            }
            Xml(context, lista);
        }

        private static void Pdf(HttpListenerContext context, byte[] file)
        {
            XDocument doc;
            try { doc = XDocument.Load(new MemoryStream(Estrai(file))); }
            catch (Exception e) { Errore(context, 400, "Fattura non leggibile: " + e.Message); return; }
            StandInServer.Reply(context, 200, "application/pdf", PdfFattura.Pdf(PdfFattura.Righe(doc)));
        }

        private static string Data(DateTimeOffset d) => d.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);

        private static byte[] Bytes(XDocument doc)
        {
            var ms = new MemoryStream();
            using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                doc.Save(w);
            return ms.ToArray();
        }

        internal static void Xml(HttpListenerContext context, XElement e)
            => StandInServer.Reply(context, 200, "application/xml; charset=utf-8", Bytes(new XDocument(new XDeclaration("1.0", "UTF-8", null), e)));

        internal static void Errore(HttpListenerContext context, int status, string descrizione)
            => StandInServer.Reply(context, status, "application/xml; charset=utf-8", Bytes(new XDocument(new XElement("Errore", new XElement("Descrizione", descrizione)))));
    }
}
