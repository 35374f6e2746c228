/*
 * Turns a settings model type into a UI definition by reflection. GetUIDefn walks the public
 * instance properties and skips those without [AppSettingKey]. For each remaining property, it
 * asks CreateField for the field kind, then fills the id, label, help text and data binding that
 * every kind shares. All fields go into one wizard step named after the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Builds the one-step settings wizard of a settings group from the [AppSettingKey] properties
    /// of its model: booleans become check boxes, numbers number fields, [SelectBoxOptions]
    /// select boxes and the rest text fields (sensitive ones as passwords).
    /// </summary>
    public class SettingsDynamicUIDefinitionCreator
    {
        public SettingsGroupUIDef GetUIDefn(string groupName, Type modelType)
        {
            var step = new WizardStep { SettingsGroupName = groupName, Name = groupName, Header = groupName, Fields = new List<StepField>() };
            // Fields appear in whatever order reflection returns the properties.
            foreach (var property in modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var key = property.GetCustomAttribute<AppSettingKeyAttribute>(true);
                if (key == null)
                {
                    continue;
                }
                StepField field = CreateField(property, key);
                field.Id = property.Name;
                field.Name = property.Name;
                // The label falls back to the property name, so SMTPHost with no Label shows as
                // "SMTPHost".
                field.Label = string.IsNullOrEmpty(key.Label) ? property.Name : key.Label;
                field.IsRequired = key.IsMandatory;
                // The help text stays null when the property has no [AppSettingHelp] attribute.
                field.HelpText = property.GetCustomAttribute<AppSettingHelpAttribute>(true)?.HelpText;
                field.EntityPropertyPath = string.Format("Entity.{0}", property.Name);
                // The doubled braces print as single braces. For SMTPHost, the path is
                // "Entity.SMTPHost" and the link is "{:data.Entity.SMTPHost:}".
                field.DataLink = string.Format("{{:data.{0}:}}", field.EntityPropertyPath);
                step.Fields.Add(field);
            }
            return new SettingsGroupUIDef { Wizard = new GenericWizard { Steps = new List<WizardStep> { step } } };
        }

        private static StepField CreateField(PropertyInfo property, AppSettingKeyAttribute key)
        {
            var options = property.GetCustomAttribute<SelectBoxOptionsAttribute>(true);
            // A select box wins over every other kind, even on a bool property. The Selectbox type
            // without a [SelectBoxOptions] attribute gives a select box with no options.
            if (options != null || key.Type == UIFieldTypeEnum.Selectbox)
            {
                // Each option string is passed as both constructor arguments of SelectOption.
                return new SelectBoxField { Options = (options?.Options ?? new List<string>()).Select(o => new SelectOption(o, o)).ToList() };
            }
            // A nullable type such as int? is unwrapped, so it is handled like int.
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            // The Checkbox type forces a check box even on a string property. Without it, the
            // string settings in this code become text fields.
            if (type == typeof(bool) || key.Type == UIFieldTypeEnum.Checkbox)
            {
                return new CheckboxField();
            }
            // Only these four numeric types become number fields; float or short properties fall
            // through to a text field.
            if (type == typeof(int) || type == typeof(long) || type == typeof(decimal) || type == typeof(double))
            {
                return new NumberField();
            }
            // Sensitivity and multi-line options apply only here. A sensitive property caught by
            // an earlier check is not shown as a password.
            return new StringField
            {
                IsPassword = key.IsSensitiveData,
                IsTextArea = key.Type == UIFieldTypeEnum.MultiLineText || key.Type == UIFieldTypeEnum.RichTextArea,
            };
        }
    }
}
