/*
 * JSON body for the PATCH of a team member, with the same fields as the add request. With default
 * serializer settings, unset properties are written as explicit nulls rather than omitted.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lorvomex.PL.InEwi.Client.Models.Request
{
    public class UpdateTeamMemberRequest
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("tagIds")]
        public List<Guid> TagsIds { get; set; }

        [JsonProperty("roleId")]
        public string RoleId { get; set; }

        [JsonProperty("customEmployeeId")]
        public string CustomEmployeeId { get; set; }

        [JsonProperty("defaultWorkPositionId")]
        public Guid? DefaultWorkPositionId { get; set; }
    }
}
