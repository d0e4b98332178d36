// Stand-in: TordeNex's web service, under /tordenex/ (its UrlWebService setting holds {BaseUrl}/tordenex/), which the
// program tells each outcome of the invoices it sent for TordeNex.
//
// POST esiti   body <Esito><Identificativo>the invoice's id in TordeNex</Identificativo><IdSdi/><TipoMessaggio>RC, NS...
//   </TipoMessaggio><NomeFile>the message's file name</NomeFile></Esito>.
//   400 without Identificativo or TipoMessaggio, or when not XML; 200 the recorded <Esito> (+ <Ricevuto>).
// GET esiti   200 <Esiti><Esito>...</Esito>...</Esiti>, in the order received (in memory, per server instance).
// Other routes 404, other methods 405 (<Errore><Descrizione/></Errore>).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using static StandIn.ControlliSdi;

namespace StandIn
{
    /// <summary>An outcome posted to TordeNex.</summary>
    public class EsitoTordeNex
    {
        public string Identificativo { get; set; }
        public string IdSdi { get; set; }
        public string TipoMessaggio { get; set; }
        public string NomeFile { get; set; }
        public DateTime Ricevuto { get; set; }

        public XElement ToXml() => new XElement("Esito", new XElement("Identificativo", Identificativo), new XElement("IdSdi", IdSdi),
            new XElement("TipoMessaggio", TipoMessaggio), new XElement("NomeFile", NomeFile), new XElement("Ricevuto", Ricevuto.ToString("s")));
    }

    public class TordeNexHandler : IStandInHandler
    {
        /// <summary>The outcomes posted, in order (lock it to read while the server runs).</summary>
        public List<EsitoTordeNex> Esiti { get; } = new List<EsitoTordeNex>();

        public string Prefix => "/tordenex/";

        public void Handle(HttpListenerContext context, string path)
        {
            if (path.Trim('/') != "esiti") { IntermediarioHandler.Errore(context, 404, "Percorso sconosciuto"); return; }
            if (context.Request.HttpMethod == "GET")
            {
                lock (Esiti)
                    IntermediarioHandler.Xml(context, new XElement("Esiti", Esiti.Select(e => e.ToXml())));
                return;
            }
            if (context.Request.HttpMethod != "POST") { IntermediarioHandler.Errore(context, 405, "Metodo non ammesso"); return; }
            string body = StandInServer.ReadBody(context.Request);
            XElement xml;
            try { xml = XElement.Parse(body); }
            catch (XmlException e) { IntermediarioHandler.Errore(context, 400, e.Message); return; }
            var esito = new EsitoTordeNex
            {
                Identificativo = V(xml, "Identificativo"),
                IdSdi = V(xml, "IdSdi"),
                TipoMessaggio = V(xml, "TipoMessaggio"),
                NomeFile = V(xml, "NomeFile"),
                Ricevuto = DateTime.Now,
            };
            if (string.IsNullOrEmpty(esito.Identificativo) || string.IsNullOrEmpty(esito.TipoMessaggio))
            {
                IntermediarioHandler.Errore(context, 400, "Identificativo e TipoMessaggio obbligatori");
                return;
            }
            lock (Esiti) Esiti.Add(esito);
            IntermediarioHandler.Xml(context, esito.ToXml());
        }
    }
}
