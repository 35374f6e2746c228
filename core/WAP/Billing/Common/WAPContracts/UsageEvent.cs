/*
 * Base shape for usage notification events: a method, a parent entity ID, a creation time, an
 * event ID and a notification state, all serialized as data members. UsageEvent<T> adds a typed
 * Entity, so a record such as AddOnEventRecord only has to choose T.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Microsoft.WindowsAzure.Server.AdminManagement;

namespace SelbeLix.WAP.Billing.Common.WAPContracts
{
    /// <summary>
    /// The class is abstract, so only subclasses such as UsageEvent&lt;T&gt; are instantiated.
    /// </summary>
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode", Justification = "Compatabilaty with authored events.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Compatibility with Service Management API")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.MSInternal", "CA908:AvoidTypesThatRequireJitCompilationInPrecompiledAssemblies", Justification = "Part of API contract.")]
    public abstract class UsageEvent
    {
        /// <summary>
        /// These members have no Order, so DataContractSerializer writes them in alphabetical
        /// order.
        /// </summary>
        [DataMember]
        public string Method { get; set; }

        [DataMember]
        public string EntityParentId { get; set; }

        [DataMember]
        public DateTime NotificationEventTimeCreated { get; set; }

        [DataMember]
        public long EventId { get; set; }

        [DataMember]
        public NotificationState State { get; set; }

        /// <summary>
        /// Lacks DataMember, so EventType is never serialized and stays at its default after
        /// deserialization.
        /// </summary>
        public UsageEventType EventType { get; set; }
    }

    /// <summary>
    /// Usage event record.
    /// </summary>
    /// <typeparam name="T">The type of usage event.</typeparam>
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Compatibility with Service Management API.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Part of API contract.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.MSInternal", "CA908:AvoidTypesThatRequireJitCompilationInPrecompiledAssemblies", Justification = "Part of API contract.")]
    public class UsageEvent<T> : UsageEvent
    {
        /// <summary>
        /// Written after the inherited members, because base class data members come first. T must
        /// itself be serializable by DataContractSerializer.
        /// </summary>
        [DataMember]
        public T Entity { get; set; }
    }
}
