using System;
using System.Collections.Generic;
using PrileLix.FatturazioneElettronica.Common;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.Common.Results;
using PrileLix.FatturazioneElettronica.LocalDatabase.Classes;
using PrileLix.FatturazioneElettronica.LocalDatabase.Entities;

namespace PrileLix.FatturazioneElettronica.Management
{
    public partial class Manage
    {
        private const string TitoloIntermediari = "Intermediaries and the SDI stand-in: sending, outcomes, received invoices, PDFs";

        public void ApriConnessioneIntermediarioInvio(int idCanale)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public void ApriConnessioneIntermediarioRicezione(int idCanale)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public void ChiudeConnessioneIntermediario(int idCanale)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public Result InvioFattura(int idCanale, FatturaHeader fattura)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public void VerificaStato(int idCanale, string identificativo, long idSdi)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public List<FatturaAttivaEsiti> GetUnclosedStates(int idCanale, bool daVerificare)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public void RimandaFattura(int idCanale, FatturaAttivaEsiti fattura)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public void ArchiviaEsitoInvioFattura(int idCanale, FatturaAttivaEsiti fattura)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public List<FatturaAttivaEsiti> GetListaEsitiAll(int idCanale, DateTime dal, DateTime al, List<int> stati, string descrizione)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public FilesResult GetFatturaAttivaPDF(int idCanale, TipoFile tipo, long idSdi)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public FilesResult GetFatturaPassivaPDF(int idCanale, TipoFile tipo, long idSdi, string codiceUfficio)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public DateTime GetLastImportazioneFatturePassive(int idCanale)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public List<FatturaPassivaHeader> GetFatturePassiveHeaders(int idCanale, DateTime dal, DateTime al)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public void SalvaFatturaPassiva(int idCanale, FatturaPassivaHeader header)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public List<FatturaPassivaEntity> GetFatturePassiveRicevuteHeaders(int idCanale, TipiDateFatturePassive tipoData, DateTime dal, DateTime al)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }

        public void CancellaFatturaPassiva(FatturaPassivaEntity fattura)
        {
            throw new NotImplementedException(TitoloIntermediari);
        }
    }
}
