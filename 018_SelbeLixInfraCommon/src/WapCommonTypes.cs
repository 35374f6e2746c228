namespace SelbeLix.Infra.Common
{
    // The infra common library names these WAP common classes in its own namespace; they join the
    // SelbeLix.WAP.Common classes (Utils' static helpers are reached through this name too).

    public class Utils : SelbeLix.WAP.Common.Utils
    {
    }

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
