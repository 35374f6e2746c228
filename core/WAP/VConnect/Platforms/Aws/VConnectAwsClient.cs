/*
 * Wraps AWS SDK calls for S3 buckets and EC2 instances, security groups, key pairs, volumes and
 * related lookups behind one class that keeps an access key id, a secret key and a region
 * endpoint. SetCreds fills those three fields and must run before anything else, because the
 * AmazonS3Client and AmazonEc2Client properties read them to build a fresh SDK client on every
 * access. Most public methods build a single request, send it through one of those clients and
 * hand back the response or one list from it. The canned ACL, region, instance type and
 * architecture methods instead return fixed lists of SDK constants without contacting AWS. A few
 * methods chain calls: CreateSecurityGroup creates a group, adds ingress rules and then reads the
 * group back, and CreateVmFromTemplate launches an instance and then tags it.
 */
namespace SelbeLix.WAP.VConnect.Platforms.Aws
{
    using Amazon;
    using Amazon.EC2;
    using Amazon.EC2.Model;
    using Amazon.Runtime;
    using Amazon.S3;
    using Amazon.S3.Model;
    using Amazon.S3.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using SelbeLix.WAP.Common;
    using Filter = Amazon.EC2.Model.Filter;
    using Tag = Amazon.EC2.Model.Tag;

    /// <summary>
    /// This class handles AWS operations on S3 and EC2 Services.
    /// </summary>
    public class VConnectAwsClient
    {
        /// <summary>
        /// Set only by SetCreds and read by both client properties whenever they build a client.
        /// </summary>
        private string awsAccessKeyId;

        private string awsSecretAccessKey;

        /// <summary>
        /// Resolved from a region name by GetRegionEndPoint inside SetCreds.
        /// </summary>
        private RegionEndpoint regionEndpoint;

        /// <summary>
        /// Each get builds a new client, so two uses in one method create two clients, and
        /// credentials changed by SetCreds apply from the next access on.
        /// </summary>
        private AmazonS3Client AmazonS3Client
        {
            get
            {
                return new AmazonS3Client(this.awsAccessKeyId, this.awsSecretAccessKey, this.regionEndpoint);
            }
        }

        /// <summary>
        /// Gets the list of S3 Buckets
        /// </summary>
        public List<S3Bucket> GetS3Buckets()
        {
            // Synchronous call; the Buckets list is taken from the response and the rest of the
            // response is dropped.
            return this.AmazonS3Client.ListBuckets().Buckets;
        }

        /// <summary>
        /// Gets the list of S3 Canned ACLs
        /// </summary>
        /// <returns>List of S3 canned ACLs.</returns>
        public List<S3CannedACL> GetS3CannedACLs()
        {
            // Each constant's string Value is turned back into an S3CannedACL by the SDK's
            // implicit conversion from string; the list is built in memory on every call.
            return new List<S3CannedACL>
            {
                S3CannedACL.AuthenticatedRead.Value,
                S3CannedACL.AWSExecRead.Value,
                S3CannedACL.BucketOwnerFullControl.Value,
                S3CannedACL.BucketOwnerRead.Value,
                S3CannedACL.LogDeliveryWrite.Value,
                S3CannedACL.NoACL.Value,
                S3CannedACL.Private.Value,
                S3CannedACL.PublicRead.Value,
                S3CannedACL.PublicReadWrite.Value
            };
        }

        /// <summary>
        /// Gets the list of S3 Regions
        /// </summary>
        /// <returns>List of S3 Regions.</returns>
        public List<S3Region> GetS3Regions()
        {
            // Same pattern as GetS3CannedACLs: string Values converted back to S3Region, in the
            // order written here and without any call to AWS.
            return new List<S3Region>
            {
                S3Region.APN1.Value,
                S3Region.APN2.Value,
                S3Region.APN3.Value,
                S3Region.APS1.Value,
                S3Region.APN1.Value,
                S3Region.APS2.Value,
                S3Region.APS3.Value,
                S3Region.CAN1.Value,
                S3Region.CN.Value,
                S3Region.CN1.Value,
                S3Region.CNW1.Value,
                S3Region.EU.Value,
                S3Region.EUC1.Value,
                S3Region.EUN1.Value,
                S3Region.EUW1.Value,
                S3Region.EUW2.Value,
                S3Region.EUW3.Value,
                S3Region.GOV.Value,
                S3Region.GOVE1.Value,
                S3Region.GOVW1.Value,
                S3Region.SAE1.Value,
                S3Region.SFO.Value,
                S3Region.US.Value,
                S3Region.USE2.Value,
                S3Region.USW1.Value,
                S3Region.USW2.Value,
            };
        }

        /// <summary>
        /// Checks whether a S3 Bucket with given name exists.
        /// </summary>
        /// <param name="bucketName"> Name of the S3 Bucket. </param>
        /// <returns>Returns true if the bucket exists.</returns>
        public async Task<bool> DoesS3BucketExistAsync(string bucketName)
        {
            // The SDK helper is given a newly built S3 client and its answer is returned
            // unchanged.
            bool exists = await AmazonS3Util.DoesS3BucketExistAsync(this.AmazonS3Client, bucketName);
            return exists;
        }

        /// <summary>
        /// Creates a S3 Bucket with given properties.
        /// </summary>
        /// <param name="bucketName"> Name of the S3 Bucket. </param>
        /// <param name="bucketRegion"> S3 Bucket Region. </param>
        /// <param name="cannedACL"> S3 Bucket Canned ACL. </param>
        /// <returns>Returns succuess/failure. </returns>
        public async Task<bool> CreateS3BucketAsync(string bucketName, string bucketRegion, string cannedACL)
        {
            // The string arguments become S3Region and S3CannedACL through implicit conversion, so
            // values taken from GetS3Regions and GetS3CannedACLs fit here directly.
            var createBucketReq = new PutBucketRequest()
            {
                BucketName = bucketName,
                BucketRegion = bucketRegion,
                CannedACL = cannedACL
            };
            var response = await this.AmazonS3Client.PutBucketAsync(createBucketReq);
            // Only HTTP 200 counts as success; any other returned status gives false, and
            // exceptions thrown by PutBucketAsync are not caught here, so they reach the caller.
            if (response.HttpStatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets Amazon EC2 client.
        /// </summary>
        private AmazonEC2Client AmazonEc2Client
        {
            // Built fresh on every access, exactly like the S3 property, from the fields set by
            // SetCreds.
            get
            {
                return new AmazonEC2Client(this.awsAccessKeyId, this.awsSecretAccessKey, this.regionEndpoint);
            }
        }

        /// <summary>
        /// Sets Aws Credentials.
        /// </summary>
        /// <param name="accessKeyId">AWS Access Key Id</param>
        /// <param name="secretAccessKey">AWS Secret Access Key</param>
        /// <param name="region">AWS Region</param>
        public void SetCreds(string accessKeyId, string secretAccessKey, string region)
        {
            // Nothing is validated here; the values are first used when a client property next
            // builds a client.
            this.awsAccessKeyId = accessKeyId;
            this.awsSecretAccessKey = secretAccessKey;
            this.regionEndpoint = this.GetRegionEndPoint(region);
        }

        /// <summary>
        /// Looks up a public static field of RegionEndpoint whose name equals region exactly and
        /// case-sensitively, so "USWest2" yields RegionEndpoint.USWest2; an unknown name makes
        /// GetField return null and the GetValue call then throws NullReferenceException, and the
        /// instance argument is ignored because the field is static.
        /// </summary>
        public RegionEndpoint GetRegionEndPoint(string region)
        {
            return (RegionEndpoint)typeof(RegionEndpoint).GetField(region).GetValue(this);
        }

        /// <summary>
        /// Gets the list of EC2 instances (Reservations) in an account.
        /// </summary>
        /// <returns>List of EC2 Reservations.</returns>
        public List<Reservation> GetVirtualMachines()
        {
            // An empty request describes every instance the credentials can see in the region;
            // each Reservation may hold several instances.
            var instanceReq = new DescribeInstancesRequest();
            return this.AmazonEc2Client.DescribeInstances(instanceReq).Reservations;
        }

        /// <summary>
        /// Gets an EC2 Instance with a given Instance Id.
        /// </summary>
        /// <param name="awsInstanceId"> EC2 Insatance Id to get the details.</param>
        /// <returns> EC2 Instance information.</returns>
        public Instance GetVirtualMachineById(string awsInstanceId)
        {
            var instanceReq = new DescribeInstancesRequest
            {
                InstanceIds = new List<string> { awsInstanceId }
            };
            // With a single id at most one reservation is expected; none gives null, and more than
            // one makes SingleOrDefault throw InvalidOperationException.
            var instanceReservation = this.AmazonEc2Client.DescribeInstances(instanceReq).Reservations.SingleOrDefault();
            if (instanceReservation == null)
            {
                return null;
            }

            // Same rule for the instances inside the reservation: none gives null, several throw.
            return instanceReservation.Instances.SingleOrDefault();
        }

        /// <summary>
        /// Creates an EC2 Instance KeyPair.
        /// </summary>
        /// <param name="keyPairName"> Name of the EC2 instance key pair.</param>
        public KeyPair CreateKeyPair(string keyPairName)
        {
            var keyPairReq = new CreateKeyPairRequest
            {
                KeyName = keyPairName
            };

            // The returned KeyPair carries the private key material; its name is what
            // CreateVmFromTemplate passes as KeyName, and its private key is what
            // GetWindowsVMPassword needs to decrypt a password.
            return this.AmazonEc2Client.CreateKeyPair(keyPairReq).KeyPair;
        }

        /// <summary>
        /// Checks whether the given security group name exists or not.
        /// </summary>
        /// <param name="groupName"> Name of the security group.</param>
        public async Task<bool> DoesSecurityGroupExistAsync(string groupName)
        {
            // The "group-name" filter matches the whole name, not a prefix.
            var filter = new Filter
            {
                Name = "group-name",
                Values = new List<string> { groupName }
            };

            var request = new DescribeSecurityGroupsRequest();
            request.Filters.Add(filter);

            var response = await this.AmazonEc2Client.DescribeSecurityGroupsAsync(request);

            // The null-conditionals make a null response or null list compare as null > 0, which
            // is false, so missing data reads as "does not exist".
            return (response?.SecurityGroups?.Count > 0);
        }

        /// <summary>
        /// Gets the list of all details of security group.
        /// </summary>
        /// <returns> List of security group details.</returns>
        public List<SecurityGroup> GetSecurityGroups()
        {
            // Unfiltered describe of every security group in the configured region.
            return this.AmazonEc2Client.DescribeSecurityGroups().SecurityGroups;
        }

        /// <summary>
        /// Gets the list of subnet details available in account.
        /// </summary>
        /// <returns>List of subnet details.</returns>
        public List<Subnet> GetSubnets()
        {
            // Unfiltered describe of every subnet in the configured region.
            return this.AmazonEc2Client.DescribeSubnets().Subnets;
        }

        /// <summary>
        /// Creates a security group for a given group name and VPC Id.
        /// </summary>
        /// <param name="groupName"> Name of the security group. </param>
        /// <param name="vpcId"> VPC Id of the security group. </param>
        /// <returns> Created security group.</returns>
        public SecurityGroup CreateSecurityGroup(string groupName, string vpcId)
        {
            // Every group created here gets the same fixed description; only the name and VPC
            // vary.
            var sgInput = new CreateSecurityGroupRequest
            {
                GroupName = groupName,
                Description = "Default security group",
                VpcId = vpcId
            };

            // The new group's id from this response drives the self-referencing rule, the ingress
            // request and the final lookup.
            var response = this.AmazonEc2Client.CreateSecurityGroup(sgInput);

            // A rule whose source is the group itself lets instances in the group reach one
            // another.
            var userIdGroupPairs
                = new List<UserIdGroupPair>
                {
                    new UserIdGroupPair
                        {
                            GroupId = response.GroupId,
                            VpcId = vpcId,
                        }
                };

            var ipPermissions = new List<IpPermission>
            {
                new IpPermission
                {
                    // In EC2, protocol "-1" means all protocols and all ports, so no FromPort or
                    // ToPort is set.
                    UserIdGroupPairs = userIdGroupPairs,
                    IpProtocol = "-1"
                },
                new IpPermission
                {
                    IpProtocol = "tcp",
                    FromPort = 3389,
                    ToPort = 3389,
                    IpRanges = new List<string>
                                    {
                                        "0.0.0.0/0"
                                    }
                },
                new IpPermission
                {
                    IpProtocol = "tcp",
                    FromPort = 22,
                    ToPort = 22,
                    IpRanges
                        = new List<string>
                            {
                                "0.0.0.0/0"
                            }
                }
            };

            // create request to authorize access
            var ingressRequest
                = new AuthorizeSecurityGroupIngressRequest
                {
                    GroupId = response.GroupId,
                    IpPermissions = ipPermissions
                };

            // Must follow creation because it needs GroupId; if it throws, the group stays created
            // without these rules.
            this.AmazonEc2Client.AuthorizeSecurityGroupIngress(ingressRequest);

            // Reads the group back so the returned object includes the rules just added; the call
            // throws if the id and VPC filter do not match exactly one group.
            return this.GetVpcSecurityGroup(vpcId, response.GroupId);
        }

        /// <summary>
        /// Creates a VM in AWS EC2 from a template.
        /// </summary>
        /// <param name="input">Input object containing the VM creation request params.</param>
        public Instance CreateVmFromTemplate(AwsEc2CreateVmFromTemplateInput input)
        {
            // One security group id, applied to the primary network interface below.
            var securityGrps = new List<string>
                                {
                                    input.SecurityGroupId
                                };

            // DeviceIndex 0 is the primary interface; subnet, groups and the public IP flag sit on
            // the interface because EC2 does not take them at request level alongside a
            // NetworkInterfaces entry.
            var networkInterfaceSpecification = new InstanceNetworkInterfaceSpecification
                                                {
                                                    DeviceIndex = 0,
                                                    SubnetId = input.SubnetId,
                                                    Groups = securityGrps,
                                                    AssociatePublicIpAddress = true
                                                };

            var networkInterfaceSpecificationList = new List<InstanceNetworkInterfaceSpecification>
                                                    {
                                                        networkInterfaceSpecification
                                                    };

            // run an instance in VPC
            var createInstanceRequest
                = new RunInstancesRequest
                {
                    ImageId = input.AmiId,
                    InstanceType = input.InstanceType,
                    MinCount = 1,
                    MaxCount = 1,
                    KeyName = input.KeyPairName,
                    NetworkInterfaces = networkInterfaceSpecificationList
                };

            // MinCount and MaxCount of 1 mean the reservation holds one instance, which Single
            // enforces; the returned Instance is the snapshot from the launch response and is not
            // read again after tagging.
            var instance = this.AmazonEc2Client.RunInstances(createInstanceRequest).Reservation.Instances.Single();
            // EC2 shows the Name tag as the instance's display name; the SubscriptionId tag stores
            // the caller's value.
            var tags = new List<Tag>
            {
                new Tag("Name", input.VmName),
                new Tag("SubscriptionId", input.SubscriptionId)
            };

            // Create a tag
            var tagsRequest
                = new CreateTagsRequest
                {
                    Resources =
                        new List<string> { instance.InstanceId },
                    Tags =
                        tags
                };

            // Tagging is a second call after launch, so if it throws, the instance already exists
            // and stays untagged.
            this.AmazonEc2Client.CreateTags(tagsRequest);

            return instance;
        }

        /// <summary>
        /// Updates the size of a VM in AWS EC2.
        /// </summary>
        /// <param name="awsInstanceId">Instance id of the VM.</param>
        /// <param name="instanceType">New instance type of the VM.</param>
        public async Task<ModifyInstanceAttributeResponse> UpdateVirtualMachineSize(string awsInstanceId, InstanceType instanceType)
        {
            // EC2 accepts an instance type change only on a stopped instance, so the VM must be
            // stopped first, for example through VirtualMachineOp with "off".
            var modifyInstanceAttributeRequest = new ModifyInstanceAttributeRequest()
            {
                InstanceId = awsInstanceId,
                InstanceType = instanceType
            };
            return await this.AmazonEc2Client.ModifyInstanceAttributeAsync(modifyInstanceAttributeRequest);
        }

        /// <summary>
        /// Deltes a VM in AWS EC2.
        /// </summary>
        /// <param name="awsInstanceId">
        /// Instance id of the VM.
        /// </param>
        public TerminateInstancesResponse DeleteVm(string awsInstanceId)
        {
            // Termination, not stopping: unlike VirtualMachineOp with "off", a terminated instance
            // cannot be started again.
            var request = new TerminateInstancesRequest();
            request.InstanceIds = new List<string>() { awsInstanceId };
            return this.AmazonEc2Client.TerminateInstances(request);
        }


        /// <summary>
        /// Executes the power operation on the given VM.
        /// </summary>
        /// <param name="instanceId"> Id of the EC2 instance..</param>
        /// <param name="operation">Type of the power operation. Values can be 'On','Off' or 'RebootGuest'</param>
        /// <returns> Power state of the machine after the operation.</returns>
        public AmazonWebServiceResponse VirtualMachineOp(string instanceId, string operation)
        {
            // Comparison ignores case, so "ON", "Off" and "REBOOTGUEST" all match; a null
            // operation throws NullReferenceException here, and the specific response is returned
            // as its base type, so callers cast to read its state data.
            if (operation.Equals("on", StringComparison.OrdinalIgnoreCase))
            {
                return this.StartInstance(instanceId);
            }
            else if (operation.Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                return this.StopInstance(instanceId);
            }
            else if (operation.Equals("rebootGuest", StringComparison.OrdinalIgnoreCase))
            {
                return this.RebootInstance(instanceId);
            }
            else
            {
                // Any other value, including an empty string, throws with the given operation
                // appended to the message.
                throw new SelbeLixOpError("Invaild/Unknown power operation : " + operation);
            }
        }

        /// <summary>
        /// Starts an instance.
        /// </summary>
        /// <param name="instanceId"> Id of the EC2 instance..</param>
        private StartInstancesResponse StartInstance(string instanceId)
        {
            // The response's StartingInstances list reports the previous and current state of the
            // instance.
            var request = new StartInstancesRequest();
            request.InstanceIds
                            = new List<string>
                                {
                                    instanceId
                                };

            return this.AmazonEc2Client.StartInstances(request);
        }

        /// <summary>
        /// Stops an instance.
        /// </summary>
        /// <param name="instanceId"> Id of the EC2 instance..</param>
        /// <returns> Reponse containing state of the VM after the operation.</returns>
        private StopInstancesResponse StopInstance(string instanceId)
        {
            // The response's StoppingInstances list reports the previous and current state; a
            // stopped instance can be started again.
            var request = new StopInstancesRequest();
            request.InstanceIds
                            = new List<string>
                                {
                                    instanceId
                                };
            return this.AmazonEc2Client.StopInstances(request);
        }

        /// <summary>
        /// Reboots an instance.
        /// </summary>
        /// <param name="instanceId"> Id of the EC2 instance..</param>
        /// <returns> Reponse of the reboot operation.</returns>
        private RebootInstancesResponse RebootInstance(string instanceId)
        {
            // A reboot response carries no state list, so the instance's state is not reported
            // here.
            var request = new RebootInstancesRequest();
            request.InstanceIds = new List<string>()
                                {
                                    instanceId
                                };
            return this.AmazonEc2Client.RebootInstances(request);
        }

        /// <summary>
        /// Gets a Security Group in VPC given VPC and group id.
        /// </summary>
        /// <param name="vpcID">VPC Id whose security group info is required. </param>
        /// <param name="groupId">Id of the security group. </param>
        /// <returns>Security Grop information.</returns>
        private SecurityGroup GetVpcSecurityGroup(string vpcID, string groupId)
        {
            // Combining the group id with a vpc-id filter means a group from another VPC yields no
            // match.
            var filter = new Filter
            {
                Name = "vpc-id",
                Values = new List<string> { vpcID }
            };

            var request = new DescribeSecurityGroupsRequest();
            request.GroupIds = new List<string>() { groupId };
            request.Filters.Add(filter);

            // Single throws if the group is not found in that VPC or if more than one match comes
            // back.
            return this.AmazonEc2Client.DescribeSecurityGroups(request).SecurityGroups.Single();
        }

        /// <summary>
        /// Gets an image given a AMI id.
        /// </summary>
        /// <param name="amiId">AMI id to get corresponding image.</param>
        /// <returns>Image corresponding to the AMI id.</returns>
        public Image GetImage(string amiId)
        {
            var amiReq = new DescribeImagesRequest();
            amiReq.ImageIds = new List<string>() { amiId };
            var images = this.AmazonEc2Client.DescribeImages(amiReq).Images;
            // No image for the id gives null instead of an exception from the LINQ call.
            if (images.Count == 0)
            {
                return null;
            }

            // With one id a single image is expected; more than one would make SingleOrDefault
            // throw.
            return images.SingleOrDefault();
        }

        /// <summary>
        /// Returns the whole response; the VPC itself sits in its Vpcs list.
        /// </summary>
        public DescribeVpcsResponse GetVPC(string vpcId)
        {
            var vpcReq = new DescribeVpcsRequest();
            vpcReq.VpcIds = new List<string>()
                            {
                                vpcId
                            };

            return this.AmazonEc2Client.DescribeVpcs(vpcReq);
        }

        /// <summary>
        /// Returns the whole response; the subnet sits in its Subnets list.
        /// </summary>
        public DescribeSubnetsResponse GetSubnet(string subnetId)
        {
            var vpcReq = new DescribeSubnetsRequest();
            vpcReq.SubnetIds = new List<string>()
                            {
                                subnetId
                            };

            return this.AmazonEc2Client.DescribeSubnets(vpcReq);
        }

        /// <summary>
        /// Gets the decrypted administrator password of a Windows EC2 instance.
        /// </summary>
        /// <param name="instanceId">Id of the EC2 instance.</param>
        /// <param name="privateKeyData">Private key of the key pair used for the instance.</param>
        /// <returns>Administrator password of the Windows instance.</returns>
        /// <remarks>This method will fail if the instance is not running a Windows-based operating system.</remarks>
        public string GetWindowsVMPassword(string instanceId, string privateKeyData)
        {
            var passwordDataRequest = new GetPasswordDataRequest
            {
                InstanceId = instanceId
            };

            // EC2 returns the Windows administrator password encrypted with the public key of the
            // instance's key pair.
            var passwordDataResponse = this.AmazonEc2Client.GetPasswordData(passwordDataRequest);

            // EC2 leaves PasswordData empty until the Windows instance has produced its password,
            // so this case throws a clear error before any decryption is tried.
            if (string.IsNullOrEmpty(passwordDataResponse.PasswordData))
            {
                throw new SelbeLixOpError(
                    string.Format(
                        "The password for instance '{0}' is not available.",
                        instanceId));
            }

            // The SDK decrypts with the private key given in privateKeyData, which must belong to
            // the key pair the instance was launched with.
            string adminDecryptedPassword
                = passwordDataResponse.GetDecryptedPassword(privateKeyData);

            return adminDecryptedPassword;
        }

        /// <summary>
        /// Gets the details of given volume ids.
        /// </summary>
        /// <param name="volumeIds">Ids of the volumes.</param>
        /// <returns>List of volumes.</returns>
        public List<Volume> GetVolumesInfo(List<string> volumeIds)
        {
            // Synchronous multi-id counterpart of GetVolumeInfo; only the Volumes list is
            // returned, not the whole response.
            var request = new DescribeVolumesRequest();
            request.VolumeIds = volumeIds;
            return this.AmazonEc2Client.DescribeVolumes(request).Volumes;
        }

        /// <summary>
        /// Gets the details of given volume id.
        /// </summary>
        /// <param name="volumeId">Id of the volume.</param>
        /// <returns>Asynctask containing describe volume response.</returns>
        public async Task<DescribeVolumesResponse> GetVolumeInfo(string volumeId)
        {
            var request = new DescribeVolumesRequest();
            request.VolumeIds = new List<string>() { volumeId };
            // Async single-id lookup that returns the whole response; the volume sits in its
            // Volumes list.
            return await this.AmazonEc2Client.DescribeVolumesAsync(request);
        }

        /// <summary>
        /// Attached the given volume to the instance.
        /// </summary>
        /// <param name="volumeId">Id of the volume.</param>
        /// <param name="instanceId">Id of the instance.</param>
        /// <param name="device">name of the device to be attached.</param>
        /// <returns>attach volume response.</returns>
        public async Task<AttachVolumeResponse> AttachVolume(string volumeId, string instanceId, string device = null)
        {
            // EC2 attaches a volume only to an instance in the same availability zone as the
            // volume.
            AttachVolumeRequest request = new AttachVolumeRequest()
            {
                VolumeId = volumeId,
                InstanceId = instanceId,
                Device = "/dev/sdh"
            };

            return await this.AmazonEc2Client.AttachVolumeAsync(request);
        }

        /// <summary>
        /// Describe the status of the given conversion task.
        /// </summary>
        /// <param name="conversionTaskId">Id of the conversion task.</param>
        /// <returns>Describe conversion task response.</returns>
        public async Task<DescribeConversionTasksResponse> DescribeConversionTask(string conversionTaskId)
        {
            // Conversion tasks track EC2 VM imports; the caller reads status from the response's
            // ConversionTasks list.
            var request = new DescribeConversionTasksRequest()
            {
                ConversionTaskIds = new List<string>() { conversionTaskId }
            };

            return await this.AmazonEc2Client.DescribeConversionTasksAsync(request);
        }

        /// <summary>
        /// This methods return the list of all the available EC2 instance types
        /// </summary>
        /// <returns>List of InstanceType values</returns>
        public List<InstanceType> GetInstanceTypes()
        {
            // Fixed list of SDK constants, not queried from EC2, so it needs no client and does
            // not depend on region or credentials.
            List<InstanceType> instanceTypes = new List<InstanceType>()
            {
                InstanceType.C1Medium, InstanceType.C1Xlarge, InstanceType.C32xlarge, InstanceType.C34xlarge, InstanceType.C38xlarge,
                InstanceType.C3Large, InstanceType.C3Xlarge, InstanceType.C42xlarge, InstanceType.C44xlarge, InstanceType.C48xlarge,
                InstanceType.C4Large, InstanceType.C4Xlarge, InstanceType.Cc14xlarge, InstanceType.Cc28xlarge, InstanceType.Cg14xlarge,
                InstanceType.Cr18xlarge, InstanceType.D22xlarge, InstanceType.D24xlarge, InstanceType.D28xlarge, InstanceType.D2Xlarge,
                InstanceType.G22xlarge, InstanceType.G28xlarge, InstanceType.Hi14xlarge, InstanceType.Hs18xlarge, InstanceType.I22xlarge,
                InstanceType.I24xlarge, InstanceType.I28xlarge, InstanceType.I2Xlarge, InstanceType.M1Large, InstanceType.M1Medium,
                InstanceType.M1Small, InstanceType.M1Xlarge, InstanceType.M22xlarge, InstanceType.M24xlarge, InstanceType.M2Xlarge,
                InstanceType.M32xlarge, InstanceType.M3Large, InstanceType.M3Medium, InstanceType.M3Xlarge, InstanceType.M410xlarge,
                InstanceType.M42xlarge, InstanceType.M44xlarge, InstanceType.M4Large, InstanceType.M4Xlarge, InstanceType.R32xlarge,
                InstanceType.R34xlarge, InstanceType.R38xlarge, InstanceType.R3Large, InstanceType.R3Xlarge, InstanceType.T1Micro,
                InstanceType.T2Large, InstanceType.T2Medium, InstanceType.T2Micro, InstanceType.T2Nano, InstanceType.T2Small,
                InstanceType.X116xlarge
            };
            return instanceTypes;
        }

        /// <summary>
        /// This methods return the list of all the supported instance architectures
        /// </summary>
        /// <returns>List of supported instance architectures</returns>
        public List<ArchitectureValues> GetInstanceArchitectures()
        {
            // Fixed list of the two architectures named here; no call to AWS is made.
            List<ArchitectureValues> instanceArchitechtures = new List<ArchitectureValues>()
            {
                ArchitectureValues.I386, ArchitectureValues.X86_64
            };
            return instanceArchitechtures;
        }

        public List<Amazon.EC2.Model.AvailabilityZone> GetAvailabilityZones()
        {
            // Describes the availability zones of the region chosen in SetCreds.
            return this.AmazonEc2Client.DescribeAvailabilityZones().AvailabilityZones;
        }
    }
}
