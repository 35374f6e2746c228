// The vConnect admin client imports this namespace, which holds no type in the source: declared here so that the import resolves.
namespace SelbeLix.WAP.VConnect.DataContracts.Provider { }
