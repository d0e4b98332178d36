using System;
using System.Linq;

namespace PrileLix.FatturazioneElettronica.Management
{
    public partial class Manage
    {
        private const string TitoloAutomazione = "Automation, notifications and channel locks";

        /// <summary>
        /// Whether any channel sends or receives on its own.
        /// </summary>
        public bool HasAutomatismi => canali.Any(x => x.Management.InvioAutomatico || x.Management.RicezioneAutomatica);

        public bool BackgroundTaskTimerIsBusy => throw new NotImplementedException(TitoloAutomazione);

        public void InizializeTimerAutomatismi()
        {
            throw new NotImplementedException(TitoloAutomazione);
        }

        public void AttivaTimerAutomatismi()
        {
            throw new NotImplementedException(TitoloAutomazione);
        }

        public void DisattivaTimerAutomatismi()
        {
            throw new NotImplementedException(TitoloAutomazione);
        }
    }
}
