// スタブ: Microsoft.VisualBasic の代替(Mono on Linux には実行時アセンブリが無いため)。
// プロジェクトが呼ぶメンバー(Strings.StrConv の Narrow、Devices.ComputerInfo、FileIO.FileSystem.CopyDirectory)のみを実装する。
using System;
using System.IO;
using System.Text;

namespace Microsoft.VisualBasic
{
    public enum VbStrConv
    {
        None = 0,
        Narrow = 8,
    }

    public static class Strings
    {
        /// <summary>
        /// 文字列を変換します。Narrow は全角英数記号・全角空白を半角にします。
        /// </summary>
        public static string StrConv(string str, VbStrConv conversion, int localeID = 0)
        {
            if (str == null || conversion != VbStrConv.Narrow)
            {
                return str;
            }
            StringBuilder sb = new StringBuilder(str.Length);
            foreach (char c in str)
            {
                if (c >= '\uFF01' && c <= '\uFF5E')
                {
                    sb.Append((char)(c - 0xFEE0));
                }
                else if (c == '\u3000')
                {
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}

namespace Microsoft.VisualBasic.Devices
{
    /// <summary>
    /// OSとメモリの情報(Linux では /proc/meminfo から読む)。
    /// </summary>
    public class ComputerInfo
    {
        public string OSFullName
        {
            get { return Environment.OSVersion.VersionString; }
        }

        public ulong TotalPhysicalMemory { get { return ReadMemInfo("MemTotal"); } }
        public ulong AvailablePhysicalMemory { get { return ReadMemInfo("MemAvailable"); } }
        public ulong TotalVirtualMemory { get { return ReadMemInfo("MemTotal") + ReadMemInfo("SwapTotal"); } }
        public ulong AvailableVirtualMemory { get { return ReadMemInfo("MemAvailable") + ReadMemInfo("SwapFree"); } }

        private static ulong ReadMemInfo(string key)
        {
            const string path = "/proc/meminfo";
            if (!File.Exists(path))
            {
                return 0;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith(key + ":"))
                {
                    string[] parts = line.Substring(key.Length + 1).Trim().Split(' ');
                    return ulong.Parse(parts[0]) * 1024;
                }
            }
            return 0;
        }
    }
}

namespace Microsoft.VisualBasic.FileIO
{
    public enum UIOption
    {
        OnlyErrorDialogs = 2,
        AllDialogs = 3,
    }

    public enum UICancelOption
    {
        DoNothing = 2,
        ThrowException = 3,
    }

    public static class FileSystem
    {
        public static void CopyDirectory(string sourceDirectoryName, string destinationDirectoryName, bool overwrite)
        {
            Copy(new DirectoryInfo(sourceDirectoryName), destinationDirectoryName, overwrite);
        }

        public static void CopyDirectory(string sourceDirectoryName, string destinationDirectoryName, UIOption showUI, UICancelOption onUserCancel)
        {
            // This stub ignores showUI and onUserCancel and never overwrites existing files, while
            // the library can show progress and error dialogs for these options.
            Copy(new DirectoryInfo(sourceDirectoryName), destinationDirectoryName, false);
        }

        private static void Copy(DirectoryInfo src, string dst, bool overwrite)
        {
            if (!src.Exists)
            {
                throw new DirectoryNotFoundException(src.FullName);
            }
            Directory.CreateDirectory(dst);
            foreach (FileInfo f in src.GetFiles())
            {
                f.CopyTo(Path.Combine(dst, f.Name), overwrite);
            }
            foreach (DirectoryInfo d in src.GetDirectories())
            {
                Copy(d, Path.Combine(dst, d.Name), overwrite);
            }
        }
    }
}
