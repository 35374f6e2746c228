# Stands in for System Center VMM's PowerShell module (VirtualMachineManager), which can't be had here: only the cmdlets
# the vConnect SPF scriptlets call (core/WAP/VConnect/ScriptExtensions/SpfVmCloud/Scriptlets), with the parameters they use. Each
# works through the HTTP face of the SPF/VMM stand-in (stubs/Microsoft.Data.Services.Client DataServiceContext.Http.cs):
# the VMM server that Get-SCVMMServer connects to is named by the host, port and path of its service root
# (127.0.0.1:PORT/PATH), and answers with its account. Objects come back with the entity's properties.
# An object asked for by name or id and not found stops the script (the scriptlets run with $ErrorActionPreference Stop).

function Invoke-SCRequest([string]$Method, [string]$Set, [hashtable]$Filter, $Body) {
    $server = $global:SCVMMServerStandIn
    if (-not $server) { throw 'No connection to a VMM management server. Connect first using Get-SCVMMServer.' }
    $query = ($Filter.Keys | ForEach-Object { $_ + '=' + [uri]::EscapeDataString([string]$Filter[$_]) }) -join '&'
    $request = @{ Method = $Method; Uri = "$($server.Uri)/$Set`?$query"; Headers = @{ Authorization = $server.Authorization } }
    if ($Body) { $request.Body = $Body | ConvertTo-Json; $request.ContentType = 'application/json' }
    (Invoke-RestMethod @request).value
}

function Get-SCObject([string]$Set, [hashtable]$Filter, [string]$Noun) {
    $found = @(Invoke-SCRequest GET $Set $Filter)
    if ($found.Count -eq 0) { throw "Unable to find the specified $($Noun) ($(($Filter.Keys | ForEach-Object { "$_ $($Filter[$_])" }) -join ', '))." }
    $found
}

function Get-SCVMMServer {
    param([Parameter(Mandatory)][string]$ComputerName, [pscredential]$Credential)
    $pair = '{0}:{1}' -f $Credential.UserName, $Credential.GetNetworkCredential().Password
    $global:SCVMMServerStandIn = [pscustomobject]@{ Name = $ComputerName; Uri = "http://$($ComputerName.TrimEnd('/'))"; IsConnected = $true
        Authorization = 'Basic ' + [Convert]::ToBase64String([Text.Encoding]::UTF8.GetBytes($pair)) }
    $global:SCVMMServerStandIn
}

function Get-SCVirtualMachine { param([Parameter(Mandatory)][guid]$ID) Get-SCObject VirtualMachines @{ ID = $ID } 'virtual machine' }
function Get-SCVMNetwork { param([Parameter(Mandatory)][string]$Name) Get-SCObject VMNetworks @{ Name = $Name } 'VM network' }

function Get-SCVMSubnet {
    param([Parameter(Mandatory)][string]$Name, [Parameter(Mandatory)]$VMNetwork)
    Get-SCObject VMSubnets @{ Name = $Name; VMNetworkId = $VMNetwork.ID } 'VM subnet'
}

function Get-SCVirtualNetworkAdapter { param([Parameter(Mandatory)]$VM) Invoke-SCRequest GET VirtualNetworkAdapters @{ VMId = $VM.ID } }

function New-SCVirtualNetworkAdapter {
    param([Parameter(Mandatory)]$VM, [Parameter(Mandatory)]$VMNetwork, [Parameter(Mandatory)]$VMSubnet)
    Invoke-SCRequest POST VirtualNetworkAdapters @{} @{ VMId = $VM.ID; StampId = $VM.StampId; VMNetworkId = $VMNetwork.ID; VMNetworkName = $VMNetwork.Name; VMSubnetId = $VMSubnet.ID }
}

function Set-SCVirtualNetworkAdapter {
    param([Parameter(Mandatory)]$VirtualNetworkAdapter, [Parameter(Mandatory)]$VMNetwork, [Parameter(Mandatory)]$VMSubnet)
    Invoke-SCRequest PATCH VirtualNetworkAdapters @{ ID = $VirtualNetworkAdapter.ID } @{ VMNetworkId = $VMNetwork.ID; VMNetworkName = $VMNetwork.Name; VMSubnetId = $VMSubnet.ID }
}

Export-ModuleMember -Function Get-SCVMMServer, Get-SCVirtualMachine, Get-SCVMNetwork, Get-SCVMSubnet, Get-SCVirtualNetworkAdapter,
    New-SCVirtualNetworkAdapter, Set-SCVirtualNetworkAdapter
