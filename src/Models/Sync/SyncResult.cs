using System;
using System.Collections.Generic;

namespace Lorvomex.PL.InEwi.Client.Models.Sync
{
    /// <summary>
    /// Wynik synchronizacji — agregat z potencjalnym błędem częściowym.
    /// </summary>
    public class SyncResult
    {
        /// <summary>
        /// Czas zakończenia synchronizacji
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.Now;

        /// <summary>
        /// Per-action counters are set by the caller; nothing here checks that they add up to
        /// TotalProcessed.
        /// </summary>
        public int Created { get; set; }
        public int Updated { get; set; }
        public int Deleted { get; set; }
        public int Skipped { get; set; }
        /// <summary>
        /// HasErrors and IsSuccess both derive from this, so they are always opposite.
        /// </summary>
        public int Errors { get; set; }

        /// <summary>
        /// Łączna liczba przetworzona
        /// </summary>
        public int TotalProcessed { get; set; }

        /// <summary>
        /// Czy wystąpiły błędy
        /// </summary>
        public bool HasErrors => Errors > 0;

        /// <summary>
        /// Czy sync zakończył się sukcesem
        /// </summary>
        public bool IsSuccess => Errors == 0;

        /// <summary>
        /// Wyniki na poziomie elementu (pracownika)
        /// </summary>
        public List<SyncItemResult> Items { get; set; } = new List<SyncItemResult>();
    }
}
