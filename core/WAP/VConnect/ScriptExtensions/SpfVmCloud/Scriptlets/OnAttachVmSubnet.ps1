# OnAttachVmSubnet (core/WAP/VConnect/ScriptExtensions/SpfVmCloud): connects the tenant VM (by its id) to the named subnet of the named
# VM network, on the VMM server of the connection's stamp signed in to with the SPF account: the VM's first network
# adapter is moved to it, or a new adapter made when the VM has none. Output: one result object, its Details naming the
# subnet (no NAT rule is made, so no CustomProperties).
try {
    $ErrorActionPreference = 'Stop'
    $credential = New-Object pscredential(@(SpfUserName), (ConvertTo-SecureString @(SpfPassword) -AsPlainText -Force))
    Get-SCVMMServer -ComputerName @(VmmStampName) -Credential $credential | Out-Null
    $vm = Get-SCVirtualMachine -ID @(VmId)
    $network = Get-SCVMNetwork -Name @(NetworkName1)
    $subnet = Get-SCVMSubnet -Name @(SubnetName1) -VMNetwork $network
    $adapter = Get-SCVirtualNetworkAdapter -VM $vm | Select-Object -First 1
    if ($adapter) { Set-SCVirtualNetworkAdapter -VirtualNetworkAdapter $adapter -VMNetwork $network -VMSubnet $subnet | Out-Null }
    else { New-SCVirtualNetworkAdapter -VM $vm -VMNetwork $network -VMSubnet $subnet | Out-Null }
    [pscustomobject]@{ IsSuccess = $true; Message = "VM '$($vm.Name)' attached to subnet '$($subnet.Name)'."; MessageDetails = $subnet.ID
        Details = [pscustomobject]@{ SubnetName = $subnet.Name } }
}
catch {
    [pscustomobject]@{ IsSuccess = $false; Message = $_.Exception.Message; MessageDetails = "$($_.ScriptStackTrace)"; Exception = $_.Exception.ToString() }
}
