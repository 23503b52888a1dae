/*
 * Declares storage for links between an integer employee key and an InEwi Guid: read all links,
 * save one pair, check whether a key exists, and mark a key deleted.
 */
using System;
using System.Collections.Generic;
using Lorvomex.PL.InEwi.Client.Models.Sync;

namespace Lorvomex.PL.InEwi.Client.Interfaces.Repositories
{
    /// <summary>
    /// Repozytorium mapowań IdPracownika ↔ InEwiGuid.
    /// </summary>
    public interface IInEwiMappingRepository
    {
        List<EmployeeMapping> GetAllMappings();
        void SaveMapping(int idPracownika, Guid inEwiGuid);
        bool ExistsMapping(int idPracownika);
        void MarkAsDeleted(int idPracownika);
    }
}
