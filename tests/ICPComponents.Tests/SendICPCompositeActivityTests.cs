/*
 * Runs SendICPCompositeActivity through IcpRun and checks three results after each call: the
 * Status and StatusDescription outputs, the icp_log records the run created, and the case file the
 * partner wrote into the run's case folder. xUnit builds a new instance of this class for each
 * test, so every test gets its own freshly loaded CRM, partner and case folder, and Dispose tears
 * them down afterwards.
 */
using System;
using System.IO;
using ICP_Components.Workflows;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace ICPComponents.Tests
{
    public class SendICPCompositeActivityTests : IDisposable
    {
        private readonly IcpRun run = new IcpRun();

        public void Dispose()
        {
            run.Dispose();
        }

        [Fact]
        public void SendsThePlanAndLogsSuccess()
        {
            // The success log type is 802460000. Every failing test below expects 802460001.
            var outputs = run.Workflow("icp_icp", IcpRun.AnnIcp.ToString());

            Assert.Equal("Pass", outputs["Status"]);
            Assert.Equal(802460000, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
            // The partner writes the plan it receives as a file in the run's case folder. Reading
            // that file shows which CRM values made it into the message.
            string sent = File.ReadAllText(Path.Combine(run.Cases, "1234567890.xml"));
            Assert.Contains("<DOD_CASE_ID>DOD-1001</DOD_CASE_ID>", sent);
            Assert.Contains("<RESPONSIBLE_CONTACT>Dana Moss</RESPONSIBLE_CONTACT>", sent);
        }

        [Fact]
        public void ConcurrentRunsOfOneActivityKeepTheirOwnService()
        {
            // One activity instance is shared by both runs. The other run has its own CRM, partner
            // and case folder.
            var activity = new SendICPCompositeActivity();
            string icpid = IcpRun.AnnIcp.ToString();
            using (var other = new IcpRun())
            {
                // The other run goes whole on another thread while this one waits on its service.
                var crm = new InterruptedService(run.Crm, () => other.Workflow("icp_icp", icpid, activity));

                // On the first service call of this run, the other run executes from start to
                // finish on a separate thread. Each run is expected to create exactly one log in
                // its own CRM. If the shared activity kept the service in a field, one run's log
                // would land in the other's records.
                Assert.Equal("Pass", run.Workflow("icp_icp", icpid, activity, crm)["Status"]);

                Assert.Single(other.Created("icp_log"));
            }
            Assert.Single(run.Created("icp_log"));
        }

        [Fact]
        public void AnEmptyIdFailsWithoutALog()
        {
            var outputs = run.Workflow("icp_icp", "");

            Assert.Equal("Fail", outputs["Status"]);
            Assert.Equal("Input parameter: ICP Guid is Empty or Wrong.", outputs["StatusDescription"]);
            // No log is written for an empty id, and no record is changed at all.
            Assert.Empty(run.Crm.Changes);
        }

        [Fact]
        public void AMalformedIdFailsAndLogs()
        {
            var outputs = run.Workflow("icp_icp", "not-a-guid");

            Assert.Equal("Fail", outputs["Status"]);
            // A malformed id is still logged, and the log details are the same text as the status
            // description.
            Assert.Equal(run.Log()["icp_details"], outputs["StatusDescription"]);
            Assert.Equal(802460001, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
        }

        [Fact]
        public void AnUnreachablePartnerFailsWithItsMessage()
        {
            run.PartnerUnreachable();

            var outputs = run.Workflow("icp_icp", IcpRun.AnnIcp.ToString());

            Assert.Equal("Fail", outputs["Status"]);
            Assert.Equal(run.Log()["icp_details"], outputs["StatusDescription"]);
            Assert.Equal(802460001, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
        }

        [Fact]
        public void ARejectedPlanFails()
        {
            // Clearing the contact's DoD id makes the partner answer False instead of failing the
            // call.
            run.Set("contact", IcpRun.AnnContact, "va_dodedipnid", null);

            var outputs = run.Workflow("icp_icp", IcpRun.AnnIcp.ToString());

            Assert.Equal("Fail", outputs["Status"]);
            Assert.Equal("Unable to send ICP data due to webservice returned False.", outputs["StatusDescription"]);
            Assert.Equal(802460001, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
        }

        [Fact]
        public void ASoapFaultFailsTheActivity()
        {
            // The test expects this id, which contains a folder name, to draw a SOAP fault from
            // the partner. The description then points to the log rather than repeating the fault.
            run.Set("contact", IcpRun.AnnContact, "va_dodedipnid", "no-such-folder/1234567890");

            var outputs = run.Workflow("icp_icp", IcpRun.AnnIcp.ToString());

            Assert.Equal("Fail", outputs["Status"]);
            Assert.Equal("Failed, You can find details in Log entry", outputs["StatusDescription"]);
            Assert.Equal(802460001, run.Log().GetAttributeValue<OptionSetValue>("icp_logtype").Value);
        }

        [Fact]
        public void AnotherEntityNameDoesNothing()
        {
            var outputs = run.Workflow("contact", IcpRun.AnnContact.ToString());

            // Any entity name other than icp_icp leaves Status unset and touches no record.
            Assert.Null(outputs["Status"]);
            Assert.Empty(run.Crm.Changes);
        }
    }
}
