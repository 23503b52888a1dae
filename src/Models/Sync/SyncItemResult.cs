using System;

namespace Lorvomex.PL.InEwi.Client.Models.Sync
{
    /// <summary>
    /// Wynik synchronizacji pojedynczego pracownika.
    /// </summary>
    public class SyncItemResult
    {
        public int IdPracownika { get; set; }
        public string Imie { get; set; }
        public string Nazwisko { get; set; }
        public SyncAction Action { get; set; }
        /// <summary>
        /// Status is separate from Action: one Update item can end as Success, Skipped or Error.
        /// </summary>
        public SyncItemStatus Status { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Null when no InEwi identity is known, e.g. an add that failed.
        /// </summary>
        public Guid? InEwiGuid { get; set; }
    }

    /// <summary>
    /// Typ akcji synchronizacji.
    /// </summary>
    public enum SyncAction
    {
        /// <summary>
        /// Values are implicit 0, 1, 2; reordering changes any persisted numeric values.
        /// </summary>
        Add,
        Update,
        Delete
    }

    /// <summary>
    /// Status pozycji synchronizacji.
    /// </summary>
    public enum SyncItemStatus
    {
        Success,
        Skipped,
        Error
    }
}
