/*
 * Code and display name of one state or province, set at construction or afterwards.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class StateOut
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public StateOut()
        {
        }

        public StateOut(string code, string name)
        {
            this.Code = code;
            this.Name = name;
        }
    }
}
