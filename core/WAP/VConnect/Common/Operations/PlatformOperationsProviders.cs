// The operations providers that deployment templates name by type name (AzureOperationsProvider,
// CommonOperationsProvider, IISWebsiteOperationsProvider, SqlServerOperationsProvider). The
// provider factory builds them with the repository factory; each creates an operation from its
// type name the way the default vConnect provider does.
namespace SelbeLix.WAP.VConnect.Common.Operations
{
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;

    /// <summary>
    /// Runs the platform-independent operations (discovery job start and completion, ...).
    /// </summary>
    public class CommonOperationsProvider : VConnectOperationsProvider
    {
        public CommonOperationsProvider(IVConnectRepositoryFactory repositoryFactory) : base(repositoryFactory)
        {
        }
    }
}

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    using SelbeLix.WAP.VConnect.Common.Operations;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;

    public class AzureOperationsProvider : VConnectOperationsProvider
    {
        public AzureOperationsProvider(IVConnectRepositoryFactory repositoryFactory) : base(repositoryFactory)
        {
        }
    }
}

namespace SelbeLix.WAP.VConnect.Platforms.WindowsServer
{
    using SelbeLix.WAP.VConnect.Common.Operations;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;

    public class IISWebsiteOperationsProvider : VConnectOperationsProvider
    {
        public IISWebsiteOperationsProvider(IVConnectRepositoryFactory repositoryFactory) : base(repositoryFactory)
        {
        }
    }
}

namespace SelbeLix.WAP.VConnect.Platforms.SqlServer
{
    using SelbeLix.WAP.VConnect.Common.Operations;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;

    public class SqlServerOperationsProvider : VConnectOperationsProvider
    {
        public SqlServerOperationsProvider(IVConnectRepositoryFactory repositoryFactory) : base(repositoryFactory)
        {
        }
    }
}
