/*
 * Wraps the InEwi team endpoints: listing members with optional filters, and adding, updating and
 * deleting a member by Guid. Each method checks initialization and builds a path under
 * /api/v1/team. It then hands the path to a base helper (GetAsync, PostNoContentAsync, PatchAsync
 * or DeleteAsync), which adds retries, logging and error translation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvomex.PL.InEwi.Client.Http;
using Lorvomex.PL.InEwi.Client.Interfaces;
using Lorvomex.PL.InEwi.Client.Models.Request;
using Lorvomex.PL.InEwi.Client.Models.Response;

namespace Lorvomex.PL.InEwi.Client.Services.Api
{
    /// <summary>
    /// Service for managing team members (employees) in InEwi.
    /// </summary>
    public class InEwiTeamService : InEwiHttpClientBase, IInEwiTeamService
    {
        public InEwiTeamService(Interfaces.Repositories.IInEwiSyncLogRepository logRepository)
        {
            SetLogRepository(logRepository);
        }

        public async Task<ListTeamResponse> GetTeamMembersAsync(
            bool? isActive = null,
            bool? isHidden = null,
            List<Guid> tagsIds = null,
            string search = null,
            System.Threading.CancellationToken cancellationToken = default)
        {
            EnsureInitialized();

            // Filters are added only when given, in this order. For example, isActive true, tags A
            // and B and search "Jan K" give
            // "/api/v1/team?isActive=true&tagIds=A&tagIds=B&search=Jan%20K".
            var queryParams = new System.Collections.Generic.List<string>();

            if (isActive.HasValue)
                queryParams.Add($"isActive={isActive.Value.ToString().ToLower()}");

            if (isHidden.HasValue)
                queryParams.Add($"isHidden={isHidden.Value.ToString().ToLower()}");

            if (tagsIds != null && tagsIds.Count > 0)
            {
                foreach (var tag in tagsIds)
                    queryParams.Add($"tagIds={tag}");
            }

            if (!string.IsNullOrWhiteSpace(search))
                queryParams.Add($"search={Uri.EscapeDataString(search)}");

            var url = "/api/v1/team";
            if (queryParams.Count > 0)
                url += "?" + string.Join("&", queryParams);

            return await GetAsync<ListTeamResponse>(url, cancellationToken);
        }

        public async Task AddTeamMemberAsync(
            AddTeamMemberRequest request,
            System.Threading.CancellationToken cancellationToken = default)
        {
            EnsureInitialized();

            // Checked after EnsureInitialized, so an uninitialized service reports that problem
            // first.
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            await PostNoContentAsync("/api/v1/team", request, cancellationToken);
        }

        public async Task DeleteTeamMemberAsync(
            Guid id,
            System.Threading.CancellationToken cancellationToken = default)
        {
            EnsureInitialized();

            // The base DeleteAsync counts a 404 as success, so deleting a member that is already
            // removed does not throw.
            await DeleteAsync($"/api/v1/team/{id}", cancellationToken);
        }

        public async Task UpdateTeamMemberAsync(
            Guid id,
            UpdateTeamMemberRequest request,
            System.Threading.CancellationToken cancellationToken = default)
        {
            EnsureInitialized();

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            await PatchAsync($"/api/v1/team/{id}", request, cancellationToken);
        }
    }
}
