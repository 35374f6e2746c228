using SelbeLix.Payment.Contracts.DataContracts;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    /// <summary>
    /// The customer profile as the CyberSource forms read it; built by wrapping the incoming profile.
    /// </summary>
    public class CyberSourceCustomerProfile : CustomerProfile
    {
        public CyberSourceCustomerProfile(ICustomerProfile profile) : base(profile)
        {
        }
    }
}
