using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvomex.PL.InEwi.Client.Models.Sync;

namespace Lorvomex.PL.InEwi.Client.Interfaces
{
    /// <summary>
    /// Serwis synchronizacji InEwi — adapted for KadryPlace.
    /// </summary>
    public interface IInEwiSynchronizationService
    {
        /// <summary>
        /// Zainicjalizuj serwis połączeniem.
        /// </summary>
        void Initialize(IInEwiConnectionService connectionService);

        /// <summary>
        /// Sprawdź połączenie z API InEwi.
        /// </summary>
        Task<bool> TestConnectionAsync();

        /// <summary>
        /// Uruchom pełną synchronizację: pozyskaj zmiany, wykryj brudnopis, zsynchronizuj, zapisz log.
        /// </summary>
        Task<List<SyncDisplayItem>> RunSync(
            System.Action<string> progressCallback = null,
            System.Threading.CancellationToken cancellationToken = default);
    }
}
