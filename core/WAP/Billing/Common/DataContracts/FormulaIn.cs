namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// A pricing formula (unit multiplier or custom formula) sent for evaluation.
    /// </summary>
    public class FormulaIn
    {
        public string Formula { get; set; }
    }

    /// <summary>
    /// The evaluation of a formula: its value when valid, else the parser's message and -1.
    /// </summary>
    public class FormulaOut
    {
        public string Formula { get; set; }
        public double Value { get; set; }
        public bool IsConstant { get; set; }
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
    }
}
