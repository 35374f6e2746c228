// The billing web API's controllers (036) reach core internals such as AppSettingsPersistor.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.WAP.Billing.Api")]
// The vConnect web API's controllers (050) use 055's internal SubscriptionQuotaUpdater.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.WAP.VConnect.Api")]
// The billing tool (issue 13) builds the billing API's CSV generator, whose base reads RPSettingsService.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.Billing.Tool")]
