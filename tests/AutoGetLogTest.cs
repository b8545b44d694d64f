using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Dradanor.Manage.Task.Yewu.ImportData.Auto;
using Xunit;

namespace Dradanor.Tests
{
    public class AutoGetLogTest
    {
        private const string Menjia1 = "G001537001000110010";
        private const string Menjia2 = "G001537001000120010";

        /// <summary>
        /// stubs/ 中门架替身的样例文件夹
        /// </summary>
        public static string Stubs(string mingcheng, [CallerFilePath] string lujing = "")
        {
            // CallerFilePath is this source file's compile-time path, so the folder resolves to
            // tests/../stubs/mingcheng whatever the working directory.
            return Path.Combine(Path.GetDirectoryName(lujing), "..", "stubs", mingcheng);
        }

        private static Process QidongMenjia(string ip, string granid, string password)
        {
            // Arguments are the script, the address, the folder to serve, the user name "gantry"
            // and the password.
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardOutput = true };
            foreach (string canshu in new[] { Stubs("gantry.py"), ip, Stubs(granid), "gantry", password })
                info.ArgumentList.Add(canshu);
            Process menjia = Process.Start(info);
            Assert.Equal("listening", menjia.StandardOutput.ReadLine());
            return menjia;
        }

        /// <summary>
        /// 起两个门架替身（第二个用给定密码），执行 GetLog，返回“门架编号 日期 小时 牌识数量”
        /// </summary>
        private static List<string> GetLog(string password2)
        {
            // The first gantry always gets the correct password; only the second varies between
            // tests.
            Process menjia1 = QidongMenjia("127.0.0.2", Menjia1, "Gran@2026");
            Process menjia2 = QidongMenjia("127.0.0.3", Menjia2, password2);
            try
            {
                // The date matches the 20261209 folders under each stub.
                return new AutoGetLog().GetLog(new DateTime(2026, 12, 9), 0)
                    .Select(r => r.门架编号 + " " + r.日期 + " " + r.小时 + " " + r.牌识数量).OrderBy(s => s).ToList();
            }
            finally
            {
                menjia1.Kill();
                menjia2.Kill();
                menjia1.WaitForExit();
                menjia2.WaitForExit();
            }
        }

        [Fact]
        public void GetLog_MeigeMenjiaMeixiaoshiDePaishiShu()
        {
            Assert.Equal(new[]
            {
                Menjia1 + " 2026-12-09 08 2",
                Menjia1 + " 2026-12-09 09 1",
                Menjia2 + " 2026-12-09 10 1",
                Menjia2 + " 2026-12-09 11 2"
            }, GetLog("Gran@2026"));
            // GetLog must delete its local working copy of the day's logs once it is done.
            Assert.False(Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "log", "20261209")));
        }

        [Fact]
        public void GetLog_DengluBeiJujueDeMenjiaBuJi()
        {
            // Console output is captured to read the failure message, then restored in finally so
            // later tests print normally.
            StringWriter shuchu = new StringWriter();
            TextWriter yuan = Console.Out;
            Console.SetOut(shuchu);
            try
            {
                Assert.Equal(new[] { Menjia1 + " 2026-12-09 08 2", Menjia1 + " 2026-12-09 09 1" }, GetLog("cuowumima"));
            }
            finally
            {
                Console.SetOut(yuan);
            }
            // GetLog prefixes the IP and "失败:" to the message from ConnectBySsh.
            Assert.Contains("127.0.0.3失败:127.0.0.3连接失败:", shuchu.ToString());
        }
    }
}
