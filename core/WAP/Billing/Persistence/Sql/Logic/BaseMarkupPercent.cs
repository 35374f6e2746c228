namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;

    /// <summary>
    /// Works out the markup percent for a comma-separated list of pricing profile ids, in which the
    /// first id is the base profile.
    /// </summary>
    internal class BaseMarkupPercent
    {
        public static decimal GetBaseMarkup(string pricingProfileHierarchy,
            ISelbeLixBillingRepositoryFactory _repoFactory)
        {
            using (var repo = _repoFactory.Create())
            {
                if (pricingProfileHierarchy.IsNullOrEmpty())
                {
                    return 0;
                }

                // The base profile's IsAggregateBaseMarkups setting decides the mode for the whole
                // hierarchy.
                var hierarchy = pricingProfileHierarchy.SplitX(',');

                var i = 0;
                decimal sum = 0;
                var basePricingProfileData = repo.GetPricingProfileById(hierarchy[0].TryParseInt());
                if (!basePricingProfileData.IsAggregateBaseMarkups) //if not aggregate base markup we would avoid loop and return a single markup
                {
                    if (hierarchy.Count == 1) //base 
                    {
                        return LowerMostChildMarkup(basePricingProfileData.ApplyMarkupOnlyToBasePP,
                            basePricingProfileData.MarkupPercent);
                    }

                    // Without aggregation, a hierarchy of several profiles uses only the base
                    // profile's markup.
                    return basePricingProfileData.MarkupPercent;
                }

                foreach (var id in hierarchy)
                {
                    var pricingProfileData = repo.GetPricingProfileById(id.TryParseInt());
                    if (hierarchy.Count == 1) //base 
                    {
                        return LowerMostChildMarkup(pricingProfileData.ApplyMarkupOnlyToBasePP,
                            pricingProfileData.MarkupPercent);
                    }
                    // Sums every profile except the last. For example, ids "1,2,3" with markups 5,
                    // 3 and 2 give 8.
                    if (i < hierarchy.Count - 1) //skip last child
                    {
                        sum += pricingProfileData.MarkupPercent;
                    }

                    i++;
                }

                return sum;
            }
        }

        private static decimal LowerMostChildMarkup(bool applyMarkupOnlyToBasePP, decimal baseMarkup)
        {
            //only base PP can have SKU with global markup when aggregate base markup is true, so we need to apply it to compute rate card rate else base markup if not 
            //when aggregate base markup is not true (applying to all hierarchies) we return only lowermost child markup which is passed as baseMarkup
            return applyMarkupOnlyToBasePP ? 0 : baseMarkup;
        }
    }
}
