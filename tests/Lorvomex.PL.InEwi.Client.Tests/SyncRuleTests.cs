/*
 * Runs RunSync through Host against the replacement API and checks the returned rows, the logged
 * HTTP calls, the mapping store and the exported ids for five edge cases. The cases are records
 * failing validation, a POST answered 400, resolving a new member's GUID by name, a PATCH answered
 * 404, and a wrong API key. Rows flattens each row to "id|action|status|description", so a whole
 * run compares as one array.
 */
using System.Net;
using Lorvomex.PL.InEwi.Client.Http;
using Lorvomex.PL.InEwi.Client.Models.Request;
using Lorvomex.PL.InEwi.Client.Models.Sync;
using Xunit;

namespace Lorvomex.PL.InEwi.Client.Tests
{
    /// <summary>
    /// The rules RunSync rests on: validation, the POST-400 fallback, the GUID resolve, PATCH 404,
    /// a wrong API key, and which rows mark an employee exported.
    /// </summary>
    public class SyncRuleTests
    {
        private static readonly string NL = Environment.NewLine;

        private static string[] Rows(List<SyncDisplayItem> rows) =>
            rows.Select(r => $"{r.IdPracownika}|{r.ActionName}|{r.StatusName}|{r.Description}").ToArray();

        /// <summary>
        /// Only entries carrying an HttpMethod are HTTP calls. Their Message has the form "METHOD
        /// url → status".
        /// </summary>
        private static string[] HttpCalls(Host host) =>
            host.Log.GetLogsFromDate(DateTime.MinValue).Where(e => e.HttpMethod != null).Select(e => e.Message).ToArray();

        [Fact]
        public async Task RunSync_InvalidRecordsAreNotSent_AndOnlySkippedOrSuccessRowsMarkExported()
        {
            var url = Api.StartStub();
            // roleId null leaves no default role, so every add or update that reaches validation
            // fails on roleId.
            var host = new Host(Api.Settings(url, roleId: null));
            host.Mappings.SeedMapping(2, Guid.NewGuid().ToString());
            // "A" has 1 character and the surname 51, both outside the 2–50 range.
            host.Add(1, SyncAction.Add, "A", new string('x', 51));
            host.Add(2, SyncAction.Update, "Jan", "Kowalski");
            // Id 3 has no mapping, and its row reports the missing mapping as a skip rather than
            // the role error.
            host.Add(3, SyncAction.Update, "E", "W");

            var rows = await host.Sync.RunSync();

            Assert.Equal(new[]
            {
                "1|Błąd dodawania|Błąd|firstName: wymagane 2-50 znaków; surname: wymagane 2-50 znaków; roleId: nie skonfigurowano domyślnej roli",
                "2|Błąd aktualizacji|Błąd|roleId: nie skonfigurowano domyślnej roli",
                "3|Aktualizacja pominięta|Pominięto|Pominięto – brak mapowania ID w InEwi"
            }, Rows(rows));
            // Only GET calls are logged and the team stays empty, so no invalid record was sent.
            Assert.All(HttpCalls(host), call => Assert.StartsWith("GET ", call));
            Assert.Empty((await Api.Team(url).GetTeamMembersAsync()).Members);
            // Only the skipped row 3 is marked exported; the two error rows are not.
            Assert.Equal("3", host.Employees.GetExportedIds());
        }

        [Fact]
        public async Task RunSync_Post400_FallsBackToCustomIdSearch()
        {
            var url = Api.StartStub();
            var team = Api.Team(url);
            var existing = await Api.AddMemberAsync(team, "1", "Anna", "Nowak");
            await Api.AddMemberAsync(team, "9", "Ewa", "Wiśniewska", "zajety@firma.pl");
            var host = new Host(Api.Settings(url));
            // Custom id 1 already exists, so the POST gets 400. The sync then finds the member by
            // custom id, maps it and reports a skip.
            host.Add(1, SyncAction.Add, "Anna", "Nowak");
            // The taken e-mail also gets 400. No member has custom id 2, so the fallback finds
            // nothing and the row is an error.
            host.Add(2, SyncAction.Add, "Jan", "Kowalski", "zajety@firma.pl");

            var rows = await host.Sync.RunSync();

            Assert.Equal(new[]
            {
                "1|Pominięto|Pominięto|Już istniał w InEwi – zaktualizowano mapping (fallback po 400)",
                "2|Błąd dodawania|Błąd|Błąd tworzenia: Błąd walidacji: email: Podany adres e-mail jest już używany przez innego pracownika w InEwi"
            }, Rows(rows));
            Assert.Equal(existing, rows[0].InEwiGuid);
            Assert.Equal($"1={existing}{NL}", host.Mappings.GetMappingsAsText());
            // Only the fallback-mapped id 1 counts as exported.
            Assert.Equal("1", host.Employees.GetExportedIds());
        }

        [Fact]
        public async Task RunSync_ResolvesGuidByUniqueName_AndRefusesAmbiguousName()
        {
            var url = Api.StartStub();
            var team = Api.Team(url);
            // This member keeps custom id "x" and later makes a second Jan Kowalski.
            await Api.AddMemberAsync(team, "x", "Jan", "Kowalski");
            var host = new Host(Api.Settings(url));
            host.Add(10, SyncAction.Add, "Ola", "Nowak");
            host.Add(11, SyncAction.Add, "Jan", "Kowalski");

            // Before the resolve, the custom ids the POSTs stored are replaced, as by an API that
            // didn't keep them, so the members can be found by name only.
            var rows = await host.Sync.RunSync(message =>
            {
                // The callback is a synchronous Action<string>, so the renaming runs to completion
                // through GetAwaiter().GetResult() before the sync continues.
                if (message.StartsWith("Rozwiązywanie"))
                {
                    Task.Run(async () =>
                    {
                        foreach (var m in (await team.GetTeamMembersAsync()).Members.Where(m => m.CustomEmployeeId != "x"))
                            await team.UpdateTeamMemberAsync(m.Id, new UpdateTeamMemberRequest { CustomEmployeeId = "inny-" + m.CustomEmployeeId });
                    }).GetAwaiter().GetResult();
                }
            });

            // Ola's name is unique and resolves. Id 11 now matches two Jan Kowalskis and is
            // refused.
            var ola = Assert.Single((await team.GetTeamMembersAsync(search: "Ola")).Members).Id;
            Assert.Equal(new[]
            {
                "10|Dodano|Sukces|Utworzono",
                "11|Błąd dodawania|Błąd|Niejednoznaczne dopasowanie (≥2 osoby o tym samym imieniu i nazwisku) – wymagane ręczne mapowanie"
            }, Rows(rows));
            // Only the resolved id 10 gets a mapping.
            Assert.Equal($"10={ola}{NL}", host.Mappings.GetMappingsAsText());
        }

        [Fact]
        public async Task RunSync_Patch404_RemovesTheMapping()
        {
            var host = new Host(Api.Settings(Api.StartStub()));
            // The random GUID names no member, so the PATCH gets 404 and the mapping is removed
            // without marking the employee exported.
            host.Mappings.SeedMapping(1, Guid.NewGuid().ToString());
            host.Add(1, SyncAction.Update, "Anna", "Nowak");

            var rows = await host.Sync.RunSync();

            Assert.Equal(new[] { "1|Błąd aktualizacji|Błąd|Pracownik nie istnieje w InEwi (404) – mapowanie usunięte" }, Rows(rows));
            Assert.False(host.Mappings.ExistsMapping(1));
            Assert.Equal(string.Empty, host.Employees.GetExportedIds());
        }

        [Fact]
        public async Task RunSync_WrongApiKey_StopsBeforeAnyEmployeeIsSent()
        {
            var url = Api.StartStub();
            var host = new Host(Api.Settings(url, "wrong-key"));
            host.Add(1, SyncAction.Add, "Anna", "Nowak");

            // The first call, the connection check GET, gets 401. The sync throws there, before
            // any POST.
            var ex = await Assert.ThrowsAsync<InEwiApiException>(() => host.Sync.RunSync());

            Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
            Assert.Equal(new[] { $"GET {url}/api/v1/team?isActive=true → 401" }, HttpCalls(host));
            Assert.Contains("Error: Test połączenia zakończony niepowodzeniem – nieprawidłowy klucz API lub serwer niedostępny", host.Log.GetLogAsText());
            Assert.Empty((await Api.Team(url).GetTeamMembersAsync()).Members);
        }
    }
}
