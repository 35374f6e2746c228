# OnCreateVM_DeployNewVMFromTemplate (core/WAP/VConnect/Api/Extensions): a new VM from the vCenter template, in the tenant's folder
# (made under the datacenter's VM folder and RootFolderPath when missing), in the tenant's resource pool when one is
# made per tenant (else the connection's cluster), on the datastore when one is named. Output: one result object.
try {
    $ErrorActionPreference = 'Stop'
    Connect-VIServer -Server @(HostServerName) -Port @(HostServerPort) -Credential $VIServerCred | Out-Null
    $datacenter = Get-Datacenter -Name @(Datacenter)
    $template = Get-Template -Name @(VMTemplateName) -Location $datacenter
    $folder = Get-Folder -Name vm -Location $datacenter | Where-Object ParentId -eq $datacenter.Id
    $rootFolderPath = @(RootFolderPath)
    foreach ($name in @("$rootFolderPath" -split '/') + @(FolderName) | Where-Object { $_ }) {
        $next = Get-Folder -Name $name -Location $folder -ErrorAction SilentlyContinue | Where-Object ParentId -eq $folder.Id
        if (-not $next) { $next = New-Folder -Name $name -Location $folder }
        $folder = $next
    }
    $pool = $null
    if (@(Cluster)) { $pool = Get-Cluster -Name @(Cluster) -Location $datacenter }
    if (@(IsResourcePoolRequired)) { $pool = Get-ResourcePool -Name @(ResourcePoolName) }
    $datastore = $null
    if (@(DataStoreName)) { $datastore = Get-Datastore -Name @(DataStoreName) -Location $datacenter }
    $vm = New-VM -Name @(VMName) -Template $template -ResourcePool $pool -Location $folder -Datastore $datastore
    [pscustomobject]@{ IsSuccess = $true; Message = "VM '$($vm.Name)' deployed from template '$($template.Name)'."; MessageDetails = $vm.Id }
}
catch {
    [pscustomobject]@{ IsSuccess = $false; Message = $_.Exception.Message; MessageDetails = "$($_.ScriptStackTrace)"; Exception = $_.Exception.ToString() }
}
finally {
    Disconnect-VIServer -Confirm:$false
}
