using System;
using System.Collections.Generic;
using PrileLix.FatturazioneElettronica.Common;

namespace PrileLix.FatturazioneElettronica.Management
{
    public partial class Manage
    {
        private const string TitoloGestionali = "Gestionali: the eleven adapters, the stand-in database, invoices to send and customer maintenance";

        public List<FatturaHeader> GetTestateFattureDaInviare(int idCanale, DateTime finoAl)
        {
            throw new NotImplementedException(TitoloGestionali);
        }

        public Fattura GetFatturaDaInviare(int idCanale, string identificativo)
        {
            throw new NotImplementedException(TitoloGestionali);
        }

        public List<Anagrafica> GetAnagrafiche(int idCanale, string ragioneSociale, string partitaIVA, string codiceFiscale, string email, string codiceSDI)
        {
            throw new NotImplementedException(TitoloGestionali);
        }

        public Anagrafica GetAnagrafica(int idCanale, string identificativo)
        {
            throw new NotImplementedException(TitoloGestionali);
        }

        public void SalvaAnagrafica(int idCanale, string identificativo, Fattura.DestinatarioFattura dati)
        {
            throw new NotImplementedException(TitoloGestionali);
        }

        public void SaltaInvioFattura(int idCanale, FatturaHeader fattura)
        {
            throw new NotImplementedException(TitoloGestionali);
        }
    }
}
