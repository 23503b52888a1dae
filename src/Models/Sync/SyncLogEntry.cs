using System;

namespace Lorvomex.PL.InEwi.Client.Models.Sync
{
    /// <summary>
    /// Wpis logu synchronizacji — zapisywany do GT_SYNCHRONIZATION_LOG.
    /// </summary>
    public class SyncLogEntry
    {
        /// <summary>
        /// Data i czas wpisu
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Poziom: "Info", "Warning", "Error"
        /// </summary>
        public string Level { get; set; }

        /// <summary>
        /// Treść wpisu loga
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// ID pracownika (jeśli wpis dotyczy konkretnego pracownika)
        /// </summary>
        public int? IdPracownika { get; set; }

        /// <summary>
        /// Metoda HTTP: "GET", "POST", "PATCH", "DELETE"
        /// </summary>
        public string HttpMethod { get; set; }

        /// <summary>
        /// URL zapytania HTTP
        /// </summary>
        public string RequestUrl { get; set; }

        /// <summary>
        /// Ciało zapytania HTTP (null gdy brak)
        /// </summary>
        public string RequestBody { get; set; }

        /// <summary>
        /// HTTP status code
        /// </summary>
        public int? HttpStatusCode { get; set; }

        /// <summary>
        /// Ciało odpowiedzi (null gdy brak)
        /// </summary>
        public string ResponseBody { get; set; }
    }
}
