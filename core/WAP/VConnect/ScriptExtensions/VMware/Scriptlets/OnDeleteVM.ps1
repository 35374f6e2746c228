# OnDeleteVM (core/WAP/VConnect/Api/Extensions): powers the VM off and deletes it from disk; found by its id (the managed object
# reference's value) when given, else by name in the datacenter. Output: one result object.
try {
    $ErrorActionPreference = 'Stop'
    Connect-VIServer -Server @(HostServerName) -Port @(HostServerPort) -Credential $VIServerCred | Out-Null
    $vmId = @(VMId)
    if ($vmId) { $vm = Get-VM -Id "VirtualMachine-$vmId" }
    else { $vm = Get-VM -Name @(VMName) -Location (Get-Datacenter -Name @(Datacenter)) }
    if (-not $vm) { throw "VM @(VMName) ($vmId) was not found." }
    if ($vm.PowerState -ne 'poweredOff') { Stop-VM -VM $vm -Confirm:$false | Out-Null }
    Remove-VM -VM $vm -DeletePermanently -Confirm:$false
    [pscustomobject]@{ IsSuccess = $true; Message = "VM '$($vm.Name)' deleted."; MessageDetails = $vm.Id }
}
catch {
    [pscustomobject]@{ IsSuccess = $false; Message = $_.Exception.Message; MessageDetails = "$($_.ScriptStackTrace)"; Exception = $_.Exception.ToString() }
}
finally {
    Disconnect-VIServer -Confirm:$false
}
