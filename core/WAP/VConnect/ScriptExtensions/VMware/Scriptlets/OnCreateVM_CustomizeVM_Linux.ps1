# OnCreateVM_CustomizeVM (core/WAP/VConnect/Api/Extensions), Linux templates: gives the new VM the CPU cores and memory of its size and
# powers it on. Output: one result object.
try {
    $ErrorActionPreference = 'Stop'
    Connect-VIServer -Server @(HostServerName) -Port @(HostServerPort) -Credential $VIServerCred | Out-Null
    $vm = Get-VM -Name @(VMName) -Location (Get-Datacenter -Name @(Datacenter))
    $vm = Set-VM -VM $vm -NumCpu @(CPUCores) -MemoryMB @(MemoryMB) -Confirm:$false
    $vm = Start-VM -VM $vm
    [pscustomobject]@{ IsSuccess = $true; Message = "Linux VM '$($vm.Name)' customized ($($vm.NumCpu) CPU, $($vm.MemoryMB) MB) and $($vm.PowerState)."; MessageDetails = $vm.Id }
}
catch {
    [pscustomobject]@{ IsSuccess = $false; Message = $_.Exception.Message; MessageDetails = "$($_.ScriptStackTrace)"; Exception = $_.Exception.ToString() }
}
finally {
    Disconnect-VIServer -Confirm:$false
}
