/*
 * Declares the one member every settings group must expose: its name.
 */
namespace SelbeLix.Billing.AppSettings
{
    public interface ISettingsGroupModel
    {
        string SettingsGroupName { get; }
    }
}
