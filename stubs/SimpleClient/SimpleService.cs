// Namespaces of SimpleService, the service-side companion of the SimpleClient vSphere library, that the
// project names in using directives without calling any of their members; each holds one internal
// marker so the directive resolves.
namespace SimpleService { internal class NamespaceMarker { } }
namespace SimpleService.DataContracts.Notification { internal class NamespaceMarker { } }
