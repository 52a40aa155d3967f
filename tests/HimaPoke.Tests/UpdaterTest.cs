/*
 * Runs the updater executable under mono as a child process against a PfRootCopy. Then checks its
 * exit code, the result file it writes and the 2020 rows in kbnLocalVersion.db. Across the three
 * tests, exit code 0 means rows were registered, 1 that none were and 9 that the AppData folder is
 * missing.
 */
extern alias updater;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using Xunit;
using DBUtil = updater::PF.Util.DBUtil;

namespace HimaPoke.Tests
{
    /// <summary>
    /// Updater(HimaPokeUpdate.exe)をビューアーと同じく別プロセスで起動し、終了コードと登録行を確かめる。
    /// </summary>
    public class UpdaterTest
    {
        /// <summary>PFROOTの複製のUpdaterを起動する(AppDataは指定がなければPFROOTの複製)。</summary>
        private static int RunUpdater(string pfRoot, string appData = null)
        {
            appData = appData ?? pfRoot;
            // The exe path and the AppData path are quoted separately so paths with spaces stay
            // single arguments.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(pfRoot, "bin", "updater", "HimaPokeUpdate.exe") + "\" \"" + appData + "\"")
            {
                UseShellExecute = false,
            };
            // MONO_IOMAP=all makes Mono match file paths case-insensitively and accept backslashes
            // in them.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_MANAGED_WATCHER"] = "disabled";
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                // When AppData exists the updater must also have written its exit code as text to
                // tmp/HimaPokeUpdateResult.txt; for a missing folder only the code is checked.
                if (Directory.Exists(appData))
                {
                    Assert.Equal(process.ExitCode.ToString(), File.ReadAllText(Path.Combine(appData, "tmp", "HimaPokeUpdateResult.txt")));
                }
                return process.ExitCode;
            }
        }

        private static string LocalVersions(string appData)
        {
            // Opened without a password, unlike kbnCore.db.
            DbConnection conn = DBUtil.OpenDb(Path.Combine(appData, "Database", "kbnLocalVersion.db"), 1);
            // Only nendo 2020 rows, ordered by id, so two runs compare as identical strings.
            string json = DBUtil.ExecuteQuery(conn, "SELECT content_id, version FROM t_version WHERE nendo = 2020 ORDER BY id");
            DBUtil.CloseDb(conn);
            return json;
        }

        [Fact]
        public void RegistersTheYearsVersionRowsOnce()
        {
            string appData = new PfRootCopy().Root;
            Assert.Equal(0, RunUpdater(appData));
            string rows = LocalVersions(appData);
            foreach (string contentId in new[] { "digitoku", "dikytoku", "digihor2", "dikyho" })
            {
                Assert.Contains("{\"content_id\":\"" + contentId + "\",\"version\":\"20.0.0\"}", rows);
            }
            Assert.DoesNotContain("digikan", rows);

            // 2回目は登録済みのため登録対象なし
            Assert.Equal(1, RunUpdater(appData));
            // The second run leaves the table unchanged, so no row is registered twice.
            Assert.Equal(rows, LocalVersions(appData));
        }

        [Fact]
        public void NoRowsForTheCoreDatabasesNendoIsReported()
        {
            string appData = new PfRootCopy().Root;
            DbConnection core = DBUtil.OpenDb(Path.Combine(appData, "Database", "kbnCore.db"), 1, "<DB_PASSWORD>");
            // Setting the core nendo to 2019 leaves no 2020 rows to register, giving exit code 1
            // and an empty result.
            DBUtil.ExecuteNonQuery(core, "UPDATE t_common_setting SET nendo = '2019'", new List<DbParameter>());
            DBUtil.CloseDb(core);

            Assert.Equal(1, RunUpdater(appData));
            Assert.Equal("", LocalVersions(appData));
        }

        [Fact]
        public void MissingAppDataEndsWithError()
        {
            string pfRoot = new PfRootCopy().Root;
            Assert.Equal(9, RunUpdater(pfRoot, Path.Combine(pfRoot, "no", "such")));
        }
    }
}
