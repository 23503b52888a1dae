using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvomex.PL.InEwi.Client.Configuration;
using Lorvomex.PL.InEwi.Client.Models.Request;
using Lorvomex.PL.InEwi.Client.Models.Response;

namespace Lorvomex.PL.InEwi.Client.Interfaces
{
    /// <summary>
    /// Service interface for managing team members (employees) in InEwi.
    /// </summary>
    public interface IInEwiTeamService
    {
        /// <summary>
        /// Initializes the service with connection settings.
        /// </summary>
        void Initialize(InEwiConnectionSettings settings);

        /// <summary>
        /// Gets team members, optionally filtered by active status, hidden status, tags, and search.
        /// </summary>
        Task<ListTeamResponse> GetTeamMembersAsync(
            bool? isActive = null,
            bool? isHidden = null,
            List<Guid> tagsIds = null,
            string search = null,
            System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Adds a new team member (employee) to InEwi.
        /// </summary>
        Task AddTeamMemberAsync(AddTeamMemberRequest request, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a team member by InEwi GUID.
        /// </summary>
        Task DeleteTeamMemberAsync(Guid id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an existing team member in InEwi.
        /// </summary>
        Task UpdateTeamMemberAsync(
            Guid id,
            UpdateTeamMemberRequest request,
            System.Threading.CancellationToken cancellationToken = default);
    }
}
