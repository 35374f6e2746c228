using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    public class MigrationJobInput
    {
    }

    public class AzureMigrationJobInput
    {
    }

    public class VmMigrationJobConfig
    {
    }

    public class SpfVmMigrationJobConfig
    {
    }

    public class DatabaseToAzureMigrationJobConfig
    {
    }

    public class FirewallIpConfig
    {
    }

    public class AzureNetworkParameters
    {
    }

    public class WapToAzureWebsiteMigrationInput
    {
    }

    public class SpfToAzureMigrationJobInput
    {
    }

    public class VCenterToAzureMigrationJobInput
    {
    }

    public class DatabaseToAzureMigrationJobInput
    {
    }
}
