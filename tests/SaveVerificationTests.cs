/*
 * Tests that saving e-banking connection settings checks the address and port of each entry row,
 * reporting every failure with its row number.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.FIN.WB.App.ServicePlugIn.BankEPSetBill;
using Xunit;

namespace EBankPlugIns.Tests
{
    public class SaveVerificationTests : HostTest
    {
        [Fact]
        public void SavingSettingsChecksEachRowsAddressAndPort()
        {
            var settings = new DynamicObject
            {
                ["Id"] = 1,
                ["FSetEntity"] = new DynamicObjectCollection
                {
                    new DynamicObject { ["Id"] = 11, ["FServiceIP"] = "127.0.0.1", ["FServicePort"] = "8080" },
                    new DynamicObject { ["Id"] = 12, ["FServiceIP"] = "300.1.1.1", ["FServicePort"] = "080" }
                }
            };

            var result = HostRunner.Run(new SaveVerification(), Ctx, new BusinessInfo("WB_BankEPSet", "银企互联设置"), null, settings);

            // Row 2 fails both checks: 300 is out of range for an IPv4 part, and 080 is refused
            // though its value lies in 0-65535, so a leading zero fails the port check; row 1
            // passes.
            Assert.Equal(new[] { "第2行，银企互联IP地址格式有误！（格式例如：0.0.0.0）", "第2行，银企互联端口号格式有误！（格式：0-65535）" },
                result.ValidationErrors.Select(v => v.Message));
        }
    }
}
