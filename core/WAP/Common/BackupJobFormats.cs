namespace SelbeLix.WAP.Common
{
    using System;

    /// <summary>
    /// Builds and parses backup job names of the form
    /// VConnect::&lt;subscriptionId&gt;::&lt;userGivenName&gt;. For example, subscription "abc" and
    /// name "Nightly" give "VConnect::abc::Nightly".
    /// </summary>
    public class BackupJobFormats
    {
        /// <summary>
        /// Find if the job name is a valid VConnect job name
        /// </summary>
        /// <param name="jobFullName"></param>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public static bool IsJobNameValid(string jobFullName, string subscriptionId)
        {
            // StringSplitOptions.None keeps empty parts, so "VConnect::abc::" splits into three
            // parts, the last one empty, and still passes. A null jobFullName throws
            // NullReferenceException.
            string[] jobFullNameParts = jobFullName.Split(new[] { "::" }, StringSplitOptions.None);

            // Exactly three parts are required. A user name containing "::" would add parts, which
            // is why GetJobName rejects it.
            if (jobFullNameParts.Length != 3)
            {
                return false;
            }

            if (jobFullNameParts[0] != "VConnect")
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive, so a subscription id that differs only
            // in case does not match.
            if (jobFullNameParts[1] != subscriptionId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Split the job name to parts
        /// </summary>
        /// <param name="jobFullName"></param>
        /// <returns></returns>
        public static string[] GetJobNameParts(string jobFullName)
        {
            return jobFullName.Split(new[] { "::" }, StringSplitOptions.None);
        }

        /// <summary>
        /// Split the job name and get the part that contains the subscription id
        /// </summary>
        /// <param name="jobFullName"></param>
        /// <returns></returns>
        public static string GetSubscriptionIdFromJobNameParts(string jobFullName)
        {
            // The part is read by index without a length check. A name with fewer than two parts
            // throws IndexOutOfRangeException.
            return jobFullName.Split(new[] { "::" }, StringSplitOptions.None)[1];
        }

        /// <summary>
        /// Split the job name and get the part that contains the name
        /// </summary>
        /// <param name="jobFullName"></param>
        /// <returns></returns>
        public static string GetJobNameFromJobFullNameParts(string jobFullName)
        {
            // A name with fewer than three parts throws IndexOutOfRangeException. Only names that
            // pass IsJobNameValid are guaranteed to have a third part.
            return jobFullName.Split(new[] { "::" }, StringSplitOptions.None)[2];
        }

        /// <summary>
        /// Gets the job name.
        /// </summary>
        /// <param name="userGivenName">Name of the user given.</param>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        /// <exception cref="SelbeLixOpError">Backup Job Name cannot contain '::'!</exception>
        public static string GetJobName(string userGivenName, string subscriptionId)
        {
            // Rejecting "::" keeps the name at three parts when it is split back. A null
            // userGivenName throws NullReferenceException here.
            if (userGivenName.Contains("::"))
            {
                throw new SelbeLixOpError("Backup Job Name cannot contain '::'!");
            }

            var jobNamePrefix = GetJobNamePrefix(subscriptionId);
            return string.Format("{0}{1}", jobNamePrefix, userGivenName);
        }

        /// <summary>
        /// Gets the subscription job name prefix. (VConnect::&lt;SubscriptionID&gt;::
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public static string GetJobNamePrefix(string subscriptionId)
        {
            var vConnectJobPrefix = GetAllVConnectJobNamesPrefix();
            // The result keeps the trailing "::" so that callers can append a name or "*"
            // directly. For example, "abc" gives "VConnect::abc::".
            return string.Format("{0}{1}::", vConnectJobPrefix, subscriptionId);
        }

        /// <summary>
        /// VConnect Jobs Prefix (VConnect::). This prefix is the beginning of any VConnect Job.
        /// </summary>
        /// <returns></returns>
        public static string GetAllVConnectJobNamesPrefix()
        {
            // Every job-name pattern and parser here depends on this exact literal. Changing it
            // orphans existing jobs.
            return "VConnect::";
        }
    }
}
