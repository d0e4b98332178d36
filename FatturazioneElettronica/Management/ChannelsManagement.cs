using System;
using System.Collections.Generic;
using System.Threading;

namespace PrileLix.FatturazioneElettronica.Management
{
    /// <summary>
    /// One named mutex per channel, so that two running programs never work the same channel at once.
    /// </summary>
    public class ChannelsManagement
    {
        private readonly Dictionary<int, Mutex> mutexes = new Dictionary<int, Mutex>();

        public class StatoCanale
        {
            public bool IsFree { get; internal set; }
            public string ErrorMessage { get; internal set; }
        }

        /// <summary>
        /// Takes the channel's mutex unless another program holds it; a channel this object already holds is free.
        /// </summary>
        public StatoCanale IsCanaleFree(int idCanale)
        {
            lock (mutexes)
            {
                if (mutexes.ContainsKey(idCanale)) return new StatoCanale { IsFree = true };
                var mutex = new Mutex(false, "FatturazioneElettronica_Canale_" + idCanale);
                bool preso;
                try
                {
                    preso = mutex.WaitOne(0);
                }
                catch (AbandonedMutexException)
                {
                    // The program that held it ended without releasing it: the channel is now ours.
                    preso = true;
                }
                if (!preso)
                {
                    mutex.Dispose();
                    return new StatoCanale { IsFree = false, ErrorMessage = $"Il canale {idCanale} è già in uso da un altro programma di fatturazione elettronica." };
                }
                mutexes[idCanale] = mutex;
                return new StatoCanale { IsFree = true };
            }
        }

        /// <summary>
        /// Releases every channel held.
        /// </summary>
        public void DisposeAllMutex()
        {
            lock (mutexes)
            {
                foreach (var mutex in mutexes.Values)
                {
                    try
                    {
                        mutex.ReleaseMutex();
                    }
                    catch (ApplicationException)
                    {
                        // Taken on another thread: closing the handle lets the system abandon it.
                    }
                    mutex.Dispose();
                }
                mutexes.Clear();
            }
        }
    }
}
