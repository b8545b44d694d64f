/*
 * Checks that GranTranRecord parses each transaction branch of a stub log into the right fields,
 * and that the overload taking pre-split text gives the same records.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dradanor.DB.DataStruct.Gran;
using Dradanor.Manage.Task.Yewu.ImportData.Man;
using Xunit;

namespace Dradanor.Tests
{
    public class GranTranRecordTest
    {
        /// <summary>
        /// Read once and shared by both tests; the "21_" file is the transaction sample for the
        /// same gantry and day.
        /// </summary>
        private static readonly string Nr = File.ReadAllText(AutoGetLogTest.Stubs("G001537001000110010/20261209/21_G001537001000110010_1_001.log"));

        [Fact]
        public void GetRecordByLog_GeJiaoyiFenzhi()
        {
            // ToDictionary throws on a repeated PassId, so this line also checks that each pass
            // appears only once.
            Dictionary<string, GranTranRecord_Ch> passs = new GranTranRecord().GetRecordByLog(Nr, "2026-12-09").ToDictionary(p => p.PassId);

            Assert.Equal(4, passs.Count);   //MTC 不计
            GranTranRecord_Ch etc = passs["_011401000000000000001"];
            // In this sample, 通行编号 is the gantry ID followed by 2026120908, and 车牌 carries the
            // plate and its color joined by "_".
            Assert.Equal(new object[] { "G0015370010001100102026120908", "G001537001000110010", "2026-12-09 08:01:02", "ETC", "1A2B3C4D", "京A12345_0", "1" },
                new object[] { etc.通行编号, etc.门架编号, etc.通行时间, etc.通行介质, etc.Mac, etc.车牌, etc.车型 });
            Assert.Equal(new object[] { 500, 25, 475, 475, true, true, true },
                new object[] { etc.应收金额, etc.优惠金额, etc.交易金额, etc.扣款, etc.复合交易, etc.标签交易, etc.交易结果 });

            GranTranRecord_Ch cpc = passs["_011401000000000000002"];
            // A CPC pass with special code 154 fails and has 应收金额 0.
            Assert.Equal(new object[] { "CPC", "154", false, 0 }, new object[] { cpc.通行介质, cpc.交易特情, cpc.交易结果, cpc.应收金额 });

            GranTranRecord_Ch fuhe = passs["_011401000000000000003"];
            // A compound transaction keeps its amounts (600 - 30 = 570) but has no deduction and
            // no success flag.
            Assert.Equal(new object[] { 600, 30, 570, 0, false, true, false },
                new object[] { fuhe.应收金额, fuhe.优惠金额, fuhe.交易金额, fuhe.扣款, fuhe.复合交易, fuhe.标签交易, fuhe.交易结果 });

            GranTranRecord_Ch shibai = passs["_011401000000000000004"];
            Assert.Equal(new object[] { "186", false, false, false, 0 },
                new object[] { shibai.交易特情, shibai.复合交易, shibai.标签交易, shibai.交易结果, shibai.应收金额 });
        }

        [Fact]
        public void GetRecordByLog_FengeHouYuYuanwenXiangtong()
        {
            // Splits case-insensitively on the PASSID: marker, the same kind of pieces the
            // string[] overload takes.
            string[] fenge = Regex.Split(Nr, "PASSID:", RegexOptions.IgnoreCase);

            List<GranTranRecord_Ch> a = new GranTranRecord().GetRecordByLog(Nr, "2026-12-09");
            List<GranTranRecord_Ch> b = new GranTranRecord().GetRecordByLog(fenge, "2026-12-09");

            Assert.Equal(4, a.Count);
            // Each record is flattened into all of its property values, and both sides are sorted,
            // so only the content is compared, not the order.
            Assert.Equal(a.Select(Quanbu).OrderBy(s => s), b.Select(Quanbu).OrderBy(s => s));
        }

        private static string Quanbu(GranTranRecord_Ch p)
        {
            return string.Join(",", typeof(GranTranRecord_Ch).GetProperties().Select(x => x.GetValue(p)));
        }
    }
}
