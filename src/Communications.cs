/*
 * Runs a step-by-step kiosk setup against the CMS web API and then records the result in the local
 * machine registry. Login captures an authorization token that AddAuthorisation attaches to later
 * requests. RequestOrganisations, RequestProjects and RequestKiosks each fill a list whose names
 * the caller reads through the Get methods and picks from through the Set methods, and each
 * request builds its URL from the UUID of the item picked in the step before. RequestKioskLink
 * posts the three selections, keeps the link response and writes its tokens. FinalStep then
 * fetches the USD file and writes the kiosk's settings and encoded password into the registry. The
 * selections, token and link response are instance state shared by these steps, so the steps must
 * run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Web;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace WayfinderConfig
{
    /// <summary>
    /// Endpoint paths, registry value names and the kiosk filter flag are static and so shared by
    /// every instance. The token, fetched lists, selections and link response belong to each
    /// instance.
    /// </summary>
    public class Communications : CommunicationsBase
    {
        /// <summary>
        /// The constructor reloads these path and file name settings along with the endpoints.
        /// </summary>
        private static string FilePathUSD = "";
        private static string FilenameUSD = "USD.XML";
        private static string FilenameSavedStatus = "SavedStatus.json";
        private static string FilePathRoot = "";

        /// <summary>
        /// The login body's {0} and {1} take the JSON-escaped username and password. If either
        /// placeholder is missing, FormatString returns an empty body.
        /// </summary>
        private static string HTTPLogin = "";
        private static string HTTPLoginBody = "";

        /// <summary>
        /// These request paths are appended to HTTPServerURL. The projects and kiosks templates
        /// take a UUID in {0}, and the USD template takes the kiosk's PLUS ID. A template without
        /// {0} yields an empty path.
        /// </summary>
        private static string HTTPReqOrganisations = "";
        private static string HTTPReqProjects = "";
        private static string HTTPReqKiosks = "";
        private static string HTTPLinkKiosk = "";
        private static string HTTPReqUSD = "";

        // Used to print all kiosks or just kiosks that have not been allocated a PLUSID
        private static bool ShowCommisionedKiosks = false;

        /// <summary>
        /// Every value below is written under this subkey of HKEY_LOCAL_MACHINE, opened through the
        /// 32-bit registry view. Each field holds a value name, not the value itself.
        /// </summary>
        private static string RegistryPath = @"SOFTWARE\Working Solutions\KioskNetwork";
        private static string RegistryKioskClientId = @"ClientID";
        private static string RegistryKioskName = @"_KioskName";
        private static string RegistryKioskDesc = @"_KioskDesc";
        private static string RegistryKioskLocation = @"_KioskLoc";
        private static string RegistryKioskNotes = @"_KioskNotes";
        private static string RegistryKioskHaspID = @"HaspID";
        private static string RegistryKioskId = @"kioskid";                 // the ID given by the server
        private static string RegistryViewerPort = @"viewerport";           //A default ( not a PLUS ID ), normally 0
        private static string RegistryFTPPort = @"ftpport";                 //A default ( not a PLUS ID ), normally 0
        private static string RegistryAVRPort = @"avport";                  //A default ( not a PLUS ID ), normally 0
        private static string RegistryContactFreq = @"contactfreq";         // contact frequency, default 180 seconds
        private static string RegistryDecomed = @"decommed";                //Normally 0 
        private static string RegistryMode1 = @"mode";                      //Normally just 1
        private static string RegistryMode2 = @"mode2";                     //0 Is not been decommissioned
        private static string RegistryMode3 = @"mode3";                     //Normally 1
        private static string RegistryPassword = @"pw";                     //The encoded kiosk password
        private static string RegistryUpdaterFeedMap = @"UpdaterFeedMap";
        private static string RegistryUpdaterFeedConfig = @"UpdaterFeedConfig";
        private static string RegistryUpdaterFeedProject = @"UpdaterFeedProject";
        private static string RegistryUpdaterContactASAP = @"UpdaterContactASAP";
        private static string RegistryUpdaterUseServer = @"UpdaterUseStagingServer";
        private static string RegistryCMSId = @"cmsid";                     //The CMS ID
        private static string RegistryCMSToken = @"cmstoken";               // The CMS Token
        /// <summary>
        /// WriteTokensToRegistry stores the two account tokens from the link response under these
        /// names.
        /// </summary>
        private static string RegistryAccessTokenName = @"AccountsAccessToken";
        private static string RegistryRefreshTokenName = @"AccountsRefreshToken";

        private string m_Username = "";
        /// <summary>
        /// Assigning runs the value through CheckUsername, so a value containing a brace, or a
        /// null, is stored as an empty string, which makes Login skip the request.
        /// </summary>
        public string Username 
        {
            get
            {
                return m_Username;
            }
            set
            {
                m_Username = CheckUsername(value);
            }
        }

        private string m_Password = "";
        /// <summary>
        /// Passwords pass the same check as usernames, so a password containing '{' or '}' is
        /// stored as empty.
        /// </summary>
        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = CheckUsername(value);
            }
        }

        /// <summary>
        /// Holds the token from the Authorization header of the sign-in response. It stays empty
        /// until Login succeeds, and AddAuthorisation sends it as both the Bearer token and the
        /// x-wf-unit header.
        /// </summary>
        private string m_AuthorizationString = "";

        /// <summary>
        /// Each fetched list is replaced whole by its request. The matching current item is chosen
        /// from it by name and becomes null when SetData finds no match.
        /// </summary>
        private List<JsonOrganisation> m_Organisations = new List<JsonOrganisation>() { };
        private JsonOrganisation m_CurrentOrganisation = new JsonOrganisation();

        private List<JsonProject> m_Projects = new List<JsonProject>() { };
        private JsonProject m_CurrentProject = new JsonProject();

        private List<JsonKiosk> m_Kiosks = new List<JsonKiosk>() { };
        private JsonKiosk m_CurrentKiosk = new JsonKiosk();

        /// <summary>
        /// Filled only by a successful RequestKioskLink. WriteTokensToRegistry and FinalStep read
        /// the tokens and kiosk password from its LinkData.
        /// </summary>
        private JsonLinkResponse m_LinkResponse = new JsonLinkResponse();

        /// <summary>
        /// Reloads every static endpoint, path and flag from App.GetAppData by key, so the latest
        /// instance's settings apply to all instances. Commissioned kiosks are filtered out unless
        /// the ShowCommisionedKiosks setting is exactly "1".
        /// </summary>
        public Communications()
        {
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Communications initialising");

            FilePathRoot = App.GetAppData("PathMediaRoot", @"C:\ProgramData\Acquire\PR9S5VAUTETSKJIPSCQI8UUCB6\Media\");
            FilePathUSD = App.GetAppData("PathUSD", @"C:\ProgramData\Acquire\PR9S5VAUTETSKJIPSCQI8UUCB6\Media\Never Send\_configs\");
            FilenameUSD = App.GetAppData("FilenameUSD", "USD.XML");
            FilenameSavedStatus = App.GetAppData("FilenameSavedStatus", "SavedStatus.json");
            HTTPLogin = App.GetAppData("HTTPLogin", @"/api/v2/signin");
            HTTPLoginBody = App.GetAppData("HTTPLoginBody", @"{{""email"": ""{0}"",""password"": ""{1}""}}");        // {{ and }} are string.Format escapes for the single braces needed for Json
            HTTPReqOrganisations = App.GetAppData("HTTPRequestOrg", @"/api/setup/organisations");
            HTTPReqProjects = App.GetAppData("HTTPRequestProjects", @"/api/setup/{0}/projects");
            HTTPReqKiosks = App.GetAppData("HTTPRequestKiosks", @"/api/setup/{0}/kiosks");
            HTTPLinkKiosk = App.GetAppData("HTTPLink", @"/api/setup/link");
            HTTPReqUSD = App.GetAppData("HTPRequestUSD", @"/wfk/usd/{0}");

            ShowCommisionedKiosks = App.GetAppData("ShowCommisionedKiosks", "0") == "1";
        }

        /// <summary>
        /// Returns false without sending anything when either credential is empty. Both credentials
        /// are JSON-escaped before going into the body template, so a quote or backslash in them is
        /// escaped rather than ending the JSON string.
        /// </summary>
        public bool Login()
        {
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Login to CMS... ");
            bool bRet = false;

            if (Username != string.Empty && Password != string.Empty)
            {
                string request = HTTPServerURL + HTTPLogin;
                string body = FormatString(HTTPLoginBody, HttpUtility.JavaScriptStringEncode(Username), HttpUtility.JavaScriptStringEncode(Password));

                bRet = SendMessage(ESendType.ePost, "Login", request, body, false, (HttpResponseMessage response) =>
                {
                    IEnumerable<string> respValues;

                    // Success hinges on the response carrying an Authorization header. Only its
                    // first value is kept as the token, and without the header the handler returns
                    // false.
                    if (response.Headers.TryGetValues("Authorization", out respValues))
                    {
                        if (respValues != null)
                        {
                            IEnumerator<string> iter = respValues.GetEnumerator();
                            iter.MoveNext();
                            m_AuthorizationString = iter.Current;
                            return true;
                        }
                    }
                    return false;
                });
            }

            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eOperation, "Request Organisation " + (bRet ? "Passed" : "Failed"));
            return bRet;
        }

        /// <summary>
        /// Replaces m_Organisations with the organisations array of the response. The previous
        /// selection is not cleared, so m_CurrentOrganisation still refers to an object from the
        /// old list until SetOrganisation runs again.
        /// </summary>
        public bool RequestOrganisations()
        {
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Request organisations... ");
            bool bRet = false;

            string organisationsRequest = HTTPServerURL + HTTPReqOrganisations;

            bRet = SendMessage(ESendType.eGet, "Organisations", organisationsRequest, "", true, (HttpResponseMessage response) =>
            {
                var jsonResponse = JsonConvert.DeserializeObject<JsonOrganisationResponse>(response.Content.ReadAsStringAsync().Result);
                m_Organisations = jsonResponse.Organizations;

                LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Organisation request returned " + jsonResponse.Message);
                return true;
            });

            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eOperation, "Request Organisation " + (bRet ? "Passed" : "Failed"));
            return bRet;
        }

        /// <summary>
        /// Returns names in the server's order; these are the values SetOrganisation matches
        /// against.
        /// </summary>
        public List<string> GetOrganisations()
        {
            return GetData<JsonOrganisation>(m_Organisations, (JsonOrganisation x) => { return x.Name; });            
        }

        /// <summary>
        /// Clears the selection to invalidValue first, then takes the first list element matching
        /// the predicate. A null name or a name not in the list therefore leaves the selection at
        /// invalidValue, which is null for every caller here. With duplicate names the earlier
        /// entry wins, because List.Find returns the first match.
        /// </summary>
        private void SetData<T>(string name, ref T currentItem, List<T> dataList, string description, T invalidValue, Predicate<T> match) 
        {
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, $"Set{description} (name {name})");
            currentItem = invalidValue;

            if (name != null)
            {
                var item = dataList.Find(match);

                if (item != null)
                {
                    currentItem = item;
                }
            }

            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, $"m_Current{description} is now ({currentItem})");
        }

        public void SetOrganisation(string name)
        {
            SetData(name, ref m_CurrentOrganisation, m_Organisations, "Organisations", null, (JsonOrganisation o) => { return o.Name == name; });
        }

        /// <summary>
        /// Returns an empty string rather than throwing when no organisation is selected.
        /// </summary>
        public string GetOrganisationName()
        {
            string name = "";

            if (m_CurrentOrganisation != null)
            {
                name = m_CurrentOrganisation.Name;
            }

            return name;
        }

        /// <summary>
        /// Looks up the selected organisation's UUID by name in m_Organisations and requests that
        /// organisation's projects. If no organisation matches, Find returns an empty string, no
        /// request is sent and m_ErrorMessage is set. Example: a selection named "North" with UUID
        /// "u1" and the template "/api/setup/{0}/projects" gives HTTPServerURL +
        /// "/api/setup/u1/projects".
        /// </summary>
        public bool RequestProjects()
        {
            bool bRet = false;

            string org = m_CurrentOrganisation?.Name;
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, $"Request Projects ({org})...");

            string orgID = Find<JsonOrganisation>(org, m_Organisations, (JsonOrganisation x) => { return x.Name; }, (JsonOrganisation y) => { return y.UUID; });
            if (org != string.Empty && orgID != string.Empty)
            {
                string projectsRequest = HTTPServerURL + FormatString(HTTPReqProjects, orgID);

                bRet = SendMessage(ESendType.eGet, "Projects", projectsRequest, "", true, (HttpResponseMessage response) =>
                {
                    var jsonResponse = JsonConvert.DeserializeObject<JsonProjectResponse>(response.Content.ReadAsStringAsync().Result);
                    m_Projects = jsonResponse.Projects;

                    LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eOperation, "Request Projects returned " + jsonResponse.Message);
                    return true;
                });
            }
            else
            {
                m_ErrorMessage = "Invalid project to RequestKiosks()";
            }

            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eOperation, "Request kiosks " + (bRet ? "Passed" : "Failed"));
            return bRet;
        }

        /// <summary>
        /// Returns names in the server's order, matched later by SetProject.
        /// </summary>
        public List<string> GetProjects()
        {
            return GetData<JsonProject>(m_Projects, (JsonProject x) => { return x.Name; });
        }

        public void SetProject(string name)
        {
            SetData(name, ref m_CurrentProject, m_Projects, "Projects", null, (JsonProject o) => { return o.Name == name; });
        }

        public string GetProjectName()
        {
            string name = "";

            if (m_CurrentProject != null)
            {
                name = m_CurrentProject.Name;
            }

            return name;
        }

        /// <summary>
        /// Resolves the selected project's UUID by name the same way RequestProjects resolves the
        /// organisation. It sends nothing and sets m_ErrorMessage when the project cannot be found.
        /// </summary>
        public bool RequestKiosks()
        {
            bool bRet = false;
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Request kiosks...");
            
            string proj = m_CurrentProject?.Name;
            string projID = Find<JsonProject>(proj, m_Projects, (JsonProject x) => { return x.Name; }, (JsonProject y) => { return y.UUID; });
            if (proj != string.Empty && projID != string.Empty)
            {
                string kiosksRequest = HTTPServerURL + FormatString(HTTPReqKiosks, projID);

                bRet = SendMessage(ESendType.eGet, "Kiosks", kiosksRequest, "", true, (HttpResponseMessage response) =>
                {
                    var jsonResponse = JsonConvert.DeserializeObject<JsonKioskResponse>(response.Content.ReadAsStringAsync().Result);
                    // m_Kiosks is cleared and then either replaced by the server's list or
                    // refilled with only the kiosks whose PlusID is null or empty, that is, kiosks
                    // not yet commissioned.
                    m_Kiosks.Clear();

                    string kiosksToShow = string.Empty;
                    
                    if (ShowCommisionedKiosks)
                    {
                        kiosksToShow = "All : ";
                        m_Kiosks = jsonResponse.Kiosks;
                    }
                    else
                    {
                        kiosksToShow = "Filtered : ";
                        // Filter out kiosks that contain a PLUS ID
                        foreach( var kiosk in jsonResponse.Kiosks)
                        {
                            if ( kiosk.PlusID == null || kiosk.PlusID.Length < 1)
                            {
                                m_Kiosks.Add(kiosk);
                            }
                        }
                    }

                    LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Request kiosks returned " + jsonResponse.Message);

                    // With kiosks A and B kept, the debug line reads "Filtered : A, B, ", trailing
                    // separator included.
                    foreach (var kiosk in m_Kiosks)
                    {
                        kiosksToShow = kiosksToShow + kiosk.Name + ", ";
                    }

                    LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "The kiosks that will be shown are " + kiosksToShow);

                    return true;
                });
            }
            else
            {
                m_ErrorMessage = "Invalid project to RequestKiosks()";
            }

            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eOperation, "Request kiosks " + (bRet ? "Passed" : "Failed"));
            return bRet;
        }

        public List<string> GetKiosks()
        {
            return GetData<JsonKiosk>(m_Kiosks, (JsonKiosk x) => { return x.Name; });
        }

        /// <summary>
        /// The chosen kiosk's PlusID and ID feed RequestKioskLink, and FinalStep writes its Name
        /// and Description to the registry.
        /// </summary>
        public void SetKiosk(string name)
        {
            SetData(name, ref m_CurrentKiosk, m_Kiosks, "Kiosks", null, (JsonKiosk o) => { return o.Name == name; });
        }

        public string GetKioskName()
        {
            string name = "";

            if (m_CurrentKiosk != null)
            {
                name = m_CurrentKiosk.Name;
            }

            return name;
        }

        /// <summary>
        /// Each token is written inside its own try block with an empty catch, so a missing part of
        /// the link data for one token, such as null credentials, skips only that token. Every
        /// outcome is logged, and no failure is reported to the caller.
        /// </summary>
        public void WriteTokensToRegistry()
        {
            bool WriteTokenToRegistry(string registryName, string token)
            {
                return RegistryWrite(registryName, token);
            }
            
            // write the CMS token
            bool bRegistry = false;
            try
            {
                bRegistry = WriteTokenToRegistry(RegistryCMSToken, m_LinkResponse.LinkData.CMSToken);
            }
            catch { }
            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eGeneralDebug, (bRegistry ? "CMS token written to registry." : "Failed to write CMS token to registry."));
            
            // write the access token
            bRegistry = false;
            try
            {
                bRegistry = WriteTokenToRegistry(RegistryAccessTokenName, m_LinkResponse.LinkData.credentials.accessToken.value);
            }
            catch { }
            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eGeneralDebug, (bRegistry ? "Accounts access token written to registry." : "Failed to write Accounts access token to registry."));

            // write the refresh token
            bRegistry = false;
            try
            {
                bRegistry = WriteTokenToRegistry(RegistryRefreshTokenName, m_LinkResponse.LinkData.credentials.refreshToken.value);
            }
            catch { }
            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eGeneralDebug, (bRegistry ? "Accounts refresh token written to registry." : "Failed to write Accounts refresh token to registry."));
        }

        /// <summary>
        /// Request body for the link call. Json.NET serializes these public fields under their own
        /// names, so the snake_case names are the JSON keys the server receives.
        /// </summary>
        private class LinkJson
        {
            public string plus_network_id;
            public string organisation_uuid;
            public string project_uuid;
            public string kiosk_id;
        }

        /// <summary>
        /// Posts the selected kiosk, organisation and project, trying at most twice and stopping at
        /// the first success. All three selections must be non-null here, because their fields are
        /// read before the request is sent.
        /// </summary>
        public bool RequestKioskLink()
        {
            bool bRet = false;

            // we will try this 2 times before reporting failure
            for (int attempt = 0; attempt < 2; attempt++)
            {
                LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, $"Request kiosk link attempt {attempt + 1} ... ");

                string kioskLinkRequest = HTTPServerURL + HTTPLinkKiosk;
                var linkRequest = new LinkJson
                {
                    plus_network_id = m_CurrentKiosk.PlusID,
                    organisation_uuid = m_CurrentOrganisation.UUID,
                    project_uuid = m_CurrentProject.UUID,
                    kiosk_id = m_CurrentKiosk.ID
                };
                bRet = SendMessage(ESendType.ePost, "Kiosk Link", kioskLinkRequest, JsonConvert.SerializeObject(linkRequest), true, (HttpResponseMessage response) =>
                {
                    var jsonResponse = JsonConvert.DeserializeObject<JsonLinkResponse>(response.Content.ReadAsStringAsync().Result);

                    // The link counts as made only when all five of these fields arrive. Otherwise
                    // the server's message becomes m_ErrorMessage and the attempt fails.
                    if (jsonResponse.LinkData.OrganisationUUID == null ||
                        jsonResponse.LinkData.ProjectUUID == null ||
                        jsonResponse.LinkData.PlusID == null ||
                        jsonResponse.LinkData.kioskPassword == null ||
                        jsonResponse.LinkData.CMSToken == null)
                    {
                        m_ErrorMessage = jsonResponse.Message;
                        LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Request kiosk link " + jsonResponse.Message);
                        return false;
                    }

                    m_ErrorMessage = "";
                    m_LinkResponse = jsonResponse;
                    // The PLUS ID from the server replaces whatever the kiosk had, including a
                    // value set by OverrideKioskId. RequestUSDFile and FinalStep then use this new
                    // value.
                    m_CurrentKiosk.PlusID = m_LinkResponse.LinkData.PlusID;

                    WriteTokensToRegistry();

                    LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Request kiosk link returned " + jsonResponse.Message);
                    return true;
                });

                LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eOperation, "Request kiosk link " + (bRet ? "Passed" : "Failed"));
                
                if (bRet)
                {
                    break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Requests the USD file for the current kiosk's PLUS ID. An empty PLUS ID sends nothing
        /// and sets m_ErrorMessage.
        /// </summary>
        public bool RequestUSDFile()
        {
            bool bRet = false;
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Request USD file...");
           
            string kiosk = m_CurrentKiosk.PlusID;
            if (kiosk != string.Empty )
            {
                string usdRequest = HTTPServerURL + FormatString(HTTPReqUSD, kiosk);

                bRet = SendMessage(ESendType.eGet, "USD File", usdRequest, "", true, (HttpResponseMessage response) =>
                {
                    string resp = response.Content.ReadAsStringAsync().Result;
                    // An empty body is treated as failure, so an absent file is not reported as
                    // passed.
                    if (resp.Length < 1)
                    {
                        m_ErrorMessage = "Empty USD returned by CMS";
                        return false;
                    }

                    var jsonResponse = JsonConvert.DeserializeObject<JsonUSDResponse>(resp);                    
                    return true;
                });
            }
            else
            {
                m_ErrorMessage = "Invalid data to RequestUSDFile()";
            }

            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eOperation, "Request USD file " + (bRet ? "Passed" : "Failed"));
            return bRet;
        }

        /// <summary>
        /// Needs a completed RequestKioskLink, because the kiosk password comes from
        /// m_LinkResponse. The USD result seeds bRet, and each registry write is combined with
        /// &amp;=, which unlike &amp;&amp; still runs the write after a failure. All values are
        /// therefore attempted, and any single false makes the step fail.
        /// </summary>
        public bool FinalStep()
        {
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Final Step...");
            bool bRet = true;

            bRet = RequestUSDFile();

            // Reading the appsettings file to establish the configured mode for defaults

            int UseServer = 0;
            try
            {
                // A non-numeric UseServer setting makes Convert.ToInt32 throw; the exception is
                // swallowed and 0 is written.
                UseServer = Convert.ToInt32(App.GetAppData("UseServer", "0"));
            }
            catch (Exception) { }

            try
            {
                bRet &= RegistryWrite(RegistryKioskName, m_CurrentKiosk.Name);
                bRet &= RegistryWrite(RegistryKioskDesc, m_CurrentKiosk.Description ?? "");   //kiosk description
                bRet &= RegistryWrite(RegistryKioskLocation, @"");          //kiosk location            
                bRet &= RegistryWrite(RegistryKioskNotes, "Configured using the configuration tool version " + Assembly.GetExecutingAssembly().GetName().Version.ToString()); //kiosk notes
                bRet &= RegistryWrite(RegistryKioskId, m_CurrentKiosk.PlusID);          // PLUS ID
                bRet &= RegistryWrite(RegistryCMSId, m_CurrentKiosk.ID);                // Kiosk ID
                // The kiosk password is XOR-encoded by EncryptDecryptPassword and then spelled as
                // letter pairs by PWHex before storage.
                bRet &= RegistryWrite(RegistryPassword, PWHex(EncryptDecryptPassword(m_LinkResponse.LinkData.kioskPassword)));
                bRet &= RegistryWrite(RegistryMode1, @"1");
                bRet &= RegistryWrite(RegistryMode2, @"0");
                bRet &= RegistryWrite(RegistryMode3, @"1");
                // These three values and UpdaterUseServer go through the int overload and are
                // stored as DWORD values; every other value here is a string.
                bRet &= RegistryWrite(RegistryUpdaterFeedMap, 1);
                bRet &= RegistryWrite(RegistryUpdaterFeedConfig, 1);
                bRet &= RegistryWrite(RegistryUpdaterFeedProject, 1);
                bRet &= RegistryWrite(RegistryUpdaterContactASAP, @"1");
                bRet &= RegistryWrite(RegistryUpdaterUseServer, UseServer);
                bRet &= RegistryWrite(RegistryKioskClientId, @"");
                bRet &= RegistryWrite(RegistryKioskHaspID, @"0");
                bRet &= RegistryWrite(RegistryViewerPort, @"0");
                bRet &= RegistryWrite(RegistryFTPPort, @"0");
                bRet &= RegistryWrite(RegistryAVRPort, @"0");
                bRet &= RegistryWrite(RegistryContactFreq, @"180");                     // 180 seconds
                bRet &= RegistryWrite(RegistryDecomed, @"0");
            }
            catch (Exception e)
            {
                // Reached through exceptions raised outside the RegistryWrite overloads, such as
                // null link data when reading the kiosk password, since those overloads catch
                // their own exceptions.
                LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eRegistryError, "Error while writing to registry '" + (e.InnerException ?? e).ToString() + "'");
                bRet = false;
            }

            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eOperation, "Final step " + (bRet ? "Passed" : "Failed"));
            return bRet;
        }

        /// <summary>
        /// Creates RegistryPath if it is absent, opens it read-write, sets one value of the given
        /// kind and closes both keys. Exceptions, such as access denied when the process lacks
        /// rights to HKEY_LOCAL_MACHINE, propagate to the overloads below, which catch them.
        /// </summary>
        private bool RegistryWrite(string valueName, object valueData, RegistryValueKind valueKind)
        {
            bool bRet = false;

            // get a reference to the Local Machine hive through the Registry32 node (as this is a 32bit App)
            RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            if (hive != null)
            {
                RegistryKey subKey = hive.CreateSubKey(RegistryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (subKey != null)
                {
                    subKey.SetValue(valueName, valueData, valueKind);
                    subKey.Close();
                    bRet = true;
                }
                else
                {
                    LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eRegistryError, "Failed to open the application's registry key '" + valueName + "'");
                }

                hive.Close();
            }
            else
            {
                LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eRegistryError, "Failed to open the requested registry hive '" + valueName + "'");
            }

            return bRet;
        }

        /// <summary>
        /// Returns false without touching the registry for an empty value name or a null value. An
        /// empty string value is still written.
        /// </summary>
        private bool RegistryWrite(string valueName, string valueData)
        {
            bool bRet = false;
            try
            {
                if (!string.IsNullOrEmpty(valueName) && valueData != null)
                {
                    bRet = RegistryWrite(valueName, valueData, RegistryValueKind.String);
                }
            }
            catch (Exception e)
            {
                LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eRegistryError, "Error while writing to registry value '" + valueName + "' error '" + (e.InnerException ?? e).ToString() + "'");
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Writes a DWORD; any exception from the registry is logged and turned into false.
        /// </summary>
        private bool RegistryWrite(string valueName, int data)
        {
            bool bRet = false;
            try
            {
                if (!string.IsNullOrEmpty(valueName))
                {
                    bRet = RegistryWrite(valueName, data, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eRegistryError, "Error while writing to registry value '" + valueName + "' error '" + (e.InnerException ?? e).ToString() + "'");
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// XORs each character code with one character of the four-character key, chosen by (i + 1)
        /// &amp; 3. Position 0 uses key index 1, position 3 uses index 0, and the pattern repeats
        /// every four characters. Because XOR is its own inverse, running the output through again
        /// restores the input. A null input throws on input.Length.
        /// </summary>
        internal string EncryptDecryptPassword(string input)
        {
            int ord(char o) => o;
            char chr(int p) => (char)(p);

            string psw = "";
            for (int i = 0; i < input.Length; i++)  // does not include /0!
            {
                psw = psw + chr(ord(input[i]) ^ ord("XXXX"[(i + 1) & 3]));
            }

            return psw;
        }

        /// <summary>
        /// Writes each character as two letters, high four bits then low four bits, with A standing
        /// for 0 through P for 15. Example: code 0x4B gives high 4 as E and low 11 as L, so "EL".
        /// Codes above 255 index past the 16-entry table and throw IndexOutOfRangeException.
        /// </summary>
        private static string PWHex(string input)
        {
            int ord(char o) => o;
            char chr(int p) => (char)(p);

            char[] HexLookup = "ABCDEFGHIJKLMNOP".ToCharArray();

            var psw = new StringBuilder();
            for (int i = 0; i < input.Length; i++)  // does not include /0!
            {
                psw.Append(chr(HexLookup[ord(input[i]) >> 4]));
                psw.Append(chr(HexLookup[ord(input[i]) & 15]));
            }

            return psw.ToString();
        }

        /// <summary>
        /// Sets the Bearer Authorization header and the x-wf-unit header on the client's default
        /// headers, so both go with every later request through m_Client. Does nothing when useAuth
        /// is false.
        /// </summary>
        protected override void AddAuthorisation(bool useAuth=true)
        {
            if (useAuth)
            {
                m_Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_AuthorizationString);
                // this will override any X-WF-Unit Token held in cache
                m_Client.DefaultRequestHeaders.Remove("x-wf-unit");
                // The Remove comes first because HttpHeaders.Add appends rather than replaces;
                // without it, repeated calls would send several x-wf-unit values.
                m_Client.DefaultRequestHeaders.Add("x-wf-unit", m_AuthorizationString);
            }
        }

        /// <summary>
        /// Linear search that returns getValue of the first element whose key equals toFind. It
        /// returns an empty string when nothing matches or the list is empty, and callers treat
        /// that empty string as not found.
        /// </summary>
        private string Find<T>(string toFind, List<T> source, Func<T, string> getKey, Func<T, string> getValue)
        {
            string ret = "";

            foreach (var x in source)
            {
                if (getKey(x) == toFind)
                {
                    ret = getValue(x);
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Projects each element to a string in list order; an empty source gives an empty list.
        /// </summary>
        private List<string> GetData<T>(List<T> sourceList, Func<T, string> getData)
        {
            List<string> retVal = new List<string>();

            foreach (var d in sourceList)
            {
                retVal.Add(getData(d));
            }

            return retVal;
        }

        // Allow the user to override the kiosk id
        public void OverrideKioskId(string newId)
        {
            // Does nothing when no kiosk is selected. RequestKioskLink sends the new PlusID, but a
            // successful link then overwrites it with the server's value.
            if( m_CurrentKiosk != null)
            {
                m_CurrentKiosk.PlusID = newId;
            }
        }

        /// <summary>
        /// Returns an empty string instead of throwing when the format lacks {0} or {1}, when
        /// either argument is null or empty, or when string.Format fails. Example: the login
        /// template with "user" and "pw" gives {"email": "user","password": "pw"}.
        /// </summary>
        private string FormatString(string format, string argument0, string argument1)
        {
            string bRet = "";

            if (CheckFormatString(format, 2) && !string.IsNullOrEmpty(argument0) && !string.IsNullOrEmpty(argument1))
            {
                try
                {
                    bRet = string.Format(format, argument0, argument1);
                }
                catch (Exception)
                { 
                    bRet = "";
                }
            }

            return bRet;
        }

        /// <summary>
        /// An empty UUID or PLUS ID therefore yields an empty path rather than one with a blank
        /// segment.
        /// </summary>
        private string FormatString(string format, string argument0)
        {
            string bRet = "";

            if (CheckFormatString(format, 1) && !string.IsNullOrEmpty(argument0))
            {
                try 
                { 
                    bRet = string.Format(format, argument0);
                }
                catch (Exception)
                { }
            }

            return bRet;
        }

        /// <summary>
        /// Accepts 1 to 9 arguments and requires each placeholder {0} up to {arguments-1} to appear
        /// literally. string.Format("{{{0}}}", i) builds that text, so i = 1 gives "{1}". A
        /// placeholder with a format suffix, such as {0:x}, does not count.
        /// </summary>
        private bool CheckFormatString(string format, int arguments)
        {
            bool bRet = false;

            if (!string.IsNullOrEmpty(format) && arguments > 0 && arguments < 10)
            {
                bRet = true;

                for (int i = 0; i < arguments && bRet; ++i)
                {
                    string arg = string.Format("{{{0}}}", i);
                    if (format.IndexOf(arg) < 0) 
                    {
                        bRet = false;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Returns the input unchanged only if it contains no brace and string.Format leaves its
        /// length unchanged. Otherwise, or if the input is null and IndexOf throws, it returns an
        /// empty string.
        /// </summary>
        private string CheckUsername(string input)
        {
            string bRet = "";

            try
            {
                if (input.IndexOf("{") > -1 || input.IndexOf("}") > -1 || string.Format(input, "     ", "      ").Length != input.Length)
                {
                    bRet = "";
                }
                else
                {
                    bRet = input;
                }
            }
            catch(FormatException)
            {
                bRet = "";
            }
            catch(Exception)
            {
                bRet = "";
            }

            return bRet;
        }
    }
}
