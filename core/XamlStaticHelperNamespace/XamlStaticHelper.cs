namespace XamlStaticHelperNamespace
{
    /// <summary>
    /// The XAML schema context the compiled workflows (SimpleVmPowerOpWorkflow) load their definition with; the
    /// XAML build step generates this class next to them: this assembly's types and the workflow activities.
    /// </summary>
    internal static class _XamlStaticHelper
    {
        internal static System.Xaml.XamlSchemaContext SchemaContext =>
            new System.Xaml.XamlSchemaContext(new[] { typeof(_XamlStaticHelper).Assembly, typeof(System.Activities.Activity).Assembly });
    }
}
