/*
 * Calls the employee, mapping and log stores directly, without the container or the API, to pin
 * down how they treat null input, repeated ids, mapping replacement and deletion, and how they
 * format their text output.
 */
using Lorvomex.PL.InEwi.Client.Interop;
using Lorvomex.PL.InEwi.Client.Models.Sync;
using Xunit;

namespace Lorvomex.PL.InEwi.Client.Tests
{
    /// <summary>
    /// The four host stores of src/Interop, called as the host calls them.
    /// </summary>
    public class HostStoreTests
    {
        /// <summary>
        /// The stores end each text line with Environment.NewLine, so the expected strings are
        /// built with it.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        [Fact]
        public void EmployeeStore_DropsNullItem_AndExportsEachIdOnce()
        {
            var store = new DelphiEmployeeRepository();
            store.AddItem(new EmployeeSyncItem { IdPracownika = 1 });
            // The null item is dropped, which leaves the count at 1.
            store.AddItem(null);
            // Each id is kept once, in first-seen order: 7,3,7 followed by 3,5 gives "7,3,5".
            store.MarkAsExported(new[] { 7, 3, 7 });
            store.MarkAsExported(new[] { 3, 5 });

            Assert.Equal(1, store.GetItemCount());
            Assert.Equal("7,3,5", store.GetExportedIds());
        }

        [Fact]
        public void MappingStore_KeepsOneMappingPerId_AndTracksDeletedIds()
        {
            var store = new DelphiMappingRepository();
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            store.SeedMapping(1, Guid.NewGuid().ToString());
            store.SeedMapping(2, first.ToString());
            // SaveMapping on an id that is already seeded replaces its GUID instead of adding a
            // second line for id 1.
            store.SaveMapping(1, second);
            Assert.Equal($"1={second}{NL}2={first}{NL}", store.GetMappingsAsText());

            // MarkAsDeleted records each id once, even id 9 which has no mapping, and removes the
            // mapping of id 2.
            store.MarkAsDeleted(2);
            store.MarkAsDeleted(9);
            store.MarkAsDeleted(2);
            Assert.Equal("2,9", store.GetDeletedIds());
            Assert.False(store.ExistsMapping(2));
            Assert.Equal($"1={second}{NL}", store.GetMappingsAsText());
            // SeedMapping parses its text as a GUID, so non-GUID text throws FormatException.
            Assert.Throws<FormatException>(() => store.SeedMapping(3, "nie-guid"));
        }

        [Fact]
        public void LogStore_FormatsLines_KeepsLastSummary_AndFiltersFromDate()
        {
            var store = new DelphiSyncLogRepository();
            var at = new DateTime(2024, 1, 2, 10, 0, 0);
            store.LogEntry(new SyncLogEntry { Timestamp = at.AddSeconds(-1), Level = "Info", Message = "start" });
            store.LogEntry(new SyncLogEntry { Timestamp = at, Level = "Error", Message = "błąd", IdPracownika = 7 });
            store.LogEntry(null);
            // Only the last non-null result is kept. The second replaces the first, and the null
            // one is ignored rather than clearing it.
            store.SaveSyncResult(new SyncResult { TotalProcessed = 9 });
            store.SaveSyncResult(new SyncResult { TotalProcessed = 3, Created = 1, Updated = 1, Errors = 1 });
            store.SaveSyncResult(null);

            // Each line has the form "yyyy-MM-dd HH:mm:ss Level: message", with " [id=N]" before
            // the colon when IdPracownika is set. The null entry leaves no line.
            Assert.Equal($"2024-01-02 09:59:59 Info: start{NL}2024-01-02 10:00:00 Error [id=7]: błąd{NL}", store.GetLogAsText());
            Assert.Equal("przetworzono=3 utworzono=1 zaktualizowano=1 usunieto=0 pominieto=0 bledy=1", store.GetResultSummary());
            // The entry stamped exactly at the given time is included, and the one a second
            // earlier is excluded.
            Assert.Equal(new[] { "błąd" }, store.GetLogsFromDate(at).Select(e => e.Message));
        }
    }
}
