/*
 * Names a group of notification types by its description, which ToString returns so lists display
 * it.
 */
using System.Collections.Generic;
using PrileLix.FatturazioneElettronica.Common.Enums;

namespace PrileLix.ObbeRex.Classes
{
    public class StatiList
    {
        public string Descrizione { get; set; }

        public List<SdiTipoNotificaAREnum> Stati { get; set; }

        public override string ToString()
        {
            return Descrizione;
        }
    }
}
