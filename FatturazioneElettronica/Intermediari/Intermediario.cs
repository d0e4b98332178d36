using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Intermediari.Enums;
using PrileLix.FatturazioneElettronica.Intermediari.Helpers.TwoCSolution;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;

namespace PrileLix.FatturazioneElettronica.Intermediari
{
    /// <summary>
    /// A notification of the SDI about a sent file, as the intermediary hands it over.
    /// </summary>
    public class NotificaSdi
    {
        public SdiTipoNotificaAREnum Tipo { get; set; }
        public string NomeFile { get; set; }
        public DateTime DataOra { get; set; }
        public byte[] File { get; set; }
    }

    /// <summary>
    /// The client of an intermediary that hands the files to the SDI and gives back what the SDI says and delivers.
    /// Its web service speaks XML over HTTP: POST login (Username, Password, License, IdentificativoCliente) gives the
    /// token sent as "Authorization: Bearer" with every other call until POST logout; POST fatture?nome= sends a file
    /// and answers its IdSdi; GET fatture/{idSdi}/notifiche and fatture/{idSdi}/pdf; GET passive?dal=&amp;al= lists the
    /// invoices received, passive/{idSdi} downloads one (.xml or .p7m), passive/{idSdi}/pdf prints it. A failure
    /// answers Errore/Descrizione and is thrown as HttpRequestException. A session is opened on each URL at its first use.
    /// </summary>
    public abstract class Intermediario
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private readonly Dictionary<string, string> sessioni = new Dictionary<string, string>();
        private readonly IntermediarioEntity intermediario;
        private readonly string identificativoCliente;

        protected Intermediario(IntermediarioEntity intermediario, string identificativoCliente)
        {
            this.intermediario = intermediario;
            this.identificativoCliente = identificativoCliente;
        }

        /// <summary>
        /// The client of the account's kind (IntermediarioEntity.Tipo) with its settings.
        /// </summary>
        public static Intermediario Crea(IntermediarioEntity intermediario, string identificativoCliente)
        {
            switch ((IntermediariEnum)intermediario.Tipo)
            {
                case IntermediariEnum.Buffetti: return new Buffetti(intermediario, identificativoCliente);
                case IntermediariEnum.DueCSolution: return new DueCSolution(intermediario, identificativoCliente);
                default: throw new NotSupportedException("Intermediario sconosciuto: " + intermediario.Tipo);
            }
        }

        protected abstract string Username { get; }
        protected abstract string Password { get; }
        protected virtual string License => string.Empty;

        /// <summary>
        /// The setting holding the web service of the invoices received (ricezione) or sent.
        /// </summary>
        protected abstract string UrlWebService(bool ricezione);

        protected string Impostazione(Enum chiave)
        {
            return intermediario.GetSetting(chiave.ToString());
        }

        /// <summary>
        /// Logs in on the web service of the invoices sent or received, unless already logged in there.
        /// </summary>
        public void Apri(bool ricezione)
        {
            Token(Url(ricezione));
        }

        /// <summary>
        /// Logs out of every session opened.
        /// </summary>
        public void Chiudi()
        {
            lock (sessioni)
            {
                foreach (var sessione in sessioni)
                {
                    try
                    {
                        Chiama(HttpMethod.Post, sessione.Key, "logout", sessione.Value, new ByteArrayContent(new byte[0])).Dispose();
                    }
                    catch (Exception)
                    {
                        // The token dies with the server's session anyway; a failed logout must not hide the work done.
                    }
                }
                sessioni.Clear();
            }
        }

        /// <summary>
        /// Hands the file to the SDI and returns its IdSdi.
        /// </summary>
        public long Invia(string nomeFile, byte[] file)
        {
            var contenuto = new ByteArrayContent(file);
            contenuto.Headers.ContentType = new MediaTypeHeaderValue("application/xml");
            return long.Parse(Xml(false, HttpMethod.Post, "fatture?nome=" + Uri.EscapeDataString(nomeFile), contenuto).Element("IdSdi").Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every notification of the SDI about the file sent, oldest first.
        /// </summary>
        public List<NotificaSdi> GetNotifiche(long idSdi)
        {
            return Xml(false, HttpMethod.Get, $"fatture/{idSdi}/notifiche").Elements("Notifica").Select(n =>
            {
                var file = Convert.FromBase64String(n.Element("File").Value);
                return new NotificaSdi
                {
                    Tipo = Tipo(n.Element("Tipo").Value, file),
                    NomeFile = n.Element("NomeFile").Value,
                    DataOra = DateTimeOffset.Parse(n.Element("DataOra").Value, CultureInfo.InvariantCulture).LocalDateTime,
                    File = file
                };
            }).ToList();
        }

        /// <summary>
        /// The PDF the intermediary prints of an invoice sent, or received (ricevuta).
        /// </summary>
        public byte[] GetPdf(bool ricevuta, long idSdi)
        {
            using (var risposta = Richiesta(ricevuta, HttpMethod.Get, $"{(ricevuta ? "passive" : "fatture")}/{idSdi}/pdf"))
                return risposta.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The invoices received at the SDI from dal to al (dates included).
        /// </summary>
        public List<FatturaPassivaHeader> GetFatturePassive(DateTime dal, DateTime al)
        {
            return Xml(true, HttpMethod.Get, string.Format(CultureInfo.InvariantCulture, "passive?dal={0:yyyy-MM-dd}&al={1:yyyy-MM-dd}", dal, al)).Elements("Fattura")
                .Select(f => new FatturaPassivaHeader
                {
                    IdSdi = long.Parse(f.Element("IdSdi").Value, CultureInfo.InvariantCulture),
                    NomeFile = f.Element("NomeFile").Value,
                    DataRicezione = Data(f.Element("DataRicezione").Value),
                    Mittente = f.Element("Mittente").Value,
                    Numero = f.Element("Numero").Value,
                    Data = Data(f.Element("Data").Value),
                    Totale = decimal.Parse(f.Element("Totale").Value, CultureInfo.InvariantCulture)
                }).ToList();
        }

        /// <summary>
        /// A received invoice as the SDI delivered it (NomeFile ends with .p7m when signed).
        /// </summary>
        public FileFE ScaricaFatturaPassiva(long idSdi)
        {
            using (var risposta = Richiesta(true, HttpMethod.Get, "passive/" + idSdi))
                return new FileFE
                {
                    Tipo = TipoFile.XML,
                    NomeFile = risposta.Content.Headers.ContentDisposition?.FileName?.Trim('"') ?? idSdi + ".xml",
                    Content = risposta.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult()
                };
        }

        private string Url(bool ricezione)
        {
            var url = UrlWebService(ricezione);
            if (string.IsNullOrWhiteSpace(url)) throw new InvalidOperationException(GetType().Name + ": URL del web service non impostato.");
            return url.Trim().TrimEnd('/') + "/";
        }

        private string Token(string url)
        {
            lock (sessioni)
            {
                if (sessioni.TryGetValue(url, out var token)) return token;
                var login = new XElement("Login", new XElement("Username", Username), new XElement("Password", Password),
                    new XElement("License", License), new XElement("IdentificativoCliente", identificativoCliente));
                using (var risposta = Chiama(HttpMethod.Post, url, "login", null, new StringContent(login.ToString(), Encoding.UTF8, "application/xml")))
                    token = Leggi(risposta).Element("Token").Value;
                return sessioni[url] = token;
            }
        }

        private HttpResponseMessage Richiesta(bool ricezione, HttpMethod metodo, string percorso, HttpContent contenuto = null)
        {
            var url = Url(ricezione);
            return Chiama(metodo, url, percorso, Token(url), contenuto);
        }

        private XElement Xml(bool ricezione, HttpMethod metodo, string percorso, HttpContent contenuto = null)
        {
            using (var risposta = Richiesta(ricezione, metodo, percorso, contenuto))
                return Leggi(risposta);
        }

        private HttpResponseMessage Chiama(HttpMethod metodo, string url, string percorso, string token, HttpContent contenuto)
        {
            var richiesta = new HttpRequestMessage(metodo, url + percorso) { Content = contenuto };
            if (token != null) richiesta.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var risposta = client.SendAsync(richiesta).GetAwaiter().GetResult();
            if (risposta.IsSuccessStatusCode) return risposta;
            string descrizione;
            try
            {
                descrizione = Leggi(risposta).Element("Descrizione")?.Value;
            }
            catch (XmlException)
            {
                descrizione = risposta.ReasonPhrase;
            }
            risposta.Dispose();
            throw new HttpRequestException($"{GetType().Name}: {descrizione} (HTTP {(int)risposta.StatusCode})");
        }

        private static XElement Leggi(HttpResponseMessage risposta)
        {
            return XElement.Load(new MemoryStream(risposta.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult()));
        }

        private static DateTime Data(string valore)
        {
            return DateTime.ParseExact(valore, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The state a notification brings; an esito committente (NE) refuses the invoice with EC02.
        /// </summary>
        private static SdiTipoNotificaAREnum Tipo(string tipo, byte[] file)
        {
            if (tipo != "NE") return (SdiTipoNotificaAREnum)Enum.Parse(typeof(SdiTipoNotificaAREnum), tipo);
            var rifiutata = XDocument.Load(new MemoryStream(file)).Descendants().Any(x => x.Name.LocalName == "Esito" && x.Value == "EC02");
            return rifiutata ? SdiTipoNotificaAREnum.NE_Rifiutata : SdiTipoNotificaAREnum.NE_Accettata;
        }
    }

    /// <summary>
    /// Buffetti (Dylog): its account (DylogSettings) on one web service for the invoices sent and received.
    /// </summary>
    public class Buffetti : Intermediario
    {
        public Buffetti(IntermediarioEntity intermediario, string identificativoCliente) : base(intermediario, identificativoCliente)
        {
        }

        protected override string Username => Impostazione(DylogSettings.Username);
        protected override string Password => Impostazione(DylogSettings.Password);
        protected override string License => Impostazione(DylogSettings.License);

        protected override string UrlWebService(bool ricezione)
        {
            return Impostazione(DylogSettings.UrlWebService);
        }
    }

    /// <summary>
    /// 2C Solution: its account (TwoCSolutionSettings) on two web services, one for the invoices sent, one for those received.
    /// </summary>
    public class DueCSolution : Intermediario
    {
        public DueCSolution(IntermediarioEntity intermediario, string identificativoCliente) : base(intermediario, identificativoCliente)
        {
        }

        protected override string Username => Impostazione(TwoCSolutionSettings.Username);
        protected override string Password => Impostazione(TwoCSolutionSettings.Password);

        protected override string UrlWebService(bool ricezione)
        {
            return Impostazione(ricezione ? TwoCSolutionSettings.UrlWebServiceFatturaPassiva : TwoCSolutionSettings.UrlWebServiceFatturaAttiva);
        }
    }
}
