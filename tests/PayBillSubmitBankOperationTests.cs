/*
 * Tests the pay-bill plug-ins through HostRunner. The submit-to-bank operation, created by
 * reflection from its type name, must refuse just those bills whose entry has no counterpart
 * account. The two conversion operations must ask the host to show their messages.
 */
using System;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.BankPay;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class PayBillSubmitBankOperationTests : HostTest
    {
        private static DynamicObject PayBill(long id, string account)
        {
            return new DynamicObject { ["Id"] = id, ["PAYBILLENTRY"] = new DynamicObjectCollection { new DynamicObject { ["OPPOSITEBANKACCOUNT"] = account } } };
        }

        /// <summary>The host creates the plug-in by its class name.</summary>
        private IOperationResult Submit(params DynamicObject[] bills)
        {
            // The type is looked up by full name in the assembly that holds PayBillToBankPay, and
            // the true argument lets CreateInstance use a non-public constructor.
            var type = typeof(PayBillToBankPay).Assembly.GetType("Kingdee.K3.FIN.WB.App.ServicePlugIn.BankPay.PaybillSubmitBankOperation");
            var plugIn = (AbstractOperationServicePlugIn)Activator.CreateInstance(type, true);
            return HostRunner.Run(plugIn, Ctx, new BusinessInfo("AP_PAYBILL", "付款单"), null, bills);
        }

        [Fact]
        public void BillWithCounterpartAccountPasses()
        {
            Assert.Empty(Submit(PayBill(1, "6222")).ValidationErrors);
        }

        [Fact]
        public void EachBillWithoutCounterpartAccountIsRefusedOnItsOwn()
        {
            // Only bill 2, whose account is a single space, is refused; its error carries the id
            // as text and index 1, its position in the array passed in.
            var error = Assert.Single(Submit(PayBill(1, "6222"), PayBill(2, " ")).ValidationErrors);

            Assert.Equal("这些数据中没有一条可以提交银行付款！", error.Message);
            Assert.Equal("2", error.BillPKID);
            Assert.Equal(1, error.DataEntityIndex);
        }

        [Fact]
        public void ConvertOperationsShowTheirMessages()
        {
            var info = new BusinessInfo("AP_PAYBILL", "付款单");
            Assert.True(HostRunner.Run(new PayBillToBankPay(), Ctx, info, null, PayBill(1, "6222")).IsShowMessage);
            Assert.True(HostRunner.Run(new TransferSubmit(), Ctx, info, null, PayBill(1, "6222")).IsShowMessage);
        }
    }
}
