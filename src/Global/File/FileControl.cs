/*
 * Holds static helpers for the local files used by log collection: one removes a folder tree, and
 * the other picks files by pattern and name prefix.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dradanor.Global.File
{
    public class FileControl
    {
        /// <summary>
        /// 删除文件夹及其中的全部内容
        /// </summary>
        /// <param name="dir">文件夹</param>
        public static void DelDir(string dir)
        {
            // A missing folder is a no-op, so cleanup can run even when nothing was downloaded.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// 获取文件夹中符合格式、且文件名以指定文本开头的文件（全路径）
        /// </summary>
        /// <param name="dir">文件夹</param>
        /// <param name="geshi">格式，如 *.log</param>
        /// <param name="kaitou">文件名开头</param>
        public static List<string> GetFileList(string dir, string geshi, string kaitou)
        {
            // GetFiles searches only the top folder; the prefix test looks at the bare file name,
            // not the full path, and an empty kaitou keeps every match.
            return Directory.GetFiles(dir, geshi).Where(f => Path.GetFileName(f).StartsWith(kaitou)).ToList();
        }
    }
}
