using System;
using PrileLix.FatturazioneElettronica.Common.Enums;

namespace PrileLix.FatturazioneElettronica.Common
{
    /// <summary>
    /// A row of the list of invoices to send.
    /// </summary>
    public class FatturaHeader
    {
        public bool Selected { get; set; }
        public string identificativo { get; set; }
        public string identificativoDestinatario { get; set; }
        public TipoDocumentoEnum TipoDocumento { get; set; }
        public DateTime Data { get; set; }
        public string Numero { get; set; }
        public string DescAnagrafica { get; set; }
        public decimal Totale { get; set; }

        public override string ToString()
        {
            return string.Format("{0} n. {1} del {2:dd/MM/yyyy} - {3}", TipoDocumento.Description(), Numero, Data, DescAnagrafica);
        }
    }

    /// <summary>
    /// A received invoice as the intermediary lists it, before it is downloaded.
    /// </summary>
    public class FatturaPassivaHeader
    {
        public long IdSdi { get; set; }
        public string NomeFile { get; set; }
        public DateTime DataRicezione { get; set; }
        public string Mittente { get; set; }
        public string Numero { get; set; }
        public DateTime Data { get; set; }
        public decimal Totale { get; set; }

        public override string ToString()
        {
            return string.Format("Fattura n. {0} del {1:dd/MM/yyyy} di {2} ({3})", Numero, Data, Mittente, NomeFile);
        }
    }

    /// <summary>
    /// A file handed to the windows: a PDF, an attachment, an XML.
    /// </summary>
    public class FileFE
    {
        public TipoFile Tipo { get; set; }
        public string NomeFile { get; set; }
        public string Description { get; set; }
        public byte[] Content { get; set; }
    }
}
