// Stand-in for the workflow engine's WorkflowInvoker: binds the inputs to the activity's
// InArgument properties, hands over the extensions, runs it and returns its OutArgument values.
using System.Collections.Generic;
using System.Reflection;

namespace System.Activities
{
    public sealed class WorkflowInvoker
    {
        private readonly Activity workflow;

        public WorkflowInvoker(Activity workflow)
        {
            this.workflow = workflow;
            Extensions = new List<object>();
        }

        public IList<object> Extensions { get; private set; }

        public IDictionary<string, object> Invoke(IDictionary<string, object> inputs)
        {
            var context = new CodeActivityContext();
            context.Extensions.AddRange(Extensions);
            var outputs = new Dictionary<string, object>();
            var arguments = new List<KeyValuePair<PropertyInfo, Argument>>();
            foreach (PropertyInfo property in workflow.GetType().GetProperties())
            {
                if (!typeof(Argument).IsAssignableFrom(property.PropertyType))
                    continue;
                var argument = (Argument)property.GetValue(workflow);
                if (argument == null)
                {
                    argument = (Argument)Activator.CreateInstance(property.PropertyType);
                    property.SetValue(workflow, argument);
                }
                object value;
                bool isInput = property.PropertyType.GetGenericTypeDefinition() == typeof(InArgument<>);
                // An input whose name matches no InArgument property is silently ignored here. The
                // real WorkflowInvoker throws an ArgumentException for input keys that map to no
                // argument.
                if (isInput && inputs.TryGetValue(property.Name, out value))
                    argument.Set(context, value);
                if (!isInput)
                    arguments.Add(new KeyValuePair<PropertyInfo, Argument>(property, argument));
            }
            workflow.Run(context);
            foreach (var output in arguments)
                outputs[output.Key.Name] = output.Value.Get<object>(context);
            return outputs;
        }
    }
}
