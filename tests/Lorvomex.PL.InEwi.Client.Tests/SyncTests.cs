/*
 * Runs RunSync end to end through Host against the replacement API for add, update and delete. It
 * checks the members the API then holds, the returned rows, the mapping text, the exported and
 * deleted ids, the log summary and the last progress message. The last test bypasses the
 * container, calls EmployeeSynchronizer directly, and reads the SyncResult it fills with
 * DelphiSyncResultReader.
 */
using Lorvomex.PL.InEwi.Client.Interop;
using Lorvomex.PL.InEwi.Client.Models.Sync;
using Lorvomex.PL.InEwi.Client.Services.Internal;
using Xunit;

namespace Lorvomex.PL.InEwi.Client.Tests
{
    /// <summary>
    /// RunSync through the host's Unity container, and reading a sync result.
    /// </summary>
    public class SyncTests
    {
        private static readonly string NL = Environment.NewLine;

        [Fact]
        public async Task RunSync_AddsNewEmployees_SavesTheirMappings_AndMarksThemExported()
        {
            var url = Api.StartStub();
            var host = new Host(Api.Settings(url));
            host.Add(1, SyncAction.Add, "Anna", "Nowak", "anna@firma.pl");
            host.Add(2, SyncAction.Add, "Jan", "Kowalski");
            // Every progress message is collected, and the last one must be the final count line.
            var progress = new List<string>();

            var rows = await host.Sync.RunSync(progress.Add);

            // Sorting by custom id makes members[0] Anna, which matches the row order that follows
            // the order of the added items.
            var members = (await Api.Team(url).GetTeamMembersAsync()).Members.OrderBy(m => m.CustomEmployeeId).ToList();
            Assert.Equal(new[] { "1", "2" }, members.Select(m => m.CustomEmployeeId));
            // EmployeeName is written surname first, then first name.
            Assert.Equal(new[] { "Dodano|Nowak Anna|Sukces", "Dodano|Kowalski Jan|Sukces" }, rows.Select(r => $"{r.ActionName}|{r.EmployeeName}|{r.StatusName}"));
            // Each row carries the GUID the API gave the member created for it.
            Assert.Equal(members.Select(m => (Guid?)m.Id), rows.Select(r => r.InEwiGuid));
            Assert.Equal($"1={members[0].Id}{NL}2={members[1].Id}{NL}", host.Mappings.GetMappingsAsText());
            Assert.Equal("1,2", host.Employees.GetExportedIds());
            Assert.Equal("przetworzono=2 utworzono=2 zaktualizowano=0 usunieto=0 pominieto=0 bledy=0", host.Log.GetResultSummary());
            Assert.Equal("Zakończono: utworzono 2, zaktualizowano 0, usunięto 0, pominięto 0, błędy 0", progress.Last());
        }

        [Fact]
        public async Task RunSync_UpdatesMappedEmployee_AndSkipsUnmappedOneWithoutPatch()
        {
            var url = Api.StartStub();
            var team = Api.Team(url);
            var anna = await Api.AddMemberAsync(team, "1", "Anna", "Nowak");
            var host = new Host(Api.Settings(url));
            // Id 1 is mapped to Anna's real GUID. Id 2 has no mapping, so it is skipped and must
            // cause no PATCH.
            host.Mappings.SeedMapping(1, anna.ToString());
            host.Add(1, SyncAction.Update, "Anna", "Nowak-Kowalska", "anna@firma.pl");
            host.Add(2, SyncAction.Update, "Jan", "Kowalski");

            var rows = await host.Sync.RunSync();

            var updated = Assert.Single((await team.GetTeamMembersAsync()).Members);
            Assert.Equal((anna, "Nowak-Kowalska", "anna@firma.pl"), (updated.Id, updated.Surname, updated.Email));
            Assert.Equal(new[] { "Zaktualizowano|Sukces", "Aktualizacja pominięta|Pominięto" }, rows.Select(r => $"{r.ActionName}|{r.StatusName}"));
            // Exactly one PATCH is logged, and it goes to the path of Anna's GUID.
            var patch = Assert.Single(host.Log.GetLogsFromDate(DateTime.MinValue), e => e.HttpMethod == "PATCH");
            Assert.EndsWith($"/api/v1/team/{anna}", patch.RequestUrl);
        }

        [Fact]
        public async Task RunSync_DeletesMappedEmployee_AndRemovesItsMapping()
        {
            var url = Api.StartStub();
            var team = Api.Team(url);
            var anna = await Api.AddMemberAsync(team, "1", "Anna", "Nowak");
            var host = new Host(Api.Settings(url));
            host.Mappings.SeedMapping(1, anna.ToString());
            host.Add(1, SyncAction.Delete, "Anna", "Nowak");

            var row = Assert.Single(await host.Sync.RunSync());

            Assert.Empty((await team.GetTeamMembersAsync()).Members);
            Assert.Equal(("Usunięto", "Sukces", (Guid?)anna), (row.ActionName, row.StatusName, row.InEwiGuid));
            Assert.False(host.Mappings.ExistsMapping(1));
            // A successful delete removes the mapping and records id 1 as deleted.
            Assert.Equal("1", host.Mappings.GetDeletedIds());
        }

        [Fact]
        public async Task ResultReader_DescribesResultFilledBySynchronizer()
        {
            var url = Api.StartStub();
            var employees = new DelphiEmployeeRepository();
            // Item 2 is added first, yet Describe lists [1] before [2].
            employees.AddItem(new EmployeeSyncItem { IdPracownika = 2, Action = SyncAction.Delete, Imie = "Jan", Nazwisko = "Kowalski" });
            employees.AddItem(new EmployeeSyncItem { IdPracownika = 1, Action = SyncAction.Add, Imie = "Anna", Nazwisko = "Nowak" });
            // Built by hand with a team service, the stores, the settings and a SyncLogWriter,
            // this skips the container and the connection test. The null argument below is the
            // progress callback.
            var synchronizer = new EmployeeSynchronizer(Api.Team(url), employees, new DelphiMappingRepository(),
                Api.Settings(url), new SyncLogWriter(new DelphiSyncLogRepository()));
            var result = new SyncResult();

            // Deleting unmapped id 2 is a skip, which gives pominieto=1.
            await synchronizer.SynchronizeEmployeesAsync(result, null, CancellationToken.None);

            var reader = new DelphiSyncResultReader();
            Assert.Equal("przetworzono=2 utworzono=1 zaktualizowano=0 usunieto=0 pominieto=1 bledy=0" + NL
                + "  [1] Nowak Anna (Add) -> Success: Utworzono" + NL
                + "  [2] Kowalski Jan (Delete) -> Skipped: Pominięto – brak mapowania ID w InEwi" + NL, reader.Describe(result));
            Assert.Equal(0, reader.GetErrorCount(result));
            // A null result gives "brak wyniku" and an error count of -1, which keeps it apart
            // from a result with 0 errors.
            Assert.Equal("brak wyniku", reader.Describe(null));
            Assert.Equal(-1, reader.GetErrorCount(null));
        }
    }
}
