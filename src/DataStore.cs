/*
 * Defines the shapes into which JSON and XML text is read, for use with Newtonsoft.Json and
 * XmlSerializer. The JSON classes use JsonProperty names to map snake_case keys onto properties.
 * The XML classes describe "download" feeds that list files with name, path, url, size and
 * timestamp attributes. The response wrappers pair a message with a data payload and start with
 * empty values, so an absent key leaves a usable object instead of null. XmlHelper turns an XML
 * string into whichever feed type the caller names, and because both feed roots are called
 * "download", that type argument alone decides how a document is read.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace WayfinderConfig
{
    /// <summary>
    /// Project record in which every field, including dates and publish status, is kept as the raw
    /// JSON string, with no parsing into dates or enums.
    /// </summary>
    public class JsonProject
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("logo")]
        public string Logo { get; set; }
        [JsonProperty("banner")]
        public string Banner { get; set; }
        [JsonProperty("wayfinder_version")]
        public string WayfinderVersion { get; set; }
        [JsonProperty("publish_status")]
        public string PublishStatus { get; set; }
        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }
        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }
        [JsonProperty("deleted_by")]
        public string DeletedBy { get; set; }
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }
        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }

        public override string ToString()
        {
            // Joins name and UUID, so Name "Lobby" and UUID "1a2b" give "Lobby - 1a2b"; a null
            // name leaves the text as " - 1a2b".
            return Name + " - " + UUID;
        }
    }

    public class JsonOrganisation
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; }
        [JsonProperty("plus_id")]
        public string PlusID { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("logo")]
        public string Logo { get; set; }
        [JsonProperty("info")]
        public string Info { get; set; }
        /// <summary>
        /// Features, Roles and Projects are public fields rather than properties; Newtonsoft still
        /// fills them through their JsonProperty names, and each stays null when its key is absent.
        /// </summary>
        [JsonProperty("features")]
        public List<JsonFeatures> Features;
        /// <summary>
        /// The demo and reseller flags are held as integers, not booleans.
        /// </summary>
        [JsonProperty("demo")]
        public int IsDemo { get; set; }
        [JsonProperty("demo_expiration_date")]
        public string DemoExpirationDate { get; set; }
        [JsonProperty("reseller")]
        public int IsReseller { get; set; }
        [JsonProperty("website")]
        public string Website { get; set; }
        [JsonProperty("color")]
        public string Color { get; set; }
        [JsonProperty("date_format")]
        public int DateFormat { get; set; }
        /// <summary>
        /// Nullable so that a missing or null parent_id leaves ParentID null rather than zero.
        /// </summary>
        [JsonProperty("parent_id")]
        public int? ParentID { get; set; }
        [JsonProperty("all_roles")]
        public List<JsonRole> Roles;
        [JsonProperty("projects")]
        public List<JsonProject> Projects;

    }

    public class JsonUser
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; }
        [JsonProperty("plus_id")]
        public string PlusID { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("notify")]
        public int Notify { get; set; }
        [JsonProperty("time_zone")]
        public string TimeZone { get; set; }
        [JsonProperty("avatar")]
        public string Avatar { get; set; }
        [JsonProperty("TFA")]
        public int TFA { get; set; }
        [JsonProperty("features")]
        public List<JsonFeatures> Features;
    }

    public class JsonKiosk
    {
        [JsonProperty("id")]
        public string ID { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("node_id")]
        public string NodeID { get; set; }
        [JsonProperty("is_test")]
        public string IsTest { get; set; }
        [JsonProperty("orientation")]
        public string Orientation { get; set; }
        [JsonProperty("project_build")]
        public string ProjectBuild { get; set; }
        [JsonProperty("Wayfinder_version")]
        public string WayfinderVersion { get; set; }
        [JsonProperty("progress")]
        public string Progress { get; set; }
        [JsonProperty("last_contact")]
        public string LastContact { get; set; }
        [JsonProperty("uid")]
        public string UID { get; set; }
        [JsonProperty("plus_id")]
        public string PlusID { get; set; }
        [JsonProperty("ad_id")]
        public string AdID { get; set; }
        [JsonProperty("project_id")]
        public string ProjectID { get; set; }
        [JsonProperty("state")]
        public string State { get; set; }
        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }
        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }
        [JsonProperty("deleted_by")]
        public string DeletedBy { get; set; }
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
        [JsonProperty("modified_at")]
        public string ModifiedAt { get; set; }
        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }
    }

    /// <summary>
    /// Both members start as new empty objects, so reading a reply that lacks the user or
    /// organisation key still leaves them non-null.
    /// </summary>
    public class JsonLoginResponse
    {
        [JsonProperty("user")]
        public JsonUser User { get; set; } = new JsonUser();
        [JsonProperty("organisation")]
        public JsonOrganisation Organization { get; set; } = new JsonOrganisation();
    }

    /// <summary>
    /// The organisation, project and kiosk wrappers follow one pattern: an empty message and an
    /// empty list until deserialisation fills them, so a reply without "data" yields an empty list
    /// rather than null.
    /// </summary>
    public class JsonOrganisationResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; } = "";
        [JsonProperty("data")]
        public List<JsonOrganisation> Organizations { get; set; } = new List<JsonOrganisation>();
    }

    public class JsonProjectResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; } = "";
        [JsonProperty("data")]
        public List<JsonProject> Projects { get; set; } = new List<JsonProject>();
    }

    public class JsonKioskResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; } = "";
        [JsonProperty("data")]
        public List<JsonKiosk> Kiosks { get; set; } = new List<JsonKiosk>();
    }

    /// <summary>
    /// Maps the link payload's keys, including jwt onto CMSToken. The analytics credentials nest
    /// one level deeper, so a JSON path of access_token then value ends up in
    /// credentials.accessToken.value.
    /// </summary>
    public class JsonLinkData
    {
        [JsonProperty("kiosk_password")]
        public string kioskPassword { get; set; }
        [JsonProperty("plus_network_id")]
        public string PlusID { get; set; }
        [JsonProperty("organisation_uuid")]
        public string OrganisationUUID { get; set; }
        [JsonProperty("project_uuid")]
        public string ProjectUUID { get; set; }
        [JsonProperty("jwt")]
        public string CMSToken { get; set; }
        [JsonProperty("wayfinder_analytics_credentials")]
        public JsonLinkDataCredentials credentials { get; set; }
    }

    public class JsonLinkDataCredentials
    {
        [JsonProperty("access_token")]
        public JsonToken accessToken { get; set; }
        [JsonProperty("refresh_token")]
        public JsonToken refreshToken { get; set; }
    }

    public class JsonToken
    {
        [JsonProperty("value")]
        public string value { get; set; }
    }

    public class JsonLinkResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; } = "";
        [JsonProperty("data")]
        public JsonLinkData LinkData { get; set; } = new JsonLinkData();
    }

    /// <summary>
    /// Reads the configs object as a flat dictionary from key to string; usdData stays null if
    /// configs is absent.
    /// </summary>
    public class JsonUSDResponse
    {
        [JsonProperty("configs")]
        public Dictionary<string, string> usdData;
    }

    /// <summary>
    /// Built in code from two integers; serialising it gives an object such as
    /// {"status":1,"progress":50}.
    /// </summary>
    public class JsonStatusMessage
    {
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("progress")]
        public int Progress { get; set; }

        public JsonStatusMessage(int s, int p)
        {
            Status = s;
            Progress = p;
        }
    }

    public class JsonError
    {
        [JsonProperty("error")]
        public string IsError { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    public class JsonStatusResponse
    {
        [JsonProperty("lastpublished")]
        public string LastPublished { get; set; }
        [JsonProperty("lastpublished_date")]
        public string LastPublishedDate { get; set; }
        [JsonProperty("project_build")]
        public int ProjectBuild { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Every argument is optional, so a bare instance holds empty strings and ProjectBuild -1.
        /// </summary>
        public JsonStatusResponse(string lastPub = "", string lastPubDate = "", int projectBuild = -1, string version = "")
        {
            LastPublished = lastPub;
            LastPublishedDate = lastPubDate;
            ProjectBuild = projectBuild;
            Version = version;
        }

        public override string ToString()
        {
            // Doubled braces print literal braces, so the default instance shows as "{, , -1, }"
            // and a filled one as, for example, "{a, b, 7, 2.1}".
            return string.Format("{{{0}, {1}, {2}, {3}}}", LastPublished, LastPublishedDate, ProjectBuild, Version);
        }
    }

    /// <summary>
    /// Empty base type that lets the config feed and the project feed be handled under one type.
    /// </summary>
    public class XmlFeed
    {
    }

    /// <summary>
    /// Expects a root &lt;download&gt; that holds a &lt;configs&gt; element, whose &lt;config&gt;
    /// children each become an XmlFeedAFile.
    /// </summary>
    [XmlRootAttribute(ElementName = "download")]
    public class XmlConfigFeed : XmlFeed
    {
        [XmlArray(ElementName = "configs"), XmlArrayItem(ElementName = "config", Type = typeof(XmlFeedAFile))]
        public XmlFeedAFile[] Configs;
    }

    /// <summary>
    /// Shares the &lt;download&gt; root name with XmlConfigFeed, so either type can read the same
    /// document; the chosen type decides which children are picked up, and XmlSerializer skips
    /// elements it does not know.
    /// </summary>
    [XmlRootAttribute(ElementName="download")]
    public class XmlProjectFeed : XmlFeed
    {
        /// <summary>
        /// XmlElement on an array, unlike the XmlArray members below, reads repeated &lt;models&gt;
        /// elements that sit directly under the root with no wrapper element.
        /// </summary>
        [XmlElement("models")]
        public XmlProjectFeedModels[] models { get; set; }

        [XmlArray("textures"), XmlArrayItem("texture", Type = typeof(XmlFeedAFile))]
        public XmlFeedAFile[] textures { get; set; }

        [XmlArray("xml"), XmlArrayItem("file", Type = typeof(XmlFeedAFile))]
        public XmlFeedAFile[] xml { get; set; }

        [XmlArray("icons"), XmlArrayItem("icon", Type = typeof(XmlFeedAFile))]
        public XmlFeedAFile[] icons { get; set; }
    }

    /// <summary>
    /// model and material have no XML attributes, so they are read as child elements named exactly
    /// after the properties, and each carries its file data as attributes.
    /// </summary>
    public class XmlProjectFeedModels
    {
        public XmlFeedAFile model { get; set; }
        public XmlFeedAFile material { get; set; }
    }

    public class XmlFeedAFile
    {
        /// <summary>
        /// These defaults hold for any attribute missing from the XML, because XmlSerializer runs
        /// this constructor and then sets only the attributes that are present; an entry with just
        /// a name keeps size 0 and timestamp "0".
        /// </summary>
        public XmlFeedAFile()
        {
            name = "";
            download_path = "";
            url = "";
            size = 0;
            timestamp = "0";
        }

        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string download_path { get; set; }

        [XmlAttribute]
        public string url { get; set; }

        /// <summary>
        /// Unsigned, so a negative or non-numeric size attribute makes deserialisation throw rather
        /// than produce a value.
        /// </summary>
        [XmlAttribute]
        public uint size { get; set; }

        [XmlAttribute]
        public string timestamp { get; set; }
    }

    public class XmlHelper
    {
        //Deserialise some new xml from a string
        public static T XmlDeserialise<T>(string input)
        {
            // Builds a serializer for T on each call and reads the whole string. Malformed XML, or
            // a root element that does not match T, makes XmlSerializer throw
            // InvalidOperationException, and this method passes that on to its caller.
            var reader = new System.IO.StringReader(input);
            System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            return (T)deserializer.Deserialize(reader);
        }
    }
}
