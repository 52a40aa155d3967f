using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// コンテンツ配信(ContentsManager): コンテンツ配信サーバのスタンドインからのインストール、キャンセル、バージョンアップ、
    /// サブコンテンツの削除、PFのバージョンアップ(Updater)と、サーバ停止・壊れたzipの失敗。
    /// インストールは裏で進むので、同じビューアーで終わりを待ってから(ネットワーク確認を繰り返して)状態を見る。
    /// </summary>
    public class ContentDeliveryJobsTest
    {
        /// <summary>ダウンロードの終わりを待つ間に繰り返す呼び出しの数(DBを使わない呼び出し)。</summary>
        private const int WaitCalls = 5000;

        /// <summary>
        /// This is the sub-content list passed to InstallSubContent. sub01 is in
        /// digitoku_sub01.zip.
        /// </summary>
        private const string SubContentJson = "[{\"sub_content_id\":\"sub01\",\"grade\":\"1\",\"standard_id\":\"01\",\"material_id\":\"M01\",\"common_install_type\":\"0\",\"zip_file_name\":\"digitoku_sub01.zip\"}]";

        private readonly PfRootCopy pf = new PfRootCopy();

        /// <summary>コンテンツの展開先(PFROOTと同じ階層のContentList)。</summary>
        private string ContentList
        {
            // GetFullPath removes the "..", so the path matches startup_path as the DB stores it.
            get { return Path.GetFullPath(Path.Combine(pf.Root, "..", "ContentList")); }
        }

        /// <summary>"--" で区切った呼び出しを1つのビューアーで行い、戻り値を返す。"wait" の所ではダウンロードの終わりを待つ(戻り値に含めない)。</summary>
        private string[] Run(params string[] args)
        {
            // Run("A", "--", "wait", "--", "B") sends A, then 5000 isOnlineNetwork calls, then B.
            // waits holds call indices 1 to 5000, so the result is [A, B].
            var calls = new List<string>();
            var waits = new HashSet<int>();
            int call = 0;
            foreach (string arg in args)
            {
                // "--" is counted here and still added below, because it is not "wait".
                if (arg == "--")
                {
                    call++;
                }
                if (arg != "wait")
                {
                    calls.Add(arg);
                    continue;
                }
                for (int i = 0; i < WaitCalls; i++)
                {
                    // The first wait call takes the slot the preceding "--" already opened.
                    if (i > 0)
                    {
                        calls.Add("--");
                        call++;
                    }
                    waits.Add(call);
                    calls.Add("isOnlineNetwork");
                }
            }
            // Results are dropped by call index, so callers index only their own calls.
            return pf.BridgeAll(calls.ToArray()).Where((r, i) => !waits.Contains(i)).ToArray();
        }

        /// <summary>インストールの終わりに画面へ通知した結果(ログに残る)。</summary>
        private string Log()
        {
            // All log files are joined, whatever their number or names.
            return string.Concat(Directory.GetFiles(pf.PathOf("logs"), "*.log").Select(File.ReadAllText));
        }

        [Fact]
        public void InstallContentDownloadsUnpacksAndRegisters()
        {
            using (new ContentServer())
            {
                string[] r = Run("GetContentInstallationSituation", "digitoku", "1", "--", "InstallContent", "digitoku", "1", "--", "wait",
                    "--", "GetContentInstallationSituation", "digitoku", "1");
                Assert.Contains("\"install_flg\":\"0\"", r[0]);
                Assert.Equal("(void)", r[1]);
                string startup = Path.Combine(ContentList, "301digitoku", "Contents", "index.html");
                Assert.Contains("\"install_flg\":\"1\",\"startup_path\":\"" + startup.Replace("/", "\\/") + "\"", r[2]);
            }
            Assert.True(File.Exists(Path.Combine(ContentList, "301digitoku", "Contents", "SubContents", "info.db")));
            // The installed version is recorded under id 3.
            Assert.Equal("[{\"id\":\"3\",\"version\":\"20.0.0\"}]", pf.Query("kbnLocalVersion.db", "SELECT id, version FROM t_version"));
            Assert.Contains("インストール終了 コンテンツID:digitoku 学年:1 結果:True キャンセル:False", Log());
        }

        [Fact]
        public void CancelContentDownloadStopsTheInstall()
        {
            using (new ContentServer())
            {
                string[] r = Run("InstallContent", "digitoku", "1", "--", "CancelContentDownload", "--", "wait", "--", "GetContentInstallationSituation", "digitoku", "1");
                // The wait results are dropped, so r[2] is the last call.
                Assert.Contains("\"install_flg\":\"0\",\"startup_path\":\"\"", r[2]);
            }
            // A cancelled install records no version.
            Assert.Equal("", pf.Query("kbnLocalVersion.db", "SELECT id FROM t_version"));
            Assert.Contains("インストール終了 コンテンツID:digitoku 学年:1 結果:False キャンセル:True", Log());
        }

        [Fact]
        public void VersionUpContentAppliesTheUpdateTheServerLists()
        {
            using (new ContentServer())
            {
                string[] r = Run("InstallContent", "digitoku", "1", "--", "wait", "--", "GetVersionUpInfo", "false");
                // r[1] is the version-up list after installing 20.0.0. It offers 20.1.0 for
                // digitoku grade 1.
                Assert.Equal("[{\"id\":3,\"content_id\":\"digitoku\",\"sub_content_id\":\"\",\"grade\":\"1\",\"type\":1,\"version\":\"20.1.0\",\"prev_update_version\":\"\",\"notification_type\":0,\"nendo\":2020}]", r[1]);

                // バージョンアップ後は一覧から消え、もう一度は対象なし
                r = Run("VersionUpContent", "digitoku", "1", "false", "--", "wait", "--", "GetVersionUpInfo", "false", "--", "VersionUpContent", "digitoku", "1", "false");
                // After the update the list is empty, and a second VersionUpContent finds nothing
                // and returns False.
                Assert.Equal(new[] { "True", "[]", "False" }, r);
            }
            Assert.Equal("[{\"id\":\"3\",\"version\":\"20.1.0\"}]", pf.Query("kbnLocalVersion.db", "SELECT id, version FROM t_version"));
        }

        [Fact]
        public void SubContentIsInstalledUpdatedAndDeleted()
        {
            using (new ContentServer())
            {
                // 未インストールのコンテンツはサブコンテンツと一緒にインストールする
                string[] r = Run("InstallSubContent", "digitoku", "1", SubContentJson, "--", "wait", "--", "GetInstalledSubContent", "", "digitoku", "1",
                    "--", "VersionUpSubContent", "digitoku", "1", "false", "--", "wait", "--", "GetVersionUpInfo", "false");
                Assert.Equal("[{\"sub_content_id\":\"sub01\",\"grade\":\"1\"}]", r[1]);
                Assert.Equal("True", r[2]);
                Assert.DoesNotContain("sub01", r[3]);
                // The sub-content version is kept under id 9, next to the content's id 3.
                Assert.Equal("[{\"id\":\"3\",\"version\":\"20.0.0\"},{\"id\":\"9\",\"version\":\"20.1.0\"}]", pf.Query("kbnLocalVersion.db", "SELECT id, version FROM t_version ORDER BY id"));

                // 削除はサブコンテンツのフォルダとその版数だけを消す
                r = Run("DeleteSubContent", "digitoku", "1", "sub01", "--", "GetInstalledSubContent", "", "digitoku", "1");
                Assert.Equal(new[] { "(void)", "[]" }, r);
            }
            Assert.False(Directory.Exists(Path.Combine(ContentList, "301digitoku", "Contents", "SubContents", "sub01")));
            Assert.True(File.Exists(Path.Combine(ContentList, "301digitoku", "Contents", "index.html")));
            Assert.Equal("[{\"id\":\"3\",\"version\":\"20.0.0\"}]", pf.Query("kbnLocalVersion.db", "SELECT id, version FROM t_version"));
        }

        [Fact]
        public void VersionUpPFStartsTheUpdaterAndItsResultIsReadBack()
        {
            string source = Path.Combine(TestPaths.RepoRoot, "stubs", "content-server", "src", "notification");
            using (new ContentServer())
            {
                // 前回の結果がなければ -1。VersionUpPFはUpdaterを起動してビューアーを閉じる
                Assert.Equal(new[] { "-1", "True" }, pf.BridgeAll("GetVersionUpPFResultAndUpdateVersion", "--", "VersionUpPF"));
                string result = pf.PathOf("tmp", "HimaPokeUpdateResult.txt");
                // The Updater writes its result on its own, so this polls up to 100 × 100 ms = 10
                // s.
                for (int i = 0; i < 100 && !File.Exists(result); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal("0", File.ReadAllText(result));

                // 登録済み(0)なら通知バージョンをサーバの通知ファイルの版にし、結果ファイルは消す
                Assert.Equal(new[] { "0", File.ReadAllText(Path.Combine(source, "notification.txt")).Trim(),
                    File.ReadAllText(Path.Combine(source, "yearly_notification.txt")).Trim(), "-1" },
                    pf.BridgeAll("GetVersionUpPFResultAndUpdateVersion", "--", "CheckNotificationDBVersion", "--", "GetYearlyUpdasteNotificationDBVersion",
                        "--", "GetVersionUpPFResultAndUpdateVersion"));
            }
            // The PF update leaves the content's version row as it was.
            Assert.Contains("\"version\":\"20.0.0\"", pf.Query("kbnLocalVersion.db", "SELECT id, version FROM t_version"));
        }

        [Fact]
        public void ServerDownOrCorruptZipFailsAndRegistersNothing()
        {
            // サーバ停止: ファイルを取得できず、インストールは失敗を通知する
            string[] r = Run("GetSubContentInfo", "digitoku", "1", "--", "InstallContent", "digitoku", "1", "--", "wait", "--", "GetContentInstallationSituation", "digitoku", "1");
            // With no server, GetSubContentInfo gives an empty line.
            Assert.Equal("", r[0]);
            Assert.Contains("\"install_flg\":\"0\",\"startup_path\":\"\"", r[2]);
            Assert.Contains("インストール終了 コンテンツID:digitoku 学年:1 結果:False キャンセル:False", Log());

            // 壊れたzip: 展開できず失敗し、何も登録しない
            using (var server = new ContentServer())
            {
                // The same 4096 bytes are written over dikytoku.zip on every run.
                File.WriteAllBytes(Path.Combine(server.Root, "contents", "dikytoku.zip"), Enumerable.Range(0, 4096).Select(i => (byte)(i * 7919 % 251)).ToArray());
                r = Run("InstallContent", "dikytoku", "1", "--", "wait", "--", "GetContentInstallationSituation", "dikytoku", "1");
                Assert.Contains("\"install_flg\":\"0\",\"startup_path\":\"\"", r[1]);
            }
            Assert.Contains("インストール終了 コンテンツID:dikytoku 学年:1 結果:False キャンセル:False", Log());
            // A failed unpack leaves no folder behind.
            Assert.False(Directory.Exists(Path.Combine(ContentList, "302dikytoku")));
            Assert.Equal("", pf.Query("kbnLocalVersion.db", "SELECT id FROM t_version"));
        }
    }
}
