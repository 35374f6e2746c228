# Stands in for the Azs.Gallery.Admin module (Azure Stack's marketplace gallery administration), which can't be had here.
# Add-AzsGalleryItem asks the signed-in context's admin ARM endpoint (AzureRM.Profile's context) to add the gallery item
# whose package (.azpkg) lies at GalleryItemUri, through the gallery admin API, and returns the added item.

$ErrorActionPreference = 'Stop'  # a refused add ends the caller's command, as the real cmdlet's error does

function Add-AzsGalleryItem {
    param([Parameter(Mandatory = $true)][string]$GalleryItemUri)
    $context = Get-AzureRmContext
    if (-not $context.Subscription) { throw 'No subscription in the current context: run Login-AzureRmAccount first.' }
    $uri = $context.Environment.ResourceManagerUrl.TrimEnd('/') + '/subscriptions/' + $context.Subscription.Id + '/providers/Microsoft.Gallery.Admin/galleryItems?api-version=2015-04-01'
    Invoke-RestMethod -Method Post -Uri $uri -Headers @{ Authorization = 'Bearer ' + $context.Token } -ContentType 'application/json' -Body (@{ galleryItemUri = $GalleryItemUri } | ConvertTo-Json -Compress)
}

Export-ModuleMember -Function Add-AzsGalleryItem
