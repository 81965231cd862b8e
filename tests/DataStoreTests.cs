/*
 * Feeds literal JSON shaped like the CMS replies to Newtonsoft.Json and checks that each reply
 * class maps the snake_case fields to its properties. The cases cover null parents and PLUS ids,
 * the nested link credentials, the USD configs dictionary, and replies that carry only a message.
 * No state is shared, so the tests stand alone.
 */
using Newtonsoft.Json;
using Xunit;

namespace WayfinderConfig.Tests
{
    /// <summary>
    /// CMS replies shaped as Communications reads them, parsed the way it parses them.
    /// </summary>
    public class DataStoreTests
    {
        [Fact]
        public void Organisations_ParseWithAndWithoutParent()
        {
            // A JSON null parent_id stays null and 7 comes through as 7, so ParentID has to be a
            // nullable number.
            var reply = JsonConvert.DeserializeObject<JsonOrganisationResponse>(
                @"{""message"": ""Organisations found"", ""data"": [
                    {""uuid"": ""org-1"", ""name"": ""Harbour City Council"", ""parent_id"": null},
                    {""uuid"": ""org-2"", ""name"": ""Riverside Hospital"", ""parent_id"": 7}]}");

            Assert.Equal("Organisations found", reply.Message);
            Assert.Equal(2, reply.Organizations.Count);
            Assert.Equal("org-1", reply.Organizations[0].UUID);
            Assert.Equal("Harbour City Council", reply.Organizations[0].Name);
            Assert.Null(reply.Organizations[0].ParentID);
            Assert.Equal(7, reply.Organizations[1].ParentID);
        }

        [Fact]
        public void Projects_ParseUuidAndName()
        {
            var reply = JsonConvert.DeserializeObject<JsonProjectResponse>(
                @"{""message"": ""Projects found"", ""data"": [{""uuid"": ""proj-1"", ""name"": ""Central Library""}]}");

            Assert.Equal("proj-1", reply.Projects[0].UUID);
            // ToString is expected to give the name, then " - ", then the uuid.
            Assert.Equal("Central Library - proj-1", reply.Projects[0].ToString());
        }

        [Fact]
        public void Kiosks_ParseWithAndWithoutPlusId()
        {
            // plus_id is null for a kiosk that has not been linked; a linked one carries a value
            // like the stub server's, which is "PN" followed by ten hex digits made from five
            // random bytes.
            var reply = JsonConvert.DeserializeObject<JsonKioskResponse>(
                @"{""message"": ""Kiosks found"", ""data"": [
                    {""id"": ""1001"", ""name"": ""Library Entrance"", ""description"": ""Ground floor"", ""plus_id"": null},
                    {""id"": ""1003"", ""name"": ""Library Lift Lobby"", ""description"": ""Second floor"", ""plus_id"": ""PN4F2A9C71E3""}]}");

            Assert.Equal("1001", reply.Kiosks[0].ID);
            Assert.Equal("Ground floor", reply.Kiosks[0].Description);
            Assert.Null(reply.Kiosks[0].PlusID);
            Assert.Equal("PN4F2A9C71E3", reply.Kiosks[1].PlusID);
        }

        [Fact]
        public void LinkReply_FillsEveryFieldThatTheLinkAndRegistryStepsRead()
        {
            // This is the shape of the stub server's link reply: kiosk_password, jwt and
            // wayfinder_analytics_credentials land in kioskPassword, CMSToken and credentials, and
            // each of the credentials' tokens holds a value.
            var reply = JsonConvert.DeserializeObject<JsonLinkResponse>(
                @"{""message"": ""Kiosk linked"", ""data"": {""kiosk_password"": ""E18335E6B345"", ""plus_network_id"": ""PNC9D039C126"",
                    ""organisation_uuid"": ""org-1"", ""project_uuid"": ""proj-1"", ""jwt"": ""cms-token"",
                    ""wayfinder_analytics_credentials"": {""access_token"": {""value"": ""access""}, ""refresh_token"": {""value"": ""refresh""}}}}");

            Assert.Equal("E18335E6B345", reply.LinkData.kioskPassword);
            Assert.Equal("PNC9D039C126", reply.LinkData.PlusID);
            Assert.Equal("org-1", reply.LinkData.OrganisationUUID);
            Assert.Equal("proj-1", reply.LinkData.ProjectUUID);
            Assert.Equal("cms-token", reply.LinkData.CMSToken);
            Assert.Equal("access", reply.LinkData.credentials.accessToken.value);
            Assert.Equal("refresh", reply.LinkData.credentials.refreshToken.value);
        }

        [Fact]
        public void LinkReply_WithAnErrorOnlyLeavesTheCheckedFieldsNull()
        {
            // With no data key, LinkData must still be an object, since the asserts read its
            // fields directly and would throw on null; only PlusID and CMSToken are checked.
            var reply = JsonConvert.DeserializeObject<JsonLinkResponse>(@"{""message"": ""Kiosk is already linked""}");

            Assert.Equal("Kiosk is already linked", reply.Message);
            Assert.Null(reply.LinkData.PlusID);
            Assert.Null(reply.LinkData.CMSToken);
        }

        [Fact]
        public void UsdReply_ParsesTheConfigs()
        {
            // The configs object becomes the usdData dictionary, keyed by the same names that the
            // stub server's /wfk/usd reply uses.
            var reply = JsonConvert.DeserializeObject<JsonUSDResponse>(@"{""configs"": {""kiosk_id"": ""1001"", ""project_name"": ""Central Library""}}");

            Assert.Equal("1001", reply.usdData["kiosk_id"]);
            Assert.Equal("Central Library", reply.usdData["project_name"]);
        }

        [Fact]
        public void ReplyWithoutData_GivesAnEmptyList()
        {
            // Assert.Empty throws on null, so these pass only if the lists exist when the reply
            // has no data key.
            Assert.Empty(JsonConvert.DeserializeObject<JsonOrganisationResponse>(@"{""message"": ""None""}").Organizations);
            Assert.Empty(JsonConvert.DeserializeObject<JsonKioskResponse>(@"{""message"": ""None""}").Kiosks);
        }
    }
}
