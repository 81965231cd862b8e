/*
 * Json.NET data classes that map the server's JSON keys, named in JsonProperty attributes, onto
 * string properties for error messages, features and roles.
 */
using Newtonsoft.Json;

namespace WayfinderConfig
{
    public class JsonErrorMessage
    {
        [JsonProperty("message")]
        public string message { get; set; }
    }

    public class JsonFeatures
    {
         [JsonProperty("id")]
         public string ID { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Maps the snake_case keys of a role entry to PascalCase properties; organisation_id and the
    /// created, updated and deleted values are all held as strings.
    /// </summary>
    public class JsonRole
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("organisation_id")]
        public string OrganisationID { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }
    }
}
