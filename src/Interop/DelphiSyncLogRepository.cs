/*
 * Stores sync log entries in memory twice: as objects for date queries and as preformatted text
 * lines for display. It also keeps a one-line summary of the last saved result. Reset empties all
 * three.
 */
namespace Lorvomex.PL.InEwi.Client.Interop
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
    using Lorvomex.PL.InEwi.Client.Models.Sync;

    public class DelphiSyncLogRepository : IInEwiSyncLogRepository
    {
        private readonly List<SyncLogEntry> _entries = new List<SyncLogEntry>();
        private readonly List<string> _lines = new List<string>();
        private string _summary = string.Empty;

        public void Reset()
        {
            _entries.Clear();
            _lines.Clear();
            _summary = string.Empty;
        }

        public string GetLogAsText()
        {
            var sb = new StringBuilder();
            foreach (var line in _lines)
            {
                sb.AppendLine(line);
            }

            return sb.ToString();
        }

        public string GetResultSummary() => _summary;

        public int GetLineCount() => _lines.Count;

        public void SaveSyncResult(SyncResult result)
        {
            if (result == null)
            {
                return;
            }

            // Each save overwrites the previous summary, so only the latest result is kept.
            _summary = string.Format("przetworzono={0} utworzono={1} zaktualizowano={2} usunieto={3} pominieto={4} bledy={5}", result.TotalProcessed, result.Created, result.Updated, result.Deleted, result.Skipped, result.Errors);
        }

        public void LogEntry(SyncLogEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            _entries.Add(entry);
            // The id part appears only when the entry has an employee id. Each line is the
            // timestamp as yyyy-MM-dd HH:mm:ss, the level, an optional [id=N], a colon and the
            // message; for example, level Error, id 7 and message x give "<timestamp> Error
            // [id=7]: x".
            var id = entry.IdPracownika.HasValue ? " [id=" + entry.IdPracownika.Value + "]" : string.Empty;
            _lines.Add(entry.Timestamp.ToString("yyyy-MM-dd HH:mm:ss") + " " + entry.Level + id + ": " + entry.Message);
        }

        public List<SyncLogEntry> GetLogsFromDate(DateTime dateTime)
        {
            var result = new List<SyncLogEntry>();
            foreach (var e in _entries)
            {
                // The comparison is inclusive, so entries stamped exactly at dateTime are
                // returned; results keep insertion order.
                if (e != null && e.Timestamp >= dateTime)
                {
                    result.Add(e);
                }
            }

            return result;
        }

        public void RemoveOldLogs()
        {
        }
    }
}
