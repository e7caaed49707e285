/*
 * Tests the conversion of signed electronic bill records into receivable notes through
 * HostRunner.Convert. The constructor seeds two currencies, an account book for organisation 100
 * in currency 1, a rate from currency 2 to 1, a bank account DISC001 with bank 55, and a customer
 * ACME and a supplier Bolt named in LCID 2052. Each sign-off row shares its note number with a
 * note, and the tests check the fields the plug-in fills on the notes.
 */
using System;
using Kingdee.BOS;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.BillConvert;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class SignElectBillConvertTests : HostTest
    {
        public SignElectBillConvertTests()
        {
            Sql("INSERT INTO T_BD_CURRENCY VALUES (1, 'CNY', 2, 1), (2, 'USD', 2, 1)");
            Sql("INSERT INTO T_BD_ACCOUNTBOOK VALUES (1, 100, 1, 1, 1)");
            Sql("INSERT INTO T_BD_RATE VALUES (1, 2, 1, 7.1, '2024-01-01', '2024-12-31')");
            Sql("INSERT INTO T_CN_BANKACNT VALUES (10, 'DISC001', '贴现户', 100, 55)");
            Sql("INSERT INTO T_BD_CUSTOMER VALUES (7, 100); INSERT INTO T_BD_CUSTOMER_L VALUES (7, 2052, 'ACME')");
            Sql("INSERT INTO T_BD_SUPPLIER VALUES (8, 100); INSERT INTO T_BD_SUPPLIER_L VALUES (8, 2052, 'Bolt')");
        }

        private static DynamicObject SignOff(string noteNo, string account, string applicant)
        {
            return new DynamicObject { ["FNoteNo"] = noteNo, ["FReplyerAcNo"] = account, ["FCollectBillOrgId"] = 100, ["FApplicantAcName"] = applicant };
        }

        private static DynamicObject Note(string noteNo, long payOrgId, long currencyId, decimal face)
        {
            return new DynamicObject
            {
                ["BILLNUMBER"] = noteNo, ["FPAYORGID_Id"] = payOrgId, ["CURRENCYID_Id"] = currencyId, ["Date"] = new DateTime(2024, 6, 1), ["PARAMOUNTFOR"] = face
            };
        }

        private void Convert(DynamicObjectCollection signOffs, params DynamicObject[] notes)
        {
            HostRunner.Convert(new WB_SignElectBillToCN_BILLRECEIVABLE(), Ctx, signOffs, notes);
        }

        [Fact]
        public void SignOffsConvertToReceivableNotes()
        {
            // Face 1000.005 at rate 7.1 gives 7100.0355, which the expected 7100.04 shows is
            // rounded to two places for the local, due and trade amounts.
            var foreign = Note("N1", 100, 2, 1000.005m);
            var local = Note("N2", 100, 1, 500m);

            // ACME is a customer and DISC001 exists, so N1 gets account 10 and bank 55; Bolt is a
            // supplier and NONE matches no account, so N2 gets no receiving account.
            Convert(new DynamicObjectCollection { SignOff("N1", "DISC001", "ACME"), SignOff("N2", "NONE", "Bolt") }, foreign, local);

            Assert.Equal(10L, foreign["RECBANKACNTID_Id"]);
            Assert.Equal(55L, foreign["RECBANKID_Id"]);
            Assert.Equal("BD_Customer", foreign["FCONTACTUNITTYPE"]);
            Assert.Equal(7L, foreign["FCONTACTUNIT_Id"]);
            Assert.Equal(7.1m, foreign["ExchangeRate"]);
            Assert.Equal(new object[] { 1L, 7100.04m, 7100.04m, 7100.04m }, new[] { foreign["MainBookCurId_Id"], foreign["PARAMOUNT"], foreign["DUEAMOUNT"], foreign["TRADEAMOUNT"] });
            Assert.Null(local["RECBANKACNTID"]);
            Assert.Equal("BD_Supplier", local["FCONTACTUNITTYPE"]);
            Assert.Equal(8L, local["FCONTACTUNIT_Id"]);
            // N2 is already in the book currency 1, so its rate is 1 and its local amount equals
            // the face.
            Assert.Equal(1, local["ExchangeRate"]);
            Assert.Equal(500m, local["PARAMOUNT"]);
        }

        [Fact]
        public void OrganisationWithoutAccountBookGetsNoCurrencyOrAmounts()
        {
            var note = Note("N3", 300, 2, 10m);

            Convert(new DynamicObjectCollection { SignOff("N3", "DISC001", "ACME") }, note);

            // Organisation 300 has no account book, so currency, rate and amounts stay unset, yet
            // the note is still flagged as bank-signed.
            Assert.Null(note["MainBookCurId_Id"]);
            Assert.Null(note["ExchangeRate"]);
            Assert.Null(note["PARAMOUNT"]);
            Assert.Equal(true, note["BankSingin"]);
        }
    }
}
