// Some vConnect operations import these namespaces, which hold no type in the source: declared here so that the imports resolve.
namespace SelbeLix.WAP.VConnect.DataContracts.Enums { }
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider.Pdu { }
