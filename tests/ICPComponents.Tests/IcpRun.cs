using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CrmHost;
using IcpExchange;
using Microsoft.Xrm.Sdk;

namespace ICPComponents.Tests
{
    /// <summary>
    /// One run of a job: the CRM stand-in loaded with the sample data, and the partner stand-in on
    /// a free loopback port holding the sample case, with the EMIServiceUrl record pointing at it.
    /// </summary>
    public sealed class IcpRun : IDisposable
    {
        public static readonly Guid AnnIcp = new Guid("10000000-0000-0000-0000-000000000001");
        public static readonly Guid BobIcp = new Guid("10000000-0000-0000-0000-000000000002");
        public static readonly Guid AnnContact = new Guid("20000000-0000-0000-0000-000000000001");
        public static readonly Guid BobContact = new Guid("20000000-0000-0000-0000-000000000002");
        private static readonly Guid ServiceUrlRecord = new Guid("90000000-0000-0000-0000-000000000001");

        public readonly InMemoryOrganizationService Crm = InMemoryOrganizationService.Load("sample-data.xml");
        public readonly string Cases = Path.Combine(Path.GetTempPath(), "icp-cases-" + Guid.NewGuid().ToString("N"));
        private readonly IcpExchangeServer partner;

        public IcpRun()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            partner = new IcpExchangeServer(url, Cases);
            File.Copy("2222222222.xml", Path.Combine(Cases, "2222222222.xml"));
            Set("bah_keyvaluepair", ServiceUrlRecord, "bah_stringvalue_text", url);
        }

        /// <summary>
        /// Changes one attribute of a sample record before the run; the change is not reported.
        /// </summary>
        public void Set(string entityName, Guid id, string attribute, object value)
        {
            var entity = new Entity(entityName, id);
            entity[attribute] = value;
            Crm.Update(entity);
            Crm.Changes.Clear();
        }

        public void PartnerUnreachable()
        {
            Set("bah_keyvaluepair", ServiceUrlRecord, "bah_stringvalue_text", "http://127.0.0.1:1/");
        }

        public IDictionary<string, object> Action(string requestType, string entityName, Guid id)
        {
            return CrmHost.Program.RunAction(Crm, new Dictionary<string, object> { { "RequestType", requestType }, { "EntityID", new EntityReference(entityName, id) } });
        }

        public IDictionary<string, object> Workflow(string entityName, string icpid)
        {
            return CrmHost.Program.RunWorkflow(Crm, new Dictionary<string, object> { { "Entityname", entityName }, { "icpid", icpid } });
        }

        public List<Entity> Created(string entityName)
        {
            return Crm.Changes.Where(c => c.Key == "Created" && c.Value.LogicalName == entityName).Select(c => c.Value).ToList();
        }

        public Entity Log()
        {
            return Created("icp_log").Single();
        }

        public void Dispose()
        {
            partner.Dispose();
            Directory.Delete(Cases, true);
        }
    }
}
