using Lorvomex.PL.InEwi.Client.Models.Sync;

namespace Lorvomex.PL.InEwi.Client.Interfaces.Repositories
{
    /// <summary>
    /// Repozytorium logów synchronizacji InEwi.
    /// </summary>
    public interface IInEwiSyncLogRepository
    {
        /// <summary>
        /// Zapisz wyniki synchronizacji do GT_SYNCHRONIZATION_LOG.
        /// </summary>
        void SaveSyncResult(SyncResult result);

        /// <summary>
        /// Zapisz pojedynczy wpis loga (HTTP context dla debugowania).
        /// </summary>
        void LogEntry(SyncLogEntry entry);

        /// <summary>
        /// Usuń stare logi.
        /// </summary>
        void RemoveOldLogs();
    }
}
