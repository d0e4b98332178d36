using System.Collections.Generic;
using PrileLix.FatturazioneElettronica.Common.Enums;

namespace PrileLix.FatturazioneElettronica.Common
{
    /// <summary>
    /// Groups the SDI states of a sent invoice by what they mean for the user.
    /// </summary>
    public static class TipiNotificaHelper
    {
        /// <summary>
        /// Closed well: delivered, accepted, terms elapsed, or handed over after an impossible delivery (AT).
        /// </summary>
        public static List<SdiTipoNotificaAREnum> ArchivedStates()
        {
            return new List<SdiTipoNotificaAREnum> { SdiTipoNotificaAREnum.RC, SdiTipoNotificaAREnum.NE_Accettata, SdiTipoNotificaAREnum.DT, SdiTipoNotificaAREnum.AT, SdiTipoNotificaAREnum.Archiviata };
        }

        /// <summary>
        /// Still moving: no answer yet, or the SDI is still trying to deliver (MC).
        /// </summary>
        public static List<SdiTipoNotificaAREnum> PendingStates()
        {
            return new List<SdiTipoNotificaAREnum> { SdiTipoNotificaAREnum.InAttesa, SdiTipoNotificaAREnum.MC };
        }

        public static List<SdiTipoNotificaAREnum> RefusedStates()
        {
            return new List<SdiTipoNotificaAREnum> { SdiTipoNotificaAREnum.NS, SdiTipoNotificaAREnum.NE_Rifiutata };
        }

        /// <summary>
        /// The kind of message file a state comes with, as the viewer picks its stylesheet (EC shows a mancata consegna).
        /// </summary>
        public static TipiEsiti? GetTipoEsito(SdiTipoNotificaAREnum? tipo)
        {
            switch (tipo)
            {
                case SdiTipoNotificaAREnum.RC: return TipiEsiti.RC;
                case SdiTipoNotificaAREnum.NS: return TipiEsiti.NS;
                case SdiTipoNotificaAREnum.MC: return TipiEsiti.EC;
                case SdiTipoNotificaAREnum.NE_Accettata:
                case SdiTipoNotificaAREnum.NE_Rifiutata: return TipiEsiti.NE;
                case SdiTipoNotificaAREnum.DT: return TipiEsiti.DT;
                case SdiTipoNotificaAREnum.AT: return TipiEsiti.AT;
                default: return null;
            }
        }
    }
}
