// Runtime-only stand-in for System.Activities (Windows Workflow), absent from Mono: the types that the
// project's workflow activities derive from or hold, so that those types load. Running a workflow needs
// the real Workflow runtime; every member here that would run one throws.
using System;
using System.Collections.Generic;

namespace System.Activities
{
    public abstract class Activity
    {
        protected virtual Func<Activity> Implementation { get; set; }
        public string DisplayName { get; set; }
    }

    public abstract class Activity<TResult> : Activity
    {
        public OutArgument<TResult> Result { get; set; }
    }

    public abstract class CodeActivity : Activity
    {
        protected virtual void Execute(CodeActivityContext context) { throw new NotSupportedException("The Workflow runtime is not available."); }
    }

    public abstract class CodeActivity<TResult> : Activity<TResult>
    {
        protected virtual TResult Execute(CodeActivityContext context) { throw new NotSupportedException("The Workflow runtime is not available."); }
    }

    public class ActivityContext
    {
        public T GetExtension<T>() where T : class { throw new NotSupportedException("The Workflow runtime is not available."); }
        public T GetValue<T>(InArgument<T> argument) { throw new NotSupportedException("The Workflow runtime is not available."); }
    }

    public sealed class CodeActivityContext : ActivityContext { }

    public abstract class Argument { }
    public sealed class InArgument<T> : Argument { }
    public sealed class OutArgument<T> : Argument { }
    public sealed class InOutArgument<T> : Argument { }
    public sealed class Variable<T> { }

    public abstract class LocationReference { }
    public abstract class Location { }
    public abstract class Location<T> : Location { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredArgumentAttribute : Attribute { }

    public class WorkflowIdentity
    {
        public WorkflowIdentity(string name, Version version, string package) { Name = name; Version = version; Package = package; }
        public string Name { get; set; }
        public Version Version { get; set; }
        public string Package { get; set; }
    }
}

namespace System.Activities.XamlIntegration
{
    public interface ICompiledExpressionRoot { }

    public abstract class CompiledDataContext
    {
        protected CompiledDataContext(IList<LocationReference> locationReferences, ActivityContext activityContext) { }
        protected CompiledDataContext(IList<Location> locations) { }
        protected CompiledDataContext(IList<LocationReference> locationReferences) { }
        public virtual void SetLocationsOffset(int locationsOffsetValue) { }
    }
}
