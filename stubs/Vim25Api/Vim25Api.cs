// Stands in for Vim25Api, the generated proxy types of the vSphere web service (vim25): the data
// objects and enumerations the project reads from vCenter task, snapshot, performance and VM data.
using System;

namespace Vim25Api
{
    public class ManagedObjectReference
    {
        public string type { get; set; }
        public string Value { get; set; }
    }

    public enum VirtualMachinePowerState { poweredOff, poweredOn, suspended }

    public enum VirtualMachineToolsStatus { toolsNotInstalled, toolsNotRunning, toolsOld, toolsOk }

    public enum TaskInfoState { queued, running, success, error }

    public class TaskInfo
    {
        public TaskInfoState state { get; set; }
        public int progress { get; set; }
        public DateTime completeTime { get; set; }
        public LocalizedMethodFault error { get; set; }
    }

    public class MethodFault { }

    public class NoDiskSpace : MethodFault { }

    public class LocalizedMethodFault
    {
        public MethodFault fault { get; set; }
        public string localizedMessage { get; set; }
    }

    public class VirtualMachineSnapshotTree
    {
        public string backupManifest { get; set; }
        public DateTime createTime { get; set; }
        public string description { get; set; }
        public int id { get; set; }
        public bool idSpecified { get; set; }
        public string name { get; set; }
        public bool quiesced { get; set; }
        public bool replaySupported { get; set; }
        public bool replaySupportedSpecified { get; set; }
        public VirtualMachinePowerState state { get; set; }
        public VirtualMachineSnapshotTree[] childSnapshotList { get; set; }
    }

    public class PerfEntityMetric
    {
        public ManagedObjectReference entity { get; set; }
        public PerfSampleInfo[] sampleInfo { get; set; }
        public PerfMetricSeries[] value { get; set; }
    }

    public class PerfSampleInfo
    {
        public DateTime timestamp { get; set; }
    }

    public class PerfMetricId
    {
        public int counterId { get; set; }
    }

    public class PerfMetricSeries
    {
        public PerfMetricId id { get; set; }
    }

    public class PerfMetricIntSeries : PerfMetricSeries
    {
        public long[] value { get; set; }
    }
}

// Vim25Service: the vSphere web-service proxy's service namespace, named in a using directive whose
// members the project does not call; an internal marker lets the directive resolve.
namespace Vim25Service { internal class NamespaceMarker { } }
