/*
 * Runs one employee synchronization with the InEwi service and returns rows for display.
 * Initialize must supply a connection service first. RunSync then clears old logs, validates the
 * stored settings, passes them to the connection service and tests it, and initializes the team
 * service. It hands the employee work to an EmployeeSynchronizer that fills a shared SyncResult,
 * and finally logs, stores and maps that result. All log entries pass through one SyncLogWriter
 * bound to the log repository.
 */
namespace Lorvomex.PL.InEwi.Client.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Lorvomex.PL.InEwi.Client.Configuration;
    using Lorvomex.PL.InEwi.Client.Interfaces;
    using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
    using Lorvomex.PL.InEwi.Client.Models.Sync;
    using Lorvomex.PL.InEwi.Client.Services.Internal;

    public class InEwiSynchronizationService : IInEwiSynchronizationService
    {
        private readonly IInEwiEmployeeRepository _employeeRepository;
        private readonly IInEwiMappingRepository _mappingRepository;
        private readonly IInEwiSettingsRepository _settingsRepository;
        private readonly IInEwiSyncLogRepository _syncLogRepository;
        private readonly IInEwiTeamService _teamService;
        private readonly SyncLogWriter _log;
        /// <summary>
        /// Set by Initialize rather than the constructor; it is null until then, and both public
        /// entry points check it.
        /// </summary>
        private IInEwiConnectionService? _connectionService;

        public InEwiSynchronizationService(
            IInEwiEmployeeRepository employeeRepository,
            IInEwiMappingRepository mappingRepository,
            IInEwiSettingsRepository settingsRepository,
            IInEwiSyncLogRepository syncLogRepository,
            IInEwiTeamService teamService)
        {
            _employeeRepository = employeeRepository ?? throw new ArgumentNullException(nameof(employeeRepository));
            _mappingRepository = mappingRepository ?? throw new ArgumentNullException(nameof(mappingRepository));
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
            _syncLogRepository = syncLogRepository ?? throw new ArgumentNullException(nameof(syncLogRepository));
            _teamService = teamService ?? throw new ArgumentNullException(nameof(teamService));
            // The writer uses the same log repository, so its entries and SaveSyncResult end up in
            // one store.
            _log = new SyncLogWriter(_syncLogRepository);
        }

        public void Initialize(IInEwiConnectionService connectionService)
            => _connectionService = connectionService ?? throw new ArgumentNullException(nameof(connectionService));

        public async Task<bool> TestConnectionAsync()
        {
            // Called for its checks and for its side effect of initializing the connection with
            // the current settings; the returned settings are not needed here.
            GetValidatedSettingsAndInitConnection();
            return await _connectionService!.TestConnectionAsync();
        }

        private InEwiConnectionSettings GetValidatedSettingsAndInitConnection()
        {
            if (_connectionService == null)
            {
                throw new InvalidOperationException("Service not initialized. Call Initialize() first.");
            }

            var settings = _settingsRepository.GetSettings();
            // Missing settings, or a blank BaseUrl or ApiKey (whitespace counts as blank), stop
            // the call before the connection service is touched.
            if (settings == null || string.IsNullOrWhiteSpace(settings.BaseUrl) || string.IsNullOrWhiteSpace(settings.ApiKey))
            {
                throw new InvalidOperationException("Brak konfiguracji połączenia z InEwi (URL lub API Key nie ustawiony).");
            }

            // Settings are re-read and re-applied on every call, so changes saved between runs
            // take effect.
            _connectionService.Initialize(settings);
            return settings;
        }

        public async Task<List<SyncDisplayItem>> RunSync(
            Action<string>? progressCallback = null,
            CancellationToken cancellationToken = default)
        {
            EnsureInitialized();
            // Housekeeping runs before the connection test; if it fails, the error is only logged
            // as a warning and the sync continues.
            RemoveOldLogsSafe();

            var settings = await EstablishVerifiedConnectionAsync(progressCallback);
            // The team service gets the same validated settings as the connection service.
            _teamService.Initialize(settings);

            var result = new SyncResult();
            var synchronizer = new EmployeeSynchronizer(
                _teamService, _employeeRepository, _mappingRepository, settings, _log);

            IProgress<string>? progress = progressCallback != null
                ? new DelegateProgress(progressCallback)
                : null;

            // The synchronizer updates result in place; counters and items are read from it
            // afterwards.
            await synchronizer.SynchronizeEmployeesAsync(result, progress, cancellationToken);

            ReportResult(result, progressCallback);
            // Stored only after a run that completes; an exception from the synchronizer skips
            // reporting, saving and mapping.
            _syncLogRepository.SaveSyncResult(result);
            return MapToDisplay(result);
        }

        private void EnsureInitialized()
        {
            if (_connectionService == null)
            {
                throw new InvalidOperationException("Service not initialized. Call Initialize() first.");
            }
        }

        private void RemoveOldLogsSafe()
        {
            try
            {
                _syncLogRepository.RemoveOldLogs();
            }
            catch (Exception ex)
            {
                _log.LogWarning($"RemoveOldLogs – błąd housekeepingu: {ex.Message}");
            }
        }

        private async Task<InEwiConnectionSettings> EstablishVerifiedConnectionAsync(
            Action<string>? progressCallback)
        {
            progressCallback?.Invoke("Sprawdzanie połączenia z InEwi...");
            _log.LogInfo("Rozpoczęcie synchronizacji – test połączenia");

            InEwiConnectionSettings settings;
            try
            {
                settings = GetValidatedSettingsAndInitConnection();
            }
            catch (InvalidOperationException ex)
            {
                _log.LogError(ex.Message);
                throw;
            }

            var connected = await _connectionService!.TestConnectionAsync();
            // A false test result becomes an InEwiApiException with status 401 Unauthorized,
            // whether the key was wrong or the server was unreachable.
            if (!connected)
            {
                _log.LogError("Test połączenia zakończony niepowodzeniem – nieprawidłowy klucz API lub serwer niedostępny");
                throw new Http.InEwiApiException(
                    System.Net.HttpStatusCode.Unauthorized,
                    "Nieprawidłowy klucz API lub serwer InEwi niedostępny.");
            }

            _log.LogInfo("Test połączenia – OK");
            return settings;
        }

        private void ReportResult(SyncResult result, Action<string>? progressCallback)
        {
            _log.LogInfo($"Utworzono: {result.Created}, Zaktualizowano: {result.Updated}, " +
                          $"Usunięto: {result.Deleted}, Błędy: {result.Errors}");

            progressCallback?.Invoke(
                $"Zakończono: utworzono {result.Created}, zaktualizowano {result.Updated}, " +
                $"usunięto {result.Deleted}, pominięto {result.Skipped}, błędy {result.Errors}");
        }

        private static List<SyncDisplayItem> MapToDisplay(SyncResult? result)
        {
            var list = new List<SyncDisplayItem>();
            // A null result or item list yields an empty list rather than null.
            if (result?.Items == null)
            {
                return list;
            }

            foreach (var item in result.Items)
            {
                list.Add(MapItemToDisplay(item));
            }

            return list;
        }

        private static SyncDisplayItem MapItemToDisplay(SyncItemResult item)
        {
            // The action label depends on both action and status: Update with Error gives "Błąd
            // aktualizacji", while Add with Skipped falls through to "Pominięto". For Update, any
            // status other than Success or Skipped is shown as an error; for Add and Delete,
            // anything other than Success or Error is shown as skipped.
            var actionName = item.Action switch
            {
                SyncAction.Add => item.Status == SyncItemStatus.Success ? "Dodano" :
                                  item.Status == SyncItemStatus.Error ? "Błąd dodawania" : "Pominięto",
                SyncAction.Update => item.Status == SyncItemStatus.Success ? "Zaktualizowano" :
                                     item.Status == SyncItemStatus.Skipped ? "Aktualizacja pominięta" : "Błąd aktualizacji",
                SyncAction.Delete => item.Status == SyncItemStatus.Success ? "Usunięto" :
                                     item.Status == SyncItemStatus.Error ? "Błąd usuwania" : "Pominięto",
                _ => "Nieznana operacja"
            };

            // Unknown statuses map to an empty status name.
            var statusName = item.Status switch
            {
                SyncItemStatus.Success => "Sukces",
                SyncItemStatus.Skipped => "Pominięto",
                SyncItemStatus.Error => "Błąd",
                _ => ""
            };

            // The name is shown surname first, and a null message becomes an empty description.
            return new SyncDisplayItem
            {
                ActionName = actionName,
                EmployeeName = $"{item.Nazwisko} {item.Imie}",
                StatusName = statusName,
                Description = item.Message ?? string.Empty,
                IdPracownika = item.IdPracownika,
                InEwiGuid = item.InEwiGuid
            };
        }

        /// <summary>
        /// Unlike Progress&lt;T&gt;, which posts to the SynchronizationContext captured when it is
        /// created, this calls the callback synchronously on the thread that reports.
        /// </summary>
        private sealed class DelegateProgress : IProgress<string>
        {
            private readonly Action<string> _callback;

            public DelegateProgress(Action<string> callback) => _callback = callback;

            public void Report(string value) => _callback?.Invoke(value);
        }
    }
}
