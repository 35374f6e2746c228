/*
 * Runs script text from the input as a long-running job and records the outcome. Execute loads the
 * global variable, credential and PowerShell-script assets from a repository, runs a
 * SimpleScriptOp with them, and reports the run result and generated script text through
 * LongRunningJobs.JobSucceeded. GetScript does the same asset lookup but only builds the script
 * command, without running it. Both paths build their op through CreateScriptOp, so the op is
 * configured the same way in each.
 */
using System.Collections.Generic;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Authoring;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;

/// <summary>
/// Long running job which executes script text and stores the execution result.
/// </summary>
internal sealed class ExecuteSimpleScriptJob : LongRunningJobBase
{
  /// <summary>
  /// Input from construction; CreateScriptOp reads its ScriptText each time an op is built.
  /// </summary>
  private readonly ExecuteScriptInput _input;

  public ExecuteSimpleScriptJob(IVConnectRepositoryFactory repositoryFactory, string connectionString, ExecuteScriptInput input, string userName)
    : base(repositoryFactory, connectionString, userName)
  {
    _input = input;
  }

  protected override void Execute()
  {
    // The repository is disposed when the block ends, so every asset lookup and the run happen
    // inside it.
    using (IVConnectRepository repository = GetDataContext())
    {
      SimpleScriptOp scriptOp = CreateScriptOp();
      IEnumerable<IAutomationAssetData> variables = repository.GetAssets(AssetType.Variable, AssetScopeType.Global, null);
      IEnumerable<IAutomationAssetData> credentials = repository.GetAssets(AssetType.PowerShellCredential, AssetScopeType.Global, null);
      // This list holds PowerShellScript assets and is passed in the connections position of
      // ExecuteTask.
      IEnumerable<IAutomationAssetData> connections = repository.GetAssets(AssetType.PowerShellScript, AssetScopeType.Global, null);

      ExecutionTaskResult taskResult = scriptOp.ExecuteTask(false, null, variables, credentials, connections);
      string generatedScript = scriptOp.GetGeneratedScript();

      ExecuteScriptResult result = new ExecuteScriptResult
      {
        Result = taskResult,
        GeneratedScriptText = generatedScript,
        IsLongRunning = false
      };

      // The message is Message followed by HostOutput; if Result is null, both parts are null and
      // C# string concatenation gives an empty string.
      LongRunningJobs.JobSucceeded(JobId, result.Result?.Message + result.Result?.HostOutput, result);
    }
  }

  public Script GetScript()
  {
    using (IVConnectRepository repository = GetDataContext())
    {
      IEnumerable<IAutomationAssetData> variables = repository.GetAssets(AssetType.Variable, AssetScopeType.Global, null);
      IEnumerable<IAutomationAssetData> credentials = repository.GetAssets(AssetType.PowerShellCredential, AssetScopeType.Global, null);
      IEnumerable<IAutomationAssetData> connections = repository.GetAssets(AssetType.PowerShellScript, AssetScopeType.Global, null);

      // A fresh op is built here, so nothing is shared with an earlier Execute call.
      return CreateScriptOp().GetScriptCommand(false, null, variables, credentials, connections);
    }
  }

  public SimpleScriptOp CreateScriptOp()
  {
    // A new parameter set per call keeps ops from sharing state.
    JsonParameters parameters = new JsonParameters();
    parameters.AddOrUpdate(ResourceStringDecoder.GetString(690788057), _input.ScriptText);
    parameters.AddOrUpdate(ResourceStringDecoder.GetString(690787874), bool.TrueString);
    return new SimpleScriptOp(parameters);
  }
}
