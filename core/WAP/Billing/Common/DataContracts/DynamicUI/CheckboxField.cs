/*
 * Adds nothing to StepField; its Type reads as Checkbox.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI
{
    public class CheckboxField : StepField
    {
    }
}
