// The tenant client names these namespaces in using directives but takes no type from them.
namespace SelbeLix.Csp.Common.Constants { }
namespace SelbeLix.WAP.PortalCommon.Billing.ClassicAzure.DataContracts { }
namespace SelbeLix.WAP.PortalCommon.Billing.ClassicAzure.Storage.DataContracts { }
