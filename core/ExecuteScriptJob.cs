/*
 * Runs an edited PowerShell script against a stored operation's target, or builds the script
 * command without running it. The editor text from the job input is written to a new file under
 * the application's folder, and that path is set in the operation's input parameters before a VM
 * or connection script op is built from them. Execute loads the VM configuration, subscription
 * data and global assets, runs the VM op and reports the result and generated script through
 * LongRunningJobs. CreateScript gathers the same data but returns the built command instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelbeLix;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Authoring;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;

/// <summary>
/// Holds only the job input; each public method opens and disposes its own repository, so the
/// methods can be called independently.
/// </summary>
internal sealed class ExecuteScriptJob : LongRunningJobBase
{
    #region Variables
    /// <summary>
    /// Set once in the constructor; supplies OperationId, SubscriptionId and ScriptText to every
    /// method.
    /// </summary>
    private readonly ExecuteScriptInput m_Input;
    #endregion

    #region Constructors
    public ExecuteScriptJob(IVConnectRepositoryFactory uFactory, String jobId, ExecuteScriptInput input, String principal)
        : base(uFactory, jobId, principal)
    {
        m_Input = input;
    }
    #endregion

    #region Overridden Implementation
    protected override void Execute()
    {
        using (IVConnectRepository db = GetDataContext())
        {
            // A missing operation stops the job with an exception before any script file is
            // written.
            var opData = db.Operations.FirstOrDefault(o => o.OperationId == this.m_Input.OperationId);
            if (opData == null)
            {
                throw new Exception($"OperationData not found for given operationId!");
            }

            VMScriptOp scriptOp = CreateVmScriptOp(opData);

            // Execute always takes this VM path, whatever the deployment's resource type, while
            // CreateScript chooses by resource type.
            int vmId = opData.Deployment.ResourceId.TryParseInt();
            IVMConfigData resource = db.GetVMConfig(this.m_Input.SubscriptionId, vmId);
            
            // Looked up by the subscription stored on the VM configuration, not by the input's
            // SubscriptionId as CreateScript does.
            ISubscriptionData subscriptionData = db.GetSubscriptionData(resource.SubscriptionId);
            // Only global-scope assets are loaded: variables, PowerShell scripts and PowerShell
            // credentials, passed to the op in that order.
            IEnumerable<IAutomationAssetData> generalAssets = db.GetAssets(AssetType.Variable, AssetScopeType.Global);
            IEnumerable<IAutomationAssetData> processAssets = db.GetAssets(AssetType.PowerShellScript, AssetScopeType.Global);
            IEnumerable<IAutomationAssetData> adHocAssets = db.GetAssets(AssetType.PowerShellCredential, AssetScopeType.Global);
            IAdditionalConfigSettings settings = db.GetAdditionalSettings();

            var result = scriptOp.ExecuteTask(settings, resource, false, null, subscriptionData, generalAssets, processAssets, adHocAssets);

            var apiResult = new ExecuteScriptResult
            {
                Result = result,
                GeneratedScriptText = scriptOp.GetGeneratedScript(),
                IsLongRunning = false
            };

            // If ExecuteTask returns null, the message passed is null and the job is still marked
            // as succeeded.
            LongRunningJobs.JobSucceeded(this.JobId, apiResult.Result?.Message, apiResult);
        }
    }
    #endregion

    /// <summary>
    /// Returns the command after the repository is disposed; a new script file is written on either
    /// branch.
    /// </summary>
    public FileBasedScript CreateScript()
    {
        FileBasedScript fileBasedScript;

        using (IVConnectRepository db = GetDataContext())
        {
            var opData = db.Operations.FirstOrDefault(o => o.OperationId == this.m_Input.OperationId);
            if (opData == null)
                throw new Exception($"OperationData not found for given operationId!");

            var subscriptionData = db.GetSubscriptionData(this.m_Input.SubscriptionId);

            var generalAssets = db.GetAssets(AssetType.Variable, AssetScopeType.Global);
            var processAssets = db.GetAssets(AssetType.PowerShellScript, AssetScopeType.Global);
            var adHocAssets = db.GetAssets(AssetType.PowerShellCredential, AssetScopeType.Global);

            // Custom resource deployments go down the connection path; every other resource type
            // goes down the VM path.
            if (opData.Deployment.ResourceType == SelbeLix.Operations.Common.DeploymentInfo.ResourceType_Custom) //Connection Operations
            {
                var opScriptOp = CreateConnectionScriptOp(opData);

                // Stays null when the op has no PlatformConnectionId, and GetScriptCommand then
                // receives null connection data.
                PlatformConnectionData connectionData = null;
                if (opScriptOp.PlatformConnectionId.HasValue)
                    connectionData = db.GetPlatformConnectionData(opScriptOp.PlatformConnectionId.Value, opScriptOp.ConnectionType);

                fileBasedScript = opScriptOp.GetScriptCommand(false, null, subscriptionData, connectionData, generalAssets, processAssets, adHocAssets);
            }
            else //VM operations
            {
                var vmScriptOp = CreateVmScriptOp(opData);

                int vmId = opData.Deployment.ResourceId.TryParseInt();
                IVMConfigData resource = db.GetVMConfig(this.m_Input.SubscriptionId, vmId);
                fileBasedScript = vmScriptOp.GetVmScriptCommand(resource, false, null, subscriptionData, generalAssets, processAssets, adHocAssets);
            }

        }

        return fileBasedScript;
    }

    public VMScriptOp CreateVmScriptOp(OperationData opData)
    {
        // make new script file and write the current script editor content on disk
        var scriptFilePath = ScriptFileMaker(m_Input.ScriptText);

        var inputParams = opData.InputParameters;
        // The edited text reaches the op only as this file path under its script key, so each op
        // built here writes its own file.
        inputParams.AddOrUpdate("ScriptFileName", scriptFilePath);
        // bool.TrueString is the text "True", since the parameter collection holds string values.
        inputParams.AddOrUpdate("overwriteExisting", bool.TrueString);

        return new VMScriptOp(this._repositoryFactory, inputParams);
    }

    public ConnectionScriptOp CreateConnectionScriptOp(OperationData opData)
    {
        // make new script file and write the current script editor content on disk
        var scriptFilePath = ScriptFileMaker(m_Input.ScriptText);

        var inputParams = opData.InputParameters;
        // The path goes under "scriptName" here, but under "ScriptFileName" in CreateVmScriptOp.
        inputParams.AddOrUpdate("scriptName", scriptFilePath);
        inputParams.AddOrUpdate("overwriteExisting", bool.TrueString);

        return new ConnectionScriptOp(_repositoryFactory, inputParams);
    }

    /// <summary>
    /// Returns the full path; WriteAllText writes UTF-8 without a byte order mark and replaces any
    /// file already at that path.
    /// </summary>
    private static string ScriptFileMaker(string modifiedScript)
    {
        // The file name combines the local time down to 100 ns with a new GUID, so each call
        // writes to its own path.
        var fileId = DateTime.Now.ToString("yyyyMMdd_HHmmss_FFFFFFF") + "_" + Guid.NewGuid().ToString("N");
        var fileName = $"script_{fileId}.ps1";
        // The folder is BaseDirectory, then UploadedProcess, then the TempFiles folder name.
        var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UploadedProcess",
            TempFiles.TempUploadedProcessFilesFolder);

        var scriptFilePath = Path.Combine(filePath, fileName);

        // CreateDirectory also creates missing parent folders, so UploadedProcess need not exist
        // beforehand.
        if (!Directory.Exists(filePath))
        {
            Directory.CreateDirectory(filePath);
        }

        File.WriteAllText(scriptFilePath, modifiedScript);

        return scriptFilePath;
    }


}
