/*
 * Builds the options that make a parameter's choices come from a PowerShell script. Only the key
 * "SubnetName" is handled. GetSpfDataSource sets IsUseScriptDataSource and fills the script path
 * and refresh parameters from the two private helpers. Each of the three methods throws
 * NotSupportedException for any other key, so the helpers repeat the same check.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class SpfDataSourceHelper
    {
        /// <summary>
        /// The int? argument is not a total. SpfParamDefHelper passes the 1-based NIC index, and
        /// that index picks the network parameter this data source is tied to.
        /// </summary>
        public static DataSourceOptions GetSpfDataSource(string dataSourceKey,int? networksCount)
        {
            var dataSourceOption = new DataSourceOptions(false, null);

            if (dataSourceKey == "SubnetName")
            {
                dataSourceOption.IsUseScriptDataSource = true;
                dataSourceOption.ScriptPath = GetScriptPath(dataSourceKey);
                // The list holds one name. For example, networksCount 2 gives "NetworkName2",
                // which is the Name of the network parameter that SpfParamDefHelper builds for NIC
                // 2.
                dataSourceOption.RefreshedByParameters = GetRefreshedByParameters(dataSourceKey, networksCount);
            }
            else
            {
                throw new NotSupportedException(String.Format("GetSpfDataSource: DataSourceKey not supported: {0}", dataSourceKey));
            }

            return dataSourceOption;
        }

        private static string GetScriptPath(string dataSourceKey)
        {
            string scriptPath = null;

            if (dataSourceKey == "SubnetName")
            {
                scriptPath = "C:\\inetpub\\MgmtSvc-SelbeLix-VConnect\\DataSourceScripts\\SpfVmCloud\\SpfSubnetDataSource.ps1";
            }
            else
            {
                throw new NotSupportedException(String.Format("GetScriptPath: DataSourceKey not supported: {0}", dataSourceKey));
            }

            return scriptPath;
        }

        /// <summary>
        /// Returns a new list on each call, so callers never share one instance.
        /// </summary>
        private static List<string> GetRefreshedByParameters(string dataSourceKey, int? networksCount)
        {
            List<string> refreshParams = new List<string>();

            if (dataSourceKey == "SubnetName")
            {
                // A null count falls back to 0 and yields "NetworkName0". No network parameter
                // with that suffix is built by SpfParamDefHelper, whose indexes start at 1.
                var count = networksCount ?? 0;
                refreshParams.Add(String.Format("NetworkName{0}", count));
            }
            else
            {
                throw new NotSupportedException(String.Format("GetRefreshedByParameters: DataSourceKey not supported: {0}", dataSourceKey));
            }

            return refreshParams;
        }
    }
}
