/*
 * Checks GranPaishiRecord against a stub log: each plate read becomes one record with its fields
 * filled in, and duplicate sightings are removed by time and gantry rules.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dradanor.DB.DataStruct.Gran;
using Dradanor.Manage.Task.Yewu.ImportData.Man;
using Xunit;

namespace Dradanor.Tests
{
    public class GranPaishiRecordTest
    {
        [Fact]
        public void GetRecordByLog_MeigeQianpaiYitiao()
        {
            // Loads the "22_" sample, which holds the plate-recognition lines for one gantry on
            // 2026-12-09.
            string nr = File.ReadAllText(AutoGetLogTest.Stubs("G001537001000110010/20261209/22_G001537001000110010_1_001.log"));

            List<GranPaishiRecord_Ch> paishis = new GranPaishiRecord().GetRecordByLog(nr);

            // Substring(11) drops the "yyyy-MM-dd " prefix, leaving only the time, so the order of
            // the records is ignored.
            Assert.Equal(new[] { "08:01:02", "08:20:00", "08:30:00", "09:05:00" }, paishis.Select(p => p.通行时间.Substring(11)).OrderBy(s => s));
            GranPaishiRecord_Ch one = paishis.Single(p => p.通行时间 == "2026-12-09 08:30:00");
            Assert.Equal("G0015370010001100102026120908300000003", one.图片ID);
            Assert.Equal("G001537001000110010", one.门架编号);
            Assert.Equal("101", one.摄像机编号);
            Assert.Equal("京B67890", one.车牌);
            Assert.Equal("0", one.车牌颜色);
        }

        /// <summary>
        /// Builds a record with only the fields the duplicate check reads.
        /// </summary>
        private static GranPaishiRecord_Ch Paishi(string chepai, string shijian, string menjia)
        {
            return new GranPaishiRecord_Ch { 车牌 = chepai, 通行时间 = "2026-12-09 " + shijian, 门架编号 = menjia };
        }

        [Fact]
        public void CheckChongfuCar_YifenzhongNeiHuoTongMenjiaWufenzhongNeiWeiChongfu()
        {
            // Traced cases: 00001 at 30 seconds apart at one gantry loses its second read, and
            // 00002 an hour apart keeps both. 00003 three minutes apart at the same gantry loses
            // its second, and 00004 three minutes apart at different gantries keeps both.
            List<GranPaishiRecord_Ch> paishis = new List<GranPaishiRecord_Ch>
            {
                Paishi("京A00001", "08:00:00", "G1"), Paishi("京A00001", "08:00:30", "G1"),
                Paishi("京A00002", "08:00:00", "G1"), Paishi("京A00002", "09:00:30", "G1"),
                Paishi("京A00003", "08:00:00", "G1"), Paishi("京A00003", "08:03:00", "G1"),
                Paishi("京A00004", "08:00:00", "G1"), Paishi("京A00004", "08:03:00", "G2")
            };

            // The list is passed by ref and must come back with the later duplicate removed and
            // the first sighting kept, in the original order.
            new GranPaishiRecord().CheckChongfuCar(ref paishis);

            Assert.Equal(new[]
            {
                "京A00001 08:00:00", "京A00002 08:00:00", "京A00002 09:00:30",
                "京A00003 08:00:00", "京A00004 08:00:00", "京A00004 08:03:00"
            }, paishis.Select(p => p.车牌 + " " + p.通行时间.Substring(11)));
        }
    }
}
