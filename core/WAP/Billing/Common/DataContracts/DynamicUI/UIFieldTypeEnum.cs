/*
 * Field kinds for dynamic UI; Textbox is another name for Text (100), so the two compare equal.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI
{
    public enum UIFieldTypeEnum
    {
        None,
        Text=100,
        MultiLineText=200,
        Checkbox=300,
        Selectbox=400,
        RichTextArea=500,
        Textbox=Text
    }
}
