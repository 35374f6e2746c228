using System;

namespace SelbeLix.Infra.Common
{
    /// <summary>
    /// The infra name of the WAP common Utils (its static helpers are reached through this name).
    /// </summary>
    public class Utils : SelbeLix.WAP.Common.Utils
    {
    }
}
