/*
 * Holds two in-memory lists: the employees to synchronize and the ids marked as exported. AddItem
 * fills the first, MarkAsExported fills the second, and GetExportedIds turns the second into text.
 * Reset empties both, so each run starts clean.
 */
namespace Lorvomex.PL.InEwi.Client.Interop
{
    using System.Collections.Generic;
    using System.Text;
    using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
    using Lorvomex.PL.InEwi.Client.Models.Sync;

    public class DelphiEmployeeRepository : IInEwiEmployeeRepository
    {
        private readonly List<EmployeeSyncItem> _items = new List<EmployeeSyncItem>();
        private readonly List<int> _exported = new List<int>();

        public void AddItem(EmployeeSyncItem item)
        {
            // Null items are dropped silently.
            if (item != null)
            {
                _items.Add(item);
            }
        }

        public void Reset()
        {
            _items.Clear();
            _exported.Clear();
        }

        public int GetItemCount() => _items.Count;

        /// <summary>
        /// Ids are joined by commas in the order they were first marked, so 3 then 7 gives "3,7";
        /// an empty list gives an empty string.
        /// </summary>
        public string GetExportedIds()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < _exported.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }

                sb.Append(_exported[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller show up here.
        /// </summary>
        public List<EmployeeSyncItem> GetEmployeesToSync() => _items;

        public void MarkAsExported(IEnumerable<int> idPracownikaList)
        {
            if (idPracownikaList == null)
            {
                return;
            }

            foreach (var id in idPracownikaList)
            {
                // Duplicates are ignored, so each id appears once however often it is marked.
                if (!_exported.Contains(id))
                {
                    _exported.Add(id);
                }
            }
        }
    }
}
