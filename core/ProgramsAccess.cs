// The billing web API's controllers (036) reach core internals such as AppSettingsPersistor.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.WAP.Billing.Api")]
