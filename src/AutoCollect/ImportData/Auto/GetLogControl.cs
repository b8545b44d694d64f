/*
 * Wraps one SFTP session to a gantry: it connects, lists and downloads the files in the gantry's
 * /log/yyyyMMdd folder, and unzips downloaded archives locally. ConnectBySsh must run first,
 * because it sets the shared sftp field that the list and download methods use; if they run before
 * it, they fail through the null-field exception. Every method catches its exception and returns
 * false, putting a message in msg instead of throwing, so callers must check the bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Renci.SshNet;

namespace Dradanor.AutoCollect.ImportData.Auto
{
    /// <summary>
    /// 门架日志获取：SSH（SFTP）登录、列出、下载、解压
    /// </summary>
    public class GetLogControl
    {
        /// <summary>
        /// Set by ConnectBySsh and reused by GetListFileNameS and DownloadFile; each successful
        /// connect replaces the previous client.
        /// </summary>
        private SftpClient sftp;

        public bool ConnectBySsh(string ip, int port, string username, string password, ref string msg)
        {
            try
            {
                // The client is stored before Connect, so after a failed connect the field holds
                // an unconnected client.
                sftp = new SftpClient(ip, port, username, password);
                sftp.Connect();
                return true;
            }
            catch (Exception ex)
            {
                msg = ip + "连接失败:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 获取门架 /log/yyyyMMdd/ 中的文件名
        /// </summary>
        /// <param name="quanLujing">是否返回全路径</param>
        public bool GetListFileNameS(DateTime riqi, bool quanLujing, ref string msg, ref List<string> filenames)
        {
            try
            {
                // For 2026-12-09 the folder is "/log/20261209"; directories are dropped by
                // IsRegularFile, and filenames is replaced, not added to.
                filenames = sftp.ListDirectory("/log/" + riqi.ToString("yyyyMMdd")).Where(f => f.IsRegularFile)
                    .Select(f => quanLujing ? f.FullName : f.Name).ToList();
                return true;
            }
            catch (Exception ex)
            {
                msg = "获取文件列表失败:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 下载门架 /log/yyyyMMdd/ 中的文件到本地路径
        /// </summary>
        public bool DownloadFile(DateTime riqi, string filename, string bendi, ref string msg)
        {
            try
            {
                // Creates the local parent folder first, so bendi must contain a directory part
                // for this call to succeed.
                Directory.CreateDirectory(Path.GetDirectoryName(bendi));
                using (FileStream fs = File.Create(bendi))
                {
                    // File.Create truncates any existing local file, so a second download
                    // overwrites the first; the remote path is built the same way as in
                    // GetListFileNameS.
                    sftp.DownloadFile("/log/" + riqi.ToString("yyyyMMdd") + "/" + filename, fs);
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = filename + "下载失败:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="yasuobao">压缩包</param>
        /// <param name="dizhi">解压到的位置</param>
        /// <param name="filenames">解压出的文件（全路径）</param>
        /// <param name="fugai">是否覆盖已有文件</param>
        /// <param name="shanchu">解压后是否删除压缩包</param>
        public bool DeCompress(string yasuobao, string dizhi, ref List<string> filenames, bool fugai, ref string msg, bool shanchu)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(yasuobao))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        // Each entry keeps its relative path under dizhi; ExtractToFile does not
                        // create folders, so any folder an entry needs must already exist.
                        string lujing = Path.Combine(dizhi, entry.FullName);
                        // With fugai false, an existing target throws; files extracted before that
                        // stay on disk, and their paths stay in filenames.
                        entry.ExtractToFile(lujing, fugai);
                        filenames.Add(lujing);
                    }
                }
                // Runs only after every entry has been extracted and the archive has been
                // disposed, so a failed unzip keeps the archive.
                if (shanchu)
                    File.Delete(yasuobao);
                return true;
            }
            catch (Exception ex)
            {
                msg = yasuobao + "解压失败:" + ex.Message;
                return false;
            }
        }
    }
}
