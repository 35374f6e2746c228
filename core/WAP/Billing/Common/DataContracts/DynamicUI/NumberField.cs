namespace SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI
{
    /// <summary>
    /// used for int field with range ,for other number use StringField
    /// </summary>
    public class NumberField : StepField
    {
        /// <summary>
        /// Both bounds are optional; null means no limit on that side.
        /// </summary>
        public int? RangeMin { get; set; }
        public int? RangeMax { get; set; }
        public string RangeMessage { get; set; }
    }
}
