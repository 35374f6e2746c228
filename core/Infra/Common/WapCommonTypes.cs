namespace SelbeLix.Infra.Common
{
    // The infra common library names these WAP common classes in its own namespace; they join the
    // SelbeLix.WAP.Common classes (Utils joins them in core/Infra/Common/Utils.cs).

    public class SelbeLixOpError : SelbeLix.WAP.Common.SelbeLixOpError
    {
        public SelbeLixOpError(string message) : base(message)
        {
        }

        public SelbeLixOpError(string message, string logMessage) : base(message, logMessage)
        {
        }
    }

    public class ParamVal : SelbeLix.WAP.Common.ParamVal
    {
    }
}
