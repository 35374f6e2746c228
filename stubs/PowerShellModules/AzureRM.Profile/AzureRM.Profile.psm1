# Stands in for the AzureRM.Profile module (Azure Resource Manager environments and sign-in), which can't be had here.
# There is no sign-in service: Login-AzureRmAccount (Connect-AzureRmAccount) checks no password; it keeps the environment,
# tenant and user as the session's context, with an unsigned JWT naming them as its token, and takes the first subscription
# that the environment's ARM endpoint lists for that token (GET subscriptions), as the real sign-in does.

$ErrorActionPreference = 'Stop'  # a failed call ends the caller's command, as the real cmdlets' errors do
$script:Environments = @{}
$script:Context = $null

function Add-AzureRmEnvironment {
    param([Parameter(Mandatory = $true)][string]$Name, [Parameter(Mandatory = $true)][string]$ArmEndpoint)
    $script:Environments[$Name] = [pscustomobject]@{ Name = $Name; ResourceManagerUrl = $ArmEndpoint }
    $script:Environments[$Name]
}

function Connect-AzureRmAccount {
    param([string]$EnvironmentName = 'AzureCloud', [string]$TenantId, [Parameter(Mandatory = $true)][pscredential]$Credential)
    $environment = $script:Environments[$EnvironmentName]
    if (-not $environment) { throw "Environment '$EnvironmentName' is not known: add it with Add-AzureRmEnvironment." }
    $claims = @{ aud = $environment.ResourceManagerUrl; tid = $TenantId; upn = $Credential.UserName; exp = [DateTimeOffset]::UtcNow.AddHours(1).ToUnixTimeSeconds() }
    $token = ((@(@{ typ = 'JWT'; alg = 'none' }, $claims) | ForEach-Object {
        [Convert]::ToBase64String([Text.Encoding]::UTF8.GetBytes(($_ | ConvertTo-Json -Compress))).TrimEnd('=').Replace('+', '-').Replace('/', '_') }) -join '.') + '.'
    $subscriptions = Invoke-RestMethod -Uri ($environment.ResourceManagerUrl.TrimEnd('/') + '/subscriptions?api-version=2016-06-01') -Headers @{ Authorization = "Bearer $token" }
    $subscription = $subscriptions.value | Where-Object state -eq 'Enabled' | Select-Object -First 1
    $script:Context = [pscustomobject]@{
        Environment = $environment; Tenant = [pscustomobject]@{ Id = $TenantId }; Account = [pscustomobject]@{ Id = $Credential.UserName }
        Subscription = if ($subscription) { [pscustomobject]@{ Id = $subscription.subscriptionId; Name = $subscription.displayName } }; Token = $token
    }
    $script:Context
}

function Get-AzureRmContext { $script:Context }

Set-Alias -Name Login-AzureRmAccount -Value Connect-AzureRmAccount
Export-ModuleMember -Function Add-AzureRmEnvironment, Connect-AzureRmAccount, Get-AzureRmContext -Alias Login-AzureRmAccount
