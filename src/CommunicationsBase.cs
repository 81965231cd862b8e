/*
 * Sends blocking HTTP requests to a server whose base address and test path come from app data,
 * and records why a request failed. One static HttpClient, base URL and test path are shared by
 * all instances, so each construction resets them and updates the shared client's default headers.
 * SendMessage is the main path: it sends a GET, PUT or POST, hands a success response to a
 * caller-supplied processor, and turns failures into an error text and code. Callers then read
 * that error through ErrorMessage. Derived classes supply credentials by overriding
 * AddAuthorisation, which runs before each request.
 */
using System;
using System.Net.Http;
using System.Xml;

namespace WayfinderConfig
{
    public class CommunicationsBase
    {
        /// <summary>
        /// Prefixes every message with a fixed tag, while the caller's file and line are filled in
        /// by the compiler attributes and passed through to the logger.
        /// </summary>
        protected static void LogMessage(Logger.ELogLevel level, Logger.ELogCode code, string _message, [System.Runtime.CompilerServices.CallerFilePath] string _file = "", [System.Runtime.CompilerServices.CallerLineNumber] int _line = 0)
        {
            Logger.LogMessage(level, code, "CommunicationsIF : " + _message, _file, _line);
        }


        // HTTP Communication Interface
        protected enum ESendType { eGet, ePut, ePost };
        /// <summary>
        /// Static, so the value read by the most recent constructor is used by every instance.
        /// </summary>
        static protected string HTTPServerURL = "";
        static protected string HTTPTestConnection = "";
        /// <summary>
        /// One client for the whole process, so default headers set here affect every request from
        /// any instance.
        /// </summary>
        protected static readonly HttpClient m_Client = new HttpClient();

        protected string m_ErrorMessage = "";
        /// <summary>
        /// Combines the numeric error code with the last error text, for example "&lt;code&gt; -
        /// NotFound (404) - text". Assigning to it has no effect.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return System.String.Format("{0} - {1}", (int)m_ErrorCode, m_ErrorMessage);
            }
            set { }
        }
        /// <summary>
        /// Holds the code from the most recent failure; a successful request doesn't reset it or
        /// m_ErrorMessage.
        /// </summary>
        protected Logger.ELogCode m_ErrorCode;

        public CommunicationsBase()
        {
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Communications base initialising");

            // These headers go on the shared client, so they apply to requests from every
            // instance.
            m_Client.DefaultRequestHeaders.Add("User-Agent", "WayfinderInstaller");
            m_Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true };

            // The address falls back to a default when app data has no entry, and the test path
            // falls back to empty, which tests the base URL itself.
            HTTPServerURL = App.GetAppData("HTTPServerURL", "https://cms-api-test.example/api/");
            HTTPTestConnection = App.GetAppData("HTTPTest", "");
        }

        public bool TestConnection()
        {
            bool result = true;

            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Testing the connection... ");

            // Both attempts always run; a failed first attempt is only logged, and the second one
            // decides the result.
            if (!SendMessage(ESendType.eGet, "Test Connection", HTTPServerURL + HTTPTestConnection, "", false, ParseConnectionTest))
            {
                LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eNetworkTest, "Failed to ping the CMS, HTTP error code " + ErrorMessage);
            }

            // Test again, in case the first connection attempt has to log in
            if (!SendMessage(ESendType.eGet, "Test Connection", HTTPServerURL + HTTPTestConnection, "", false, ParseConnectionTest))
            {
                LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eNetworkTest, "Failed to ping the CMS, HTTP error code " + ErrorMessage);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Serves as the response processor for the test, so it is only called for success codes
        /// from SendMessage. Its else branch matters only if it is called directly.
        /// </summary>
        public bool ParseConnectionTest(HttpResponseMessage response)
        {
            bool success = false;
            if (response.IsSuccessStatusCode)
            {
                LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eNetworkTest, "Successfully performed a network test");
                success = true;
            }
            else
            {
                LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eNetworkTest, "Error performing a network test (" + response.ReasonPhrase + ")");
            }

            return success;
        }

        /// <summary>
        /// Does nothing here; derived classes override it to set credentials on the shared client
        /// when useAuth is true.
        /// </summary>
        protected virtual void AddAuthorisation(bool useAuth = true) { }

        /// <summary>
        /// Blocks on the async call with .Result and returns the response without checking its
        /// status, leaving error handling to the caller.
        /// </summary>
        protected HttpResponseMessage PostRequest(string url, string httpBody, bool useAuth = true)
        {
            StringContent content = new StringContent(httpBody);
            content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

            AddAuthorisation(useAuth);

            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Requesting POST " + url + " - " + httpBody);
            HttpResponseMessage response = m_Client.PostAsync(url, content).Result;
            // Reads the whole body only to log it, so the caller may read the same content again.
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Response Status " + response.StatusCode + " content " + response.Content.ReadAsStringAsync().Result);

            return response;
        }

        protected HttpResponseMessage PutRequest(string url, string httpBody, bool useAuth = true)
        {
            StringContent content = new StringContent(httpBody);
            content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

            AddAuthorisation(useAuth);

            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Requesting PUT " + url + " - " + httpBody);
            HttpResponseMessage response = m_Client.PutAsync(url, content).Result;
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Response Status " + response.StatusCode + " content " + response.Content.ReadAsStringAsync().Result);

            return response;
        }

        protected HttpResponseMessage GetRequest(string url, bool useAuth = true)
        {
            AddAuthorisation(useAuth);

            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Requesting GET " + url);
            HttpResponseMessage response = m_Client.GetAsync(url).Result;
            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Response Status " + response.StatusCode + " content " + response.Content.ReadAsStringAsync().Result);

            return response;
        }

        /// <summary>
        /// Sets the error fields from a failed response according to its media type. Any other
        /// type, or no content type, leaves m_ErrorMessage and m_ErrorCode as they were before.
        /// </summary>
        protected void ParseErrorResponse(HttpResponseMessage response)
        {
            string responseBody = response.Content.ReadAsStringAsync().Result;

            if (response.Content.Headers.ContentType?.MediaType == "text/html")
            {
                // HTML error pages carry no structured message, so only the status name, such as
                // "NotFound", is kept.
                m_ErrorMessage = string.Format("{0}", response.StatusCode);

                m_ErrorCode = Logger.ELogCode.eNetworkError;

                LogMessage(Logger.ELogLevel.eError, m_ErrorCode, m_ErrorMessage);
                LogMessage(Logger.ELogLevel.eDebug, m_ErrorCode, responseBody);
            }
            else if (response.Content.Headers.ContentType?.MediaType == "application/json")
            {
                LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eNetworkError, responseBody);

                // Expects a JSON body with a "message" field; an empty body makes jsonErr null and
                // leaves the server message out.
                JsonErrorMessage jsonErr = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonErrorMessage>(responseBody);

                // A 404 reply with body {"message":"x"} gives "NotFound (404) - x".
                m_ErrorMessage = System.String.Format("{0} ({1}) - {2}", response.StatusCode, Convert.ToInt32(response.StatusCode), jsonErr?.message);

                m_ErrorCode = Logger.ELogCode.eNetworkError;

                LogMessage(Logger.ELogLevel.eError, m_ErrorCode, m_ErrorMessage);
            }
            else if (response.Content.Headers.ContentType?.MediaType == "application/xml")
            {
                LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eNetworkError, responseBody);

                XmlDocument xmlDoc = new XmlDocument();
                // Malformed XML throws here; SendMessage catches it and falls back to the status
                // text with eBadResponse.
                xmlDoc.LoadXml(responseBody);

                // A missing attribute on the root element reads as null, so a reply without a
                // message gives an empty text.
                string error = xmlDoc.DocumentElement.Attributes["error"]?.Value;

                string message = xmlDoc.DocumentElement.Attributes["message"]?.Value;

                // Formatting a null message yields an empty string rather than throwing.
                m_ErrorMessage = string.Format("{0}", message);

                m_ErrorCode = Logger.ELogCode.eNetworkError;

                LogMessage(Logger.ELogLevel.eError, m_ErrorCode, m_ErrorMessage);
            }
        }

        /// <summary>
        /// Stores the user-facing text and code, then logs the message of each exception in the
        /// inner-exception chain, outermost first.
        /// </summary>
        protected void ParseErrorResponse(Logger.ELogCode errorCode, string userMessage, Exception exception)
        {
            m_ErrorMessage = userMessage;
            m_ErrorCode = errorCode;

            Exception currentException = exception;
            while (currentException != null)
            {
                LogMessage(Logger.ELogLevel.eError, errorCode, string.Format("Error communicating with server: {0}", currentException.Message));
                currentException = currentException.InnerException;
            }
        }

        /// <summary>
        /// Returns true only when the request completes with a success status and responseProcessor
        /// also returns true. On every other path it sets the error fields and returns false.
        /// </summary>
        protected bool SendMessage(ESendType type, string messageName, string httpPath, string httpBody, bool useAuthentication, Func<HttpResponseMessage, bool> responseProcessor)
        {
            // Large bodies are logged at info level so they show without debug logging: a
            // 100-character body logs at eInfo, an empty GET body at eDebug. httpBody is read
            // before the try, so it must not be null.
            Logger.ELogLevel messageLogLevel = (httpBody.Length > 80) ? Logger.ELogLevel.eInfo : Logger.ELogLevel.eDebug;

            bool success = false;

            LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, System.String.Format("Request {0}... ", messageName));
            HttpResponseMessage response = null;

            // Runs before the switch, so every request type gets the same authorisation state.
            AddAuthorisation(useAuthentication);

            try
            {
                switch (type)
                {
                    case ESendType.eGet:
                        LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "Requesting GET " + httpPath);
                        // Blocking on .Result makes the whole method synchronous; any exception
                        // raised during the send lands in one of the catches below.
                        response = m_Client.GetAsync(httpPath).Result;
                        break;
                    case ESendType.ePut:
                        LogMessage(messageLogLevel, Logger.ELogCode.eGeneralDebug, "Requesting PUT " + httpPath + " - " + httpBody);
                        StringContent strContentPut = new StringContent(httpBody);
                        strContentPut.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                        response = m_Client.PutAsync(httpPath, strContentPut).Result;
                        break;
                    case ESendType.ePost:
                        LogMessage(messageLogLevel, Logger.ELogCode.eGeneralDebug, "Requesting POST " + httpPath + " - " + httpBody);
                        StringContent strContentPost = new StringContent(httpBody);
                        strContentPost.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                        response = m_Client.PostAsync(httpPath, strContentPost).Result;
                        break;
                }
            }
            catch (ArgumentNullException argNullException)
            {
                ParseErrorResponse(Logger.ELogCode.eNetworkError, "No http request provided", argNullException);
                return success;
            }
            catch (HttpRequestException httpException)
            {
                ParseErrorResponse(Logger.ELogCode.eNetworkError, "Http request was invalid", httpException);
                return success;
            }
            catch (Exception exception)
            {
                ParseErrorResponse(Logger.ELogCode.eNetworkError, "Error communicating with server - Check network connection", exception);
                return success;
            }

            // response stays null only when type matches no case in the switch.
            if (null != response)
            {
                string responseBody = response.Content.ReadAsStringAsync().Result;
                // Uses the same 80-character threshold as the request body to choose the log
                // level.
                Logger.ELogLevel responseLogLevel = (responseBody.Length > 80) ? Logger.ELogLevel.eInfo : Logger.ELogLevel.eDebug;

                LogMessage(responseLogLevel, Logger.ELogCode.eGeneralDebug, "Response Status " + response.StatusCode + " content " + responseBody);

                if (response.IsSuccessStatusCode)
                {
                    success = responseProcessor(response);
                }
                else
                {
                    // Failed status codes never reach responseProcessor; the error text comes from
                    // the reply body instead, or from the status when that body can't be read.
                    try
                    {
                        ParseErrorResponse(response);
                    }
                    catch (Exception exception)
                    {
                        ParseErrorResponse(Logger.ELogCode.eBadResponse, string.Format("{0}", response.StatusCode), exception);
                    }
                }
            }
            else
            {
                // Reaching here leaves the error fields unchanged and returns false.
                LogMessage(Logger.ELogLevel.eWarning, Logger.ELogCode.eNetworkError, System.String.Format("Invalid {0} request", messageName));
            }

            LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eGeneralDebug, System.String.Format("Request {0} result is {1}", messageName, success ? "Passed" : "Failed"));

            return success;
        }
    }

}
