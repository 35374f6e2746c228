namespace SelbeLix.WAP.VConnect.DataContracts.Aws
{
    /// <summary>
    /// An AWS item (S3 bucket, security group, canned ACL, region) as the admin API client lists
    /// it; no member is read.
    /// </summary>
    public class AwsEntity
    {
    }

    /// <summary>
    /// An AWS subnet as the admin API client lists it; no member is read.
    /// </summary>
    public class AwsSubnet
    {
    }
}
