/*
 * Turns a SyncResult into multi-line text: one line of counters, then one indented line per item
 * with id, surname, first name, action, status and message.
 */
namespace Lorvomex.PL.InEwi.Client.Interop
{
    using System.Text;
    using Lorvomex.PL.InEwi.Client.Models.Sync;

    public class DelphiSyncResultReader
    {
        public string Describe(SyncResult result)
        {
            // A null result yields a fixed text instead of throwing.
            if (result == null)
            {
                return "brak wyniku";
            }

            var sb = new StringBuilder();
            sb.AppendLine(string.Format("przetworzono={0} utworzono={1} zaktualizowano={2} usunieto={3} pominieto={4} bledy={5}", result.TotalProcessed, result.Created, result.Updated, result.Deleted, result.Skipped, result.Errors));
            if (result.Items != null)
            {
                foreach (var item in result.Items)
                {
                    sb.AppendLine(string.Format("  [{0}] {1} {2} ({3}) -> {4}: {5}", item.IdPracownika, item.Nazwisko, item.Imie, item.Action, item.Status, item.Message));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// -1 marks a missing result, which is distinct from a result with zero errors.
        /// </summary>
        public int GetErrorCount(SyncResult result) => result != null ? result.Errors : -1;
    }
}
