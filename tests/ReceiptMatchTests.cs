/*
 * Tests receipt matching. Each receipt is inserted into T_WB_RECEIPT and also handed to the
 * plug-in as an entity, with trade details seeded beside them. The first test checks the
 * per-receipt operation results and the columns written back. The second makes every update of the
 * receipt table fail and expects a validation error instead of a match.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class ReceiptMatchTests : HostTest
    {
        /// <summary>
        /// The row and the entity share id, bill number, account and detail number, so what the
        /// plug-in reads from the entity agrees with the stored row.
        /// </summary>
        private DynamicObject Receipt(long id, long accountId, string detailNo)
        {
            Sql("INSERT INTO T_WB_RECEIPT (FID, FBILLNO, FACCOUNTID, FDETAILNO) VALUES (@p0, @p1, @p2, @p3)", id, "HD" + id, accountId, detailNo);
            return new DynamicObject("T_WB_RECEIPT") { ["ID"] = id, ["BILLNO"] = "HD" + id, ["FACCOUNTID_Id"] = accountId, ["FDetailNo"] = detailNo };
        }

        [Fact]
        public void ReceiptsMatchTradeDetailsOfTheirAccount()
        {
            Sql(@"INSERT INTO T_WB_TRADEDETAIL (FID, FACCOUNTID, FDETAILNO, FFLOWNO, FKDRETFLAG, FBUSIREFENO, FSRCFORMID, FSRCBILLID, FSRCBILLNO, FSRCBILLTYPEID)
                VALUES (1, 10, 'D1', 'L1', 'K1', 'B1', 'AP_PAYBILL', 7, 'PAY7', 'T1'), (2, 20, 'D3', 'L3', 'K3', 'B3', 'AR_REFUNDBILL', 8, 'REF8', 'T3'),
                       (3, 20, 'D9', 'L9', 'K9', 'B9', 'AP_PAYBILL', 9, 'PAY9', 'T9')");
            // Receipt 2 has detail D9 on account 10, but D9 exists only under account 20, so it is
            // not matched; receipt 3 matches the refund detail under account 20.
            var receipts = new[] { Receipt(1, 10, "D1"), Receipt(2, 10, "D9"), Receipt(3, 20, "D3") };

            var result = HostRunner.Run(new ReceiptMatch(), Ctx, new BusinessInfo("WB_Receipt", "电子回单"), null, receipts);

            Assert.Equal(new[]
            {
                "1/Normal/单据编号为“HD1”的电子回单成功匹配到交易明细",
                "2/Warning/单据编号为“HD2”的电子回单没有匹配到交易明细",
                "3/Normal/单据编号为“HD3”的电子回单成功匹配到交易明细"
            }, result.OperateResult.Select(r => r.PKValue + "/" + r.MessageType + "/" + r.Message));
            // The unmatched receipt keeps FMATCHED 0 and empty source bill, flow and return-flag
            // columns.
            Assert.Equal(new[] { "1/1/PAY7/L1/K1", "2/0///", "3/1/REF8/L3/K3" },
                Rows("SELECT * FROM T_WB_RECEIPT ORDER BY FID").Select(r => string.Join("/", r["FID"], r["FMATCHED"], r["FSRCBILLNO"], r["FFLOWNO"], r["FKDRETFLAG"])));
        }

        [Fact]
        public void ReceiptTheSaveRefusesIsReported()
        {
            Sql("INSERT INTO T_WB_TRADEDETAIL (FID, FACCOUNTID, FDETAILNO, FSRCBILLNO) VALUES (1, 10, 'D1', 'PAY7')");
            // The trigger aborts any update of T_WB_RECEIPT, so the error must carry its message
            // and FMATCHED must stay 0.
            Sql("CREATE TRIGGER T_WB_RECEIPT_LOCKED BEFORE UPDATE ON T_WB_RECEIPT BEGIN SELECT RAISE(ABORT, '回单已锁定'); END");

            var result = HostRunner.Run(new ReceiptMatch(), Ctx, new BusinessInfo("WB_Receipt", "电子回单"), null, Receipt(1, 10, "D1"));

            var error = Assert.Single(result.ValidationErrors);
            Assert.Equal("1", error.BillPKID);
            Assert.Contains("回单已锁定", error.Message);
            Assert.Equal(0L, Rows("SELECT FMATCHED FROM T_WB_RECEIPT").Single()["FMATCHED"]);
        }
    }
}
