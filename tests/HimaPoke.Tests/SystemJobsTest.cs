/*
 * Exercises the viewer bridge's window, system, stub, registry, notification and shutdown helpers
 * through PfRootCopy. BridgeAll takes several calls separated by "--", each a method name followed
 * by its arguments. It returns one result string per call, in order. The registry test builds its
 * own folder tree of values.xml files for Mono to read, and the notification test runs the local
 * content server around its calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// 画面・システム・レジストリの補助処理(画面モード、起動モード、スタブ設定、レジストリ、最新通知のバージョン、Viewer終了)。
    /// </summary>
    public class SystemJobsTest
    {
        [Fact]
        public void WindowAndSystemHelpersAnswer()
        {
            var pf = new PfRootCopy();
            // Six calls, so six expected results; the online check is compared with this machine's
            // own network state rather than a fixed value.
            string[] results = pf.BridgeAll("ChangeFullScreenMode", "0", "--", "ChangeFullScreenMode", "1", "--", "IsDebugMode", "--",
                "GetStartUpMode", "--", "WriteLogFromJS", "ページのログ", "--", "isOnlineNetwork");

            // 画面モードはフォームだけが持つので、例外なく切り替わることを見る。起動モードは通常起動(ROMでない)
            Assert.Equal(new[] { "(void)", "(void)", "False", "1", "(void)", NetworkInterface.GetIsNetworkAvailable().ToString() }, results);
            // ページのログはビューアーのログに書かれる
            Assert.Contains(Directory.GetFiles(pf.PathOf("logs")), f => File.ReadAllText(f).Contains("ページのログ"));
        }

        [Fact]
        public void StubSettingsAreReadAndKeptForLaterCalls()
        {
            var pf = new PfRootCopy();
            // StubSetContentInfo stores digikan and the later get_OpenContentId returns it, so the
            // value is kept between calls in the same run.
            string[] results = pf.BridgeAll("StubGetValue", "topPagePath", "--", "StubGetValue", "contentSplashImagePath", "--",
                "StubSetContentInfo", "digikan", "3", "--", "get_OpenContentId", "--",
                "StubSetStartupPath", pf.PathOf("web", "html", "index.html"), "--", "MoveHomePage");
            Assert.Equal(new[] { "../html/index.html", "../img/splash.png", "(void)", "digikan", "(void)", "(void)" }, results);

            // スタブ設定にないキーは不正なパラメータ
            var unknown = pf.Call("StubGetValue", "enabledStubData");
            // An unknown key gives no result string; the call ends with exit code 1 and the
            // message on standard error.
            Assert.Equal(1, unknown.ExitCode);
            Assert.Contains("パラメータが不正です。[enabledStubData]", unknown.Error);
        }

        [Fact]
        public void RegistryVersionAndIconAreReadAndWritten()
        {
            var pf = new PfRootCopy();
            // Each registry key is a folder holding a values.xml, written by WriteKey below.
            string machine = Path.Combine(pf.PathOf("registry"), "LocalMachine", "software");
            string uninstall = Path.Combine(machine, "microsoft", "windows", "currentversion", "uninstall");
            string product = Path.Combine(machine, "classes", "installer", "products", "7d2f3a1b");
            // An unrelated uninstall entry is added so the version lookup must skip it; its 9.9 is
            // later checked as unchanged.
            WriteKey(Path.Combine(uninstall, "other"), "DisplayName", "Other", "DisplayVersion", "9.9");
            WriteKey(Path.Combine(uninstall, "{himapoke}"), "DisplayName", "ひまわりポケット", "DisplayVersion", "20.0.0");
            WriteKey(product, "ProductName", "ひまわりポケット", "ProductIcon", @"C:\Windows\Installer\{7D2F3A1B}\ARPPRODUCTICON.exe");

            // Monoはレジストリ(HKLM)を MONO_REGISTRY_PATH のフォルダに置く
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", pf.PathOf("registry"));
            try
            {
                string[] results = pf.BridgeAll("GetRegistryHimapokeVersion", "--", "WriteRegistryHimapokeVersion", "20.1.0", "--", "GetRegistryHimapokeVersion", "--",
                    "GetRegistryHimapokeIcon", "--", "WriteRegistryHimapokeIcon", "--", "GetRegistryHimapokeIcon");
                // The version reads 20.0.0, is written as 20.1.0 and reads back; the icon read
                // answers False before the icon write and True after it.
                Assert.Equal(new[] { "20.0.0", "True", "20.1.0", "False", "True", "True" }, results);
                // The expected text has two backslashes between Img and the file name, matching
                // what was written into values.xml.
                Assert.Contains(">" + pf.Root + Path.DirectorySeparatorChar + "Img\\\\himapoke.ico<", File.ReadAllText(Path.Combine(product, "values.xml")));
                Assert.Contains(">9.9<", File.ReadAllText(Path.Combine(uninstall, "other", "values.xml")));

                // キーがない(インストーラーの登録がない)場合
                Directory.Delete(pf.PathOf("registry"), true);
                // With no registry tree at all the version read gives an empty string, while the
                // icon read still answers True.
                Assert.Equal(new[] { "", "True" }, pf.BridgeAll("GetRegistryHimapokeVersion", "--", "GetRegistryHimapokeIcon"));
            }
            finally
            {
                // Cleared in finally because environment variables are process-wide and would leak
                // into later tests.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
            }
        }

        [Fact]
        public void NotificationVersionsAreDownloadedAndKept()
        {
            var pf = new PfRootCopy();
            // Expected versions are read from the content server's source files, so the test
            // follows whatever those files hold.
            string source = Path.Combine(TestPaths.RepoRoot, "stubs", "content-server", "src", "notification");
            string version = File.ReadAllText(Path.Combine(source, "notification.txt")).Trim();
            string yearlyVersion = File.ReadAllText(Path.Combine(source, "yearly_notification.txt")).Trim();

            // The server runs only for the using block and is stopped on dispose.
            using (new ContentServer())
            {
                // Order: fetch both files, read the stored versions (0), ask whether to notify
                // (True), store the server versions, read them back, then ask again (False).
                string[] results = pf.BridgeAll("GetNotificationVersionFilePath", "--", "GetYearlyUpdateNotificationVersionFilePath", "--",
                    "CheckNotificationDBVersion", "--", "GetYearlyUpdasteNotificationDBVersion", "--", "GetServerPushNotification", "--",
                    "UpdateNotificationVersion", version, "--", "UpdateYearlyNotificationVersion", yearlyVersion, "--",
                    "CheckNotificationDBVersion", "--", "GetYearlyUpdasteNotificationDBVersion", "--", "GetServerPushNotification");
                // お知らせは通知済みのバージョンとサーバのバージョンが違うときだけ
                Assert.Equal(new[] { pf.PathOf("tmp2", "notification.txt"), pf.PathOf("tmp2", "yearly_notification.txt"), "0", "0", "True",
                    "(void)", "(void)", version, yearlyVersion, "False" }, results);
                // results[0] and results[1] are the downloaded file paths under tmp2, and their
                // contents must equal the server versions.
                Assert.Equal(version, File.ReadAllText(results[0]).Trim());
                Assert.Equal(yearlyVersion, File.ReadAllText(results[1]).Trim());

                // 通知ファイルがサーバにない場合は空白を返し、前回のファイルは残さない
                string setting = pf.PathOf("Xml", "platform-setting.xml");
                // Points the setting at a file the server lacks; the stale missing.txt placed in
                // tmp2 must then be deleted by the call.
                File.WriteAllText(setting, File.ReadAllText(setting).Replace("notification/notification.txt", "notification/missing.txt"));
                File.WriteAllText(pf.PathOf("tmp2", "missing.txt"), "19.0.0");
                Assert.Equal("", pf.Bridge("GetNotificationVersionFilePath"));
                Assert.False(File.Exists(pf.PathOf("tmp2", "missing.txt")));
            }
        }

        [Fact]
        public void StartupParametersAreHandedOnAsJson()
        {
            // ひまわり先生に渡す起動引数(GetPelbeniaSenseiParam)は値の引用符や \ もJSONとして読める
            string json = PF.Util.CommonUtil.ConvertDic2Json(new Dictionary<string, string> { { "contentId", "digikan" }, { "memo", "C:\\教材 \"1\"" } });
            // Backslash and quote in the value are escaped; the exact string also fixes the
            // layout, with ": " after each key and no space after the comma.
            Assert.Equal("{\"contentId\": \"digikan\",\"memo\": \"C:\\\\教材 \\\"1\\\"\"}", json);
        }

        [Fact]
        public void CloseViewerEndsTheViewer()
        {
            var pf = new PfRootCopy();
            Assert.Equal(new[] { "False", "(void)" }, pf.BridgeAll("IsDebugMode", "--", "CloseViewer"));
        }

        /// <summary>
        /// Writes a key folder with two string values in the values.xml layout Mono reads, creating
        /// missing parent folders first.
        /// </summary>
        private static void WriteKey(string dir, string name1, string value1, string name2, string value2)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "values.xml"), string.Format(
                "<values>\n<value name=\"{0}\" type=\"string\">{1}</value>\n<value name=\"{2}\" type=\"string\">{3}</value>\n</values>\n", name1, value1, name2, value2));
        }
    }
}
