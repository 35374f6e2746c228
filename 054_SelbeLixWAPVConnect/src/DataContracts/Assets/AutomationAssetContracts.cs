using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Assets
{
    public class AutomationAssetInfoIn
    {
    }

    public class AutomationAssetInfoOut
    {
    }
}
