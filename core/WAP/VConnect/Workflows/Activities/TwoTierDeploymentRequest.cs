using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.ApiClient;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.Activities;
using System.Activities.XamlIntegration;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Trisul.Workflows.Contracts;
using Trisul.Workflows.Contracts.Models.RequestManagement;

namespace SelbeLix.WAP.VConnect.Workflows.Activities
{
    public partial class TwoTierDeploymentRequest : System.Activities.Activity, System.ComponentModel.ISupportInitialize, System.Activities.XamlIntegration.ICompiledExpressionRoot
    {
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        public object InvokeExpression(int expressionId, System.Collections.Generic.IList<System.Activities.Location> locations)
        {
            if ((rootActivity == null))
            {
                rootActivity = this;
            }
            if ((expressionId == 0))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr0Get();
            }
            if ((expressionId == 1))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr1Get();
            }
            if ((expressionId == 2))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr2Get();
            }
            if ((expressionId == 3))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr3Get();
            }
            if ((expressionId == 4))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr4Get();
            }
            if ((expressionId == 5))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr5Get();
            }
            if ((expressionId == 6))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<long>(new System.Func<long>(typedData.ValueType___Expr6Get), new System.Action<long>(typedData.ValueType___Expr6Set));
            }
            if ((expressionId == 7))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<string>(new System.Func<string>(typedData.ValueType___Expr7Get), new System.Action<string>(typedData.ValueType___Expr7Set));
            }
            if ((expressionId == 8))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr8Get();
            }
            if ((expressionId == 9))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr9Get();
            }
            if ((expressionId == 10))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr10Get();
            }
            if ((expressionId == 11))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<System.Collections.Generic.List<PromptResponse>>(new System.Func<System.Collections.Generic.List<PromptResponse>>(typedData.ValueType___Expr11Get), new System.Action<System.Collections.Generic.List<PromptResponse>>(typedData.ValueType___Expr11Set));
            }
            if ((expressionId == 12))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr12Get();
            }
            if ((expressionId == 13))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr13Get();
            }
            if ((expressionId == 14))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr14Get();
            }
            if ((expressionId == 15))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<string>(new System.Func<string>(typedData.ValueType___Expr15Get), new System.Action<string>(typedData.ValueType___Expr15Set));
            }
            if ((expressionId == 16))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr16Get();
            }
            if ((expressionId == 17))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr17Get();
            }
            if ((expressionId == 18))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr18Get();
            }
            if ((expressionId == 19))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr19Get();
            }
            if ((expressionId == 20))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<string>(new System.Func<string>(typedData.ValueType___Expr20Get), new System.Action<string>(typedData.ValueType___Expr20Set));
            }
            if ((expressionId == 21))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr21Get();
            }
            if ((expressionId == 22))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr22Get();
            }
            if ((expressionId == 23))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<bool>(new System.Func<bool>(typedData.ValueType___Expr23Get), new System.Action<bool>(typedData.ValueType___Expr23Set));
            }
            if ((expressionId == 24))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr24Get();
            }
            if ((expressionId == 25))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr25Get();
            }
            if ((expressionId == 26))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr26Get();
            }
            if ((expressionId == 27))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr27Get();
            }
            if ((expressionId == 28))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr28Get();
            }
            if ((expressionId == 29))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr29Get();
            }
            if ((expressionId == 30))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<System.Collections.Generic.Dictionary<string, string>>(new System.Func<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr30Get), new System.Action<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr30Set));
            }
            if ((expressionId == 31))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr31Get();
            }
            if ((expressionId == 32))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr32Get();
            }
            if ((expressionId == 33))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<System.Collections.Generic.Dictionary<string, string>>(new System.Func<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr33Get), new System.Action<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr33Set));
            }
            if ((expressionId == 34))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr34Get();
            }
            if ((expressionId == 35))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr35Get();
            }
            if ((expressionId == 36))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr36Get();
            }
            if ((expressionId == 37))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr37Get();
            }
            if ((expressionId == 38))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr38Get();
            }
            if ((expressionId == 39))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr39Get();
            }
            if ((expressionId == 40))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr40Get();
            }
            if ((expressionId == 41))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<System.Collections.Generic.Dictionary<string, string>>(new System.Func<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr41Get), new System.Action<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr41Set));
            }
            if ((expressionId == 42))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr42Get();
            }
            if ((expressionId == 43))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr43Get();
            }
            if ((expressionId == 44))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr44Get();
            }
            if ((expressionId == 45))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr45Get();
            }
            if ((expressionId == 46))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr46Get();
            }
            if ((expressionId == 47))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<int>(new System.Func<int>(typedData.ValueType___Expr47Get), new System.Action<int>(typedData.ValueType___Expr47Set));
            }
            if ((expressionId == 48))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr48Get();
            }
            if ((expressionId == 49))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr49Get();
            }
            if ((expressionId == 50))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr50Get();
            }
            if ((expressionId == 51))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>(new System.Func<SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>(typedData.ValueType___Expr51Get), new System.Action<SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>(typedData.ValueType___Expr51Set));
            }
            if ((expressionId == 52))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr52Get();
            }
            if ((expressionId == 53))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr53Get();
            }
            if ((expressionId == 54))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<System.Collections.Generic.Dictionary<string, string>>(new System.Func<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr54Get), new System.Action<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr54Set));
            }
            if ((expressionId == 55))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr55Get();
            }
            if ((expressionId == 56))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr56Get();
            }
            if ((expressionId == 57))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr57Get();
            }
            if ((expressionId == 58))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr58Get();
            }
            if ((expressionId == 59))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr59Get();
            }
            if ((expressionId == 60))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr60Get();
            }
            if ((expressionId == 61))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr61Get();
            }
            if ((expressionId == 62))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr62Get();
            }
            if ((expressionId == 63))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr63Get();
            }
            if ((expressionId == 64))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>(new System.Func<SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>(typedData.ValueType___Expr64Get), new System.Action<SelbeLix.WAP.VConnect.DataContracts.DeploymentInfoOut>(typedData.ValueType___Expr64Set));
            }
            if ((expressionId == 65))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr65Get();
            }
            if ((expressionId == 66))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr66Get();
            }
            if ((expressionId == 67))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr67Get();
            }
            if ((expressionId == 68))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<System.Collections.Generic.Dictionary<string, string>>(new System.Func<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr68Get), new System.Action<System.Collections.Generic.Dictionary<string, string>>(typedData.ValueType___Expr68Set));
            }
            if ((expressionId == 69))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr69Get();
            }
            if ((expressionId == 70))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr70Get();
            }
            if ((expressionId == 71))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr71Get();
            }
            if ((expressionId == 72))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr72Get();
            }
            if ((expressionId == 73))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr73Get();
            }
            if ((expressionId == 74))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr74Get();
            }
            if ((expressionId == 75))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr75Get();
            }
            if ((expressionId == 76))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr76Get();
            }
            if ((expressionId == 77))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<System.Collections.Generic.List<PromptResponse>>(new System.Func<System.Collections.Generic.List<PromptResponse>>(typedData.ValueType___Expr77Get), new System.Action<System.Collections.Generic.List<PromptResponse>>(typedData.ValueType___Expr77Set));
            }
            if ((expressionId == 78))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr78Get();
            }
            if ((expressionId == 79))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr79Get();
            }
            if ((expressionId == 80))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr80Get();
            }
            if ((expressionId == 81))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<string>(new System.Func<string>(typedData.ValueType___Expr81Get), new System.Action<string>(typedData.ValueType___Expr81Set));
            }
            if ((expressionId == 82))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr82Get();
            }
            if ((expressionId == 83))
            {
                TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly typedData = new TwoTierDeploymentRequest_TypedDataContext2_ForReadOnly(locations, true);
                return typedData.ValueType___Expr83Get();
            }
            if ((expressionId == 84))
            {
                TwoTierDeploymentRequest_TypedDataContext2 typedData = new TwoTierDeploymentRequest_TypedDataContext2(locations, true);
                return typedData.GetLocation<bool>(new System.Func<bool>(typedData.ValueType___Expr84Get), new System.Action<bool>(typedData.ValueType___Expr84Set));
            }
            return null;
        }
    }
}
