using System;

namespace Lorvomex.PL.InEwi.Client.Models.Sync
{
    /// <summary>
    /// Pozycja na brudnopisie synchronizacji.
    /// Pokazuje co zostanie wysłane do InEwi przed zatwierdzeniem.
    /// </summary>
    public class SyncDisplayItem
    {
        /// <summary>
        /// Typ akcji po polsku.
        /// </summary>
        public string ActionName { get; set; }

        /// <summary>
        /// Nazwa pracownika (Imię Nazwisko)
        /// </summary>
        public string EmployeeName { get; set; }

        /// <summary>
        /// Status synchronizacji pracownika w InEwi
        /// </summary>
        public string StatusName { get; set; }

        /// <summary>
        /// Tekst opisowy co zostanie zrobione
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// ID pracownika w Lorvomex
        /// </summary>
        public int? IdPracownika { get; set; }

        /// <summary>
        /// Guid w InEwi (jeśli istnieje)
        /// </summary>
        public Guid? InEwiGuid { get; set; }
    }
}
