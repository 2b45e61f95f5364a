// Stand-in for the workflow engine's System.Activities, which Mono lacks: an activity's arguments
// hold their values in the context of the run, and WorkflowInvoker runs one CodeActivity.
using System.Collections.Generic;

namespace System.Activities
{
    public abstract class Activity
    {
        internal abstract void Run(CodeActivityContext context);
    }

    public abstract class CodeActivity : Activity
    {
        protected abstract void Execute(CodeActivityContext context);

        internal override void Run(CodeActivityContext context)
        {
            Execute(context);
        }
    }

    public class ActivityContext
    {
        internal readonly Dictionary<Argument, object> Values = new Dictionary<Argument, object>();
        internal readonly List<object> Extensions = new List<object>();

        internal ActivityContext()
        {
        }

        public T GetExtension<T>() where T : class
        {
            foreach (object extension in Extensions)
            {
                if (extension is T)
                    return (T)extension;
            }
            return null;
        }
    }

    public class CodeActivityContext : ActivityContext
    {
        internal CodeActivityContext()
        {
        }
    }

    public abstract class Argument
    {
        public T Get<T>(ActivityContext context)
        {
            object value;
            return context.Values.TryGetValue(this, out value) ? (T)value : default(T);
        }

        public void Set(ActivityContext context, object value)
        {
            context.Values[this] = value;
        }
    }

    public sealed class InArgument<T> : Argument
    {
    }

    public sealed class OutArgument<T> : Argument
    {
        public void Set(ActivityContext context, T value)
        {
            context.Values[this] = value;
        }
    }

    /// <summary>
    /// Nothing in this stub reads this attribute, so a missing required input just leaves the
    /// argument at its default. The real WorkflowInvoker rejects such a run during validation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredArgumentAttribute : Attribute
    {
    }
}
