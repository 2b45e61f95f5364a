/*
 * Runs the ICPCompositeRequest plug-in end to end through an IcpRun fixture, with each test
 * changing the data or the partner's behaviour first when it needs to. The tests then run the
 * custom action with a request type, entity name and record id. They check the Status and
 * StatusDescription outputs, the icp_log record from Log() and the created or updated records held
 * in Crm.Changes. The SendICPComposite tests read what reached the partner from a case file in
 * run.Cases. The GetICPComposite tests check the records that applying the partner's case updated
 * or created.
 */
using System;
using System.IO;
using System.Linq;
using ICP_Components.Plugins;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace ICPComponents.Tests
{
    public class ICPCompositeRequestTests : IDisposable
    {
        /// <summary>
        /// These are the icp_logtype option values the log record is compared with, named so the
        /// asserts read by outcome.
        /// </summary>
        private const int Success = 802460000, Failure = 802460001;
        /// <summary>
        /// xUnit builds a new instance of this class for every test and calls Dispose after it, so
        /// each test gets its own IcpRun and none sees another's changes.
        /// </summary>
        private readonly IcpRun run = new IcpRun();

        public void Dispose()
        {
            run.Dispose();
        }

        [Fact]
        public void SendICPCompositeSendsThePlanAndLogsSuccess()
        {
            // The partner's saved case file is read back, so the asserts check the XML the plug-in
            // actually sent and not only its outputs.
            var outputs = run.Action("SendICPComposite", "icp_icp", IcpRun.AnnIcp);

            Assert.Equal(0, outputs["Status"]);
            Assert.Equal("Success", outputs["StatusDescription"]);
            Assert.Equal(Success, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
            string sent = File.ReadAllText(Path.Combine(run.Cases, "1234567890.xml"));
            Assert.Contains("<ICP_ICPID>" + IcpRun.AnnIcp + "</ICP_ICPID>", sent);
            Assert.Contains("<GOAL_STATUS>In Progress</GOAL_STATUS>", sent);
            Assert.Contains("<RESPONSIBLE_CONTACT>Dana Moss</RESPONSIBLE_CONTACT>", sent);
            Assert.Contains("<ROLE_TITLE>Lead Coordinator</ROLE_TITLE>", sent);
        }

        [Fact]
        public void SendICPCompositeReportsAPlanThePartnerRejects()
        {
            run.Set("contact", IcpRun.AnnContact, "va_dodedipnid", null);

            var outputs = run.Action("SendICPComposite", "icp_icp", IcpRun.AnnIcp);

            Assert.Equal(1, outputs["Status"]);
            Assert.Equal("Failure", outputs["StatusDescription"]);
            Assert.Equal(Failure, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
            Assert.Contains("<Code>400</Code>", run.Log().GetAttributeValue<string>("icp_details"));
        }

        [Fact]
        public void SendICPCompositeLogsAnUnreachablePartner()
        {
            // No SOAP answer exists at all here, yet a Status of 1 and a Failure log are still
            // expected.
            run.PartnerUnreachable();

            var outputs = run.Action("SendICPComposite", "icp_icp", IcpRun.AnnIcp);

            Assert.Equal(1, outputs["Status"]);
            Assert.StartsWith("Failed, verify Webservice Url", (string)outputs["StatusDescription"]);
            Assert.Equal(Failure, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
        }

        [Fact]
        public void SendICPCompositeLogsAFaultWithoutDetail()
        {
            // A fault with no detail element must still leave its fault text in icp_details, with
            // a description that only points to the log.
            run.PartnerFaultsWithoutDetail();

            var outputs = run.Action("SendICPComposite", "icp_icp", IcpRun.AnnIcp);

            Assert.Equal(1, outputs["Status"]);
            Assert.Equal("Failed, You can find details in Log entry", outputs["StatusDescription"]);
            Assert.Contains("Internal error", run.Log().GetAttributeValue<string>("icp_details"));
        }

        [Fact]
        public void ConcurrentCallsOnOnePluginKeepTheirOwnService()
        {
            // A single plug-in object serves both calls, as a cached instance can be reused. If
            // the calls shared the service through the plug-in, one run would hold two icp_log
            // records and the other none.
            var plugin = new ICPCompositeRequest();
            using (var other = new IcpRun())
            {
                // The other call runs whole on another thread while this one waits on its service.
                var crm = new InterruptedService(run.Crm, () => other.Action("SendICPComposite", "icp_icp", IcpRun.AnnIcp, plugin));

                run.Action("SendICPComposite", "icp_icp", IcpRun.AnnIcp, plugin, crm);

                // Each run must have created exactly one log in its own service. A count of zero
                // or two means the calls wrote through each other's service.
                Assert.Single(other.Created("icp_log"));
            }
            Assert.Single(run.Created("icp_log"));
        }

        [Fact]
        public void GetICPCompositeAppliesThePartnersCase()
        {
            // Unlike AnnIcp, BobIcp's client has a case in run.Cases, so the update and every
            // record built from that case can be checked.
            var outputs = run.Action("GetICPComposite", "icp_icp", IcpRun.BobIcp);

            Assert.Equal(0, outputs["Status"]);
            Assert.Equal("Success", outputs["StatusDescription"]);
            // Single also fails unless the run updated exactly one record.
            Entity icp = run.Crm.Changes.Single(c => c.Key == "Updated").Value;
            Assert.Equal("ZC-2222", icp["icp_dodcaseid"]);
            Assert.Equal(802460000, icp.GetAttributeValue<OptionSetValue>("icp_dodcasefound").Value);
            Assert.Equal(new DateTime(2027, 5, 1, 8, 0, 0), icp["icp_anticipatedtransferdate"]);
            Assert.Equal("12 Oak Street", run.Created("icp_dodcontactinformation").Single()["icp_mailingaddress_zaltelio"]);
            Entity goal = run.Created("icp_icpgoal").Single();
            Assert.Equal(802460000, goal.GetAttributeValue<OptionSetValue>("icp_status").Value);
            // The goal must lack icp_outcome altogether, not carry it with a null value.
            Assert.False(goal.Contains("icp_outcome"));
            // The activity's lookup must point at the goal created in the same run, so the goal
            // has to exist before the activity is created.
            Assert.Equal(goal.Id, run.Created("icp_icpactivity").Single().GetAttributeValue<EntityReference>("icp_icpactivitiesid").Id);
            // The names are compared as a sequence, so both members must be created and in this
            // order.
            Assert.Equal(new[] { "Eve Park", "Gus Tan" }, run.Created("icp_caremanagementteammember").Select(m => (string)m["icp_name"]));
            Assert.Equal("gus.tan@partner.example.org", run.Created("va_poc").Single()["va_email"]);
            Entity transfer = run.Created("icp_transfer").Single();
            // The VISN must arrive as an EntityReference to va_visn. The in-memory service refuses
            // a bare Guid in any lookup attribute.
            Assert.Equal("va_visn", transfer.GetAttributeValue<EntityReference>("icp_visn_lookup").LogicalName);
            Assert.Equal(Success, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
        }

        [Fact]
        public void GetICPCompositeMarksAClientWithoutACaseAsNotFound()
        {
            var outputs = run.Action("GetICPComposite", "icp_icp", IcpRun.AnnIcp);

            Assert.Equal(1, outputs["Status"]);
            Assert.StartsWith("ZalteLio Case not found", (string)outputs["StatusDescription"]);
            Entity icp = run.Crm.Changes.Single(c => c.Key == "Updated").Value;
            Assert.Equal(802460002, icp.GetAttributeValue<OptionSetValue>("icp_dodcasefound").Value);
            Assert.Equal(Failure, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
        }

        [Fact]
        public void GetICPCompositeLogsASoapFault()
        {
            run.Set("contact", IcpRun.BobContact, "va_dodedipnid", "");

            var outputs = run.Action("GetICPComposite", "icp_icp", IcpRun.BobIcp);

            Assert.Equal(1, outputs["Status"]);
            Assert.StartsWith("Failed Due to Webservice Url", (string)outputs["StatusDescription"]);
            Assert.Contains("EDIPI", run.Log().GetAttributeValue<string>("icp_details"));
            Assert.DoesNotContain(run.Crm.Changes, c => c.Key == "Updated");
        }

        [Fact]
        public void GetICPCompositeSkipsAGoalWhoseDomainHasNoMatch()
        {
            string caseFile = Path.Combine(run.Cases, "2222222222.xml");
            // Rewriting the stored case before the call gives its goal a domain with no match in
            // CRM. That goal is skipped and logged, while the transfer is still created.
            File.WriteAllText(caseFile, File.ReadAllText(caseFile).Replace("<DOMAIN>Health</DOMAIN>", "<DOMAIN>Housing</DOMAIN>"));

            var outputs = run.Action("GetICPComposite", "icp_icp", IcpRun.BobIcp);

            Assert.Equal(1, outputs["Status"]);
            Assert.StartsWith("Failed due to VA does not have related Domain Housing", (string)outputs["StatusDescription"]);
            Assert.Empty(run.Created("icp_icpgoal"));
            Assert.Contains(run.Created("icp_log"), l => ((string)l["icp_details"]).Contains("Domain Housing"));
            Assert.Single(run.Created("icp_transfer"));
        }

        [Fact]
        public void GetICPCompositeLogsAFailedStepAndGoesOn()
        {
            // Pointing ownerid at a team that exists in no record makes the transfer step fail.
            // The run must log that step against the icp_icp record, go on, and still end with a
            // Success log.
            run.Set("icp_icp", IcpRun.BobIcp, "ownerid", new EntityReference("team", Guid.NewGuid()));

            var outputs = run.Action("GetICPComposite", "icp_icp", IcpRun.BobIcp);

            Assert.Equal(0, outputs["Status"]);
            Assert.Empty(run.Created("icp_transfer"));
            // First() finds the step's log because it is created before the closing log that
            // Last() reads.
            Entity stepLog = run.Created("icp_log").First();
            Assert.StartsWith("Failed due to", (string)stepLog["icp_details"]);
            Assert.Equal(IcpRun.BobIcp, stepLog.GetAttributeValue<EntityReference>("icp_icpid").Id);
            Assert.Equal(Success, run.Created("icp_log").Last().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
        }

        [Fact]
        public void AnotherEntityDoesNothing()
        {
            // For a target other than icp_icp, Status comes out 0, no StatusDescription is set and
            // nothing is created or updated.
            var outputs = run.Action("SendICPComposite", "contact", IcpRun.AnnContact);

            Assert.Equal(0, outputs["Status"]);
            Assert.False(outputs.ContainsKey("StatusDescription"));
            Assert.Empty(run.Crm.Changes);
        }
    }
}
