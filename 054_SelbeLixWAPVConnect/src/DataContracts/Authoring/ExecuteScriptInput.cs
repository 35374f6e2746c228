using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Authoring
{
    public class ExecuteScriptInput
    {
    }
}
