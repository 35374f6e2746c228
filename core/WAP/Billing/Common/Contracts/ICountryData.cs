/*
 * Declares a country record with a long Id, a code and a name.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface ICountryData
    {
        long Id { get; set; }

        string Code { get; set; }

        string Name { get; set; }
    }
}
