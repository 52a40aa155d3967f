/*
 * Tests the application-settings jobs against a PfRootCopy. Each test seeds or edits the copy's
 * databases with Execute, then drives the jobs through Bridge or BridgeAll, where calls separated
 * by "--" run in order and give one result each. It then checks both the returned strings and the
 * rows read back with Query. The Install helper recreates what an installation leaves behind: a
 * content folder with contents.xml and index.html, plus an installed, authenticated
 * t_content_setting row. The delete and online/offline tests use it so they start from installed
 * content.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// アプリケーション設定画面のジョブ(AppSettingLogic): 設定の取得・更新、エクスポート・インポート、コンテンツ削除、オンライン・オフライン切替。
    /// </summary>
    public class AppSettingJobsTest
    {
        [Fact]
        public void SettingsAreReadAndUpdated()
        {
            var pf = new PfRootCopy();

            // Nine chained calls give r[0..8]: two UpdateAppSetting calls, GetAppSetting,
            // GetStandardInfo, GetTeachingMaterial, three updates and GetContentUserSetting.
            string[] r = pf.BridgeAll("UpdateAppSetting", "nendo", "2021", "--", "UpdateAppSetting", "no_such_col", "1",
                "--", "GetAppSetting", "--", "GetStandardInfo", "digikan", "--", "GetTeachingMaterial", "digitoku", "01", "false",
                "--", "UpdateSettingStandard", "digihor2", "02", "--", "UpdateSettingStandard", "nothere", "02", "--", "UpdateSettingMaterial", "M02", "1", "digitoku",
                "--", "GetContentUserSetting", "digitoku");

            // 存在しないカラムは更新しない
            Assert.Equal(new[] { "True", "False" }, r.Take(2));
            // r[2] already shows the nendo written by the first call, so chained calls see each
            // other's changes.
            Assert.Contains("\"nendo\":\"2021\"", r[2]);
            // digikan offers a single standard in the shipped data.
            Assert.Equal("[{\"standard_id\":\"01\",\"standard_name\":\"標準\"}]", r[3]);
            Assert.Contains("\"material_id\":\"M01\"", r[4]);
            Assert.Contains("\"material_id\":\"M02\"", r[4]);
            // 存在しないコンテンツは更新なし
            Assert.Equal(new[] { "True", "False", "True" }, r.Skip(5).Take(3));
            Assert.Contains("\"material_id\":\"M02\",\"material_name\":\"動画教材\"", r[8]);
            // Two rows come back because digihor2 has one row per grade, and UpdateSettingStandard
            // without a grade sets both. Trim strips the array brackets so only the objects are
            // compared.
            Assert.Equal("{\"standard_id\":\"02\"},{\"standard_id\":\"02\"}", pf.Query("kbnCore.db", "SELECT standard_id FROM t_content_setting WHERE content_id = 'digihor2'").Trim('[', ']'));
        }

        [Fact]
        public void ExportThenImportRestoresLearningHistoryAndSettings()
        {
            var pf = new PfRootCopy();
            // The export folder must exist; the later calls with PathOf("none") cover a missing
            // folder.
            string outDir = pf.PathOf("export");
            Directory.CreateDirectory(outDir);
            // Row 1's data holds quotes, a comma and a real newline, so the round trip only
            // matches if the CSV export quotes and escapes them. Row 2 has history_flg 0.
            pf.Execute("kbnHistory.db", "INSERT INTO t_learning_history (key_seq, content_id, grade, class, number, nendo, data_type, data, history_flg, create_datetime) VALUES "
                + "(1, 'digikan', 3, 1, 5, 2020, '2', '{\"page\":12,\"memo\":\"a,b\nc\"}', 1, '2020/05/01 10:00:00'), (2, 'digitoku', 1, 2, 7, 2020, '1', 'x', 0, '2020/05/02 10:00:00')");
            // These non-default settings must land in the JSON export and come back on import.
            pf.Execute("kbnCore.db", "UPDATE t_common_setting SET history_save_path = 'C:\\hist', learning_history_local_capacity = 300");
            // Snapshot of the live rows; after the import the same query must return exactly this
            // text.
            string history = pf.Query("kbnHistory.db", "SELECT key_seq, content_id, grade, class, number, nendo, data, create_datetime FROM t_learning_history WHERE del_flg = 0 ORDER BY key_seq");

            // 出力先フォルダがなければ1
            Assert.Equal(new[] { "0", "0", "1", "1" }, pf.BridgeAll("ExportLearningHistory", outDir, "--", "ExportSettingInfo", outDir,
                "--", "ExportLearningHistory", pf.PathOf("none"), "--", "ExportSettingInfo", pf.PathOf("none")));
            // Single() also requires each export to have written exactly one file with this prefix
            // and extension.
            string csv = Directory.GetFiles(outDir, "LearningHistory_*.csv").Single();
            string json = Directory.GetFiles(outDir, "SettingInfo_*.json").Single();
            // 出力しないカラム(インストールキー)を足しても登録されない
            File.WriteAllText(json, File.ReadAllText(json).Replace("\"CommonSetting\":{", "\"CommonSetting\":{\"install_key\":\"\","));
            // 別バージョンで出力したファイル
            string otherVersion = Path.Combine(outDir, "other.json");
            // Prefixing the Version value with "9." makes the file read as another version's
            // export; its import is expected to return 2.
            File.WriteAllText(otherVersion, File.ReadAllText(json).Replace("\"Version\":\"", "\"Version\":\"9."));

            // Overwrite everything exported so the assertions can tell whether the import really
            // restored it.
            pf.Execute("kbnCore.db", "UPDATE t_common_setting SET history_save_path = '', learning_history_local_capacity = 100; UPDATE t_content_setting SET standard_id = '02'");
            pf.Execute("kbnHistory.db", "UPDATE t_learning_history SET data = 'changed'");

            // インポートはファイルダイアログで選ぶ(1つ目:学習履歴、2つ目:別バージョンの設定、3つ目:設定)
            var result = pf.CallAnsweringDialogs("読み込むファイルを選択してください", new[] { csv, otherVersion, json },
                "ImportLearningHistory", "--", "ImportSettingInfo", "--", "ImportSettingInfo");
            // Checking the exit code first makes a crash report its error output instead of a
            // mismatch further down.
            Assert.True(result.ExitCode == 0, result.Error);
            // One line per import: 0 for the history CSV, 2 for the other-version file, 0 for the
            // settings file.
            Assert.Equal(new[] { "0", "2", "0" }, result.Output.Split('\n'));

            // 学習履歴は入れ替わり(元の行は削除済み)、設定は出力時に戻る
            Assert.Equal(history, pf.Query("kbnHistory.db", "SELECT key_seq, content_id, grade, class, number, nendo, data, create_datetime FROM t_learning_history WHERE del_flg = 0 ORDER BY key_seq"));
            // The doubled backslashes are JSON escaping of C:\hist. install_key keeps the copy's
            // own value despite the empty install_key in the edited file.
            Assert.Equal("[{\"history_save_path\":\"C:\\\\hist\",\"learning_history_local_capacity\":\"300\",\"install_key\":\"HP-INSTALLED-ON-ANOTHER-PC\"}]",
                pf.Query("kbnCore.db", "SELECT history_save_path, learning_history_local_capacity, install_key FROM t_common_setting"));
            // No content row is left on '02', so the import undid the standard change made above.
            Assert.Equal("[{\"n\":\"0\"}]", pf.Query("kbnCore.db", "SELECT COUNT(*) n FROM t_content_setting WHERE standard_id <> '01'"));
        }

        [Fact]
        public void DeleteContentRemovesFolderAndResetsRows()
        {
            var pf = new PfRootCopy();
            // digihor2 grades 3 and 4 share disc folder 303digihor2, so the second Install reuses
            // the same root.
            string digitoku = Install(pf, "digitoku", "1", "301digitoku", "KBN2019-0000-0001");
            string digihor2 = Install(pf, "digihor2", "3", "303digihor2", "-9999");
            Install(pf, "digihor2", "4", "303digihor2", "-9999");

            // 2回目はインストール済みの対象がない。"2"(返却)は複数学年一括インストールの学年ごと認証も初期化する
            Assert.Equal(new[] { "True", "False", "(null)" }, pf.BridgeAll("DeleteContent", "digitoku", "1", "1", "--", "DeleteContent", "digitoku", "1", "1",
                "--", "DeleteSingleContent", "digihor2", "3", "2"));

            Assert.False(Directory.Exists(digitoku));
            // The shared folder is gone even though only grade 3 was named.
            Assert.False(Directory.Exists(digihor2));
            // With mode "1", digitoku grade 1 keeps authentication_flg 1 and its code. With mode
            // "2", digihor2 loses authentication on grade 4 as well as grade 3. install_flg and
            // both paths are cleared on every row.
            Assert.Equal("[{\"grade\":\"1\",\"install_flg\":\"0\",\"startup_path\":\"\",\"content_root_path\":\"\",\"authentication_flg\":\"1\",\"auth_code\":\"KBN2019-0000-0001\"},"
                + "{\"grade\":\"3\",\"install_flg\":\"0\",\"startup_path\":\"\",\"content_root_path\":\"\",\"authentication_flg\":\"0\",\"auth_code\":\"\"},"
                + "{\"grade\":\"4\",\"install_flg\":\"0\",\"startup_path\":\"\",\"content_root_path\":\"\",\"authentication_flg\":\"0\",\"auth_code\":\"\"}]",
                pf.Query("kbnCore.db", "SELECT grade, install_flg, startup_path, content_root_path, authentication_flg, auth_code FROM t_content_setting WHERE content_id IN ('digitoku', 'digihor2') ORDER BY content_id DESC, grade"));
        }

        [Fact]
        public void ExpiredContentDeleteRemovesOnlyExpiredOnes()
        {
            var pf = new PfRootCopy();
            // 期限切れの認証コードのものと、期限のない認証コード('-9999')のもの
            string expired = Install(pf, "digitoku", "1", "301digitoku", "KBN2019-0000-0001");
            string unlimited = Install(pf, "dikytoku", "1", "302dikytoku", "-9999");

            // No value comes back ("(null)"), so the effects are checked on disk and in the rows.
            Assert.Equal("(null)", pf.Bridge("DeleteAllExpiredContent"));

            Assert.False(Directory.Exists(expired));
            Assert.True(Directory.Exists(unlimited));
            // Only the expired row is reset, to install_flg 0 with an empty auth_code; the '-9999'
            // row is untouched.
            Assert.Equal("[{\"content_id\":\"digitoku\",\"install_flg\":\"0\",\"auth_code\":\"\"},{\"content_id\":\"dikytoku\",\"install_flg\":\"1\",\"auth_code\":\"-9999\"}]",
                pf.Query("kbnCore.db", "SELECT content_id, install_flg, auth_code FROM t_content_setting WHERE content_id IN ('digitoku', 'dikytoku') ORDER BY content_id"));
        }

        [Fact]
        public void OnlineOfflineSwitchChangesStartupPath()
        {
            var pf = new PfRootCopy();
            Install(pf, "dikytoku", "1", "302dikytoku", "-9999");
            // Installed startup_path, which must be the same again after going online and back
            // offline.
            string startup = pf.Query("kbnCore.db", "SELECT startup_path FROM t_content_setting WHERE content_id = 'dikytoku'");

            // インストールされていないコンテンツはオフラインにできない
            Assert.Equal(new[] { "(null)", "True", "(null)", "False", "(null)" }, pf.BridgeAll("ChangeModeToOnline", "dikytoku", "1", "--", "IsContainsOnline", "dikytoku",
                "--", "ChangeModeToOffline", "dikytoku", "1", "--", "IsContainsOnline", "dikytoku", "--", "ChangeModeToOffline", "digikan", "1"));

            // Online followed by offline brings back exactly the local startup path.
            Assert.Equal(startup, pf.Query("kbnCore.db", "SELECT startup_path FROM t_content_setting WHERE content_id = 'dikytoku'"));
            // digikan was never installed, so the refused offline switch leaves its startup_path
            // empty.
            Assert.Equal("[{\"startup_path\":\"\"}]", pf.Query("kbnCore.db", "SELECT startup_path FROM t_content_setting WHERE content_id = 'digikan'"));
        }

        [Fact]
        public void LogDataIsZippedToTheDesktop()
        {
            var pf = new PfRootCopy();
            // デスクトップ(Monoでは XDG_DESKTOP_DIR)を複製の中にする
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", pf.PathOf("Desktop"));
            try
            {
                // "0" is the job's success result.
                Assert.Equal("0", pf.Bridge("OutputLogData"));
            }
            finally
            {
                // Environment variables are process-wide, so clearing this keeps later tests from
                // writing to this copy's desktop.
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);
            }
            // Exactly one non-empty zip with the HimaPokeLog_ prefix must exist.
            Assert.True(new FileInfo(Directory.GetFiles(pf.PathOf("Desktop"), "HimaPokeLog_*.zip").Single()).Length > 0);
        }

        /// <summary>インストールと同じ状態を作る(コンテンツフォルダとインストール済み・認証済みの行)。</summary>
        private static string Install(PfRootCopy pf, string contentId, string grade, string discId, string authCode)
        {
            string root = pf.PathOf("ContentList", discId);
            Directory.CreateDirectory(Path.Combine(root, "Contents", "conf"));
            File.WriteAllText(Path.Combine(root, "Contents", "index.html"), "<html></html>");
            // contents.xml names the content, grade and start page; index.html is the page
            // startup_path points at.
            File.WriteAllText(Path.Combine(root, "Contents", "conf", "contents.xml"), "<contents><contentId>" + contentId + "</contentId><grade>" + grade + "</grade><startPage>index.html</startPage></contents>");
            // Only the given grade's row changes. The authCode argument lets a test choose a dated
            // code or '-9999'.
            pf.Execute("kbnCore.db", "UPDATE t_content_setting SET install_flg = 1, authentication_flg = 1, auth_code = '" + authCode + "'"
                + ", content_root_path = '" + root + "', startup_path = '" + Path.Combine(root, "Contents", "index.html") + "', install_date = '20200401'"
                + " WHERE content_id = '" + contentId + "' AND grade = " + grade);
            // The root is returned so tests can check whether deletion removed the folder.
            return root;
        }
    }
}
