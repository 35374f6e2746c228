namespace SelbeLix.WAP.Billing.ApiClient
{
    /// <summary>
    /// The billing API's basic-authentication account, as the vConnect API configures it.
    /// </summary>
    public class SelbeLixBillingApiAccountCreds
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
