namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    using Newtonsoft.Json;

    public class GenericResult
    {
        public const string success = "success";

        public const string error = "error";

        // The request returns the provided input parameter action back as output.
        public string Action { get; set; }

        // returns success/error based on result.
        public string Result { get; set; }

        // For success cases may contain additional info. For error cases, would return error message.
        public string Message { get; set; }

        public bool IsSuccess
        {
            get
            {
                // A null or missing Result counts as failure. The comparison ignores case, so
                // "Success" also passes.
                return string.Equals(Result, success, System.StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
