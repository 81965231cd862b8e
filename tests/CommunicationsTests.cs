/*
 * Runs Communications' sign-in and selection requests against a local HttpListener and checks what
 * reached the server or the error left behind. NewCommunications builds each object without its
 * constructor, fills its null reference fields and sets the static server URL, sign-in path and
 * body template by reflection, overwriting what the previous test left. OneReplyServer serves one
 * request on a pool thread and hands back that request's body once the reply is sent.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

// Communications keeps its settings in static fields and the logger is static, so no two tests run
// at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WayfinderConfig.Tests
{
    /// <summary>
    /// The CMS jobs through Communications against a server on the loopback address that gives one
    /// reply. Communications' constructor reads App, which needs WPF, so the object is built
    /// without it and given the constructor's defaults, as shared/jobs does.
    /// </summary>
    public class CommunicationsTests
    {
        /// <summary>
        /// The static settings are non-public, so they are looked up with these flags; a misspelt
        /// or renamed field makes GetField return null and the SetValue call throw.
        /// </summary>
        const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;

        static CommunicationsTests()
        {
            // Communications logs through the static Logger, so the logger gets a temp file before
            // any test runs; at eFatal, messages below that level are dropped.
            Logger.Initialise(Path.Combine(Path.GetTempPath(), "WayfinderConfig.Tests.log"), Logger.ELogLevel.eFatal);
        }

        static Communications NewCommunications(string serverUrl)
        {
            var comms = (Communications)FormatterServices.GetUninitializedObject(typeof(Communications));
            // GetFields with DeclaredOnly returns only the fields of that exact type, so the loop
            // climbs through each base class up to object to reach the private fields of
            // CommunicationsBase as well.
            for (Type type = typeof(Communications); type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Value-type fields keep their zero, and fields that are already set are left
                    // alone; string gets "" because it has no parameterless constructor, and any
                    // other type needs one or CreateInstance throws.
                    if (!field.FieldType.IsValueType && field.GetValue(comms) == null)
                    {
                        field.SetValue(comms, field.FieldType == typeof(string) ? "" : Activator.CreateInstance(field.FieldType));
                    }
                }
            }
            typeof(CommunicationsBase).GetField("HTTPServerURL", Static).SetValue(null, serverUrl);
            typeof(Communications).GetField("HTTPLogin", Static).SetValue(null, "/api/v2/signin");
            typeof(Communications).GetField("HTTPLoginBody", Static).SetValue(null, "{{\"email\": \"{0}\",\"password\": \"{1}\"}}");
            return comms;
        }

        /// <summary>
        /// Answers the first request with the given reply and keeps that request's body.
        /// </summary>
        sealed class OneReplyServer : IDisposable
        {
            readonly HttpListener m_Listener = new HttpListener();
            readonly Task<string> m_RequestBody;

            public OneReplyServer(int status, string contentType, string body, string authorization = null)
            {
                // Binding port 0 lets the system pick a free port; the probe is stopped so that
                // HttpListener, which takes a URL prefix rather than a port number, can claim that
                // port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                m_Listener.Prefixes.Add(Url + "/");
                m_Listener.Start();
                // GetContext blocks until the first request arrives, so it runs on a pool thread
                // while the test sends that request from its own thread.
                m_RequestBody = Task.Run(() =>
                {
                    HttpListenerContext context = m_Listener.GetContext();
                    string requestBody = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] reply = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    if (authorization != null)
                    {
                        context.Response.Headers.Add("Authorization", authorization);
                    }
                    context.Response.ContentLength64 = reply.Length;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                    return requestBody;
                });
            }

            public string Url { get; }
            public string RequestBody { get { return m_RequestBody.Result; } }

            public void Dispose()
            {
                m_Listener.Close();
            }
        }

        [Fact]
        public void Login_SendsCredentialsWithQuotesAndBackslashesAsJson()
        {
            // The password holds a quote and a backslash; the test passes only if they arrive
            // JSON-escaped, as "Pa\"ss\\word", so that JObject.Parse reads back the same
            // characters.
            using (var server = new OneReplyServer(200, "application/json", "{\"message\": \"Signed in\"}", "token-1"))
            {
                Communications comms = NewCommunications(server.Url);
                comms.Username = "installer@example.com";
                comms.Password = "Pa\"ss\\word";

                Assert.True(comms.Login());
                JObject sent = JObject.Parse(server.RequestBody);
                Assert.Equal("installer@example.com", (string)sent["email"]);
                Assert.Equal("Pa\"ss\\word", (string)sent["password"]);
            }
        }

        /// <summary>
        /// Every case answers with status 500. An empty JSON body gives prefix 5 with the status
        /// name, the number and an empty message. An XML body with a message attribute gives prefix
        /// 5 and that message. A body that cannot be parsed gives prefix 7 and the status name
        /// alone.
        /// </summary>
        [Theory]
        [InlineData("application/json", "", "5 - InternalServerError (500) - ")]
        [InlineData("application/xml", "<reply message=\"Sign-in is closed\"/>", "5 - Sign-in is closed")]
        [InlineData("application/xml", "<reply message=", "7 - InternalServerError")]
        [InlineData("application/json", "<html>", "7 - InternalServerError")]
        public void Login_FailedReplyGivesTheServerMessageElseTheStatus(string contentType, string body, string errorMessage)
        {
            using (var server = new OneReplyServer(500, contentType, body))
            {
                Communications comms = NewCommunications(server.Url);
                comms.Username = "installer@example.com";
                comms.Password = "Kiosk-Setup-2026";

                Assert.False(comms.Login());
                Assert.Equal(errorMessage, comms.ErrorMessage);
            }
        }

        [Fact]
        public void RequestProjectsAndKiosks_FailWithoutAKnownSelection()
        {
            // No server is started here; the URL only fills the static setting, and both requests
            // are still expected to return false.
            Communications comms = NewCommunications("http://127.0.0.1:9");

            comms.SetOrganisation("Not an organisation");
            Assert.False(comms.RequestProjects());
            comms.SetProject(null);
            Assert.False(comms.RequestKiosks());
        }
    }
}
