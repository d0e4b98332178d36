using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Management.ManagementTypes;

namespace PrileLix.FatturazioneElettronica.Management
{
    public partial class Manage
    {
        /// <summary>
        /// The channel's invoices up to the date, but those sent (unless sent again) or skipped, by date and number.
        /// </summary>
        public List<FatturaHeader> GetTestateFattureDaInviare(int idCanale, DateTime finoAl)
        {
            var esclusi = DB.GetIdentificativiInviatiOSaltati(idCanale);
            return GetGestionale(idCanale).GetTestateFatture(finoAl).Where(x => !esclusi.Contains(x.identificativo))
                .OrderBy(x => x.Data).ThenBy(x => x.Numero).ToList();
        }

        /// <summary>
        /// The invoice read whole, its sender the channel's company; null when the gestionale does not have it.
        /// </summary>
        public Fattura GetFatturaDaInviare(int idCanale, string identificativo)
        {
            var fattura = GetGestionale(idCanale).GetFattura(identificativo);
            if (fattura != null)
                fattura.Mittente = GetMittenteFattura(idCanale);
            return fattura;
        }

        /// <summary>
        /// The customers whose fields contain each filter given, at most 100.
        /// </summary>
        public List<Anagrafica> GetAnagrafiche(int idCanale, string ragioneSociale, string partitaIVA, string codiceFiscale, string email, string codiceSDI)
        {
            return GetGestionale(idCanale).GetAnagrafiche(ragioneSociale, partitaIVA, codiceFiscale, email, codiceSDI);
        }

        /// <summary>
        /// The customer of the invoice.
        /// </summary>
        public Anagrafica GetAnagrafica(int idCanale, string identificativo)
        {
            return GetGestionale(idCanale).GetAnagrafica(identificativo);
        }

        /// <summary>
        /// Writes the customer back into the gestionale.
        /// </summary>
        public void SalvaAnagrafica(int idCanale, string identificativo, Fattura.DestinatarioFattura dati)
        {
            GetGestionale(idCanale).SalvaAnagrafica(identificativo, dati);
        }

        /// <summary>
        /// The invoice is not sent and never listed again.
        /// </summary>
        public void SaltaInvioFattura(int idCanale, FatturaHeader fattura)
        {
            DB.InsertFatturaSaltata(idCanale, fattura.identificativo);
        }

        /// <summary>
        /// The channel's gestionale with its settings as they are now.
        /// </summary>
        private Gestionale GetGestionale(int idCanale)
        {
            return Gestionale.Crea(GetCanale(idCanale).Management, SuddivizioneFile);
        }

        /// <summary>
        /// The channel's company as the sender of its invoices.
        /// </summary>
        public Fattura.MittenteFattura GetMittenteFattura(int idCanale)
        {
            var m = GetCanale(idCanale).Mittente;
            return new Fattura.MittenteFattura
            {
                RagioneSociale = m.RagioneSociale,
                IdPaese = m.IdPaese,
                PartitaIVA = m.PartitaIVA,
                CodiceFiscale = m.CodiceFiscale,
                RegimeFiscale = (RegimeFiscaleEnum)m.RegimeFiscale,
                Indirizzo = m.Indirizzo,
                Cap = m.Cap,
                Comune = m.Comune,
                Provincia = m.Provincia,
                Telefono = m.Telefono,
                Email = m.Email,
                UfficioREA = m.IscrizioneREA ? m.UfficioREA : null,
                NumeroREA = m.IscrizioneREA ? m.NumeroREA : null,
                CapitaleSociale = m.IscrizioneREA && decimal.TryParse(m.CapitaleSociale, NumberStyles.Number, CultureInfo.GetCultureInfo("it-IT"), out var capitale) ? capitale : (decimal?)null,
                SocioUnico = m.IscrizioneREA ? (m.SocioUnico ? "SU" : "SM") : null,
                // Stored as the panel's choice: 0 in liquidazione, 1 not, 2 or nothing not said.
                StatoLiquidazione = m.StatoLiquidazione == 0 ? "LS" : "LN"
            };
        }
    }
}
