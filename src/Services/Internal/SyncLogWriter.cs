/*
 * Wraps the sync log repository with three level-specific helpers. Each stamps the message with
 * the local time, a fixed level text and an optional employee id, then passes it on at once with
 * no buffering.
 */
namespace Lorvomex.PL.InEwi.Client.Services.Internal
{
    using System;
    using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
    using Lorvomex.PL.InEwi.Client.Models.Sync;

    /// <summary>
    /// Zapisuje wpisy logu synchronizacji bezpośrednio do repozytorium logu.
    /// </summary>
    public class SyncLogWriter
    {
        private readonly IInEwiSyncLogRepository _syncLogRepository;

        public SyncLogWriter(IInEwiSyncLogRepository syncLogRepository)
            => _syncLogRepository = syncLogRepository ?? throw new ArgumentNullException(nameof(syncLogRepository));

        public void LogInfo(string message, int? idPracownika = null)
            => Write("Info", message, idPracownika);

        public void LogWarning(string message, int? idPracownika = null)
            => Write("Warning", message, idPracownika);

        public void LogError(string message, int? idPracownika = null)
            => Write("Error", message, idPracownika);

        /// <summary>
        /// Levels are the plain strings Info, Warning and Error; how they are formatted or stored
        /// is left to the repository's LogEntry.
        /// </summary>
        private void Write(string level, string message, int? idPracownika)
            => _syncLogRepository.LogEntry(new SyncLogEntry
            {
                Timestamp = DateTime.Now,
                Level = level,
                Message = message,
                IdPracownika = idPracownika
            });
    }
}
