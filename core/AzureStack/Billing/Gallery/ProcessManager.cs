namespace SelbeLix.AzureStack.Billing.Gallery
{
}
