using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// One settings group as listed on the admin settings screen; the UI definition travels as JSON
    /// (see SettingsUpdateOutExtensions.GetUIDefinition/SetUIDefinition).
    /// </summary>
    public class SettingsGroupOut
    {
        public string Name { get; set; }
        public string TabTitle { get; set; }
        public string Description { get; set; }
        public string HelpText { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsReadonly { get; set; }
        public string UIDefinitionJson { get; set; }
        public string Html { get; set; }
    }

    /// <summary>
    /// A settings group to save: the group's entity as JSON.
    /// </summary>
    public class SettingsGroupIn
    {
        public string GroupName { get; set; }
        public string EntityJson { get; set; }
    }

    public class SettingsGroupUIDef
    {
        public GenericWizard Wizard { get; set; }
    }
}
