namespace Lorvomex.PL.InEwi.Client.Models.Sync
{
    /// <summary>
    /// Status synchronizacji pracownika z InEwi.
    /// </summary>
    public enum SyncStatus
    {
        /// <summary>
        /// Oczekuje na synchronizację (WyslanyDoInEwi != 'T')
        /// </summary>
        Pending = 0,

        /// <summary>
        /// Zsynchronizowany pomyślnie
        /// </summary>
        Synced = 1,

        /// <summary>
        /// Błąd synchronizacji
        /// </summary>
        Error = 2,

        /// <summary>
        /// Usunięty/zwolniony (WyslanyDoInEwi == 'T')
        /// </summary>
        Deleted = 3
    }
}
