using System.Collections.Generic;
using Lorvomex.PL.InEwi.Client.Models.Sync;

namespace Lorvomex.PL.InEwi.Client.Interfaces.Repositories
{
    /// <summary>
    /// Repozytorium pracowników dla synchronizacji InEwi.
    /// </summary>
    public interface IInEwiEmployeeRepository
    {
        /// <summary>
        /// Pobiera pracowników do synchronizacji z InEwi.
        /// </summary>
        List<EmployeeSyncItem> GetEmployeesToSync();

        /// <summary>
        /// Oznacza pracowników jako przesłanych do InEwi.
        /// </summary>
        void MarkAsExported(IEnumerable<int> idPracownikaList);
    }
}
