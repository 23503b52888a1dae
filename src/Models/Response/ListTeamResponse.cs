/*
 * Shape of the GET team response: a members array. Its items carry the same fields as the add and
 * update requests, plus the member Guid and the isActive and isHidden flags.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lorvomex.PL.InEwi.Client.Models.Response
{
    public class ListTeamResponse
    {
        [JsonProperty("members")]
        public List<TeamMemberItemResponse> Members { get; set; }
    }

    public class TeamMemberItemResponse
    {
        /// <summary>
        /// Id, IsActive and IsHidden are non-nullable, so when they are missing from the JSON they
        /// deserialize to Guid.Empty and false.
        /// </summary>
        [JsonProperty("id")]
        public System.Guid Id { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("customEmployeeId")]
        public string CustomEmployeeId { get; set; }

        [JsonProperty("tagIds")]
        public List<System.Guid> TagsIds { get; set; }

        [JsonProperty("roleId")]
        public string RoleId { get; set; }

        [JsonProperty("defaultWorkPositionId")]
        public System.Guid? DefaultWorkPositionId { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }
    }
}
