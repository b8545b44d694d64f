/*
 * Entry point: it collects one day of gantry logs and prints one line per gantry and hour with the
 * plate-recognition count.
 */
using System;
using System.Globalization;
using System.Linq;
using Dradanor.Manage.Task.Yewu.ImportData.Auto;

namespace Dradanor
{
    class Program
    {
        /// <summary>
        /// 获取一天的门架日志，输出每个门架每小时的牌识数量；日期（yyyy-MM-dd）不给时取昨天
        /// </summary>
        static void Main(string[] args)
        {
            // An argument must match yyyy-MM-dd exactly, or ParseExact throws; with no argument
            // the date is yesterday.
            DateTime riqi = args.Length > 0 ? DateTime.ParseExact(args[0], "yyyy-MM-dd", CultureInfo.InvariantCulture) : DateTime.Today.AddDays(-1);
            // Sorting the joined string orders rows by gantry, then date, then hour, as long as
            // these fields keep fixed widths.
            foreach (AutoGetLog.resultmsg one in new AutoGetLog().GetLog(riqi, 0).OrderBy(r => r.门架编号 + r.日期 + r.小时))
                Console.WriteLine(one.门架编号 + " " + one.日期 + " " + one.小时 + " " + one.牌识数量);
        }
    }
}
