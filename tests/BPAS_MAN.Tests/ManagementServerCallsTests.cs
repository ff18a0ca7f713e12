/*
 * Drives the management server's public calls end to end through a shared SessionServer fixture,
 * once as raw JSON POSTs to the REST endpoint and once through a service client, each time
 * carrying a session opened as Administrator. Output lines are injected through the server's
 * per-client message path and read back by paging. Folders are written straight into the data
 * store and read back as subfolder IDs, and the calendar query is expected to fail with the
 * licence refusal. Two more tests reach inside the server: one runs the execution-event query by
 * name against a stored row, and the other holds the output list's lock to show that paging waits
 * for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;

using Xunit;

using BelveNex.Communications.Server;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    /// <summary>
    /// The public methods of the server that take no session, reached by clients through the service with their session.
    /// </summary>
    [Collection("Database")]
    public class ManagementServerCallsTests : IClassFixture<SessionServer>
    {
        /// <summary>
        /// The ID the Administrator user is expected to carry; it is compared with GetUserRequest's
        /// answer and passed as the user to authorize.
        /// </summary>
        private const String AdministratorID = "{6AD627E8-373B-4104-81B7-9670A9D2F430}";
        private readonly SessionServer m_Server;

        /// <summary>
        /// IClassFixture hands one SessionServer to every test in the class, so rows one test
        /// stores are still there for the next.
        /// </summary>
        public ManagementServerCallsTests(SessionServer Server)
        {
            m_Server = Server;
        }

        /// <summary>a folder in the workflows folder holding a folder; gives the IDs of both</summary>
        private String[] AddFolders()
        {
            // The outer name carries a GUID so repeated calls against the shared fixture never put
            // two folders of one name in the workflows root.
            FolderConstruct aFolder = new FolderConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Outer " + Guid.NewGuid().ToString("N"), ParentID = ItemFactory.WorkflowsRootFolderID };
            FolderConstruct aSubfolder = new FolderConstruct { ID = Guid.NewGuid().ToString("B"), Name = "Inner", ParentID = aFolder.ID };
            m_Server.Data.CreateRecord(aFolder);
            m_Server.Data.CreateRecord(aSubfolder);
            return new String[] { aFolder.ID, aSubfolder.ID };
        }

        /// <summary>a line for the session's output window, as the Execution Server link hands it on</summary>
        private String SendOutputLine(String SessionID)
        {
            // The GUID suffix makes the line unique, so finding it in the output shows it came
            // from this call.
            String aText = "Step failed " + Guid.NewGuid().ToString("N");
            // Sent at Error status because the paging calls below ask for errors only; the client
            // test expects this line with Type 1.
            m_Server.Server.SendMessageToSpecificClientRequested(new NotifyOfGeneralEventLoggedRequestMessage { GeneralEvent = new GeneralEventConstruct { EventText = aText, StatusType = EventStatusType.Error } }, SessionID);
            return aText;
        }

        /// <summary>POSTs a JSON body to an operation of the REST service; gives the HTTP status and the body answered</summary>
        private String Rest(String Operation, String Json, out HttpStatusCode Status)
        {
            // RESTPort comes from the fixture's properties, and each operation is addressed by
            // name under BPAManagementService.
            HttpWebRequest aRequest = (HttpWebRequest)WebRequest.Create(String.Format("http://localhost:{0}/BPAManagementService/{1}", m_Server.Properties.RESTPort, Operation));
            aRequest.Method = "POST";
            aRequest.ContentType = "application/json";
            using (StreamWriter aWriter = new StreamWriter(aRequest.GetRequestStream()))
            {
                aWriter.Write(Json);
            }
            HttpWebResponse aResponse;
            // A refused call surfaces as a WebException, but its Response still carries the status
            // code and body, which the licence check at the end reads.
            try
            {
                aResponse = (HttpWebResponse)aRequest.GetResponse();
            }
            catch (WebException ex)
            {
                aResponse = (HttpWebResponse)ex.Response;
            }
            using (aResponse)
            using (StreamReader aReader = new StreamReader(aResponse.GetResponseStream()))
            {
                Status = aResponse.StatusCode;
                return aReader.ReadToEnd();
            }
        }

        [Fact]
        public void ARestClientReachesTheServersPublicMethodsWithItsSessionInWrappedJson()
        {
            HttpStatusCode aStatus;
            String anOpen = Rest("OpenSession", "{\"ClientType\":0,\"Username\":\"Administrator\",\"Password\":\"admin\"}", out aStatus);
            // The session ID is cut out of the reply with a regex: the value of the first
            // "SessionID" field.
            String aSessionID = Regex.Match(anOpen, "\"SessionID\":\"([^\"]+)\"").Groups[1].Value;
            // Every later body starts with this unclosed object, so each call appends its own
            // fields and the closing brace.
            String aSession = "{\"SessionID\":\"" + aSessionID + "\"";
            String aText = SendOutputLine(aSessionID);

            // ErrorsOnly is true, and the injected Error-status line must still come back.
            String aLines = Rest("GetOutputMessages", aSession + ",\"StartIndex\":0,\"PageSize\":0,\"ErrorsOnly\":true}", out aStatus);
            Assert.Contains("\"Text\":\"" + aText + "\"", aLines);
            // The list is wrapped under GetOutputMessagesResult, with the out parameter
            // LastIndexReturned beside it as a sibling field.
            Assert.Matches("^{\"GetOutputMessagesResult\":\\[.*\\],\"LastIndexReturned\":[0-9]+}$", aLines);
            // The metrics call answers the JSON literal null until the server has figures, so it
            // is retried up to 50 times at 100 ms, about five seconds.
            String aMetrics = "null";
            for (Int32 i = 0; i < 50 && aMetrics == "null"; i++)
            {
                Thread.Sleep(100);
                aMetrics = Rest("GetMetricsFromManagementServer", aSession + "}", out aStatus);
            }
            Assert.Matches("\"ThreadCount\":[1-9]", aMetrics);
            Assert.Contains("\"ID\":\"" + AdministratorID + "\"", Rest("GetUserRequest", aSession + ",\"Username\":\"Administrator\"}", out aStatus));
            String[] aFolders = AddFolders();
            // The subfolder list of the outer folder starts with the outer folder itself, so it
            // holds two IDs, outer then inner.
            Assert.Equal("[\"" + String.Join("\",\"", aFolders) + "\"]", Rest("GetListOfSubfolderIDs", aSession + ",\"FolderID\":\"" + aFolders[0] + "\"}", out aStatus));
            // The permission enum is sent as its integer value, and the reply is the bare JSON
            // true.
            Assert.Equal("true", Rest("AuthorizeSystemAction", aSession + ",\"theUserID\":\"" + AdministratorID + "\",\"theSystemPermissionType\":" + (Int32)SystemPermissionType.ManageLicenseKeys + "}", out aStatus));

            // The period is one day in the WCF "/Date(ms)/" form, whose slashes are escaped inside
            // the JSON string.
            Assert.Equal("\"License not valid\"", Rest("QueryCalendar", aSession + ",\"BeginPeriod\":\"\\/Date(0)\\/\",\"EndPeriod\":\"\\/Date(86400000)\\/\",\"FolderID\":\"" + ItemFactory.WorkflowsRootFolderID + "\"}", out aStatus));
            // Over REST the licence refusal arrives as a quoted JSON string with HTTP 500.
            Assert.Equal(HttpStatusCode.InternalServerError, aStatus);
        }

        [Fact]
        public void AClientReachesTheServersPublicMethodsWithItsSession()
        {
            String aSessionID = m_Server.Open("Administrator", "admin").SessionID;
            IBPAManagementService aClient = m_Server.Client();
            // A made-up session ID faults with a message asking the caller to open a session.
            Assert.Contains("open a session", Assert.Throws<FaultException<String>>(() => aClient.GetUserRequest("no session", "Administrator")).Message);

            String aText = SendOutputLine(aSessionID);
            UInt32 aLastIndex;
            List<OutputLineItem> aLines = aClient.GetOutputMessages(aSessionID, 0, 0, true, out aLastIndex);
            // The newest line is last, so the injected text is checked there, and the Error-status
            // line arrives with Type 1.
            Assert.Equal(aText, aLines[aLines.Count - 1].Text);
            Assert.Equal(1, aLines[aLines.Count - 1].Type);
            // LastIndex is zero-based: with n lines returned it is n - 1.
            Assert.Equal((UInt32)(aLines.Count - 1), aLastIndex);

            ManagementServerMetrics aMetrics = null;
            // Same retry as the REST test, here waiting for a non-null metrics object.
            for (Int32 i = 0; i < 50 && aMetrics == null; i++)
            {
                Thread.Sleep(100);
                aMetrics = aClient.GetMetricsFromManagementServer(aSessionID);
            }
            Assert.True(aMetrics.ThreadCount > 0);
            Assert.False(String.IsNullOrEmpty(aMetrics.Uptime));

            Assert.Equal(AdministratorID, aClient.GetUserRequest(aSessionID, "Administrator").ID);
            String[] aFolders = AddFolders();
            // The typed client gets the same two IDs, outer then inner, as an array.
            Assert.Equal(aFolders, aClient.GetListOfSubfolderIDs(aSessionID, aFolders[0]));
            Assert.True(aClient.AuthorizeSystemAction(aSessionID, AdministratorID, SystemPermissionType.ManageLicenseKeys));

            // Over the typed client the refusal arrives as FaultException<String> whose Message is
            // the refusal text.
            Assert.Equal("License not valid", Assert.Throws<FaultException<String>>(() => aClient.QueryCalendar(aSessionID, DateTime.UtcNow, DateTime.UtcNow.AddDays(1), ItemFactory.WorkflowsRootFolderID, null)).Message);
        }

        [Fact]
        public void TheInstanceQueriesReadTheExecutionEventsOfTheDataStoreMySQLInARange()
        {
            String anInstanceID = Guid.NewGuid().ToString("B");
            // A fixed start lets the query range be built around it, one hour either side.
            DateTime aStart = new DateTime(2024, 5, 13, 8, 0, 0);
            m_Server.Data.CreateRecord(new ExecutionEventConstruct { ConstructID = Guid.NewGuid().ToString("B"), Type = ConstructType.Task, InstanceID = anInstanceID, StartDateTime = aStart, EndDateTime = aStart.AddMinutes(5) });

            // Runs the server's query method by name; the clause quotes its column names and binds
            // @p0 and @p1 to the two range values.
            ConstructCollection anEvents = TestDatabase.Invoke<ConstructCollection>(m_Server.Server, "GetExecutionEventsFromDatabase",
                "WHERE \"StartDateTime\" >= @p0 AND \"StartDateTime\" <= @p1", new Object[] { aStart.AddHours(-1), aStart.AddHours(1) });

            // Exactly one event falls in the range, and it is the one stored here with this test's
            // new instance ID.
            Assert.Equal(anInstanceID, ((ExecutionEventConstruct)Assert.Single(anEvents)).InstanceID);
        }

        [Fact]
        public void PagingTheOutputWaitsWhileALineIsBeingAdded()
        {
            // Reads the output list by reflection so the test can hold the same lock the paging
            // call must take.
            Object aMessages = m_Server.Server.GetType().GetField("m_OutputWindowMessages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_Server.Server);
            Thread aPaging = new Thread(() => { UInt32 aLastIndex; m_Server.Server.GetOutputMessages(0, 0, false, out aLastIndex); });
            lock (aMessages)
            {
                aPaging.Start();
                // While the test holds the lock, the paging thread must still be running after 500
                // ms.
                Assert.False(aPaging.Join(500));
            }
            // Once the lock is released it must finish within five seconds.
            Assert.True(aPaging.Join(5000));
        }
    }
}
