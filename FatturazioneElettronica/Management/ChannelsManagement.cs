using System;
using System.Collections.Generic;
using System.Threading;

namespace PrileLix.FatturazioneElettronica.Management
{
    /// <summary>
    /// One named mutex per channel, so that two windows, the automation timer or two running programs never work the
    /// same channel at once. A mutex belongs to the thread that took it, and only that thread can release it.
    /// </summary>
    public class ChannelsManagement
    {
        private class Blocco
        {
            public Mutex Mutex;
            public Thread Proprietario;
        }

        private readonly Dictionary<int, Blocco> mutexes = new Dictionary<int, Blocco>();

        public class StatoCanale
        {
            public bool IsFree { get; internal set; }
            public string ErrorMessage { get; internal set; }
        }

        /// <summary>
        /// Takes the channel's mutex for the calling thread unless another thread or program holds it; a channel the
        /// calling thread already holds is free.
        /// </summary>
        public StatoCanale IsCanaleFree(int idCanale)
        {
            lock (mutexes)
            {
                mutexes.TryGetValue(idCanale, out var blocco);
                if (blocco?.Proprietario == Thread.CurrentThread) return new StatoCanale { IsFree = true };
                var mutex = new Mutex(false, "FatturazioneElettronica_Canale_" + idCanale);
                bool preso;
                try
                {
                    preso = mutex.WaitOne(0);
                }
                catch (AbandonedMutexException)
                {
                    // The thread or program that held it ended without releasing it: the channel is now ours.
                    preso = true;
                }
                if (!preso)
                {
                    mutex.Dispose();
                    return new StatoCanale { IsFree = false, ErrorMessage = $"Il canale {idCanale} è già in uso da un'altra finestra, dagli automatismi o da un altro programma di fatturazione elettronica." };
                }
                blocco?.Mutex.Dispose();
                mutexes[idCanale] = new Blocco { Mutex = mutex, Proprietario = Thread.CurrentThread };
                return new StatoCanale { IsFree = true };
            }
        }

        /// <summary>
        /// Releases the channel if the calling thread holds it.
        /// </summary>
        internal void RilasciaCanale(int idCanale)
        {
            lock (mutexes)
            {
                if (mutexes.TryGetValue(idCanale, out var blocco) && blocco.Proprietario == Thread.CurrentThread) Rilascia(idCanale, blocco);
            }
        }

        /// <summary>
        /// Releases every channel the calling thread holds; those of other threads (the timer's) stay with them.
        /// </summary>
        public void DisposeAllMutex()
        {
            lock (mutexes)
            {
                foreach (var canale in new List<KeyValuePair<int, Blocco>>(mutexes))
                    if (canale.Value.Proprietario == Thread.CurrentThread) Rilascia(canale.Key, canale.Value);
            }
        }

        private void Rilascia(int idCanale, Blocco blocco)
        {
            blocco.Mutex.ReleaseMutex();
            blocco.Mutex.Dispose();
            mutexes.Remove(idCanale);
        }
    }
}
