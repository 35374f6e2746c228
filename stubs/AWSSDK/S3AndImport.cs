// Stands in for the AWS SDK v3 S3 client (Amazon.S3, .Model, .Util), the EC2 disk-image importer
// (Amazon.EC2.Import) and the Athena result model (Amazon.Athena.Model.Datum). No AWS here: buckets and
// uploaded objects are kept in memory per access key; an import uploads the image into the bucket and
// opens a conversion task that yields a stopped instance or an available volume.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace Amazon.S3.Model
{
    /// <summary>
    /// Keeps S3 buckets and object sizes in a memory store per access key, shared by every client
    /// built with that key. An import records the image's upload there, then locks the EC2 account
    /// and adds a stopped instance or an available volume, with a conversion task that already
    /// carries the volume ids and byte counts.
    /// </summary>
    public class S3Bucket { public string BucketName { get; set; } public DateTime CreationDate { get; set; } }
    public class ListBucketsResponse : AmazonWebServiceResponse { public List<S3Bucket> Buckets { get; set; } = new List<S3Bucket>(); }
    public class PutBucketRequest : AmazonWebServiceRequest { public string BucketName { get; set; } public S3Region BucketRegion { get; set; } public S3CannedACL CannedACL { get; set; } }
    public class PutBucketResponse : AmazonWebServiceResponse { }
}

namespace Amazon.S3
{
    public class AmazonS3Exception : AmazonServiceException
    {
        public AmazonS3Exception(string message, string errorCode, HttpStatusCode statusCode)
            : base(message, ErrorType.Sender, errorCode, Guid.NewGuid().ToString(), statusCode) { }
    }

    internal sealed class S3Store
    {
        private static readonly Dictionary<string, S3Store> Stores = new Dictionary<string, S3Store>();
        public static S3Store For(string accessKey) { lock (Stores) { if (!Stores.TryGetValue(accessKey, out var s)) Stores[accessKey] = s = new S3Store(); return s; } }

        public readonly Dictionary<string, S3Bucket> Buckets = new Dictionary<string, S3Bucket>();
        public readonly Dictionary<string, long> Objects = new Dictionary<string, long>();
    }

    public class AmazonS3Client : IDisposable
    {
        internal readonly S3Store Store;

        /// <summary>
        /// The secret key and region are ignored, and stores are kept per access key, so a bucket
        /// name taken under one key is still free under another; S3 itself keeps bucket names
        /// unique across all accounts.
        /// </summary>
        public AmazonS3Client(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region) { Store = S3Store.For(awsAccessKeyId); }
        public AmazonS3Client(AWSCredentials credentials, RegionEndpoint region) { Store = S3Store.For(credentials.GetCredentials().AccessKey); }

        public ListBucketsResponse ListBuckets()
        {
            lock (Store) return new ListBucketsResponse { Buckets = Store.Buckets.Values.ToList(), HttpStatusCode = HttpStatusCode.OK };
        }

        /// <summary>
        /// The region, canned ACL and cancellation token are ignored, and the work is done before
        /// the task is returned.
        /// </summary>
        public Task<PutBucketResponse> PutBucketAsync(PutBucketRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (Store)
            {
                if (Store.Buckets.ContainsKey(request.BucketName))
                    throw new AmazonS3Exception("Your previous request to create the named bucket succeeded and you already own it.", "BucketAlreadyOwnedByYou", HttpStatusCode.Conflict);
                Store.Buckets[request.BucketName] = new S3Bucket { BucketName = request.BucketName, CreationDate = DateTime.UtcNow };
                // S3 answers 200 OK to a bucket creation.
                return Task.FromResult(new PutBucketResponse { HttpStatusCode = HttpStatusCode.OK });
            }
        }

        internal void PutObject(string bucketName, string key, long length)
        {
            lock (Store)
            {
                if (!Store.Buckets.ContainsKey(bucketName))
                    throw new AmazonS3Exception("The specified bucket does not exist", "NoSuchBucket", HttpStatusCode.NotFound);
                Store.Objects[bucketName + "/" + key] = length;
            }
        }

        public void Dispose() { }
    }
}

namespace Amazon.S3.Util
{
    public static class AmazonS3Util
    {
        public static Task<bool> DoesS3BucketExistAsync(AmazonS3Client client, string bucketName)
        {
            lock (client.Store) return Task.FromResult(client.Store.Buckets.ContainsKey(bucketName));
        }
    }
}

namespace Amazon.EC2.Model
{
    public class ImportInstanceResponse : AmazonWebServiceResponse { public ConversionTask ConversionTask { get; set; } }
    public class ImportVolumeResponse : AmazonWebServiceResponse { public ConversionTask ConversionTask { get; set; } }
}

namespace Amazon.EC2.Import
{
    public class ImportLaunchConfiguration
    {
        public string InstanceType { get; set; }
        public string Architecture { get; set; }
        public string Platform { get; set; }
        public string Description { get; set; }
        public string AvailabilityZone { get; set; }
        public string SubnetId { get; set; }
        public List<string> SecurityGroupNames { get; set; }
    }

    /// <summary>Uploads a disk image to an S3 bucket and starts its conversion into an instance or a volume.</summary>
    public class DiskImageImporter
    {
        private readonly AmazonS3Client s3;
        private readonly AmazonEC2Client ec2;

        public DiskImageImporter(AWSCredentials credentials, RegionEndpoint region, string bucketName)
        {
            s3 = new AmazonS3Client(credentials, region);
            ec2 = new AmazonEC2Client(credentials, region);
            BucketName = bucketName;
        }

        public string BucketName { get; }
        /// <summary>
        /// This setting has no effect in this stub.
        /// </summary>
        public bool RollbackOnUploadError { get; set; }

        private long Upload(string imageFilepath, string keyPrefix, Action<string, int?> progressCallback)
        {
            // Only the file's length is read: no image bytes are sent, and the progress callback
            // hears only 0 and 100.
            var length = new FileInfo(imageFilepath).Length;
            var key = (keyPrefix ?? "") + Guid.NewGuid().ToString("N") + "/" + Path.GetFileName(imageFilepath);
            progressCallback?.Invoke("Uploading " + imageFilepath, 0);
            s3.PutObject(BucketName, key, length);
            progressCallback?.Invoke("Upload of " + imageFilepath + " complete", 100);
            return length;
        }

        private ConversionTask NewTask(Ec2Account account)
            => new ConversionTask
            {
                ConversionTaskId = account.NewId("import-i"),
                ExpirationTime = DateTime.UtcNow.AddDays(7).ToString("o"),
                State = ConversionTaskState.Active,
                StatusMessage = "Pending",
            };

        /// <summary>
        /// The file format is ignored, and the conversion finishes at once: the instance already
        /// exists, stopped and with its volume attached, when the call returns, whereas EC2
        /// converts an imported image asynchronously.
        /// </summary>
        public ImportInstanceResponse ImportInstance(string imageFilepath, string fileFormat, long? volumeSize, string keyPrefix,
            ImportLaunchConfiguration launchConfiguration, Action<string, int?> progressCallback)
        {
            var length = Upload(imageFilepath, keyPrefix, progressCallback);
            var account = ec2.Account;
            lock (account)
            {
                var task = NewTask(account);
                var instance = new Instance
                {
                    InstanceId = account.NewId("i"),
                    InstanceType = launchConfiguration.InstanceType,
                    Architecture = launchConfiguration.Architecture,
                    Platform = launchConfiguration.Platform,
                    SubnetId = launchConfiguration.SubnetId,
                    State = InstanceState.Of(InstanceStateName.Stopped),
                    LaunchTime = DateTime.UtcNow,
                    Placement = new Placement { AvailabilityZone = launchConfiguration.AvailabilityZone },
                };
                account.Reservations.Add(new Reservation { ReservationId = account.NewId("r"), Instances = { instance } });
                var volume = NewVolume(account, length, volumeSize, launchConfiguration.AvailabilityZone);
                volume.Attachments.Add(new VolumeAttachment { VolumeId = volume.VolumeId, InstanceId = instance.InstanceId, Device = "/dev/sda1", State = VolumeAttachmentState.Attached, AttachTime = DateTime.UtcNow });
                task.ImportInstance = new ImportInstanceTaskDetails
                {
                    InstanceId = instance.InstanceId,
                    Platform = launchConfiguration.Platform,
                    Description = launchConfiguration.Description,
                    Volumes = { new ImportInstanceVolumeDetailItem { BytesConverted = length, AvailabilityZone = launchConfiguration.AvailabilityZone, Volume = new DiskImageVolumeDescription { Id = volume.VolumeId, Size = volume.Size }, Status = "active" } },
                };
                account.ConversionTasks.Add(task);
                return new ImportInstanceResponse { ConversionTask = task, HttpStatusCode = HttpStatusCode.OK };
            }
        }

        public ImportVolumeResponse ImportVolume(string imageFilepath, string fileFormat, long? volumeSize, string keyPrefix,
            string availabilityZone, string description, Action<string, int?> progressCallback)
        {
            var length = Upload(imageFilepath, keyPrefix, progressCallback);
            var account = ec2.Account;
            lock (account)
            {
                var task = NewTask(account);
                var volume = NewVolume(account, length, volumeSize, availabilityZone);
                task.ImportVolume = new ImportVolumeTaskDetails { BytesConverted = length, AvailabilityZone = availabilityZone, Description = description, Volume = new DiskImageVolumeDescription { Id = volume.VolumeId, Size = volume.Size } };
                account.ConversionTasks.Add(task);
                return new ImportVolumeResponse { ConversionTask = task, HttpStatusCode = HttpStatusCode.OK };
            }
        }

        private static Volume NewVolume(Ec2Account account, long imageLength, long? volumeSize, string availabilityZone)
        {
            const long GiB = 1024L * 1024 * 1024;
            var volume = new Volume
            {
                VolumeId = account.NewId("vol"),
                Size = (int)(volumeSize ?? Math.Max(1, (imageLength + GiB - 1) / GiB)),
                VolumeType = VolumeType.Standard,
                State = VolumeState.Available,
                AvailabilityZone = availabilityZone,
                CreateTime = DateTime.UtcNow,
            };
            account.Volumes.Add(volume);
            return volume;
        }
    }
}

namespace Amazon.Athena.Model
{
    /// <summary>One cell of an Athena query result row.</summary>
    public class Datum
    {
        public string VarCharValue { get; set; }
    }
}
