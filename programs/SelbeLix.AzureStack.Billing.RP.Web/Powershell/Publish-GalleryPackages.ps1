# Publishes the gallery packages (.azpkg) that CspOfferGalleryItemsPublisher wrote to galleryPackagesRootPath
# (served by this web app under /Gallery/Packages) to the Azure Stack marketplace through the admin ARM endpoint.
# The caller reads the last output as JSON with IsSuccess, ErrorMessages and LogMessages; no output counts as failed.
param(
    [string]$galleryPackagesRootPath,
    [string]$DeploymentId,
    [string]$AadTenantDirectoryName,
    [string]$azUserName,
    [string]$azPassword,
    [string]$AdminArmEndpoint,
    [string]$PortalEndpointSuffix,
    [string]$CABillingRpEndpoint
)
$ErrorActionPreference = 'Stop'

Add-AzureRmEnvironment -Name 'AzureStackAdmin' -ArmEndpoint $AdminArmEndpoint | Out-Null
$credential = New-Object System.Management.Automation.PSCredential($azUserName, (ConvertTo-SecureString $azPassword -AsPlainText -Force))
Login-AzureRmAccount -EnvironmentName 'AzureStackAdmin' -TenantId $AadTenantDirectoryName -Credential $credential | Out-Null

$published = @()
# The publisher leaves no package folder when it packaged no offer: nothing to publish (Get-ChildItem refuses a missing path).
$packages = if (Test-Path -Path $galleryPackagesRootPath) { Get-ChildItem -Path $galleryPackagesRootPath -Filter '*.azpkg' }
foreach ($package in $packages) {
    $packageUri = $CABillingRpEndpoint.TrimEnd('/') + '/Gallery/Packages/' + $package.Name
    Add-AzsGalleryItem -GalleryItemUri $packageUri | Out-Null
    $published += 'Published ' + $package.Name + ' (deployment ' + $DeploymentId + ')'
}
@{ IsSuccess = $true; ErrorMessages = @(); LogMessages = $published } | ConvertTo-Json -Compress
