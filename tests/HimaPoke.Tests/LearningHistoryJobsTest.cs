using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// 学習履歴: 復帰点の保存・読込・削除、履歴の削除、ログイン情報、サーバ保存時の同期。
    /// </summary>
    public class LearningHistoryJobsTest
    {
        [Fact]
        public void RecoveryPointIsSavedUpdatedLoadedAndDeleted()
        {
            var pf = new PfRootCopy();

            Assert.Equal("(void)", pf.Bridge("SaveRecoveryPoint", "3", "1", "5", "1", "{\"page\":12}", "digikan"));
            // 同じ学習者・校時は同じ行を更新する
            pf.Bridge("SaveRecoveryPoint", "3", "1", "5", "1", "{\"page\":13}", "digikan");
            string loaded = pf.Bridge("LoadRecoveryPoint", "3", "1", "5", "", "1", "2", "digikan");
            Assert.StartsWith("[{\"seq\":\"1\",\"key_seq\":\"1\",\"content_id\":\"digikan\",\"grade\":\"3\",\"class\":\"1\",\"number\":\"5\"", loaded);
            Assert.Contains("\"period\":\"1\",\"nendo\":\"2020\",\"data_type\":\"2\",\"data\":\"{\\\"page\\\":13}\"", loaded);
            Assert.DoesNotContain("},{", loaded);

            Assert.Equal("1", pf.Bridge("DeleteRecoveryPoint", "3", "1", "5", "", "1", "2", "digikan"));
            Assert.Equal("", pf.Bridge("LoadRecoveryPoint", "3", "1", "5", "", "1", "2", "digikan"));
        }

        [Fact]
        public void RecoveryPointWithImagePathsRecordsTheFileSize()
        {
            var pf = new PfRootCopy();
            string image = pf.PathOf("answer.png");
            File.WriteAllBytes(image, new byte[123]);

            // コンテンツID省略時は起動中のコンテンツ(ここでは無し)の履歴になる
            pf.Bridge("SaveRecoveryPointWithImagePaths", "3", "1", "5", "1", "{}", "[{\"FilePath\":\"" + image + "\"}]");
            string row = pf.Query("kbnHistory.db", "SELECT content_id, file_info FROM t_learning_history");
            Assert.StartsWith("[{\"content_id\":\"\",\"file_info\":\"[{\\\"FilePath\\\":\\\"" + image.Replace("/", "\\/") + "\\\",\\\"FileSize\\\":123,", row);
        }

        [Fact]
        public void LearningHistoryIsDeletedByContentOrAll()
        {
            var pf = new PfRootCopy();
            pf.Execute("kbnHistory.db", "INSERT INTO t_learning_history (content_id, grade, class, number, nendo, data_type, data) VALUES "
                + "('digikan', 1, 1, 5, 2020, '2', 'a'), ('digikei', 1, 1, 5, 2020, '2', 'b'), ('digitoku', 1, 1, 5, 2020, '2', 'c')");

            Assert.Equal("True", pf.Bridge("DeleteLearningHistory", "digikan", "1"));
            Assert.Equal("[{\"content_id\":\"digikan\",\"del_flg\":\"1\"},{\"content_id\":\"digikei\",\"del_flg\":\"0\"},{\"content_id\":\"digitoku\",\"del_flg\":\"0\"}]",
                pf.Query("kbnHistory.db", "SELECT content_id, del_flg FROM t_learning_history ORDER BY seq"));

            // サーバ保存ではコンテンツ削除で履歴を消さない(保存先の無いサーバ保存は起動時に端末内保存へ戻る)
            Directory.CreateDirectory(pf.PathOf("server"));
            pf.Execute("kbnCore.db", "UPDATE t_common_setting SET history_save_type = 2, history_save_path = '" + pf.PathOf("server", "kbnHistory.db") + "'");
            Assert.Equal("True", pf.Bridge("DeleteLearningHistory", "digikei", "1"));
            Assert.Equal("", pf.Query("kbnHistory.db", "SELECT seq FROM t_learning_history WHERE content_id = 'digikei' AND del_flg = 1"));

            Assert.Equal("True", pf.Bridge("DeleteAllLearningHistory"));
            Assert.Equal("", pf.Query("kbnHistory.db", "SELECT seq FROM t_learning_history WHERE del_flg = 0"));
        }

        [Fact]
        public void LoginOnAnotherTerminalIsFoundUntilForcedOut()
        {
            var pf = new PfRootCopy();
            // 別の端末(IPアドレス)で同じ学習者がログイン中
            pf.Execute("kbnHistory.db", "INSERT INTO t_login_info (content_id, grade, class, number, ip_address, login_flg) VALUES ('digikan', 3, 1, 5, '192.0.2.10', 1)");

            Assert.Equal("1", pf.Bridge("WriteLoginInfo", "digikan", "3", "1", "5", "True"));
            Assert.Equal("[{\"login_flg\":\"1\"}]", pf.Query("kbnHistory.db", "SELECT login_flg FROM t_login_info WHERE ip_address <> '192.0.2.10'"));
            Assert.Equal("True", pf.Bridge("IsAlreadyLogin", "digikan", "3", "1", "5"));
            Assert.Equal("1", pf.Bridge("WriteForceLogoutInfo", "digikan", "3", "1", "5"));
            Assert.Equal("False", pf.Bridge("IsAlreadyLogin", "digikan", "3", "1", "5"));

            // 組の無いログインは記録しない
            Assert.Equal("0", pf.Bridge("WriteLoginInfo", "digikan", "3", "", "5", "True"));
        }

        [Fact]
        public void ViewerStartSyncsLocalHistoryToTheServerFolder()
        {
            var pf = new PfRootCopy();
            // 先生の設定: 学習履歴をこの機械のサーバフォルダに保存する(学習者のDBは空で用意済み)
            Directory.CreateDirectory(pf.PathOf("server", "0301"));
            File.Copy(pf.PathOf("Database", "kbnHistory.db"), pf.PathOf("server", "0301", "kbnHistory5.db"));
            pf.Execute("kbnCore.db", "UPDATE t_common_setting SET history_save_type = 2, history_save_path = '" + pf.PathOf("server", "kbnHistory.db") + "'");

            pf.Bridge("SaveRecoveryPoint", "3", "1", "5", "1", "{\"page\":12}", "digikan");
            // 次の起動で定期同期の1回目が走る(Viewer.Initialize の SyncLocalToServerByInterval)
            Assert.Equal("False", pf.Bridge("IsAlreadyLogin", "digikan", "3", "1", "5"));
            Assert.Equal("[{\"content_id\":\"digikan\",\"data\":\"{\\\"page\\\":12}\"}]", pf.Query(Path.Combine("..", "server", "0301", "kbnHistory5.db"), "SELECT content_id, data FROM t_learning_history"));
            Assert.Equal("[{\"sync_flg\":\"1\"}]", pf.Query("kbnHistory.db", "SELECT sync_flg FROM t_learning_history"));

            // 別の端末(ローカルに履歴が無い)ではサーバから読み込む
            pf.Execute("kbnHistory.db", "DELETE FROM t_learning_history");
            Assert.Contains("\"content_id\":\"digikan\",\"grade\":\"3\",\"class\":\"1\",\"number\":\"5\"", pf.Bridge("LoadRecoveryPoint", "3", "1", "5", "", "1", "2", "digikan"));
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (DateTime until = DateTime.Now.AddSeconds(30); DateTime.Now < until; Thread.Sleep(500))
            {
                if (condition())
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void FailedSyncKeepsRowsUnsyncedAndTheNextIntervalSendsThem()
        {
            var pf = new PfRootCopy();
            File.Copy(pf.PathOf("Database", "kbnHistory.db"), pf.PathOf("empty.db"));
            string setting = pf.PathOf("Xml", "platform-setting.xml");
            File.WriteAllText(setting, File.ReadAllText(setting).Replace("<historySynchronizeInterval>60<", "<historySynchronizeInterval>1<"));
            // 学習者のサーバDBが空のファイル(履歴の表が無い)なので、送信に失敗する
            Directory.CreateDirectory(pf.PathOf("server", "0301"));
            File.WriteAllText(pf.PathOf("server", "0301", "kbnHistory5.db"), "");
            pf.Execute("kbnCore.db", "UPDATE t_common_setting SET history_save_type = 2, history_save_path = '" + pf.PathOf("server", "kbnHistory.db") + "'");
            pf.Bridge("SaveRecoveryPoint", "3", "1", "5", "1", "{\"page\":12}", "digikan");

            var info = new ProcessStartInfo("mono", "\"" + pf.PathOf("bin", "viewer", "PF.exe") + "\"") { UseShellExecute = false, WorkingDirectory = pf.PathOf("bin", "viewer") };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_MANAGED_WATCHER"] = "disabled";
            using (Process viewer = Process.Start(info))
            {
                try
                {
                    // 失敗はログに残り、行は未同期のまま、ロックファイルは消える
                    Assert.True(WaitFor(() => Directory.GetFiles(pf.PathOf("logs")).Any(f => File.ReadAllText(f).Contains("insdb.t_learning_history"))));
                    Assert.Equal("[{\"sync_flg\":\"0\"}]", pf.Query("kbnHistory.db", "SELECT sync_flg FROM t_learning_history"));
                    Assert.True(WaitFor(() => !File.Exists(pf.PathOf("server", "0301", "dblock5.txt"))));

                    // サーバDBが直ると、起動中のビューアーの次の同期で送られる
                    File.Copy(pf.PathOf("empty.db"), pf.PathOf("server", "0301", "kbnHistory5.db"), true);
                    Assert.True(WaitFor(() => pf.Query("kbnHistory.db", "SELECT sync_flg FROM t_learning_history") == "[{\"sync_flg\":\"1\"}]"));
                    Assert.Equal("[{\"content_id\":\"digikan\"}]", pf.Query(Path.Combine("..", "server", "0301", "kbnHistory5.db"), "SELECT content_id FROM t_learning_history"));
                }
                finally
                {
                    viewer.Kill();
                }
            }
        }
    }
}
