/*
 * Holds a country's id, code and name, with an optional States list; the second constructor hands
 * any ICountryData and this instance to DataMapper.Map.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using SelbeLix.WAP.Billing.Common.Contracts;
    using System.Collections.Generic;

    public class CountryOut : ICountryData
    {
        public IList<StateOut> States;

        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public CountryOut()
        {
        }

        public CountryOut(ICountryData data)
        {
            DataMapper.Map<ICountryData, CountryOut>(data, this);
        }
    }
}
