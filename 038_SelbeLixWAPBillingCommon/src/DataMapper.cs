namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// The billing libraries' name for the operations DataMapper: maps by property name.
    /// </summary>
    public class DataMapper : SelbeLix.Operations.Common.DataMapper
    {
    }
}
