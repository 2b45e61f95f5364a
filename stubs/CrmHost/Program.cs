// Stand-in for the CRM platform: loads the records of a data file, runs the step CRM would
// trigger through the real plug-in or workflow activity, then prints the outputs and every record
// the run created or updated.
//
// Usage: CrmHost.exe <data file> action RequestType=<SendICPComposite|GetICPComposite> EntityID=icp_icp:<id>
//        CrmHost.exe <data file> workflow Entityname=icp_icp icpid=<id or empty> [primary=icp_icp:<id>]
using System;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using ICP_Components.Plugins;
using ICP_Components.Workflows;
using Microsoft.Xrm.Sdk;

namespace CrmHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[1] != "action" && args[1] != "workflow"))
            {
                Console.Error.WriteLine("usage: CrmHost.exe <data file> action RequestType=<name> EntityID=<entity>:<id>");
                Console.Error.WriteLine("       CrmHost.exe <data file> workflow Entityname=<entity> icpid=<id> [primary=<entity>:<id>]");
                return 2;
            }
            var service = InMemoryOrganizationService.Load(args[0]);
            var inputs = args.Skip(2).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => ReadInput(p[1]));
            IDictionary<string, object> outputs = args[1] == "action" ? RunAction(service, inputs) : RunWorkflow(service, inputs);

            foreach (var output in outputs)
                Console.WriteLine(output.Key + " = " + output.Value);
            foreach (var change in service.Changes)
            {
                Console.WriteLine();
                Console.WriteLine(change.Key + " " + change.Value.LogicalName + " " + change.Value.Id);
                foreach (var attribute in change.Value.Attributes.OrderBy(a => a.Key))
                    Console.WriteLine("  " + attribute.Key + " = " + Show(service, change.Value.LogicalName, attribute.Key, attribute.Value));
            }
            return 0;
        }

        /// <summary>
        /// Runs the custom action: the plug-in gets RequestType and EntityID as input parameters.
        /// As CRM caches a plug-in, a caller may hand in the instance to run.
        /// </summary>
        public static IDictionary<string, object> RunAction(IOrganizationService service, IDictionary<string, object> inputs, IPlugin plugin = null)
        {
            var context = new ExecutionContext("icp_ICPCompositeRequest");
            foreach (var input in inputs)
                context.InputParameters[input.Key] = input.Value;
            (plugin ?? new ICPCompositeRequest()).Execute(new PlatformServices(service, context));
            return context.OutputParameters.ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>
        /// Runs the workflow activity through the workflow invoker; "primary" names the
        /// workflow's primary record, the other inputs are the activity's arguments. As CRM caches
        /// an activity, a caller may hand in the instance to run.
        /// </summary>
        public static IDictionary<string, object> RunWorkflow(IOrganizationService service, IDictionary<string, object> inputs, Activity activity = null)
        {
            var context = new ExecutionContext("Workflow");
            object primary;
            if (inputs.TryGetValue("primary", out primary))
            {
                context.PrimaryEntityName = ((EntityReference)primary).LogicalName;
                context.PrimaryEntityId = ((EntityReference)primary).Id;
                inputs.Remove("primary");
            }
            var platform = new PlatformServices(service, context);
            var invoker = new WorkflowInvoker(activity ?? new SendICPCompositeActivity());
            invoker.Extensions.Add(context);
            invoker.Extensions.Add(platform);
            return invoker.Invoke(inputs);
        }

        /// <summary>
        /// An input written entity:id is an entity reference; any other is text.
        /// </summary>
        private static object ReadInput(string text)
        {
            string[] parts = text.Split(':');
            Guid id;
            return parts.Length == 2 && Guid.TryParse(parts[1], out id) ? new EntityReference(parts[0], id) : (object)text;
        }

        private static string Show(InMemoryOrganizationService service, string entityName, string attributeName, object value)
        {
            var option = value as OptionSetValue;
            var reference = value as EntityReference;
            string label = option == null ? null : service.Label(entityName, attributeName, option.Value);
            if (option != null)
                return option.Value + (label == null ? "" : " (" + label + ")");
            if (reference != null)
                return reference.LogicalName + ":" + reference.Id + (reference.Name == null ? "" : " (" + reference.Name + ")");
            return Convert.ToString(value);
        }
    }
}
