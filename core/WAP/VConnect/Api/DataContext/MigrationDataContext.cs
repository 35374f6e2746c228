/*
 * Declares a delegate type for factories that return a VConnectDataContext.
 */
using SelbeLix.WAP.VConnect.Api.Data.Migration;
using System.Data.Entity;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public delegate VConnectDataContext GetDataContextDelegate();
}
