/*
 * Promotion settings: type, credit amount, period length, and start and end dates.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using SelbeLix.WAP.Billing.Common.Contracts;
    using System;

    public class PromotionDetails
    {
        public PromotionTypeEnum PromoType { get; set; }
        public decimal PromoCredit { get; set; }
        public double PromoPeriod { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public PromotionDetails()
        {

        }
        /// <summary>
        /// Sets only the type, credit and period; StartDate and EndDate keep DateTime's default
        /// until assigned.
        /// </summary>
        public PromotionDetails(PromotionTypeEnum promoType, decimal promoCredit, double promoPeriod)
        {
            this.PromoType = promoType;
            this.PromoCredit = promoCredit;
            this.PromoPeriod = promoPeriod;
        }
    }
}
