// Namespaces of VMware PowerCLI's .NET API that the project names in using directives without calling
// any of their members; each holds one internal marker so the directive resolves.
namespace VMware.Vim.Extensions { internal class NamespaceMarker { } }
