/*
 * Parses a text log into camera capture records and removes repeated sightings of one plate.
 * GetRecordByLog splits the text at every case-insensitive "picId", then reads each chunk in
 * parallel at fixed character offsets. It keeps only chunks with a non-blank gantry field and a
 * shoot position of "1", adding them under a lock, so their order follows thread completion rather
 * than log order. CheckChongfuCar then takes that list by ref and replaces it with a de-duplicated
 * copy sorted by plate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Dradanor.DB.DataStruct.Gran;

namespace Dradanor.Manage.Task.Yewu.ImportData.Man
{
    public class GranPaishiRecord
    {
       public List<GranPaishiRecord_Ch> GetRecordByLog(string fileNr)
        {

            List<GranPaishiRecord_Ch> mjPaishis = new List<GranPaishiRecord_Ch>();
            mjPaishis.Clear();
            string[] fenge = Regex.Split(fileNr, "picId", RegexOptions.IgnoreCase);
            object lockDb = new object();
           
            string wenben = fileNr.Substring(0, 500);

            System.Threading.Tasks.Parallel.ForEach(fenge, nr =>
            {
               
                int q = 0;
                GranPaishiRecord_Ch mjPstmp = new GranPaishiRecord_Ch();
                try
                {
                    // Chunks with ten '=' at offset 15 are skipped; a chunk shorter than 25
                    // characters throws here and goes to the catch below.
                    if (nr.Substring(15, 10) == "==========")
                        return;
                    mjPstmp.图片ID = GetPicId(nr, ref q);
                    mjPstmp.门架编号 = GetGantryId(nr, ref q);
                    if (string.IsNullOrWhiteSpace(mjPstmp.门架编号))
                    {
                        return;
                    }
                    // When picTime is missing or fails to parse, GetPicTime returns
                    // default(DateTime), so the record is kept with "0001-01-01 00:00:00".
                    mjPstmp.通行时间 = GetPicTime(nr, ref q).ToString("yyyy-MM-dd HH:mm:ss");
                    if (mjPstmp.通行时间 == null)
                        return;
                    if (!GetShootPosition(nr, ref q))
                        return;

                    mjPstmp.摄像机编号 = GetCameraNum(nr, ref q);
                    mjPstmp.车牌 = GetCarPlate(nr, ref q);
                    mjPstmp.车牌颜色 = GetCarYanse(nr, mjPstmp.车牌);
                    
                    lock (lockDb)
                    {
                        mjPaishis.Add(mjPstmp);
                    }
                }
                catch (Exception ex)
                {
                    //执行到最后一个，不进行处理
                    if (nr == fenge[fenge.Length - 1])
                    {
                        return;
                    }
                    // Any other failure ends the loop, and Parallel.ForEach reports it to the
                    // caller wrapped in an AggregateException.
                    throw new Exception(ex.Message);

                }
            });

            if (mjPaishis.Count == 0)
                return new List<GranPaishiRecord_Ch>();
            return mjPaishis;
        }

        /// <summary>
        /// Each record is compared only with its neighbour in plate order, not with the last one
        /// kept: one plate seen at 0 s, 50 s and 100 s keeps only the first, because each gap is 50
        /// seconds. OrderBy is stable, so records with the same plate stay in their incoming order.
        /// </summary>
        public void CheckChongfuCar(ref List<GranPaishiRecord_Ch> mjPaishis)
        {

            List<GranPaishiRecord_Ch> tmp = new List<GranPaishiRecord_Ch>();
            mjPaishis = mjPaishis.OrderBy(ps => ps.车牌).ToList();

            if (mjPaishis.Count == 0)
                return;
            tmp.Add(mjPaishis[0]);
            for (int i = 1; i <= mjPaishis.Count - 1; i++)
            {

                if ((mjPaishis[i - 1].车牌.Trim() == mjPaishis[i].车牌.Trim()) && (DateTime.Parse(mjPaishis[i - 1].通行时间).Subtract(DateTime.Parse(mjPaishis[i].通行时间)).Duration().TotalMinutes <= 1))
                {
                    continue;
                }

                // From one to five minutes apart, a repeat also needs the same gantry number.
                if ((mjPaishis[i - 1].车牌.Trim() == mjPaishis[i].车牌.Trim()) && (DateTime.Parse(mjPaishis[i - 1].通行时间).Subtract(DateTime.Parse(mjPaishis[i].通行时间)).Duration().TotalMinutes <= 5) && (mjPaishis[i - 1].门架编号 == mjPaishis[i].门架编号))
                {
                    continue;
                }
                tmp.Add(mjPaishis[i]);
            }
            mjPaishis = tmp;

        }

        private string GetPicId(string nr, ref int gb)
        {
            return nr.Substring(5, 38);
        }

        private string GetGantryId(string nr, ref int gb)
        {

            // The search starts at index 13. A missing key, or one found past index 500, gives a
            // single space, which the caller treats as blank and uses to drop the chunk.
            int a = nr.IndexOf("gantryId", 13);
            if (a == -1 || a > 500)
                return " ";
            else
            {
                string gantryId = nr.Substring(a + 13, 19);

                return gantryId;
            }
        }

        private string GetCameraNum(string nr, ref int gb)
        {
            // If cameraNum is absent, IndexOf gives -1, so a is 11 and the three characters at
            // index 11 are returned.
            int a = nr.IndexOf("cameraNum", 17) + 12;
            return nr.Substring(a, 3);
        }

        private DateTime GetPicTime(string nr, ref int gb)
        {
            // a is 11 only when IndexOf returned -1 (-1 + 12).
            int a = nr.IndexOf("picTime", 10) + 12;

            if (a == 11)
                return new DateTime();
            string tim = nr.Substring(a, 19);

            tim.Replace('T', ' ');
            try
            {
                return Convert.ToDateTime(tim);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return new DateTime();
            }
        }

        private bool GetShootPosition(string nr, ref int gb)
        {
            int a = nr.IndexOf("shootPosition", 200) + 16;
            string x = nr.Substring(a, 1);
            return x == "1";

        }

        private string GetCarPlate(string nr, ref int gb)
        {
            // The plate runs from 16 past licenseCode to two characters before the next comma:
            // with a = 100 and the comma at 120, b is 118 and 18 characters are returned.
            int a = nr.IndexOf("licenseCode", 200) + 16;
            int b = nr.IndexOf(",", a) - 2;
            return nr.Substring(a, b - a);
        }

        private string GetCarYanse(string nr, string chepai)
        {
                int x = nr.IndexOf("licenseColor", 250);
                string ys = nr.Substring(x + 15, 1);
                return ys;
        }
    }
}
