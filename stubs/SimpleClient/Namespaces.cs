// Namespaces of the SimpleClient vSphere client library that the project names in using directives
// without calling any of their members; each holds one internal marker so the directive resolves.
namespace SimpleClient.Cluster { internal class NamespaceMarker { } }
namespace SimpleClient.CommVaultData { internal class NamespaceMarker { } }
namespace SimpleClient.DVPortGroup { internal class NamespaceMarker { } }
namespace SimpleClient.DVS { internal class NamespaceMarker { } }
namespace SimpleClient.NIC { internal class NamespaceMarker { } }
namespace SimpleClient.QueryProperties { internal class NamespaceMarker { } }
namespace SimpleClient.Services { internal class NamespaceMarker { } }
namespace SimpleClient.Template { internal class NamespaceMarker { } }
namespace SimpleClient.VM { internal class NamespaceMarker { } }
