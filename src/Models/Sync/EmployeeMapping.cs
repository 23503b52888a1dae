using System;

namespace Lorvomex.PL.InEwi.Client.Models.Sync
{
    /// <summary>
    /// Mapowanie: IdPracownika (Lorvomex) → InEwiGuid (InEwi)
    /// </summary>
    public class EmployeeMapping
    {
        /// <summary>
        /// ID_PRACOWNIKA z KadryPlace
        /// </summary>
        public int IdPracownika { get; set; }

        /// <summary>
        /// ID pracownika w InEwi (Guid)
        /// </summary>
        public Guid InEwiGuid { get; set; }

        /// <summary>
        /// Data ostatniej synchronizacji
        /// </summary>
        public DateTime LastSyncAt { get; set; }
    }
}
