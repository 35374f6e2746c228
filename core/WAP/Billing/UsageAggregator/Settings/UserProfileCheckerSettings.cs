/*
 * Settings for the user profile checker; they add nothing to the base job settings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;
    public class UserProfileCheckerSettings : JobProcessorBaseSettings
    {
        public UserProfileCheckerSettings(SettingsReader sr) 
            : base(sr)
        {
            
        }
    }
}
