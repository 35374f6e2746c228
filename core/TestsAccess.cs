// The tests reach internal helpers (CyberSource signing, WHMCS mapping context) of the core library.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.Tests")]
// The Azure Stack billing resource provider uses the internal WapSubscriptionSyncer and WapQuotaHelper.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.AzureStack.Billing.RP.Web")]
