using System;
using System.Collections.Generic;
using System.Linq;
using Vim25Api;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.Snapshots
{
    public class SnapshotInfo
    {
        public string SubscriptionId { get; set; }

        public int VmConfigDataId { get; set; }

        public string VMName { get; set; }

        /// <summary>
        /// Captures the XML document for the VM.
        /// </summary>
        public string BackupManifest { get; set; }

        /// <summary>
        /// Indicates creation time of this snapshot.
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// User provided information about this snapshot.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Unique identifier for a snapshot. 
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Paired with Id; tells whether vSphere actually supplied the id value.
        /// </summary>
        public bool IsIdSpecified { get; set; }

        /// <summary>
        /// Snapshot name provides a label for unique identification of a
        /// snapshot. Snapshot names are not guaranteed to be unique within
        /// a virtual machine.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Flag that indicates whether the snapshot was created with the
        /// 'quiesce' option specified.
        /// </summary>
        public bool IsQuiesced { get; set; }

        /// <summary>
        /// Flag that indicates whether the virtual machine state associated with this
        /// snapshot can be replayed. When the flag value is false, this indicates that
        /// the virtual machine state represents a running virtual machine, and the
        /// state cannot be replayed. When the flag value is true, this indicates that
        /// the virtual machine state represents a virtual machine that was started from
        /// a powered-off state, and the state can be deterministically replayed. Linux
        /// snapshot will be quiesced with this option
        /// </summary>
        public bool IsReplaySupported { get; set; }

        /// <summary>
        /// Paired with IsReplaySupported; tells whether vSphere supplied the flag, since false
        /// alone cannot tell "not set" apart from "not supported".
        /// </summary>
        public bool IsReplaySupportedSpecified { get; set; }

        /// <summary>
        /// Power state of the virtual machine when the snapshot was created.
        /// </summary>
        public VirtualMachinePowerState State { get; set; }

        /// <summary>
        /// Snapshot may be cloned from a parent snapshot. 
        /// </summary>
        public SnapshotInfo ParentSnapshot { get; set; }

        public string ParentSnapshotName { get; set; }

        public int ParentSnapshotId { get; set; }

        public SnapshotInfo() { }

        /// <summary>
        /// Builds one flat entry from a vSphere snapshot tree node; parent, when given, supplies
        /// the parent id and name.
        /// </summary>
        public SnapshotInfo(string subscriptionId, int vmConfigDataId, string vmName, VirtualMachineSnapshotTree snapshot, SnapshotInfo parent = null)
        {
            SubscriptionId = subscriptionId;
            VmConfigDataId = vmConfigDataId;
            VMName = vmName;

            // Values are copied straight from the vSphere node, so the node must not be null.
            BackupManifest = snapshot.backupManifest;

            //as we are running on server and gives server local timings, need to convert to UTC
            CreateTime = snapshot.createTime.LocalTimeToUtcTime();
            Description = snapshot.description;
            Id = snapshot.id;
            IsIdSpecified = snapshot.idSpecified;
            Name = snapshot.name;
            IsQuiesced = snapshot.quiesced;
            IsReplaySupported = snapshot.replaySupported;
            IsReplaySupportedSpecified = snapshot.replaySupportedSpecified;
            State = snapshot.state;

            // Root snapshots get no parent, so ParentSnapshotId stays 0 and ParentSnapshotName
            // stays null.
            if (parent != null)
            {
                ParentSnapshot = parent;
                ParentSnapshotId = parent.Id;
                ParentSnapshotName = parent.Name;
            }
        }


        /// <summary>
        /// Gets the list of snapshots from above structure. Note that the composition of SnapshotList objects are 
        /// two-levels deep. That is, a parent snapshot may have n number of child snapshots, each of which
        /// has its own child snapshots. 
        /// 
        /// This function converts that into a flat List<> of SnapshotList objects. This will make it much
        /// easier to create UI for users to select a single snapshot.
        /// </summary>
        public static List<SnapshotInfo> GetSnapshotsFlatten(string subscriptionId, int vmConfigDataId, string vmName, IEnumerable<VirtualMachineSnapshotTree> snapshots, SnapshotInfo parentSnapshot, string vmUniqueId = null)
        {
                // Depth-first flattening: each snapshot is added before its children, so a parent
                // always precedes its descendants in the result. For a root A with child B and
                // grandchild C the list is A, B, C.
                var list = new List<SnapshotInfo>();

                // An empty sequence yields an empty list; a null sequence throws when enumerated.
                foreach (var s in snapshots)
                {
                    // The parent passed in is the already built entry for the enclosing node, so
                    // every child links to the same object that sits in the list.
                    var si = new SnapshotInfo(subscriptionId, vmConfigDataId, vmName, s, parentSnapshot);
                    list.Add(si);

                    // Leaf nodes may have a null child list, so recursion only happens when it is
                    // present. Recursion depth equals the tree depth.
                    if (s.childSnapshotList != null)
                    {
                        // if this snapshot has any child snapshots, they should be 
                        // appended to this list.
                        list.AddRange(GetSnapshotsFlatten(subscriptionId, vmConfigDataId, vmName, s.childSnapshotList, si, vmUniqueId));
                    }
                }

                // vmUniqueId is only passed down the recursion and is not used in building
                // entries.
                return list;   
        }
    }

    public class SnapshotInput
    {
        public int VMConfigDataId { get; set; }

        public int SnapshotId { get; set; }

        public string SnapshotName { get; set; }

        public string Description { get; set; }

        public SnapshotInput() { }
    }
}
