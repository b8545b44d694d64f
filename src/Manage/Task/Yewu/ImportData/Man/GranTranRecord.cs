/*
 * Parses a transaction log into pass records for one day. The text is split at each
 * case-insensitive "PASSID:", and each chunk after the first becomes one record, with its pass
 * number taken from the last bracketed value of the chunk before it. Fields are read in log order
 * through a shared cursor gb: each helper searches from gb and moves it past the value it read, so
 * the calls must keep their order. Records are built in parallel and added under a lock. A chunk
 * that fails a filter or throws is dropped.
 */
using System;
using System.Collections.Generic;


using Dradanor.DB.DataStruct.Gran;
using System.Text.RegularExpressions;

namespace Dradanor.Manage.Task.Yewu.ImportData.Man
{
    public class GranTranRecord
    {
       public  List<GranTranRecord_Ch> GetRecordByLog(string fileNr, string riqi)
        {
            List<GranTranRecord_Ch> RecordData = new List<GranTranRecord_Ch>();
            object lockDb = new object();

            //针对日志中添加的分隔符进行划分
            string[] fenge = Regex.Split(fileNr,"PASSID:",RegexOptions.IgnoreCase);
            // Starts at 1 because chunk 0 is the text before the first marker and serves only as
            // the preceding chunk for record 1.
            System.Threading.Tasks.Parallel.For(1, fenge.Length, i =>
            {
                GranTranRecord_Ch jcjy = new GranTranRecord_Ch();
                string qianNr = fenge[i - 1];
                string nr = fenge[i];
                int gb = 0;
                try
                {
                    jcjy.通行编号 = GetTxingNum(qianNr);
                    // Numbers shorter than 19 characters are skipped, since the first 19
                    // characters become the gantry number.
                    if (jcjy.通行编号.Length<19)
                        return ;
                    jcjy.门架编号 = jcjy.通行编号.Substring(0, 19);

                    // gb starts at 0, so the pass id is the text up to the first comma, and gb is
                    // left on that comma.
                    jcjy.PassId = "_"+GetPassId(nr, ref gb);
                    string shijian = GetTime(nr, ref gb);
                    if (string.IsNullOrWhiteSpace(shijian))
                        return;
                    // The log gives only the time of day; riqi supplies the date, joined with one
                    // space.
                    string tongxingShijian = riqi + " " + shijian;

                    try
                    {
                        // A conversion failure is rethrown with the prefix "发现错误:" and handled by
                        // the outer catch, which drops the record.
                        jcjy.通行时间 = Convert.ToDateTime(tongxingShijian).ToString("yyyy-MM-dd HH:mm:ss");

                    }
                    catch (Exception ex)
                    {
                        throw new Exception("发现错误:" + ex.Message);
                    }
                    jcjy.通行介质 = GetJiezhi(nr, ref gb);
                    if (jcjy.通行介质 != "ETC" && jcjy.通行介质 != "CPC")
                        return ;
                    jcjy.Mac = GetMac(nr, ref gb);

                    jcjy.车牌 = GetCarPlate(nr, ref gb);
                    jcjy.车型 = GetCarType(nr, ref gb);


                    if(jcjy.车型.Length >3 ||jcjy.车牌.Length>20 )
                    {
                        return;
                    }
                    // GetJyResult sets the flags on jcjy and leaves gb where GetCarType put it, so
                    // the amounts below are searched from there.
                    bool? jiaoyiResult = GetJyResult(nr, jcjy.通行介质, ref gb, ref jcjy);

                    // null means only the compound step failed. A receivable amount of 0 records
                    // the special-condition text; otherwise the other three amounts follow, in
                    // this order, since each reader moves gb.
                    if (!jiaoyiResult.HasValue)
                    {

                        jcjy.应收金额 = int.Parse(GetJeYingshou(nr, ref gb));
                        if (jcjy.应收金额 == 0)
                        {
                            jcjy.交易特情 = GetJyTeqing(nr, ref gb);
                        }
                        else
                        {
                            jcjy.优惠金额 = int.Parse(GetJeYouhui(nr, ref gb));
                            jcjy.交易金额 = int.Parse(GetJeJiaoyi(nr, ref gb));
                            jcjy.扣款 = int.Parse(GetJeShiji(nr, ref gb));
                        }
                    }
                    else if (jiaoyiResult.Value)
                    {

                        jcjy.应收金额 = int.Parse(GetJeYingshou(nr, ref gb));
                        jcjy.优惠金额 = int.Parse(GetJeYouhui(nr, ref gb));
                        jcjy.交易金额 = int.Parse(GetJeJiaoyi(nr, ref gb));
                        jcjy.扣款 = int.Parse(GetJeShiji(nr, ref gb));
                    }
                    else
                    {
                        jcjy.交易特情 = GetJyTeqing(nr, ref gb);
                    }

                    
                    lock (lockDb)
                    {
                        RecordData.Add(jcjy);
                    }
                }
                catch (Exception ex)
                {
                    // Errors on the last chunk are ignored; any other error is printed and that
                    // record is skipped, so a bad chunk does not stop the loop.
                    if (i == fenge.Length - 1)
                    {
                        return;
                    }
                    Console.WriteLine(ex.Message);
                }
            });
            fenge = null;
            GC.Collect();
            return RecordData;
        }

        /// <summary>
        /// Same parsing as the overload above, for text already split at "PASSID:", where element 0
        /// must be the text before the first marker. Setting fenge to null below clears only this
        /// parameter, not the caller's array.
        /// </summary>
        public  List<GranTranRecord_Ch> GetRecordByLog(string[] fenge, string riqi)
        {
            List<GranTranRecord_Ch> RecordData = new List<GranTranRecord_Ch>();
            object lockDb = new object();

            System.Threading.Tasks.Parallel.For(1, fenge.Length, i =>
            {
                GranTranRecord_Ch jcjy = new GranTranRecord_Ch();
                string qianNr = fenge[i - 1];
                string nr = fenge[i];
                int gb = 0;
                try
                {
                    jcjy.通行编号 = GetTxingNum(qianNr);
                    if (jcjy.通行编号.Length < 19)
                        return;
                    jcjy.门架编号 = jcjy.通行编号.Substring(0, 19);

                    jcjy.PassId = "_" + GetPassId(nr, ref gb);
                    string shijian = GetTime(nr, ref gb);
                    if (string.IsNullOrWhiteSpace(shijian))
                        return;
                    string tongxingShijian = riqi + " " + shijian;

                    try
                    {
                        jcjy.通行时间 = Convert.ToDateTime(tongxingShijian).ToString("yyyy-MM-dd HH:mm:ss");

                    }
                    catch (Exception ex)
                    {
                        throw new Exception("发现错误:" + ex.Message);
                    }
                    jcjy.通行介质 = GetJiezhi(nr, ref gb);
                    if (jcjy.通行介质 != "ETC" && jcjy.通行介质 != "CPC")
                        return;
                    jcjy.Mac = GetMac(nr, ref gb);

                    jcjy.车牌 = GetCarPlate(nr, ref gb);
                    jcjy.车型 = GetCarType(nr, ref gb);


                    if (jcjy.车型.Length > 3 || jcjy.车牌.Length > 20)
                    {
                        return;
                    }
                    bool? jiaoyiResult = GetJyResult(nr, jcjy.通行介质, ref gb, ref jcjy);

                    if (!jiaoyiResult.HasValue)
                    {

                        jcjy.应收金额 = int.Parse(GetJeYingshou(nr, ref gb));
                        if (jcjy.应收金额 == 0)
                        {
                            jcjy.交易特情 = GetJyTeqing(nr, ref gb);
                        }
                        else
                        {
                            jcjy.优惠金额 = int.Parse(GetJeYouhui(nr, ref gb));
                            jcjy.交易金额 = int.Parse(GetJeJiaoyi(nr, ref gb));
                            jcjy.扣款 = int.Parse(GetJeShiji(nr, ref gb));
                        }
                    }
                    else if (jiaoyiResult.Value)
                    {

                        jcjy.应收金额 = int.Parse(GetJeYingshou(nr, ref gb));
                        jcjy.优惠金额 = int.Parse(GetJeYouhui(nr, ref gb));
                        jcjy.交易金额 = int.Parse(GetJeJiaoyi(nr, ref gb));
                        jcjy.扣款 = int.Parse(GetJeShiji(nr, ref gb));
                    }
                    else
                    {
                        jcjy.交易特情 = GetJyTeqing(nr, ref gb);
                    }


                    lock (lockDb)
                    {
                        RecordData.Add(jcjy);
                    }
                }
                catch (Exception ex)
                {
                    if (i == fenge.Length - 1)
                    {
                        return;
                    }
                    Console.WriteLine(ex.Message);
                }
            });
            fenge = null;
            GC.Collect();
            return RecordData;
        }

        /// <summary>
        /// Scans backwards from the end and never examines index 0. a keeps the latest ']' seen, so
        /// at the first '[' it holds the nearest ']' after that bracket. For "...[G0123]" the
        /// result is "G0123"; if no ']' follows the '[', the result is "".
        /// </summary>
        private string GetTxingNum(string nr)
        {
            int a = 0;
            int b = 0;

            for (int i = nr.Length - 1; i > 0; i--)
            {
                if (nr.Substring(i, 1) == "]")
                    a = i;

                if (nr.Substring(i, 1) == "[")
                {
                    b = i;
                    if (a == 0) return "";
                    return nr.Substring(b + 1, a - b - 1);
                }
            }
            return "";
        }

        /// <summary>
        /// If no comma follows gb, IndexOf gives -1 and Substring gets a negative length and
        /// throws, which drops the record.
        /// </summary>
        private string GetPassId(string nr, ref int gb)
        {
            int q = gb;

            int b = gb;
            b = nr.IndexOf(",", gb);
            gb = b;

            return nr.Substring(q, b - q);
        }

        /// <summary>
        /// The marker "批次缓存:1[" is 7 characters, so +7 lands just after its '['. The next ']' + 1
        /// starts the time text, which ends one character before the following '[', and gb is set
        /// to that '['. Text that DateTime.Parse rejects gives "", which the caller treats as a
        /// skip.
        /// </summary>
        private string GetTime(string nr, ref int gb)
        {
            int b = gb;

            b = nr.IndexOf("批次缓存:1[", b - 7) + 7;

            b = nr.IndexOf("]", b - 1) + 1;
            int j = b;

            b = nr.IndexOf("[", b + 1) - 1;

            gb = b + 1;

            string t = nr.Substring(j, b - j).Trim();
            try
            {
                DateTime.Parse(t);
            }
            catch
            {
                return "";
            }
           
            return t;
        }

        /// <summary>
        /// IndexOf("]*") + 1 points at the '*', and the three characters after it are the medium;
        /// gb moves to the next space. A value containing '*' is printed with 500 characters of
        /// context, starting 10 before the '*'.
        /// </summary>
        private string GetJiezhi(string nr, ref int gb)
        {
            int b = gb;


            int start = nr.IndexOf("]*", gb) + 1;

            b = nr.IndexOf(" ", start);

            gb = b;

            string jz = nr.Substring(start + 1, 3);

            if (jz.Contains("*"))
            {
                Console.WriteLine(nr.Substring(start - 10,500));
                return jz;
            }

            return jz;
        }

        /// <summary>
        /// If IndexOf throws, for example on a negative start when gb is under 4, start stays 0 and
        /// gb is left unchanged. Either way the 8 characters from start are returned.
        /// </summary>
        private string GetMac(string nr, ref int gb)
        {
            int b = gb;

            int start = 0;
            try
            {
                start = nr.IndexOf("MAC:", gb - 4) + 4;

                b = nr.IndexOf(" ", start);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            gb = b;

            return nr.Substring(start, 8);
        }

        /// <summary>
        /// Like the other field readers below, this searches for its key from the key's length
        /// before gb, skips the key and reads up to the next space, leaving gb on that space. A
        /// missing key makes start 3 (-1 + 4), so text near the chunk start is read.
        /// </summary>
        private string GetCarPlate(string nr, ref int gb)
        {
            int b = gb;

            int start = nr.IndexOf("车牌号:", gb - 4) + 4;

            b = nr.IndexOf(" ", start);

            gb = b;


            return nr.Substring(start, b - start);
        }

        private string GetCarType(string nr, ref int gb)
        {
            int b = gb;

            int start = nr.IndexOf("车型:", gb - 3) + 3;

            b = nr.IndexOf(" ", start);

            gb = b;


            return nr.Substring(start, b - start);
        }

        /// <summary>
        /// Looks for "交易失败" from gb for up to 20 positions. A match at gb + 19 or later, or no
        /// match, counts as success and sets all three flags true for both media. A match at gb + 5
        /// leaves b - q = 15 and takes the failure path. gb itself is not moved.
        /// </summary>
        private bool? GetJyResult(string nr, string jiezhi,  ref int gb, ref GranTranRecord_Ch mjjy)
        {
            int q = gb;

            int b = gb + 20;

            while (nr.Substring(q, 4) != "交易失败" && q < b)
                q++;
            if (b - q < 2)
            {
                if (jiezhi.Trim() == "ETC")
                {
                    mjjy.复合交易 = true;
                    mjjy.标签交易 = true;
                    mjjy.交易结果 = true;
                    return true;
                }
                else
                {
                    mjjy.复合交易 = true;
                    mjjy.标签交易 = true;
                    mjjy.交易结果 = true;
                    return true;
                }
               
            }
            else
            {
                // A failed CPC pass returns false with only the result flag set.
                if (jiezhi.Trim() == "CPC")
                {
                    mjjy.交易结果 = false;
                    return false;
                }
                else
                {
                    b = gb;

                    // For ETC, checks whether "复合交易失败" ends just before each position from gb to
                    // gb + 29. No match means the whole transaction failed (false). A match means
                    // the tag step passed but the compound step failed, returned as null so the
                    // caller still reads amounts.
                    while (nr.Substring(b - 6, 6) != "复合交易失败" && b - gb < 30)
                        b++;
                    if (b - gb >= 30)
                    {
                        mjjy.复合交易 = false;
                        mjjy.标签交易 = false;
                        mjjy.交易结果 = false;
                        return false;
                    }
                    else 
                    {
                        mjjy.复合交易 = false;
                        mjjy.标签交易 = true;
                        mjjy.交易结果 = false;
                        return null;
                    }
                }
            }
            
        }

        private string GetJyTeqing(string nr, ref int gb)
        {
            int b = gb;

            int start = nr.IndexOf("交易特情:", gb - 5) + 5;

            b = nr.IndexOf(" ", start);

            gb = b;


            return nr.Substring(start, b - start);
        }

        private string GetJeYingshou(string nr, ref int gb)
        {
            int b = gb;

            int start = nr.IndexOf("应收金额:", gb - 5) + 5;

            b = nr.IndexOf(" ", start);

            gb = b;


            return nr.Substring(start, b - start);
        }

        private string GetJeYouhui(string nr, ref int gb)
        {
            int b = gb;

            int start = nr.IndexOf("优惠金额:", gb - 5) + 5;

            b = nr.IndexOf(" ", start);

            gb = b;


            return nr.Substring(start, b - start);
        }

        private string GetJeJiaoyi(string nr, ref int gb)
        {
            int b = gb;

            int start = nr.IndexOf("交易金额:", gb - 5) + 5;

            b = nr.IndexOf(" ", start);

            gb = b;


            return nr.Substring(start, b - start);
        }

        private string GetJeShiji(string nr, ref int gb)
        {
            int b = gb;

            int start = nr.IndexOf("实际扣款:", gb - 5) + 5;

            b = nr.IndexOf(" ", start);

            gb = b;


            return nr.Substring(start, b - start);
        }
    }
}
