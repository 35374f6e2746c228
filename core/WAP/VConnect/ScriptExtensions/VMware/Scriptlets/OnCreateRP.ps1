# OnCreateRP (core/WAP/VConnect/Api/Extensions/OnCreateRP.cs): makes the tenant's resource pool in the connection's cluster (the
# datacenter when no cluster is set) unless it is there. Values: @(Name) tokens from the class's properties,
# $VIServerCred as a variable. Output: one result object (IsSuccess, Message, MessageDetails).
try {
    $ErrorActionPreference = 'Stop'
    Connect-VIServer -Server @(HostServerName) -Port @(HostServerPort) -Credential $VIServerCred | Out-Null
    $datacenter = Get-Datacenter -Name @(Datacenter)
    $location = $datacenter
    if (@(Cluster)) { $location = Get-Cluster -Name @(Cluster) -Location $datacenter }
    $pool = Get-ResourcePool -Name @(ResourcePoolName) -Location $location -ErrorAction SilentlyContinue
    if (-not $pool) { $pool = New-ResourcePool -Name @(ResourcePoolName) -Location $location }
    [pscustomobject]@{ IsSuccess = $true; Message = "Resource pool '$($pool.Name)' is ready."; MessageDetails = $pool.Id }
}
catch {
    [pscustomobject]@{ IsSuccess = $false; Message = $_.Exception.Message; MessageDetails = "$($_.ScriptStackTrace)"; Exception = $_.Exception.ToString() }
}
finally {
    Disconnect-VIServer -Confirm:$false
}
