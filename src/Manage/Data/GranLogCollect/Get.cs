/*
 * Reads the gantry list file and turns each line into connection settings for one gantry, all with
 * the same date and local folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dradanor.Manage.Data.GranLogCollect
{
    public class Get
    {
        /// <summary>
        /// 按门架列表（GranList.txt：门架编号,IP,用户名,密码）生成每个门架的连接信息
        /// </summary>
        /// <param name="riqi">日期</param>
        public static List<GranConnetMsg> CreateConneStr(DateTime riqi)
        {
            List<GranConnetMsg> connetMsgs = new List<GranConnetMsg>();
            // GranList.txt is read from the application base folder; every line, blank ones
            // included, must have at least four comma-separated fields, or indexing fs throws out
            // of this method.
            foreach (string hang in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "GranList.txt")))
            {
                string[] fs = hang.Split(',');
                connetMsgs.Add(new GranConnetMsg
                {
                    granid = fs[0].Trim(),
                    ip = fs[1].Trim(),
                    username = fs[2].Trim(),
                    password = fs[3].Trim(),
                    weizhi = Directory.GetCurrentDirectory(),
                    riqi = riqi
                });
            }
            return connetMsgs;
        }

        public class GranConnetMsg
        {
            public string granid;
            public string ip;
            public string username;
            public string password;
            public string weizhi;
            public DateTime riqi;
        }
    }
}
