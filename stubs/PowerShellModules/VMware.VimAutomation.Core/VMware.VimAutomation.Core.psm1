# Stands in for VMware PowerCLI's core module (VMware.VimAutomation.Core), which can't be had here: only the cmdlets
# the vConnect scriptlets call (core/WAP/VConnect/ScriptExtensions/VMware/Scriptlets), with the parameters they use. Each works
# through the HTTP face of the vCenter stand-in (stubs/VMware.Vim InventoryHttp.cs) on the server that
# Connect-VIServer signed in to; inventory objects come back as objects with Id, Name and the entity's properties.
# An entity asked for by name and not found stops the script (the scriptlets run with $ErrorActionPreference Stop)
# unless the call says -ErrorAction SilentlyContinue.

function Invoke-VIRequest([string]$Method, [string]$Path, $Body) {
    $server = $global:DefaultVIServer
    if (-not $server) { throw 'You are not currently connected to any servers. Please connect first using a Connect cmdlet.' }
    $request = @{ Method = $Method; Uri = "http://$($server.Name):$($server.Port)/$Path"; Headers = @{ 'vmware-api-session-id' = $server.SessionId } }
    if ($Body) { $request.Body = $Body | ConvertTo-Json; $request.ContentType = 'application/json' }
    (Invoke-RestMethod @request).value
}

function Get-VIEntity([string]$Type, [string]$Name, $Location, [string]$Noun) {
    $query = "entities?type=$Type"
    if ($Name) { $query += '&name=' + [uri]::EscapeDataString($Name) }
    if ($Location) { $query += '&under=' + $Location.Id }
    $found = @(Invoke-VIRequest GET $query)
    if ($Noun -eq 'Template') { $found = @($found | Where-Object Template) }
    elseif ($Noun -eq 'VM') { $found = @($found | Where-Object { -not $_.Template }) }
    if ($Name -and $found.Count -eq 0 -and $ErrorActionPreference -notin 'SilentlyContinue', 'Ignore') { throw "$($Noun) with name '$Name' was not found using the specified filter(s)." }
    $found
}

function Connect-VIServer {
    param([Parameter(Mandatory)][string]$Server, [int]$Port = 443, [pscredential]$Credential)
    $pair = '{0}:{1}' -f $Credential.UserName, $Credential.GetNetworkCredential().Password
    $auth = 'Basic ' + [Convert]::ToBase64String([Text.Encoding]::UTF8.GetBytes($pair))
    $session = Invoke-RestMethod -Method POST -Uri "http://$($Server):$Port/session" -Headers @{ Authorization = $auth }
    $global:DefaultVIServer = [pscustomobject]@{ Name = $Server; Port = $Port; User = $Credential.UserName; SessionId = $session.value; IsConnected = $true }
    $global:DefaultVIServer
}

function Disconnect-VIServer {
    [CmdletBinding(SupportsShouldProcess)]
    param($Server)
    $global:DefaultVIServer = $null
}

function Get-Datacenter { [CmdletBinding()] param([string]$Name) Get-VIEntity Datacenter $Name $null Datacenter }
function Get-Cluster { [CmdletBinding()] param([string]$Name, $Location) Get-VIEntity ClusterComputeResource $Name $Location Cluster }
function Get-Folder { [CmdletBinding()] param([string]$Name, $Location) Get-VIEntity Folder $Name $Location Folder }
function Get-ResourcePool { [CmdletBinding()] param([string]$Name, $Location) Get-VIEntity ResourcePool $Name $Location ResourcePool }
function Get-Datastore { [CmdletBinding()] param([string]$Name, $Location) Get-VIEntity Datastore $Name $Location Datastore }
function Get-Template { [CmdletBinding()] param([string]$Name, $Location) Get-VIEntity VirtualMachine $Name $Location Template }

function Get-VM {
    [CmdletBinding()]
    param([string]$Name, [string]$Id, $Location)
    if ($Id) { return Get-VIEntity VirtualMachine $null $null VM | Where-Object Id -eq $Id }
    Get-VIEntity VirtualMachine $Name $Location VM
}

function New-Folder { param([Parameter(Mandatory)][string]$Name, [Parameter(Mandatory)]$Location) Invoke-VIRequest POST entities @{ type = 'Folder'; name = $Name; parent = $Location.Id } }
function New-ResourcePool { param([Parameter(Mandatory)][string]$Name, [Parameter(Mandatory)]$Location) Invoke-VIRequest POST entities @{ type = 'ResourcePool'; name = $Name; parent = $Location.Id } }

function New-VM {
    param([Parameter(Mandatory)][string]$Name, [Parameter(Mandatory)]$Template, $ResourcePool, $Location, $Datastore)
    Invoke-VIRequest POST "vms/$($Template.Id)/clone" @{ name = $Name; pool = $ResourcePool.Id; folder = $Location.Id; datastore = $Datastore.Id }
}

function Set-VM {
    [CmdletBinding(SupportsShouldProcess)]
    param([Parameter(Mandatory)]$VM, [int]$NumCpu, [long]$MemoryMB)
    $change = @{}
    if ($NumCpu) { $change.numCpu = $NumCpu }
    if ($MemoryMB) { $change.memoryMB = $MemoryMB }
    Invoke-VIRequest PATCH "vms/$($VM.Id)" $change
}

function Start-VM { param([Parameter(Mandatory)]$VM) Invoke-VIRequest POST "vms/$($VM.Id)/power" @{ state = 'poweredOn' } }

function Stop-VM {
    [CmdletBinding(SupportsShouldProcess)]
    param([Parameter(Mandatory)]$VM)
    Invoke-VIRequest POST "vms/$($VM.Id)/power" @{ state = 'poweredOff' }
}

function Remove-VM {
    [CmdletBinding(SupportsShouldProcess)]
    param([Parameter(Mandatory)]$VM, [switch]$DeletePermanently)
    Invoke-VIRequest DELETE "entities/$($VM.Id)" | Out-Null
}

Export-ModuleMember -Function Connect-VIServer, Disconnect-VIServer, Get-Datacenter, Get-Cluster, Get-Folder, Get-ResourcePool, Get-Datastore,
    Get-Template, Get-VM, New-Folder, New-ResourcePool, New-VM, Set-VM, Start-VM, Stop-VM, Remove-VM
