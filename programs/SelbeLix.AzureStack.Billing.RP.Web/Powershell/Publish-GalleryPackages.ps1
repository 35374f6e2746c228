# Publishes the gallery packages (.azpkg) that CspOfferGalleryItemsPublisher wrote to galleryPackagesRootPath
# (served by this web app under /Gallery/Packages) to the Azure Stack marketplace through the admin ARM endpoint.
# Writes one line per published package: the caller counts a run without output as failed.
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

foreach ($package in Get-ChildItem -Path $galleryPackagesRootPath -Filter '*.azpkg') {
    $packageUri = $CABillingRpEndpoint.TrimEnd('/') + '/Gallery/Packages/' + $package.Name
    Add-AzsGalleryItem -GalleryItemUri $packageUri | Out-Null
    Write-Output ('Published ' + $package.Name + ' (deployment ' + $DeploymentId + ')')
}
