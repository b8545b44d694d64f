/*
 * Collects gantry plate-recognition logs for one date from every configured host and summarises
 * them as distinct plate counts per gantry, day and hour. GetLog builds the host list and runs
 * OneIpGetLogControl for each host in parallel. Each host goes through GranDataToLs, which
 * connects over SSH, downloads and decompresses that date's log files into a local folder, then
 * parses them into records. Only hosts that succeed contribute records; failures are printed with
 * their message. Downloads for the date are deleted before the merged records are grouped into
 * resultmsg rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dradanor.AutoCollect.ImportData.Auto;
using Dradanor.DB.DataStruct.Gran;
using Dradanor.Global.File;
using Dradanor.Manage.Data.GranLogCollect;
using Dradanor.Manage.Task.Yewu.ImportData.Man;

namespace Dradanor.Manage.Task.Yewu.ImportData.Auto
{
    public class AutoGetLog
    {
        /// <summary>
        /// Returns one resultmsg per gantry, calendar day and hour found in the parsed 通行时间 values,
        /// so records from another day produce rows of their own.
        /// </summary>
        public List<resultmsg> GetLog(DateTime riqi, int Flag)
        {
            List<Get.GranConnetMsg> connetMsgs = Get.CreateConneStr(riqi);
            object lockdb = new object();

            List<runResult> getResultList = new List<runResult>();
            int count = 0;
            // Hosts are processed concurrently, so getResultList and count are shared and are only
            // touched inside the lock on lockdb.
            Parallel.ForEach(connetMsgs, con =>
           {
               runResult one = OneIpGetLogControl(con);
               lock (lockdb)
               {
                   getResultList.Add(one);
                   count++;
                   Console.WriteLine(con.ip + "成功" + count.ToString());
               }
           }
           );
          
            // Runs only after Parallel.ForEach has returned, so no host is still writing into the
            // date's download folder when it is removed.
            FileControl.DelDir(Directory.GetCurrentDirectory().Trim()+ "/log/" + riqi.ToString("yyyyMMdd"));
            List<GranTranRecord_Ch> passs = new List<GranTranRecord_Ch>();
            List<GranPaishiRecord_Ch> paishis = new List<GranPaishiRecord_Ch>();

            foreach (var item in getResultList)
            {
                // Results marked as failed carry empty lists, so skipping them loses nothing.
                if (item.result)
                {
                    paishis.AddRange(item.paishi_s);
                }
                else Console.WriteLine(item.IP + "失败:" + item.msg);
            }
            List<resultmsg> ret = new List<resultmsg>();

            // Groups by gantry, then by the date part and the hour of 通行时间; DateTime.Parse throws
            // if any record's time text cannot be parsed, which aborts the whole summary.
            paishis.GroupBy(jl=>jl.门架编号).ToList().ForEach(menjia=> {

                menjia.GroupBy(o => DateTime.Parse(o.通行时间).Date).ToList().ForEach(tian => {

                    tian.GroupBy(pp => DateTime.Parse(pp.通行时间).Hour).ToList().ForEach(xiaoshi
                        => {
                            resultmsg one = new resultmsg();
                            one.门架编号 = menjia.Key.Trim();
                            // Every record in the group shares the same hour, so taking the first
                            // one gives the key formatted as two digits, for example 7 becomes
                            // "07".
                            one.小时= DateTime.Parse(xiaoshi.First().通行时间).ToString("HH");
                            one.日期 = tian.Key.ToString("yyyy-MM-dd");
                            // Counts distinct plates, so plates A, A and B in one hour give 2.
                            one.牌识数量 = xiaoshi.Select(i => i.车牌).Distinct().Count();
                            ret.Add(one);
                        });
                    
                    });
              
            });
          


            return ret;
        }


        #region 获取门架出口流水

        /// <summary>
        /// Wraps one host's download and parse in a runResult, turning the bool and out values of
        /// GranDataToLsControl into a single value for the parallel loop.
        /// </summary>
        private runResult OneIpGetLogControl(Get.GranConnetMsg connetMsg)

        {
            List<GranTranRecord_Ch> passs;
            List<GranPaishiRecord_Ch> paishis;
            GranDataToLs granDataToLs = new GranDataToLs();
            string msg = "";
            if (!granDataToLs.GranDataToLsControl(connetMsg.riqi, connetMsg.granid, connetMsg.ip, connetMsg.username, connetMsg.password, connetMsg.weizhi, ref msg, out passs, out paishis))
            {
                // Empty lists rather than nulls are returned on failure.
                return new runResult
                {
                    IP = connetMsg.ip,
                    result = false,
                    msg = msg,
                    pass_s = new List<GranTranRecord_Ch>(),
                    paishi_s = new List<GranPaishiRecord_Ch>()
                };
            }
            else
            {
                return new runResult
                {
                    IP = connetMsg.ip,
                    result = true,
                    msg = msg,
                    pass_s = passs,
                    paishi_s = paishis

                };
            }

        }



        /// <summary>
        /// Per-host outcome: result tells whether msg is an error and whether the lists hold parsed
        /// records.
        /// </summary>
        private struct runResult
        {
            public string IP;
            public bool result;
            public string msg;
            public List<GranTranRecord_Ch> pass_s;
            public List<GranPaishiRecord_Ch> paishi_s;

        }
        #endregion

        #region 入口流水核心类

        /// <summary>
        /// Downloads, unpacks and parses the logs of a single host; a new instance is created for
        /// each host.
        /// </summary>
        private class GranDataToLs
        {
            /// <summary>
            /// Returns false as soon as the SSH connection, the file listing, or any download or
            /// decompression fails, leaving msg from that step and the out lists null. On success
            /// only granPic_s is filled.
            /// </summary>
            public bool GranDataToLsControl(DateTime riqi, string granid, string ip, string username, string password, string weizhi, ref string msg, out List<GranTranRecord_Ch> granPass_s, out List<GranPaishiRecord_Ch> granPic_s)
            {
                msg = "";
                granPass_s = null;
                granPic_s = null;
                string riqistr = riqi.ToString("yyyyMMdd");
                GetLogControl zhixing = new GetLogControl();
                List<string> filenamelist = new List<string>();
                // Files are stored per date and per host IP under weizhi, so parallel hosts write
                // to separate folders.
                string dizhi = weizhi + "/log/" + riqistr + "/" + ip + "/";          //下载到本地的路径
                if (!zhixing.ConnectBySsh(ip, 22, username, password, ref msg)) return false;

                if (!zhixing.GetListFileNameS(riqi, false, ref msg, ref filenamelist)) return false;


                // A null from GetDownFile means download or decompression failed; the loop stops
                // at the first such file.
                foreach (string item in filenamelist)
                {
                    List<string> fs = GetDownFile(riqi, zhixing, item, dizhi, ref msg);
                    if (fs == null) return false;

                }
                string dizhi2 = weizhi + "/log/" + riqi.AddDays(-1).ToString("yyyyMMdd") + "/" + granid + "/" + ip + "/";
                // An empty lastNr means no extra file is added; records come only from the files
                // decompressed into dizhi.
                HashSet<GranPaishiRecord_Ch> granPicSet = GetGranPaishi_ch(riqi, dizhi, "");

                if (granPicSet == null) return false;



                granPic_s = granPicSet.ToList();
                return true;
            }

            /// <summary>
            /// 下载文件
            /// </summary>
            /// <param name="zhixing"></param>
            /// <param name="filename"></param>
            /// <param name="dizhi"></param>
            /// <param name="msg"></param>
            /// <returns></returns>
            private List<string> GetDownFile(DateTime riqi, GetLogControl zhixing, string filename, string dizhi, ref string msg)
            {
                msg = "";

                // Downloads to dizhi plus the remote file name, then unpacks that local file into
                // dizhi.
                if (!zhixing.DownloadFile(riqi, filename, dizhi + filename, ref msg)) return null;
                List<string> filenames = DecompressFile(zhixing, dizhi + filename, dizhi, ref msg);
                return filenames;
            }
            /// <summary>
            /// 解压文件
            /// </summary>
            /// <param name="zhixing">命令执行器</param>
            /// <param name="filename">文件名</param>
            /// <param name="dizhi">解压到的位置</param>
            /// <param name="msg">返回消息</param>
            private List<string> DecompressFile(GetLogControl zhixing, string filename, string dizhi, ref string msg)
            {
                msg = "";
                List<string> filenames = new List<string>();
                if (!zhixing.DeCompress(filename, dizhi, ref filenames, true, ref msg, true)) return null;
                return filenames;
            }

            /// <summary>
            /// 读取门架出口流水
            /// </summary>
            /// <param name="dir"></param>
            /// <param name="lastNr">上一个工作日的最后5000行内容</param>
            private HashSet<GranTranRecord_Ch> GetGranTran_ch(DateTime riqi, string dir, string lastNr)
            {
                string rq = riqi.ToString("yyyy-MM-dd");
                string ldrq = riqi.AddDays(-1).ToString("yyyy-MM-dd");
                List<string> filenames = FileControl.GetFileList(dir, "*.log", "21");
                // Sorts by the first three characters after the last underscore read as a number,
                // for example "x_012.log" sorts as 12; a name not fitting this throws.
                filenames = filenames.OrderBy(f => int.Parse(f.Split('_')
                    .Last().Substring(0, 3))).ToList();
                StringBuilder strbui = new StringBuilder(50000);
                for (int i = 0; i < filenames.Count; i++)
                {
                    strbui.Append(File.ReadAllText(filenames[i]));
                }
                string[] nowstrs = Regex.Split(strbui.ToString(), "PASSID:",
                    RegexOptions.IgnoreCase);
                // The text before the first "PASSID:" in today's files is joined to lastNr; if
                // that yields more than one piece, those pieces are parsed with the previous day's
                // date ldrq.
                string[] lastdaystrs = Regex.Split(lastNr + nowstrs.First(), "PASSID:",
                    RegexOptions.IgnoreCase);

                List<GranTranRecord_Ch> nowdaypasss = new GranTranRecord().GetRecordByLog(nowstrs, rq);//今日的流水数据

                if (lastdaystrs.Count() > 1) nowdaypasss.AddRange(new GranTranRecord().GetRecordByLog(lastdaystrs, ldrq));
                if (nowdaypasss == null) return null;
                return nowdaypasss.ToHashSet();
            }
            /// <summary>
            /// 读取门架拍摄流水
            /// </summary>
            /// <param name="dir"></param>
            /// <param name="lastNr">上一个工作日的最后5000行内容</param>
            private HashSet<GranPaishiRecord_Ch> GetGranPaishi_ch(DateTime riqi, string dir, string lastNr)
            {
                // Reads each matching log file separately and parses it into plate records.
                List<string> filenames = FileControl.GetFileList(dir, "*.log", "22");

                if (!string.IsNullOrWhiteSpace(lastNr)) filenames.Add(lastNr);
                // The second OrderBy becomes the main key, the number before the last underscore;
                // since LINQ's OrderBy is stable, files with equal numbers keep the order from the
                // first key.
                filenames = filenames.OrderBy(f => int.Parse(f.Split('_')
                    .Last().Substring(0, 3))) //以日期进行排序
                    .OrderBy(f =>
                    {
                        string[] fs = f.Split('_');
                        return int.Parse(fs[fs.Count() - 2]); //以序号进行排序
                    })
                    .ToList();

                List<GranPaishiRecord_Ch> nowDayPaishi_s = new List<GranPaishiRecord_Ch>();

                for (int i = 0; i < filenames.Count; i++)
                {
                    string nowstrs = File.ReadAllText(filenames[i]);

                    List<GranPaishiRecord_Ch> nowdayPas = new GranPaishiRecord().GetRecordByLog(nowstrs);//今日的流水数据
                    if (nowdayPas != null) nowDayPaishi_s.AddRange(nowdayPas);
                    // Drops the references and forces a collection so each file's text can be
                    // reclaimed before the next file is read.
                    nowstrs = null;
                    nowdayPas = null;
                    GC.Collect();
                }

                if (nowDayPaishi_s == null) return null;

                // Converting to a HashSet collapses records that the record type's equality treats
                // as the same.
                return nowDayPaishi_s.ToHashSet();
            }
        

        }

      

        #endregion
        /// <summary>
        /// One summary row: gantry, date as yyyy-MM-dd, two-digit hour and the number of distinct
        /// plates seen.
        /// </summary>
        public struct resultmsg
        {
            public string 门架编号 { get; set; }
            public string 日期 { get; set; }
            public string 小时 { get; set; }
            public int 牌识数量 { get; set; }
        }
    }
}
