/*
 * Tests TestConnection and TestConnectionAsync of InEwiConnectionService, and the add, list,
 * update and delete calls of InEwiTeamService, against the replacement API started in-process by
 * Api.StartStub. Each test starts its own replacement with an empty team, so members added in one
 * test are never seen by another. The team test runs add, each list filter, a partial update and a
 * delete in sequence on the same team. The last test checks that the replacement's 400 validation
 * answers for a duplicate custom id or e-mail arrive as InEwiApiException with a translated
 * message.
 */
using System.Net;
using Lorvomex.PL.InEwi.Client.Http;
using Lorvomex.PL.InEwi.Client.Interop;
using Lorvomex.PL.InEwi.Client.Models.Request;
using Lorvomex.PL.InEwi.Client.Models.Response;
using Lorvomex.PL.InEwi.Client.Services.Api;
using Xunit;

namespace Lorvomex.PL.InEwi.Client.Tests
{
    /// <summary>
    /// The connection test and the team calls against the InEwi replacement.
    /// </summary>
    public class ConnectionAndTeamTests
    {
        /// <summary>
        /// Sorting makes the comparisons independent of the order in which the API lists members.
        /// </summary>
        private static string[] Ids(ListTeamResponse response) =>
            response.Members.Select(m => m.CustomEmployeeId).OrderBy(id => id).ToArray();

        [Fact]
        public async Task ConnectionTest_RightKey_WrongKey_NoServer()
        {
            var url = Api.StartStub();
            // One service is re-initialized three times below, switching between the right key, a
            // wrong key and an address nothing listens on.
            var connection = new InEwiConnectionService(new DelphiSyncLogRepository());

            connection.Initialize(Api.Settings(url));
            Assert.True(connection.TestConnection(out var noError));
            // A passing test reports an empty string, not null, as its error text.
            Assert.Equal(string.Empty, noError);
            Assert.True(await connection.TestConnectionAsync());

            // The replacement answers 401 to any key other than Api.Key.
            connection.Initialize(Api.Settings(url, "wrong-key"));
            Assert.False(connection.TestConnection(out var denied));
            Assert.StartsWith("Blad autoryzacji", denied);
            Assert.False(await connection.TestConnectionAsync());

            // FreeUrl gives a port whose listener is already stopped, so the connection is refused
            // and the error text begins with the exception type name.
            connection.Initialize(Api.Settings(Api.FreeUrl()));
            Assert.False(connection.TestConnection(out var unreachable));
            Assert.StartsWith("HttpRequestException", unreachable);
        }

        [Fact]
        public async Task SyncServiceConnectionTest_ReadsSettingsRepository()
        {
            // With null settings nothing is saved, so the sync service's test throws
            // InvalidOperationException. After settings are saved into the same store the next
            // call passes, which shows the sync service reads the store when called, not when
            // built.
            var host = new Host(null);
            await Assert.ThrowsAsync<InvalidOperationException>(() => host.Sync.TestConnectionAsync());

            host.Settings.SaveSettings(Api.Settings(Api.StartStub()));
            Assert.True(await host.Sync.TestConnectionAsync());
        }

        [Fact]
        public async Task TeamCalls_Add_ListWithEachFilter_Update_Delete()
        {
            var team = Api.Team(Api.StartStub());
            var tag = Guid.NewGuid();
            await team.AddTeamMemberAsync(new AddTeamMemberRequest
            {
                FirstName = "Anna", Surname = "Nowak", Email = "anna@firma.pl", RoleId = "employee",
                TagsIds = new List<Guid> { tag }, CustomEmployeeId = "1"
            });
            // Jan gets no e-mail, role or tags, which leaves only Anna matching the tag filter
            // below.
            await team.AddTeamMemberAsync(new AddTeamMemberRequest { FirstName = "Jan", Surname = "Kowalski", CustomEmployeeId = "2" });

            var anna = Assert.Single((await team.GetTeamMembersAsync()).Members, m => m.CustomEmployeeId == "1");
            Assert.Equal(("Anna", "Nowak", "anna@firma.pl", "employee"), (anna.FirstName, anna.Surname, anna.Email, anna.RoleId));
            // The replacement creates every member active and not hidden, so isActive:true and
            // isHidden:false return both members and the opposite values return none.
            Assert.True(anna.IsActive && !anna.IsHidden);
            Assert.Equal(new[] { "1", "2" }, Ids(await team.GetTeamMembersAsync(isActive: true)));
            Assert.Empty(Ids(await team.GetTeamMembersAsync(isActive: false)));
            Assert.Equal(new[] { "1", "2" }, Ids(await team.GetTeamMembersAsync(isHidden: false)));
            Assert.Empty(Ids(await team.GetTeamMembersAsync(isHidden: true)));
            // A member matches when it carries any of the listed tags, so a random GUID plus
            // Anna's tag still finds Anna alone.
            Assert.Equal(new[] { "1" }, Ids(await team.GetTeamMembersAsync(tagsIds: new List<Guid> { Guid.NewGuid(), tag })));
            // The replacement's search is a case-insensitive substring match over first name,
            // surname and e-mail, so "kowal" finds Kowalski.
            Assert.Equal(new[] { "2" }, Ids(await team.GetTeamMembersAsync(search: "kowal")));

            // Only FirstName is sent. Fields left null keep their old values, so surname, e-mail
            // and Id must come back unchanged.
            await team.UpdateTeamMemberAsync(anna.Id, new UpdateTeamMemberRequest { FirstName = "Ania" });
            var updated = Assert.Single((await team.GetTeamMembersAsync(search: "Ania")).Members);
            Assert.Equal((anna.Id, "Nowak", "anna@firma.pl"), (updated.Id, updated.Surname, updated.Email));

            await team.DeleteTeamMemberAsync(anna.Id);
            Assert.Equal(new[] { "2" }, Ids(await team.GetTeamMembersAsync()));
        }

        [Fact]
        public async Task TeamCalls_DuplicateIdOrEmail_RaiseApiExceptionWithPolishMessage()
        {
            var team = Api.Team(Api.StartStub());
            await Api.AddMemberAsync(team, "1", "Anna", "Nowak", "anna@firma.pl");
            // Jan shares Anna's surname on purpose. Only custom id and e-mail must be unique, so
            // this add succeeds.
            var jan = await Api.AddMemberAsync(team, "2", "Jan", "Nowak");

            // Reusing custom id "1" with otherwise valid fields isolates the uniqueness rule.
            var duplicateId = await Assert.ThrowsAsync<InEwiApiException>(() => team.AddTeamMemberAsync(
                new AddTeamMemberRequest { FirstName = "Ewa", Surname = "Nowak", CustomEmployeeId = "1" }));
            Assert.Equal(HttpStatusCode.BadRequest, duplicateId.StatusCode);
            Assert.Equal("Błąd walidacji: customEmployeeId: Pracownik o tym identyfikatorze już istnieje w InEwi", duplicateId.Message);

            // The replacement checks e-mail uniqueness against every other member, so an update
            // can trip it just as an add can.
            var duplicateEmail = await Assert.ThrowsAsync<InEwiApiException>(() => team.UpdateTeamMemberAsync(
                jan, new UpdateTeamMemberRequest { Email = "anna@firma.pl" }));
            Assert.Equal(HttpStatusCode.BadRequest, duplicateEmail.StatusCode);
            Assert.Equal("Błąd walidacji: email: Podany adres e-mail jest już używany przez innego pracownika w InEwi", duplicateEmail.Message);
        }
    }
}
