// Stand-in for the CRM platform: the execution context it hands to a plug-in or a workflow
// activity, and the service provider, organization service factory and tracing service.
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Workflow;

namespace CrmHost
{
    public class ExecutionContext : IPluginExecutionContext, IWorkflowContext
    {
        public ExecutionContext(string messageName)
        {
            MessageName = messageName;
            UserId = InitiatingUserId = Guid.NewGuid();
            CorrelationId = OperationId = Guid.NewGuid();
            OperationCreatedOn = DateTime.Now;
            Depth = 1;
        }

        public Guid BusinessUnitId { get; set; }
        public Guid CorrelationId { get; set; }
        public int Depth { get; set; }
        public Guid InitiatingUserId { get; set; }
        public ParameterCollection InputParameters { get; } = new ParameterCollection();
        public bool IsExecutingOffline { get; set; }
        public bool IsInTransaction { get; set; }
        public bool IsOfflinePlayback { get; set; }
        public int IsolationMode { get; set; }
        public string MessageName { get; set; }
        public int Mode { get; set; }
        public DateTime OperationCreatedOn { get; set; }
        public Guid OperationId { get; set; }
        public Guid OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public ParameterCollection OutputParameters { get; } = new ParameterCollection();
        public EntityReference OwningExtension { get; set; }
        public EntityImageCollection PostEntityImages { get; } = new EntityImageCollection();
        public EntityImageCollection PreEntityImages { get; } = new EntityImageCollection();
        public Guid PrimaryEntityId { get; set; }
        public string PrimaryEntityName { get; set; }
        public Guid? RequestId { get; set; }
        public string SecondaryEntityName { get; set; }
        public ParameterCollection SharedVariables { get; } = new ParameterCollection();
        public Guid UserId { get; set; }
        public int Stage { get; set; }
        public string StageName { get; set; }
        public int WorkflowCategory { get; set; }
        public int WorkflowMode { get; set; }
        IPluginExecutionContext IPluginExecutionContext.ParentContext { get { return null; } }
        IWorkflowContext IWorkflowContext.ParentContext { get { return null; } }
    }

    public class PlatformServices : IServiceProvider, IOrganizationServiceFactory, ITracingService
    {
        private readonly IOrganizationService service;
        private readonly ExecutionContext context;

        public PlatformServices(IOrganizationService service, ExecutionContext context)
        {
            this.service = service;
            this.context = context;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPluginExecutionContext) || serviceType == typeof(IWorkflowContext))
                return context;
            if (serviceType == typeof(IOrganizationServiceFactory) || serviceType == typeof(ITracingService))
                return this;
            return null;
        }

        /// <summary>
        /// Ignores userId and returns the one service it was built with. CRM's factory returns a
        /// service that runs as the given user, or as the calling user when userId is null.
        /// </summary>
        public IOrganizationService CreateOrganizationService(Guid? userId)
        {
            return service;
        }

        public void Trace(string format, params object[] args)
        {
            // Writes the text straight to the console, where CRM's tracing service keeps it in the
            // plug-in trace log.
            Console.WriteLine("trace: " + (args.Length == 0 ? format : string.Format(format, args)));
        }
    }
}
