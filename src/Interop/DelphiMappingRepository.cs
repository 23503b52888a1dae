/*
 * Keeps employee-to-InEwi GUID mappings and the ids marked as deleted in memory. There is at most
 * one mapping per employee id because every write goes through IndexOfMapping. SaveMapping inserts
 * or updates, MarkAsDeleted drops the mapping and records the id, and the text getters export both
 * lists. Reset empties them.
 */
namespace Lorvomex.PL.InEwi.Client.Interop
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
    using Lorvomex.PL.InEwi.Client.Models.Sync;

    public class DelphiMappingRepository : IInEwiMappingRepository
    {
        private readonly List<EmployeeMapping> _maps = new List<EmployeeMapping>();
        private readonly List<int> _deleted = new List<int>();

        public void SeedMapping(int idPracownika, string inEwiGuid)
        {
            // new Guid throws on a null or badly formatted string, so seeding fails before
            // anything is stored.
            SaveMapping(idPracownika, new Guid(inEwiGuid));
        }

        public void Reset()
        {
            _maps.Clear();
            _deleted.Clear();
        }

        public string GetMappingsAsText()
        {
            var sb = new StringBuilder();
            foreach (var m in _maps)
            {
                // Writes one line per mapping as id=GUID, in insertion order.
                sb.AppendLine(m.IdPracownika + "=" + m.InEwiGuid);
            }

            return sb.ToString();
        }

        public string GetDeletedIds()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < _deleted.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }

                sb.Append(_deleted[i]);
            }

            return sb.ToString();
        }

        public bool ExistsMapping(int idPracownika) => IndexOfMapping(idPracownika) >= 0;

        public List<EmployeeMapping> GetAllMappings() => _maps;

        public void MarkAsDeleted(int idPracownika)
        {
            var i = IndexOfMapping(idPracownika);
            if (i >= 0)
            {
                _maps.RemoveAt(i);
            }

            // The id is recorded even when no mapping existed, and only once.
            if (!_deleted.Contains(idPracownika))
            {
                _deleted.Add(idPracownika);
            }
        }

        public void SaveMapping(int idPracownika, Guid inEwiGuid)
        {
            var i = IndexOfMapping(idPracownika);
            // An existing mapping is updated in place and keeps its list position; its LastSyncAt
            // is refreshed with local time.
            if (i >= 0)
            {
                _maps[i].InEwiGuid = inEwiGuid;
                _maps[i].LastSyncAt = DateTime.Now;
            }
            else
            {
                _maps.Add(new EmployeeMapping
                {
                    IdPracownika = idPracownika,
                    InEwiGuid = inEwiGuid,
                    LastSyncAt = DateTime.Now
                });
            }
        }

        /// <summary>
        /// Linear search that returns the first index with the given employee id, or -1 if there is
        /// none.
        /// </summary>
        private int IndexOfMapping(int idPracownika)
        {
            for (int i = 0; i < _maps.Count; i++)
            {
                if (_maps[i].IdPracownika == idPracownika)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
