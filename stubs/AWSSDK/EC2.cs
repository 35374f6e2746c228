// Stands in for the AWS SDK v3 EC2 client (Amazon.EC2, Amazon.EC2.Model). There is no AWS here: the client
// keeps one in-memory account per access key and region, holding what calls create (key pairs, security
// groups, instances, tags, volumes, conversion tasks), and answers from it. Instances start "pending" and are
// "running" at the next look; stop and terminate act likewise. The first call with an access key opens its
// account with the secret key it gives; a later call with another secret key is refused (AuthFailure).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.EC2.Model;
using Amazon.Runtime;

namespace Amazon.EC2
{
    public class AmazonEC2Exception : AmazonServiceException
    {
        public AmazonEC2Exception(string message, string errorCode, HttpStatusCode statusCode)
            : base(message, ErrorType.Sender, errorCode, Guid.NewGuid().ToString(), statusCode) { }
    }

    /// <summary>What one AWS account holds in one region.</summary>
    internal sealed class Ec2Account
    {
        private static readonly Dictionary<string, Ec2Account> Accounts = new Dictionary<string, Ec2Account>();
        private int nextId;

        public static Ec2Account For(string accessKey, string secretKey, RegionEndpoint region)
        {
            var account = For(accessKey, region);
            lock (account) if (account.SecretKey == null) account.SecretKey = secretKey;
            return account;
        }

        public static Ec2Account For(string accessKey, RegionEndpoint region)
        {
            lock (Accounts)
            {
                var key = accessKey + "|" + region?.SystemName;
                if (!Accounts.TryGetValue(key, out var account)) Accounts[key] = account = new Ec2Account { Region = region?.SystemName ?? "" };
                return account;
            }
        }

        public string Region;
        public string SecretKey;
        public readonly List<Reservation> Reservations = new List<Reservation>();
        public readonly List<KeyPair> KeyPairs = new List<KeyPair>();
        public readonly List<SecurityGroup> SecurityGroups = new List<SecurityGroup>();
        public readonly List<Subnet> Subnets = new List<Subnet>();
        public readonly List<Vpc> Vpcs = new List<Vpc>();
        public readonly List<Image> Images = new List<Image>();
        public readonly List<Volume> Volumes = new List<Volume>();
        public readonly List<ConversionTask> ConversionTasks = new List<ConversionTask>();

        public string NewId(string prefix) => prefix + "-" + Interlocked.Increment(ref nextId).ToString("x8");

        public IEnumerable<Instance> Instances => Reservations.SelectMany(r => r.Instances);

        public Instance Instance(string id)
            => Instances.FirstOrDefault(i => i.InstanceId == id)
               ?? throw new AmazonEC2Exception("The instance ID '" + id + "' does not exist", "InvalidInstanceID.NotFound", HttpStatusCode.BadRequest);

        /// <summary>Moves instances and attachments on from their passing states.</summary>
        public void Advance()
        {
            foreach (var i in Instances)
            {
                if (i.State.Name == InstanceStateName.Pending) i.State = InstanceState.Of(InstanceStateName.Running);
                else if (i.State.Name == InstanceStateName.Stopping) i.State = InstanceState.Of(InstanceStateName.Stopped);
                else if (i.State.Name == InstanceStateName.ShuttingDown) i.State = InstanceState.Of(InstanceStateName.Terminated);
            }
            foreach (var a in Volumes.SelectMany(v => v.Attachments).Where(a => a.State == VolumeAttachmentState.Attaching))
                a.State = VolumeAttachmentState.Attached;
            foreach (var t in ConversionTasks.Where(t => t.State == ConversionTaskState.Active))
            {
                t.State = ConversionTaskState.Completed;
                t.StatusMessage = "completed";
            }
        }

        public static bool Matches(IEnumerable<Filter> filters, Func<string, IEnumerable<string>> valuesOf)
            => filters == null || filters.All(f => valuesOf(f.Name) is IEnumerable<string> values && values.Any(v => f.Values.Contains(v)));
    }

    public class AmazonEC2Client : IDisposable
    {
        private readonly Ec2Account account;
        private readonly string secretKey;

        public AmazonEC2Client(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            account = Ec2Account.For(awsAccessKeyId, awsSecretAccessKey, region);
            secretKey = awsSecretAccessKey;
        }

        public AmazonEC2Client(AWSCredentials credentials, RegionEndpoint region)
        {
            var keys = credentials.GetCredentials();
            account = Ec2Account.For(keys.AccessKey, keys.SecretKey, region);
            secretKey = keys.SecretKey;
        }

        internal Ec2Account Account => account;

        private T Answer<T>(Func<T> work) where T : AmazonWebServiceResponse
        {
            lock (account)
            {
                if (secretKey != account.SecretKey)
                    throw new AmazonEC2Exception("AWS was not able to validate the provided access credentials", "AuthFailure", HttpStatusCode.Unauthorized);
                var response = work();
                response.HttpStatusCode = HttpStatusCode.OK;
                return response;
            }
        }

        public DescribeInstancesResponse DescribeInstances() => DescribeInstances(new DescribeInstancesRequest());

        public DescribeInstancesResponse DescribeInstances(DescribeInstancesRequest request) => Answer(() =>
        {
            account.Advance();
            foreach (var id in request.InstanceIds) account.Instance(id);
            // Filters on the request are never read here, so every instance asked for by ID (or
            // all of them) comes back, unlike EC2, which also narrows the reservations by the
            // filters.
            var reservations = account.Reservations
                .Select(r => new Reservation { ReservationId = r.ReservationId, OwnerId = r.OwnerId, Instances = r.Instances.Where(i => request.InstanceIds.Count == 0 || request.InstanceIds.Contains(i.InstanceId)).ToList() })
                .Where(r => r.Instances.Count > 0).ToList();
            return new DescribeInstancesResponse { Reservations = reservations };
        });

        public Task<DescribeInstancesResponse> DescribeInstancesAsync(DescribeInstancesRequest request, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(DescribeInstances(request));

        public RunInstancesResponse RunInstances(RunInstancesRequest request) => Answer(() =>
        {
            var nic = request.NetworkInterfaces.FirstOrDefault();
            // OwnerId is always twelve zeros in this stub, unlike EC2, which gives the ID of the
            // account that owns the reservation.
            var reservation = new Reservation { ReservationId = account.NewId("r"), OwnerId = "000000000000" };
            // MaxCount is ignored and exactly Math.Max(1, MinCount) instances start, so a MinCount
            // of 0 still gives one, whereas EC2 launches up to MaxCount and rejects a MinCount
            // below 1.
            for (int n = 0; n < Math.Max(1, request.MinCount); n++)
            {
                var instance = new Instance
                {
                    InstanceId = account.NewId("i"),
                    ImageId = request.ImageId,
                    InstanceType = request.InstanceType,
                    KeyName = request.KeyName,
                    SubnetId = nic?.SubnetId,
                    SecurityGroups = (nic?.Groups ?? request.SecurityGroupIds).Select(g => new GroupIdentifier { GroupId = g }).ToList(),
                    State = InstanceState.Of(InstanceStateName.Pending),
                    LaunchTime = DateTime.UtcNow,
                    Placement = new Placement { AvailabilityZone = account.Region + "a" },
                };
                // Each instance boots from its own 8 GiB root volume.
                var root = new Volume { VolumeId = account.NewId("vol"), Size = 8, VolumeType = VolumeType.Gp2, State = VolumeState.InUse, AvailabilityZone = instance.Placement.AvailabilityZone, CreateTime = DateTime.UtcNow };
                root.Attachments.Add(new VolumeAttachment { VolumeId = root.VolumeId, InstanceId = instance.InstanceId, Device = "/dev/xvda", State = VolumeAttachmentState.Attached, AttachTime = DateTime.UtcNow });
                account.Volumes.Add(root);
                instance.BlockDeviceMappings.Add(new InstanceBlockDeviceMapping { DeviceName = "/dev/xvda", Ebs = new EbsInstanceBlockDevice { VolumeId = root.VolumeId } });
                reservation.Instances.Add(instance);
            }
            account.Reservations.Add(reservation);
            return new RunInstancesResponse { Reservation = reservation };
        });

        private List<InstanceStateChange> ChangeState(IEnumerable<string> ids, InstanceStateName to, Func<Instance, bool> allowed)
        {
            account.Advance();
            var changes = new List<InstanceStateChange>();
            foreach (var id in ids)
            {
                var instance = account.Instance(id);
                var previous = instance.State;
                if (allowed(instance)) instance.State = InstanceState.Of(to);
                changes.Add(new InstanceStateChange { InstanceId = id, PreviousState = previous, CurrentState = instance.State });
            }
            return changes;
        }

        public StartInstancesResponse StartInstances(StartInstancesRequest request) => Answer(() => new StartInstancesResponse
        {
            StartingInstances = ChangeState(request.InstanceIds, InstanceStateName.Pending, i => i.State.Name == InstanceStateName.Stopped)
        });

        public StopInstancesResponse StopInstances(StopInstancesRequest request) => Answer(() => new StopInstancesResponse
        {
            StoppingInstances = ChangeState(request.InstanceIds, InstanceStateName.Stopping, i => i.State.Name == InstanceStateName.Running)
        });

        public RebootInstancesResponse RebootInstances(RebootInstancesRequest request) => Answer(() =>
        {
            foreach (var id in request.InstanceIds) account.Instance(id);
            return new RebootInstancesResponse();
        });

        public TerminateInstancesResponse TerminateInstances(TerminateInstancesRequest request) => Answer(() => new TerminateInstancesResponse
        {
            TerminatingInstances = ChangeState(request.InstanceIds, InstanceStateName.ShuttingDown, i => i.State.Name != InstanceStateName.Terminated)
        });

        public Task<ModifyInstanceAttributeResponse> ModifyInstanceAttributeAsync(ModifyInstanceAttributeRequest request, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Answer(() =>
            {
                var instance = account.Instance(request.InstanceId);
                // The type changes whatever state the instance is in, unlike EC2, which refuses to
                // change an instance type unless the instance is stopped.
                if (request.InstanceType != null) instance.InstanceType = request.InstanceType;
                return new ModifyInstanceAttributeResponse();
            }));

        public CreateTagsResponse CreateTags(CreateTagsRequest request) => Answer(() =>
        {
            foreach (var id in request.Resources)
            {
                // Only instance IDs can be tagged here: a volume or security group ID throws
                // InvalidInstanceID.NotFound, whereas EC2 tags those resources too.
                var instance = account.Instance(id);
                foreach (var tag in request.Tags)
                {
                    instance.Tags.RemoveAll(t => t.Key == tag.Key);
                    instance.Tags.Add(new Tag(tag.Key, tag.Value));
                }
            }
            return new CreateTagsResponse();
        });

        public CreateKeyPairResponse CreateKeyPair(CreateKeyPairRequest request) => Answer(() =>
        {
            if (account.KeyPairs.Any(k => k.KeyName == request.KeyName))
                throw new AmazonEC2Exception("The key pair '" + request.KeyName + "' already exists.", "InvalidKeyPair.Duplicate", HttpStatusCode.BadRequest);
            using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider(2048))
            {
                // KeyMaterial is the .NET RSA XML string holding the private key, and the
                // fingerprint is a random GUID, unlike EC2, which returns a PEM private key and a
                // fingerprint computed from that key.
                var keyPair = new KeyPair { KeyName = request.KeyName, KeyMaterial = rsa.ToXmlString(true), KeyFingerprint = Guid.NewGuid().ToString("N") };
                account.KeyPairs.Add(keyPair);
                return new CreateKeyPairResponse { KeyPair = keyPair };
            }
        });

        public DescribeSecurityGroupsResponse DescribeSecurityGroups() => DescribeSecurityGroups(new DescribeSecurityGroupsRequest());

        /// <summary>
        /// Group IDs that do not exist are skipped without error, unlike EC2, which throws
        /// InvalidGroup.NotFound. Only the group-name and vpc-id filters are known here, so any
        /// other filter name excludes every group, while EC2 supports many more filter names.
        /// </summary>
        public DescribeSecurityGroupsResponse DescribeSecurityGroups(DescribeSecurityGroupsRequest request) => Answer(() => new DescribeSecurityGroupsResponse
        {
            SecurityGroups = account.SecurityGroups
                .Where(g => request.GroupIds.Count == 0 || request.GroupIds.Contains(g.GroupId))
                .Where(g => Ec2Account.Matches(request.Filters, name => name == "group-name" ? new[] { g.GroupName } : name == "vpc-id" ? new[] { g.VpcId } : null))
                .ToList()
        });

        public Task<DescribeSecurityGroupsResponse> DescribeSecurityGroupsAsync(DescribeSecurityGroupsRequest request, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(DescribeSecurityGroups(request));

        public CreateSecurityGroupResponse CreateSecurityGroup(CreateSecurityGroupRequest request) => Answer(() =>
        {
            // No existing group is checked for the same name, unlike EC2, which throws
            // InvalidGroup.Duplicate for a repeated name in the same VPC.
            var group = new SecurityGroup { GroupId = account.NewId("sg"), GroupName = request.GroupName, Description = request.Description, VpcId = request.VpcId };
            account.SecurityGroups.Add(group);
            return new CreateSecurityGroupResponse { GroupId = group.GroupId };
        });

        public AuthorizeSecurityGroupIngressResponse AuthorizeSecurityGroupIngress(AuthorizeSecurityGroupIngressRequest request) => Answer(() =>
        {
            var group = account.SecurityGroups.FirstOrDefault(g => g.GroupId == request.GroupId)
                ?? throw new AmazonEC2Exception("The security group '" + request.GroupId + "' does not exist", "InvalidGroup.NotFound", HttpStatusCode.BadRequest);
            // Rules are appended as given, so the same rule can be added twice, unlike EC2, which
            // throws InvalidPermission.Duplicate.
            group.IpPermissions.AddRange(request.IpPermissions);
            return new AuthorizeSecurityGroupIngressResponse();
        });

        public DescribeSubnetsResponse DescribeSubnets() => DescribeSubnets(new DescribeSubnetsRequest());

        public DescribeSubnetsResponse DescribeSubnets(DescribeSubnetsRequest request) => Answer(() => new DescribeSubnetsResponse
        {
            Subnets = account.Subnets.Where(s => request.SubnetIds.Count == 0 || request.SubnetIds.Contains(s.SubnetId)).ToList()
        });

        public DescribeVpcsResponse DescribeVpcs(DescribeVpcsRequest request) => Answer(() => new DescribeVpcsResponse
        {
            Vpcs = account.Vpcs.Where(v => request.VpcIds.Count == 0 || request.VpcIds.Contains(v.VpcId)).ToList()
        });

        public DescribeImagesResponse DescribeImages(DescribeImagesRequest request) => Answer(() => new DescribeImagesResponse
        {
            Images = account.Images.Where(i => request.ImageIds.Count == 0 || request.ImageIds.Contains(i.ImageId)).ToList()
        });

        /// <summary>
        /// Zones come only from the account's subnets, so with no subnets the list is empty, unlike
        /// EC2, which always lists the region's zones.
        /// </summary>
        public DescribeAvailabilityZonesResponse DescribeAvailabilityZones() => Answer(() => new DescribeAvailabilityZonesResponse
        {
            AvailabilityZones = account.Subnets.Select(s => s.AvailabilityZone).Distinct()
                .Select(z => new AvailabilityZone { ZoneName = z, RegionName = account.Region, State = "available" }).ToList()
        });

        public GetPasswordDataResponse GetPasswordData(GetPasswordDataRequest request) => Answer(() =>
        {
            var instance = account.Instance(request.InstanceId);
            // No Windows runs behind the stand-in, so no administrator password is ever set.
            return new GetPasswordDataResponse { InstanceId = instance.InstanceId, PasswordData = "" };
        });

        public DescribeVolumesResponse DescribeVolumes(DescribeVolumesRequest request) => Answer(() =>
        {
            account.Advance();
            return new DescribeVolumesResponse { Volumes = account.Volumes.Where(v => request.VolumeIds.Count == 0 || request.VolumeIds.Contains(v.VolumeId)).ToList() };
        });

        public Task<DescribeVolumesResponse> DescribeVolumesAsync(DescribeVolumesRequest request, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(DescribeVolumes(request));

        public Task<AttachVolumeResponse> AttachVolumeAsync(AttachVolumeRequest request, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Answer(() =>
            {
                account.Instance(request.InstanceId);
                var volume = account.Volumes.FirstOrDefault(v => v.VolumeId == request.VolumeId)
                    ?? throw new AmazonEC2Exception("The volume '" + request.VolumeId + "' does not exist.", "InvalidVolume.NotFound", HttpStatusCode.BadRequest);
                // Nothing checks that the volume is already attached, unlike EC2, which refuses to
                // attach a volume that is in use.
                var attachment = new VolumeAttachment { VolumeId = volume.VolumeId, InstanceId = request.InstanceId, Device = request.Device, State = VolumeAttachmentState.Attaching, AttachTime = DateTime.UtcNow };
                volume.Attachments.Add(attachment);
                volume.State = VolumeState.InUse;
                return new AttachVolumeResponse { Attachment = attachment };
            }));

        public Task<DescribeConversionTasksResponse> DescribeConversionTasksAsync(DescribeConversionTasksRequest request, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Answer(() =>
            {
                account.Advance();
                return new DescribeConversionTasksResponse
                {
                    ConversionTasks = account.ConversionTasks.Where(t => request.ConversionTaskIds.Count == 0 || request.ConversionTaskIds.Contains(t.ConversionTaskId)).ToList()
                };
            }));

        public void Dispose() { }
    }
}
