namespace Lorvomex.PL.InEwi.Client.Models.Sync
{
    /// <summary>
    /// Reprezentuje pozycję pracownika do synchronizacji z InEwi.
    /// </summary>
    public class EmployeeSyncItem
    {
        /// <summary>
        /// ID_PRACOWNIKA z KadryPlace
        /// </summary>
        public int IdPracownika { get; set; }

        public string Imie { get; set; }
        public string Nazwisko { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Tells the sync which team call this employee needs: add, update or delete.
        /// </summary>
        public SyncAction Action { get; set; }

        /// <summary>
        /// Nazwa działu zatrudnienia (do mapowania na TagsIds w InEwi).
        /// </summary>
        public string NazwaDzialu { get; set; }
    }
}
