// The billing web API's controllers reach core internals such as AppSettingsPersistor.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.WAP.Billing.Api")]
// The vConnect web API's controllers use the internal SubscriptionQuotaUpdater.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.WAP.VConnect.Api")]
// The billing tool builds the billing API's CSV generator, whose base reads RPSettingsService.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.Billing.Tool")]
