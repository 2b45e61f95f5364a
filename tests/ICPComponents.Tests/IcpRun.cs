using System;
using System.Activities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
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
        private HttpListener faultingPartner;

        public IcpRun()
        {
            string url = FreeUrl();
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

        private static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        public void PartnerUnreachable()
        {
            Set("bah_keyvaluepair", ServiceUrlRecord, "bah_stringvalue_text", "http://127.0.0.1:1/");
        }

        /// <summary>
        /// Points the service URL at a partner that answers its first call with a SOAP fault that
        /// has no detail element, as a service does for an internal error.
        /// </summary>
        public void PartnerFaultsWithoutDetail()
        {
            string url = FreeUrl();
            faultingPartner = new HttpListener();
            faultingPartner.Prefixes.Add(url);
            faultingPartner.Start();
            faultingPartner.BeginGetContext(result =>
            {
                HttpListenerResponse response = faultingPartner.EndGetContext(result).Response;
                byte[] body = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>" +
                    "<faultcode>soap:Server</faultcode><faultstring>Internal error</faultstring></soap:Fault></soap:Body></soap:Envelope>");
                response.StatusCode = 500;
                response.ContentType = "text/xml; charset=utf-8";
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }, null);
            Set("bah_keyvaluepair", ServiceUrlRecord, "bah_stringvalue_text", url);
        }

        /// <summary>
        /// Runs the custom action, by default on a new plug-in and this run's records.
        /// </summary>
        public IDictionary<string, object> Action(string requestType, string entityName, Guid id, IPlugin plugin = null, IOrganizationService crm = null)
        {
            return CrmHost.Program.RunAction(crm ?? Crm, new Dictionary<string, object> { { "RequestType", requestType }, { "EntityID", new EntityReference(entityName, id) } }, plugin);
        }

        /// <summary>
        /// Runs the workflow activity, by default a new one on this run's records.
        /// </summary>
        public IDictionary<string, object> Workflow(string entityName, string icpid, Activity activity = null, IOrganizationService crm = null)
        {
            return CrmHost.Program.RunWorkflow(crm ?? Crm, new Dictionary<string, object> { { "Entityname", entityName }, { "icpid", icpid } }, activity);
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
            if (faultingPartner != null)
                faultingPartner.Close();
            Directory.Delete(Cases, true);
        }
    }

    /// <summary>
    /// Hands each call on to another organization service, and runs an action once on a thread of
    /// its own, to its end, before the first call is handed on: another call can run whole while a
    /// plug-in waits on its service.
    /// </summary>
    public sealed class InterruptedService : IOrganizationService
    {
        private readonly IOrganizationService inner;
        private Action interruption;

        public InterruptedService(IOrganizationService inner, Action interruption)
        {
            this.inner = inner;
            this.interruption = interruption;
        }

        private IOrganizationService Next()
        {
            Action pending = interruption;
            interruption = null;
            if (pending != null)
            {
                var thread = new System.Threading.Thread(() => pending());
                thread.Start();
                thread.Join();
            }
            return inner;
        }

        public Guid Create(Entity entity) { return Next().Create(entity); }
        public Entity Retrieve(string entityName, Guid id, Microsoft.Xrm.Sdk.Query.ColumnSet columnSet) { return Next().Retrieve(entityName, id, columnSet); }
        public void Update(Entity entity) { Next().Update(entity); }
        public void Delete(string entityName, Guid id) { Next().Delete(entityName, id); }
        public OrganizationResponse Execute(OrganizationRequest request) { return Next().Execute(request); }
        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) { Next().Associate(entityName, entityId, relationship, relatedEntities); }
        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) { Next().Disassociate(entityName, entityId, relationship, relatedEntities); }
        public EntityCollection RetrieveMultiple(Microsoft.Xrm.Sdk.Query.QueryBase query) { return Next().RetrieveMultiple(query); }
    }
}
