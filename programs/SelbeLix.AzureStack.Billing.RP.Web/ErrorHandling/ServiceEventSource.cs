/*
 * Sends trace messages to an EventSource. TraceLogger.Log checks its arguments and returns early
 * when no listener has the source enabled. Otherwise it builds a "path(line)" location string and
 * routes by TraceLevel to one of five event methods on ServiceEventSource. Each event method
 * writes an event with a fixed ID from 100 to 104 on the Operational channel. Location and member
 * name pass through unchanged; the other five strings go through CoalesceTraceParameter and then
 * TruncateTraceParameter. TraceLogger owns the ServiceEventSource it creates; Dispose releases it
 * and sets the property to null, so Log must not be called afterwards.
 */
using System;
using System.Diagnostics.Tracing;
using Microsoft.Azure.ResourceProvider.Common.Extensions;
using Microsoft.Azure.ResourceProvider.Common.Tracing;
using Microsoft.Azure.ResourceProvider.Common.Validators;

namespace SelbeLix.AzureStack.Billing.RP.Web.ErrorHandling
{
    /// <summary>
    /// Defines a custom event source
    /// </summary>
    [EventSource(Name = "SelbeLix-AzureStack-BillingResourceProvider")]
    public sealed class ServiceEventSource : EventSource
    {
        /// <summary>
        /// EventSource expects the ID in this attribute to match the ID passed to WriteEvent below,
        /// and the payload to follow this method's parameter order; change both together or event
        /// 100 will not be written as declared.
        /// </summary>
        [Event(100, Level = EventLevel.Critical, Channel = EventChannel.Operational)]
        public void TraceCritical(
            string fileAndLine,
            string callerMemberName,
            string operationName,
            string operationId,
            string correlationId,
            string traceMessage,
            string exceptionState)
        {
            // Each field is coalesced first and then truncated, so the truncation step receives
            // the coalesced value rather than the raw argument.
            this.WriteEvent(
                100,
                fileAndLine,
                callerMemberName,
                operationName.CoalesceTraceParameter().TruncateTraceParameter(),
                operationId.CoalesceTraceParameter().TruncateTraceParameter(),
                correlationId.CoalesceTraceParameter().TruncateTraceParameter(),
                traceMessage.CoalesceTraceParameter().TruncateTraceParameter(),
                exceptionState.CoalesceTraceParameter().TruncateTraceParameter());
        }

        /// <summary>
        /// Event 101 is the Error-level copy of event 100: only the ID and level differ, so
        /// listeners can filter by either.
        /// </summary>
        [Event(101, Level = EventLevel.Error, Channel = EventChannel.Operational)]
        public void TraceError(
            string fileAndLine,
            string callerMemberName,
            string operationName,
            string operationId,
            string correlationId,
            string traceMessage,
            string exceptionState)
        {
            this.WriteEvent(
                101,
                fileAndLine,
                callerMemberName,
                operationName.CoalesceTraceParameter().TruncateTraceParameter(),
                operationId.CoalesceTraceParameter().TruncateTraceParameter(),
                correlationId.CoalesceTraceParameter().TruncateTraceParameter(),
                traceMessage.CoalesceTraceParameter().TruncateTraceParameter(),
                exceptionState.CoalesceTraceParameter().TruncateTraceParameter());
        }

        /// <summary>
        /// Event 102 is at Warning level; the ID here and in WriteEvent below must stay equal.
        /// </summary>
        [Event(102, Level = EventLevel.Warning, Channel = EventChannel.Operational)]
        public void TraceWarning(
            string fileAndLine,
            string callerMemberName,
            string operationName,
            string operationId,
            string correlationId,
            string traceMessage,
            string exceptionState)
        {
            this.WriteEvent(
                102,
                fileAndLine,
                callerMemberName,
                operationName.CoalesceTraceParameter().TruncateTraceParameter(),
                operationId.CoalesceTraceParameter().TruncateTraceParameter(),
                correlationId.CoalesceTraceParameter().TruncateTraceParameter(),
                traceMessage.CoalesceTraceParameter().TruncateTraceParameter(),
                exceptionState.CoalesceTraceParameter().TruncateTraceParameter());
        }

        /// <summary>
        /// Event 103 is at Informational level and uses the same seven-field payload layout as the
        /// other four events.
        /// </summary>
        [Event(103, Level = EventLevel.Informational, Channel = EventChannel.Operational)]
        public void TraceInformational(
            string fileAndLine,
            string callerMemberName,
            string operationName,
            string operationId,
            string correlationId,
            string traceMessage,
            string exceptionState)
        {
            this.WriteEvent(
                103,
                fileAndLine,
                callerMemberName,
                operationName.CoalesceTraceParameter().TruncateTraceParameter(),
                operationId.CoalesceTraceParameter().TruncateTraceParameter(),
                correlationId.CoalesceTraceParameter().TruncateTraceParameter(),
                traceMessage.CoalesceTraceParameter().TruncateTraceParameter(),
                exceptionState.CoalesceTraceParameter().TruncateTraceParameter());
        }

        /// <summary>
        /// Event 104 is the Verbose event; Log sends here every TraceLevel it does not match
        /// explicitly.
        /// </summary>
        [Event(104, Level = EventLevel.Verbose, Channel = EventChannel.Operational)]
        public void TraceVerbose(
           string fileAndLine,
           string callerMemberName,
           string operationName,
           string operationId,
           string correlationId,
           string traceMessage,
           string exceptionState)
        {
            this.WriteEvent(
                104,
                fileAndLine,
                callerMemberName,
                operationName.CoalesceTraceParameter().TruncateTraceParameter(),
                operationId.CoalesceTraceParameter().TruncateTraceParameter(),
                correlationId.CoalesceTraceParameter().TruncateTraceParameter(),
                traceMessage.CoalesceTraceParameter().TruncateTraceParameter(),
                exceptionState.CoalesceTraceParameter().TruncateTraceParameter());
        }
    }

    /// <summary>
    /// This class handles all event tracing definitions
    /// </summary>
    public sealed class TraceLogger : ITraceLogger, IDisposable
    {
        /// <summary>
        /// Gets the service event source instance
        /// </summary>
        public ServiceEventSource ServiceEventSource { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceLogger"/> class.
        /// </summary>
        public TraceLogger()
        {
            // Each TraceLogger builds and owns its own event source, named by the EventSource
            // attribute on that class.
            this.ServiceEventSource = new ServiceEventSource();
        }

        /// <summary>
        /// Logs a trace message with the given trace level
        /// </summary>
        /// <param name="traceLevel">The trace level to log</param>
        /// <param name="traceState">Trace state containing trace options</param>
        /// <param name="traceMessage">The trace message</param>
        public void Log(TraceLevel traceLevel, TraceState traceState, TraceMessage traceMessage)
        {
            // Both arguments are validated before the enabled check, so a null state or message is
            // caught even when nothing is listening.
            ArgumentValidator.ValidateNotNull("traceState", traceState);
            ArgumentValidator.ValidateNotNull("traceMessage", traceMessage);

            // Return early if the event source is not enabled
            if (!this.ServiceEventSource.IsEnabled())
            {
                // IsEnabled is false while no listener has turned the source on, so the message
                // and exception text are never formatted in that case.
                return;
            }

            TraceLine traceLine = traceState?.TraceLine;
            TraceOperation traceOperation = traceState?.TraceOperation;
            // This stays null when the state carries no exception; the event methods then coalesce
            // it like any other missing field.
            string exception = traceState?.Exception?.ToString();
            // For a FilePath of "Billing.cs" and a LineNumber of 42, this yields "Billing.cs(42)".
            string fileAndLine = CreateVisualStudioFileAndLine(traceLine.FilePath, traceLine.LineNumber);

            // Four levels are matched by equality in order; any other TraceLevel value falls
            // through to the Verbose branch at the end.
            if (traceLevel == TraceLevel.Critical)
            {
                // Every branch before Verbose passes the same seven values; FormatMessage builds
                // the final text only once a level has been chosen.
                this.ServiceEventSource.TraceCritical(
                    fileAndLine,
                    traceLine.MemberName,
                    traceOperation.OperationName,
                    traceOperation.OperationInstanceId,
                    traceOperation.CorrelationId,
                    traceMessage.FormatMessage(),
                    exception);
            }
            else if (traceLevel == TraceLevel.Error)
            {
                this.ServiceEventSource.TraceError(
                    fileAndLine,
                    traceLine.MemberName,
                    traceOperation.OperationName,
                    traceOperation.OperationInstanceId,
                    traceOperation.CorrelationId,
                    traceMessage.FormatMessage(),
                    exception);
            }
            else if (traceLevel == TraceLevel.Warning)
            {
                this.ServiceEventSource.TraceWarning(
                    fileAndLine,
                    traceLine.MemberName,
                    traceOperation.OperationName,
                    traceOperation.OperationInstanceId,
                    traceOperation.CorrelationId,
                    traceMessage.FormatMessage(),
                    exception);
            }
            else if (traceLevel == TraceLevel.Informational)
            {
                this.ServiceEventSource.TraceInformational(
                    fileAndLine,
                    traceLine.MemberName,
                    traceOperation.OperationName,
                    traceOperation.OperationInstanceId,
                    traceOperation.CorrelationId,
                    traceMessage.FormatMessage(),
                    exception);
            }
            else
            {
                // This branch reads the exception straight from traceState instead of the local
                // computed above. It also reaches the operation fields through null-conditional
                // access, so a null TraceOperation yields null strings here.
                this.ServiceEventSource.TraceVerbose(
                    fileAndLine,
                    traceLine.MemberName,
                    traceOperation?.OperationName,
                    traceOperation?.OperationInstanceId,
                    traceOperation?.CorrelationId,
                    traceMessage?.FormatMessage(),
                    traceState?.Exception?.ToString());
            }
        }

        private static string CreateVisualStudioFileAndLine(
            string fileName,
            int lineNumber)
        {
            // "{0}({1})" puts the line number in parentheses after the path, the form that Visual
            // Studio's output window treats as a jump-to-source location.
            return "{0}({1})".FormatTraceMessage(fileName, lineNumber);
        }

        /// <summary>
        /// Disposes the objects held by this instance
        /// </summary>
        public void Dispose()
        {
            // The null check lets Dispose run more than once; after the first call the property is
            // null and later calls do nothing.
            if (this.ServiceEventSource != null)
            {
                // The event source is released only here, because this logger is the one that
                // created it.
                this.ServiceEventSource.Dispose();
                this.ServiceEventSource = null;
            }
        }
    }
}
