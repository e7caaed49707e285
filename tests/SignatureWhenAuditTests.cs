/*
 * Tests the audit plug-in that stores a SHA-256 signature of payee account details in the
 * FSIGNATURE column of each bill type's table. The constructor seeds two settle types, of which
 * the tests expect only type 1 to lead to a signature. Each test inserts the table rows, builds
 * bills of one form, runs the plug-in and compares the stored value with the hash computed here,
 * or expects null where a bill or line is not signed.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.Signature;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class SignatureWhenAuditTests : HostTest
    {
        public SignatureWhenAuditTests()
        {
            Sql("INSERT INTO BD_SETTLETYPE VALUES (1, '2', 1), (2, '1', 0)");
        }

        private static string Sha256(string text)
        {
            // Upper-case hex of the SHA-256 of the UTF-8 bytes, the form the stored signatures are
            // compared in.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private void Audit(string formId, params DynamicObject[] bills)
        {
            HostRunner.Run(new SignatureWhenAudit(), Ctx, new BusinessInfo(formId, formId), null, bills);
        }

        private object Signature(string table, string key, long id)
        {
            // Table and key names go into the SQL text and only the id is a parameter; indexing
            // [0] throws if the row is missing.
            return Rows(string.Format("SELECT FSIGNATURE FROM {0} WHERE {1}=@p0", table, key), id)[0]["FSIGNATURE"];
        }

        private static DynamicObject Bill(long id, string entryName, params DynamicObject[] lines)
        {
            return new DynamicObject { ["Id"] = id, [entryName] = Entries(lines) };
        }

        private static DynamicObject Line(long id, long settleTypeId = 1)
        {
            // The default settle type 1 is the one the tests expect to be signed, so lines are
            // signed unless given type 2.
            return new DynamicObject { ["Id"] = id, ["SETTLETYPEID_Id"] = settleTypeId };
        }

        private static DynamicObject SettleType(string type, bool bankPay)
        {
            return new DynamicObject { ["TYPE"] = type, ["IsSupBankPay"] = bankPay };
        }

        [Fact]
        public void AuditSignsBankPaidLinesOfPayBill()
        {
            Sql("INSERT INTO T_AP_PAYBILLENTRY (FENTRYID, FBILLNO, FOPPOSITEBANKACCOUNT, FOPPOSITECCOUNTNAME) VALUES (11, 'P1', '6222', '张三'), (12, 'P1', '6223', '李四'), (13, 'P1', '6224', '王五'), (21, 'P2', '6225', '赵六')");
            var payroll = Bill(2, "PAYBILLENTRY", Line(21));
            payroll["SOURCESYSTEM"] = "6";

            Audit("AP_PAYBILL", Bill(1, "PAYBILLENTRY", Line(11), Line(12), Line(13, settleTypeId: 2)), payroll);

            Assert.Equal(Sha256("6222$张三$"), Signature("T_AP_PAYBILLENTRY", "FENTRYID", 11));
            Assert.Equal(Sha256("6223$李四$"), Signature("T_AP_PAYBILLENTRY", "FENTRYID", 12));
            Assert.Null(Signature("T_AP_PAYBILLENTRY", "FENTRYID", 13));
            Assert.Null(Signature("T_AP_PAYBILLENTRY", "FENTRYID", 21));
        }

        [Fact]
        public void TransferRepayIsSignedPerBill()
        {
            Sql("INSERT INTO T_SC_TRANSFERREPAY (FID, FBILLNO, FOPPBANKACCTID) VALUES (5, 'R5', '7001'), (6, 'R6', '7002')");
            // Transfer-repay bills are signed per bill by FID, using the header SETTLETYPEID
            // object, and only the counterpart account goes into the text.
            var bankPaid = Bill(5, "None");
            bankPaid["SETTLETYPEID"] = SettleType("2", true);
            var cash = Bill(6, "None");
            cash["SETTLETYPEID"] = SettleType("1", false);

            Audit("SC_TransferRepay", bankPaid, cash);

            Assert.Equal(Sha256("7001$"), Signature("T_SC_TRANSFERREPAY", "FID", 5));
            Assert.Null(Signature("T_SC_TRANSFERREPAY", "FID", 6));
        }

        [Fact]
        public void FundsTransferIsSignedByHeaderSettleType()
        {
            Sql("INSERT INTO T_SC_FUNDSTRANSFENTRY (FENTRYID, FBILLNO, FENTRYBANKActID) VALUES (31, 'F3', '8001'), (41, 'F4', '8002')");
            var bankPaid = Bill(3, "FUNDSTRANSFENTRY", Line(31, settleTypeId: 2));
            bankPaid["FSettleTypeID"] = SettleType("2", true);
            var cash = Bill(4, "FUNDSTRANSFENTRY", Line(41));
            cash["FSettleTypeID"] = SettleType("1", false);

            Audit("SC_FundsTransf", bankPaid, cash);

            Assert.Equal(Sha256("8001$"), Signature("T_SC_FUNDSTRANSFENTRY", "FENTRYID", 31));
            Assert.Null(Signature("T_SC_FUNDSTRANSFENTRY", "FENTRYID", 41));
        }

        [Fact]
        public void BankTransferIsSignedOnlyForBusinessTypeZero()
        {
            Sql("INSERT INTO T_CN_BANKTRANSBILLENTRY (FENTRYID, FBILLNO, FTOBANKACNTID) VALUES (51, 'T5', '9001'), (61, 'T6', '9002')");
            // Line settle types are again overridden: entry 51 with type 2 is signed and entry 61
            // with type 1 is not, since only business type 0 is signed.
            var transfer = Bill(5, "CN_BANKTRANSBILLENTRY", Line(51, settleTypeId: 2));
            transfer["BUSINESSTYPE"] = "0";
            var other = Bill(6, "CN_BANKTRANSBILLENTRY", Line(61));
            other["BUSINESSTYPE"] = "1";

            Audit("CN_BANKTRANSBILL", transfer, other);

            Assert.Equal(Sha256("9001$"), Signature("T_CN_BANKTRANSBILLENTRY", "FENTRYID", 51));
            Assert.Null(Signature("T_CN_BANKTRANSBILLENTRY", "FENTRYID", 61));
        }
    }
}
