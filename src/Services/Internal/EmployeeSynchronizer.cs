/*
 * Synchronizes locally buffered employees with the InEwi team API. SynchronizeEmployeesAsync reads
 * the pending items and handles them in two passes. Every Add is sent as its own POST, and one
 * shared GET of the team then finds the new GUIDs. Updates and deletes are then sent as PATCH or
 * DELETE, using GUIDs already stored in the mapping repository. Each outcome is appended to the
 * caller's SyncResult as an item and a counter, and employees with a Success or Skipped item are
 * then marked as exported so they leave the buffer. An authentication error stops the run by
 * rethrowing, which also skips that final buffer clean-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Lorvomex.PL.InEwi.Client.Configuration;
using Lorvomex.PL.InEwi.Client.Http;
using Lorvomex.PL.InEwi.Client.Interfaces;
using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
using Lorvomex.PL.InEwi.Client.Models.Request;
using Lorvomex.PL.InEwi.Client.Models.Response;
using Lorvomex.PL.InEwi.Client.Models.Sync;

namespace Lorvomex.PL.InEwi.Client.Services.Internal
{
    /// <summary>
    /// Synchronizer pracowników – implementuje dwufazową strategię batch POST.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <strong>FAZA 1 – batch POST ADD:</strong>
    /// Wykonuje tylk POST/team dla wszystkich nowych pracowników (odpowiedź 204, bez body).
    /// Zbiera wszystkie ID pracowników wysłanych w POST.
    /// </para>
    /// <para>
    /// <strong>FAZA 2 – GET /team resolve, następnie UPDATE+DELETE:</strong>
    /// Pobiera pełną listę zespołu i dopasowuje GUID dla zbatchowanych ADD-ów.
    /// Następnie obsługuje PATCH/DELETE dla UPDATE/DELETE na podstawie istniejącego mapowania.
    /// </para>
    /// <para>
    /// To podejście minimalizuje liczbę HTTP requestów – dla nowych pracowników:
    ///  1. POST 204 (tworzenie) → mapping niewykryty
    ///  2. GET /team → wszystkie GUID-y
    /// </para>
    /// </remarks>
    public class EmployeeSynchronizer
    {
        /// <summary>
        /// Client for the remote team endpoints; every remote call in this class goes through it.
        /// </summary>
        private readonly IInEwiTeamService _teamService;
        /// <summary>
        /// Supplies the employees to sync and receives MarkAsExported for those that ended as
        /// Success or Skipped.
        /// </summary>
        private readonly IInEwiEmployeeRepository _employeeRepository;
        /// <summary>
        /// Local employee-ID to InEwi GUID mapping: saved after a create or a 400 fallback, marked
        /// deleted after DELETE or a PATCH 404, and read before every update or delete.
        /// </summary>
        private readonly IInEwiMappingRepository _mappingRepository;
        /// <summary>
        /// DefaultRoleId from here is sent as the role of each created or updated member and is
        /// also required by ValidateEmployee.
        /// </summary>
        private readonly InEwiConnectionSettings _settings;
        private readonly SyncLogWriter _log;

        /// <summary>
        /// All five dependencies are required; a null one throws ArgumentNullException at
        /// construction.
        /// </summary>
        public EmployeeSynchronizer(
            IInEwiTeamService teamService,
            IInEwiEmployeeRepository employeeRepository,
            IInEwiMappingRepository mappingRepository,
            InEwiConnectionSettings settings,
            SyncLogWriter log)
        {
            _teamService = teamService ?? throw new ArgumentNullException(nameof(teamService));
            _employeeRepository = employeeRepository ?? throw new ArgumentNullException(nameof(employeeRepository));
            _mappingRepository = mappingRepository ?? throw new ArgumentNullException(nameof(mappingRepository));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Fills the given result in place, so it must be non-null; its Items list and counters are
        /// written directly by the helpers below.
        /// </summary>
        public async Task SynchronizeEmployeesAsync(
            SyncResult result,
            IProgress<string>? progress,
            CancellationToken cancellationToken)
        {
            progress?.Report("Pobieranie listy pracowników do synchronizacji...");

            var employees = _employeeRepository.GetEmployeesToSync();
            // A null or empty list returns before TotalProcessed is set, leaving the result
            // untouched.
            if (employees == null || employees.Count == 0)
            {
                _log.LogInfo("Brak pracowników do synchronizacji");
                progress?.Report("Brak pracowników do synchronizacji.");
                return;
            }

            LogPlannedActions(employees);
            // TotalProcessed counts every fetched item, including ones later skipped or failed, so
            // it can exceed Created+Updated+Deleted.
            result.TotalProcessed = employees.Count;

            // ── Faza 1: batch POST dla ADD ──
            var addEmployees = employees.Where(e => e.Action == SyncAction.Add).ToList();
            if (addEmployees.Count > 0)
            {
                // The add pass, including its GUID resolve, finishes before any PATCH or DELETE is
                // sent.
                await RunAddBatchAsync(addEmployees, result, progress, cancellationToken);
            }

            // ── Faza 2: UPDATE + DELETE ──
            // Pracownicy UPDATE i DELETE nie wymagają resolve GUID (mają już mapping
            // w lokalnej tabeli SfInEwiMappings) – pomijamy kosztowny GET /team.
            var updateDeleteEmployees = employees.Where(e => e.Action != SyncAction.Add).ToList();
            // Every non-Add item lands here; the switch in RunUpdateDeleteAsync has no default
            // branch, so an item whose action is neither Update nor Delete produces no result
            // item.
            await RunUpdateDeleteAsync(updateDeleteEmployees, result, progress, cancellationToken);

            // Wyczyszczenie bufora pracowników, którzy zostali przetworzeni pomyślnie lub pominięci
            // Zapobiega to wielokrotnemu wysyłaniu cyklicznie tego samego pracownika przy każdej synchronizacji
            RemoveSuccessfullyProcessedFromBuffer(result);
        }

        /// <summary>
        /// Czyści bufor ZrodloLorvomex dla pracowników przetworzonych pomyślnie (sukces/skip),
        /// aby przerwać zapętlenie synchronizacji po pierwszym POST-cie.
        /// </summary>
        private void RemoveSuccessfullyProcessedFromBuffer(SyncResult result)
        {
            // Error items are left out, so failed employees stay in the buffer and are picked up
            // again on the next run; Distinct keeps the ID list unique if Items holds several
            // entries for one employee.
            var successfulIds = result.Items
                .Where(x => x.Status == SyncItemStatus.Success || x.Status == SyncItemStatus.Skipped)
                .Select(x => x.IdPracownika)
                .Distinct()
                .ToList();

            // Avoids a repository call when nothing succeeded.
            if (successfulIds.Count > 0)
            {
                _employeeRepository.MarkAsExported(successfulIds);
            }
        }

        /// <summary>
        /// Writes one summary line. For example, 3 adds, 1 update and 1 delete are logged as 5
        /// employees (add: 3, update: 1, delete: 1).
        /// </summary>
        private void LogPlannedActions(List<EmployeeSyncItem> employees)
        {
            var addCount = employees.Count(e => e.Action == SyncAction.Add);
            var updateCount = employees.Count(e => e.Action == SyncAction.Update);
            var deleteCount = employees.Count(e => e.Action == SyncAction.Delete);

            _log.LogInfo($"Do synchronizacji: {employees.Count} pracowników " +
                        $"(add: {addCount}, update: {updateCount}, delete: {deleteCount})");
        }

        /// <summary>
        /// Wykonuje UPDATE i DELETE dla pracowników, którzy nie są nowi.
        /// Nie wymaga GET /team – każdy ma już mapping ID → GUID w lokalnej tabeli.
        /// </summary>
        private async Task RunUpdateDeleteAsync(
            List<EmployeeSyncItem> employees,
            SyncResult result,
            IProgress<string>? progress,
            CancellationToken cancellationToken)
        {
            // Employees are processed strictly one after another, so at most one request is in
            // flight.
            for (int i = 0; i < employees.Count; i++)
            {
                // Cancellation checked here, outside the try, propagates to the caller and stops
                // the loop.
                cancellationToken.ThrowIfCancellationRequested();
                var employee = employees[i];

                progress?.Report($"Synchronizacja [{i + 1}/{employees.Count}]: {employee.Imie} {employee.Nazwisko}...");

                try
                {
                    switch (employee.Action)
                    {
                        case SyncAction.Update:
                            await RunUpdateAsync(employee, result, cancellationToken);
                            break;

                        case SyncAction.Delete:
                            await RunDeleteAsync(employee, result, cancellationToken);
                            break;
                    }
                }
                catch (InEwiApiException ex) when (ex.IsAuthenticationError)
                {
                    // The failing employee is recorded as an Error before the rethrow; the
                    // remaining employees in the list get no items at all.
                    _log.LogError($"Błąd autoryzacji ({ex.StatusCode}) – przerywanie synchronizacji", employee.IdPracownika);
                    AddErrorItem(result, employee, employee.Action, "Błąd autoryzacji: " + ex.Message);
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure, including a cancellation raised inside a service call,
                    // becomes an Error item and the loop moves on to the next employee.
                    _log.LogError($"Nieoczekiwany błąd: {ex.Message}", employee.IdPracownika);
                    AddErrorItem(result, employee, employee.Action, ex.Message);
                }
            }
        }

        /// <summary>
        /// FAZA 1: Batch POST dla wszystkich nowych pracowników.
        /// Zbiera listę pracowników, dla których POST zakończył się 204 (sukces).
        /// Po zakończeniu wszystkich POST-ów, Faza 2 (GET /team resolve) obsłuży GUID-y.
        /// </summary>
        private async Task RunAddBatchAsync(
            List<EmployeeSyncItem> addEmployees,
            SyncResult result,
            IProgress<string>? progress,
            CancellationToken cancellationToken)
        {
            // Holds only employees whose POST returned without an exception; they still have no
            // GUID at this point.
            var postedForResolve = new List<EmployeeSyncItem>(addEmployees.Count);

            for (int i = 0; i < addEmployees.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var employee = addEmployees[i];

                progress?.Report($"Dodawanie [{i + 1}/{addEmployees.Count}]: {employee.Imie} {employee.Nazwisko}...");

                try
                {
                    // False means the outcome was already recorded, as a validation error or by
                    // the 400 fallback, so the employee must not be resolved again.
                    var postSucceeded = await ProcessAddPostOnlyAsync(employee, result, cancellationToken);
                    if (postSucceeded)
                    {
                        postedForResolve.Add(employee);
                    }
                }
                catch (InEwiApiException ex) when (ex.IsAuthenticationError)
                {
                    _log.LogError($"Błąd autoryzacji ({ex.StatusCode}) – przerywanie synchronizacji", employee.IdPracownika);
                    AddErrorItem(result, employee, SyncAction.Add, "Błąd autoryzacji: " + ex.Message);
                    // Rethrowing ends the add pass before ResolveBatchMappingsAsync runs, so
                    // employees already posted in this run get no mapping and no item.
                    throw;
                }
                catch (Exception ex)
                {
                    _log.LogError($"Nieoczekiwany błąd przy dodawaniu: {ex.Message}", employee.IdPracownika);
                    AddErrorItem(result, employee, SyncAction.Add, ex.Message);
                }
            }

            // Faza 2: zbiorczy resolve GUID przez GET /team
            if (postedForResolve.Count > 0)
            {
                // A single resolve after all POSTs, so N new employees cost N POSTs plus one GET.
                progress?.Report($"Rozwiązywanie GUID-ów dla {postedForResolve.Count} nowych pracowników...");
                await ResolveBatchMappingsAsync(postedForResolve, result, cancellationToken);
            }
        }

        /// <summary>
        /// UPDATE – tylko PATCH (mapping musi być już znany).
        /// Jeśli 404 → czyścimy mapping.
        /// </summary>
        private async Task RunUpdateAsync(
            EmployeeSyncItem employee,
            SyncResult result,
            CancellationToken cancellationToken)
        {
            // The mapping lookup runs before validation, so an employee without a mapping is
            // Skipped even when its data are invalid.
            var mapping = FindMappingOrReportSkip(employee, SyncAction.Update, result);
            if (mapping == null)
            {
                return;
            }

            var validationError = ValidateEmployee(employee);
            if (validationError != null)
            {
                _log.LogWarning($"Walidacja nie powiodła się: {validationError}", employee.IdPracownika);
                AddErrorItem(result, employee, SyncAction.Update, validationError);
                return;
            }

            // A blank or whitespace-only email is sent as null, not as an empty string.
            var request = new UpdateTeamMemberRequest
            {
                FirstName = employee.Imie,
                Surname = employee.Nazwisko,
                Email = string.IsNullOrWhiteSpace(employee.Email) ? null : employee.Email,
                RoleId = _settings.DefaultRoleId,
                CustomEmployeeId = employee.IdPracownika.ToString()
            };

            try
            {
                // Only a 404 is handled below; any other API error propagates to the catch blocks
                // in RunUpdateDeleteAsync.
                await _teamService.UpdateTeamMemberAsync(mapping.InEwiGuid, request, cancellationToken);
                _log.LogInfo($"Zaktualizowano pracownika w InEwi: {mapping.InEwiGuid}", employee.IdPracownika);
                result.Items.Add(BuildItem(employee, SyncAction.Update, SyncItemStatus.Success,
                    "Zaktualizowano", mapping.InEwiGuid));
                result.Updated++;
            }
            catch (InEwiApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                // Mapping został usunięty z InEwi lub nigdy nie istniał
                _mappingRepository.MarkAsDeleted(employee.IdPracownika);
                _log.LogWarning($"PATCH 404 – pracownik nie istnieje w InEwi: {mapping.InEwiGuid}",
                    employee.IdPracownika);
                AddErrorItem(result, employee, SyncAction.Update,
                    "Pracownik nie istnieje w InEwi (404) – mapowanie usunięte");
            }
        }

        /// <summary>
        /// DELETE – tylko DELETE (mapping musi być już znany).
        /// </summary>
        private async Task RunDeleteAsync(
            EmployeeSyncItem employee,
            SyncResult result,
            CancellationToken cancellationToken)
        {
            var mapping = FindMappingOrReportSkip(employee, SyncAction.Delete, result);
            if (mapping == null)
            {
                return;
            }

            try
            {
                await _teamService.DeleteTeamMemberAsync(mapping.InEwiGuid, cancellationToken);
                // The mapping is marked deleted only after the DELETE call returns without an
                // exception.
                _mappingRepository.MarkAsDeleted(employee.IdPracownika);
                _log.LogInfo($"Usunięto pracownika z InEwi: {mapping.InEwiGuid}", employee.IdPracownika);
                result.Items.Add(BuildItem(employee, SyncAction.Delete, SyncItemStatus.Success,
                    "Usunięto", mapping.InEwiGuid));
                result.Deleted++;
            }
            catch (InEwiApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                _mappingRepository.MarkAsDeleted(employee.IdPracownika);
                _log.LogWarning($"DELETE 404 – pracownik już nie istnieje w InEwi: {mapping.InEwiGuid}",
                    employee.IdPracownika);

                result.Items.Add(BuildItem(employee, SyncAction.Delete, SyncItemStatus.Success,
                    "Już usunięty w InEwi", mapping.InEwiGuid));
                result.Deleted++;
            }
        }

        // ──────────────────────────────────────────────────────────────
        // Helpers
        // ──────────────────────────────────────────────────────────────

        /// <summary>
        /// Znajduje mapping GUID dla pracownika. Jeśli nie ma → pomija (Skipped).
        /// </summary>
        private EmployeeMapping? FindMappingOrReportSkip(
            EmployeeSyncItem employee,
            SyncAction action,
            SyncResult result)
        {
            // A missing mapping yields a Skipped item, which later also removes the employee from
            // the buffer.
            if (!_mappingRepository.ExistsMapping(employee.IdPracownika))
            {
                _log.LogWarning($"{action} pominięty – brak mapowania (nie znamy GUID w InEwi)",
                    employee.IdPracownika);
                AddSkippedItem(result, employee, action, "Pominięto – brak mapowania ID w InEwi");
                return null;
            }

            // Loads every mapping and takes the first one with this employee ID.
            var mapping = _mappingRepository.GetAllMappings()
                .FirstOrDefault(m => m.IdPracownika == employee.IdPracownika);

            if (mapping == null)
            {
                // Here only the Skipped counter is raised and no item is added, so
                // RemoveSuccessfullyProcessedFromBuffer does not mark this employee as exported.
                result.Skipped++;
                return null;
            }

            return mapping;
        }

        /// <summary>
        /// POST-only: wykonuje tylko wysyłkę POST i obsługuje ewentualny fallback na 400 (Conflict / Duplicate).
        /// Zwraca true, jeśli tworzenie się powiodło (wymaga batch GET /team GUID resolve).
        /// </summary>
        private async Task<bool> ProcessAddPostOnlyAsync(
            EmployeeSyncItem employee,
            SyncResult result,
            CancellationToken cancellationToken)
        {
            // Invalid data are recorded as an Error and no request is sent.
            var validationError = ValidateEmployee(employee);
            if (validationError != null)
            {
                _log.LogWarning($"Walidacja nie powiodła się: {validationError}", employee.IdPracownika);
                AddErrorItem(result, employee, SyncAction.Add, validationError);
                return false;
            }

            // Tags are sent as an empty list; the employee ID string goes in CustomEmployeeId,
            // which TryResolveGuid and the fallback later match on.
            var request = new AddTeamMemberRequest
            {
                FirstName = employee.Imie,
                Surname = employee.Nazwisko,
                Email = string.IsNullOrWhiteSpace(employee.Email) ? null : employee.Email,
                TagsIds = new List<Guid>(),
                RoleId = _settings.DefaultRoleId,
                CustomEmployeeId = employee.IdPracownika.ToString()
            };

            try
            {
                // The call yields no GUID here; the new member is found later from the team list.
                await _teamService.AddTeamMemberAsync(request, cancellationToken);
                // Sukces - GUID wpiszemy w Fazie 2
                return true;
            }
            catch (InEwiApiException ex) when (ex.StatusCode == HttpStatusCode.BadRequest)
            {
                // Prawdopodobnie Duplikat lub Conflict
                _log.LogWarning($"POST zwrócił 400 – fallback search: {employee.Imie} {employee.Nazwisko}",
                    employee.IdPracownika);

                await HandleAddFallbackAsync(employee, ex, result, cancellationToken);
                // The fallback has already added an item, either Skipped with the mapping saved or
                // Error.
                return false; // Domknięcie obsłuży mapping bezpośrednio w fallbacku
            }
        }

        /// <summary>
        /// Dla zbatchowanych POST-ów: wykonuje 1× GET /team, resolvuje GUID-y
        /// i zapisuje mapowanie wyników.
        /// </summary>
        private async Task ResolveBatchMappingsAsync(
            List<EmployeeSyncItem> employees,
            SyncResult result,
            CancellationToken cancellationToken)
        {
            // Jeden zbiorczy request do GET /team
            ListTeamResponse? teamList = null;
            // A failed GET is only logged; teamList stays null, TryResolveGuid then returns true
            // with an empty GUID, and every posted employee ends as an Error.
            try
            {
                // One team fetch serves every employee in the batch.
                teamList = await _teamService.GetTeamMembersAsync(null, null, null, null, cancellationToken: cancellationToken);
            }
            catch (Exception ex)
            {
                _log.LogWarning($"Batch ADD: błąd podczas resolve GUID-ów (GET /team): {ex.Message}");
            }

            foreach (var employee in employees)
            {
                // Mapping GUID pracownika
                var resolved = TryResolveGuid(employee, teamList, result, out var guid);
                // Three outcomes: a non-empty GUID saves the mapping and counts as Created. An
                // empty GUID is an Error. A false return means TryResolveGuid already recorded an
                // ambiguity error.
                if (resolved && guid != default)
                {
                    _mappingRepository.SaveMapping(employee.IdPracownika, guid);
                    _log.LogInfo($"Utworzono pracownika w InEwi (batch): {guid}", employee.IdPracownika);
                    result.Items.Add(BuildItem(employee, SyncAction.Add, SyncItemStatus.Success,
                        "Utworzono", guid));
                    result.Created++;
                }
                else if (resolved && guid == default)
                {
                    // Nie znaleziono powracającego rekorda
                    _log.LogWarning($"Batch POST 204 OK, ale nie znaleziono utworzonego pracownika w GET /team (brak mapowania ID)", employee.IdPracownika);
                    AddErrorItem(result, employee, SyncAction.Add,
                        "Utworzono w InEwi, ale nie znaleziono GUID – brak mapowania");
                }
            }
        }

        /// <summary>
        /// Próbuje ustalić GUID pracownika na podstawie CustomEmployeeId lub (ostateczniw) FirstName+Surname.
        /// </summary>
        private bool TryResolveGuid(
            EmployeeSyncItem employee,
            ListTeamResponse? teamList,
            SyncResult result,
            out Guid guid)
        {
            // Starts empty so every early return leaves a defined value.
            guid = Guid.Empty;

            if (teamList?.Members == null)
            {
                // Returns true rather than false so the caller records the "created but no GUID"
                // error itself.
                return true; // Brak danych – GUID pozostaje pusty
            }

            // 1. Szukaj po customEmployeeId
            var customId = employee.IdPracownika.ToString();
            // The custom ID match is exact and case-sensitive (ordinal).
            var member = teamList.Members
                .FirstOrDefault(m => string.Equals(m.CustomEmployeeId, customId, StringComparison.Ordinal));

            // 2. Fallback: szukaj po FistName + Surname (jeśli customEmployeeId nie został zapisany)
            if (member == null)
            {
                // Take(2) is enough to tell one match from several. For example, three members
                // named Anna Nowak give a list of 2, which is ambiguous; one gives that member;
                // none leaves member null.
                var fallbackCandidates = teamList.Members
                    .Where(m => string.Equals(m.FirstName, employee.Imie, StringComparison.OrdinalIgnoreCase)
                             && string.Equals(m.Surname, employee.Nazwisko, StringComparison.OrdinalIgnoreCase))
                    .Take(2)
                    .ToList();

                if (fallbackCandidates.Count == 1)
                {
                    member = fallbackCandidates[0];
                }
                else if (fallbackCandidates.Count > 1)
                {
                    _log.LogWarning(
                        $"Znaleziono {fallbackCandidates.Count}+ osób o tym samym imieniu i nazwisku w InEwi – niejednoznaczne dopasowanie, brak mappingu",
                        employee.IdPracownika);
                    AddErrorItem(result, employee, SyncAction.Add,
                        "Niejednoznaczne dopasowanie (≥2 osoby o tym samym imieniu i nazwisku) – wymagane ręczne mapowanie");
                    // False tells the caller that the Error item is already recorded.
                    return false;
                }
            }

            if (member != null)
            {
                guid = member.Id;
            }

            // Reaching here with member still null returns true and Guid.Empty, which the caller
            // reports as not found.
            return true;
        }

        /// <summary>
        /// Fallback po POST 400: pobiera zespół, szuka pracownika po CustomEmployeeId i zapisuje mapping.
        /// </summary>
        private async Task HandleAddFallbackAsync(
            EmployeeSyncItem employee,
            InEwiApiException originalException,
            SyncResult result,
            CancellationToken cancellationToken)
        {
            try
            {
                var customEmployeeId = employee.IdPracownika.ToString();
                // The fallback fetches the team list itself and matches only by custom ID, without
                // the name-based matching that TryResolveGuid uses.
                var teamList = await _teamService.GetTeamMembersAsync(null, null, null, null, cancellationToken: cancellationToken);
                var existing = teamList?.Members
                    ?.FirstOrDefault(m => string.Equals(m.CustomEmployeeId, customEmployeeId, StringComparison.Ordinal));

                if (existing != null)
                {
                    _mappingRepository.SaveMapping(employee.IdPracownika, existing.Id);
                    _log.LogInfo($"Fallback: znaleziono istniejącego pracownika w InEwi po customEmployeeId: {existing.Id}", employee.IdPracownika);
                    // Recorded as Skipped, not Created, so Created counts only members made by
                    // this run; the employee is still cleared from the buffer.
                    AddSkippedItem(result, employee, SyncAction.Add,
                        "Już istniał w InEwi – zaktualizowano mapping (fallback po 400)", existing.Id);
                    return;
                }
            }
            catch (Exception fbEx)
            {
                // A failing fallback is only logged, then the code falls through to the Error
                // below.
                _log.LogError($"Błąd podczas fallback search po customEmployeeId: {fbEx.Message}", employee.IdPracownika);
            }

            // The error carries the original 400 message, not the fallback's.
            AddErrorItem(result, employee, SyncAction.Add,
                $"Błąd tworzenia: {originalException.Message}");
        }

        /// <summary>
        /// Waliduje dane pracownika przed wysłaniem do InEwi.
        /// </summary>
        private string? ValidateEmployee(EmployeeSyncItem employee)
        {
            // Collects every problem instead of stopping at the first one.
            var errors = new List<string>();

            // Length is measured in UTF-16 code units: "Al" (2) passes, "A" (1) fails, and a
            // 51-character name fails.
            if (string.IsNullOrWhiteSpace(employee.Imie) || employee.Imie.Length < 2 || employee.Imie.Length > 50)
            {
                errors.Add("firstName: wymagane 2-50 znaków");
            }

            if (string.IsNullOrWhiteSpace(employee.Nazwisko) || employee.Nazwisko.Length < 2 || employee.Nazwisko.Length > 50)
            {
                errors.Add("surname: wymagane 2-50 znaków");
            }

            // A missing role makes every employee fail validation, so every create and update in
            // the run becomes an Error.
            if (string.IsNullOrWhiteSpace(_settings.DefaultRoleId))
            {
                errors.Add("roleId: nie skonfigurowano domyślnej roli");
            }

            // An empty or whitespace-only email is allowed; it is later sent as null.
            if (!string.IsNullOrWhiteSpace(employee.Email) && employee.Email.Length > 256)
            {
                errors.Add("email: max 256 znaków");
            }

            if (employee.IdPracownika.ToString().Length > 128)
            {
                errors.Add("customEmployeeId: max 128 znaków");
            }

            // Messages are joined with "; ". For example, a one-letter first name plus a missing
            // role gives "firstName: wymagane 2-50 znaków; roleId: nie skonfigurowano domyślnej
            // roli". No problems gives null.
            return errors.Count > 0 ? string.Join("; ", errors) : null;
        }

        // ──────────────────────────────────────────────────────────────
        // SyncResult helpers
        // ──────────────────────────────────────────────────────────────

        private static void AddErrorItem(
            SyncResult result,
            EmployeeSyncItem employee,
            SyncAction action,
            string message)
        {
            // Adds the item and increments Errors together so the counter matches the Error items
            // added here.
            result.Items.Add(BuildItem(employee, action, SyncItemStatus.Error, message));
            result.Errors++;
        }

        /// <summary>
        /// The optional GUID lets the 400 fallback report the member it matched.
        /// </summary>
        private static void AddSkippedItem(
            SyncResult result,
            EmployeeSyncItem employee,
            SyncAction action,
            string message,
            Guid? inEwiGuid = null)
        {
            result.Items.Add(BuildItem(employee, action, SyncItemStatus.Skipped, message, inEwiGuid));
            result.Skipped++;
        }

        /// <summary>
        /// Builds the item only; counters are the caller's responsibility.
        /// </summary>
        private static SyncItemResult BuildItem(
            EmployeeSyncItem employee,
            SyncAction action,
            SyncItemStatus status,
            string message,
            Guid? inEwiGuid = null)
        {
            return new SyncItemResult
            {
                IdPracownika = employee.IdPracownika,
                Imie = employee.Imie,
                Nazwisko = employee.Nazwisko,
                Action = action,
                Status = status,
                Message = message,
                InEwiGuid = inEwiGuid
            };
        }
    }
}
