/*
 * Checks the authentication, trial and expiry jobs. Each test chains calls with "--" in one Bridge
 * call and splits the output on newlines, so r[i] is call i's result. Changes made by an earlier
 * call, such as a stored code or trial flag, are seen by later ones. Rows are prepared with
 * Execute beforehand and verified with Query afterwards.
 */
using System;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// 認証・試用・期限のチェック(ページがBridgeContentで呼ぶもの)。出荷時のデータには有効な認証コード・インストールキーは無い。
    /// </summary>
    public class AuthenticationJobsTest
    {
        [Fact]
        public void ExpiredOrWrongCodesAndAnotherMachinesKeyAreRefused()
        {
            var pf = new PfRootCopy();

            // r[0] is the wrong code, r[1] the known code, r[2] the period lookup for that code.
            string[] r = pf.Bridge("CheckContentAuthCode", "digitoku", "WRONG-CODE", "--", "CheckContentAuthCode", "digitoku", "KBN2019-0000-0001",
                "--", "CheckContentPeriod", "KBN2019-0000-0001").Split('\n');

            // An unknown code yields an empty line, not an empty array.
            Assert.Equal("", r[0]);
            // コンテンツのコードとしては見つかるが、期間切れ
            Assert.Equal("[{\"grade\":\"1\",\"authentication_code\":\"KBN2019-0000-0001\",\"authentication_type\":\"1\"}]", r[1]);
            // A count of 0 with an empty period_to: no valid period is found for this code.
            Assert.Equal("[{\"cnt\":\"0\",\"period_to\":\"\"}]", r[2]);
            // インストールキーは機械のシリアル(WMI)と照合する: 別の機械のキーは通らない(MonoではWMIが例外)
            var key = pf.Call("IsValidInstallKey");
            // Either a non-zero exit or any output other than True counts as refusal.
            Assert.False(key.ExitCode == 0 && key.Output == "True", key.Output + key.Error);
        }

        [Fact]
        public void AuthCodeIsStoredPerGradeOrDiscAndCleared()
        {
            var pf = new PfRootCopy();

            // The last argument selects per-grade ("false") or per-disc ("true") storage; the disc
            // form fills special_auth_code.
            string[] r = pf.Bridge("UpdateAuthCode", "digitoku", "1", "KBN2019-0000-0001", "false", "--", "UpdateAuthCode", "digihor2", "3", "KBN2019-0000-0001", "true",
                "--", "GetContentSetting", "digitoku", "1", "--", "ClearAuthCode", "digitoku", "1", "--", "GetContentSetting", "digitoku", "1").Split('\n');

            Assert.Equal(new[] { "True", "True" }, new[] { r[0], r[1] });
            Assert.Contains("\"auth_code\":\"KBN2019-0000-0001\"", r[2]);
            Assert.Equal("True", r[3]);
            // Clearing empties both the normal and the special code of that row.
            Assert.Contains("\"auth_code\":\"\",\"special_auth_code\":\"\"", r[4]);
            // 複数学年インストールのコンテンツは同じディスクの学年すべて
            Assert.Equal("[{\"grade\":\"3\",\"special_auth_code\":\"KBN2019-0000-0001\"},{\"grade\":\"4\",\"special_auth_code\":\"KBN2019-0000-0001\"}]",
                pf.Query("kbnCore.db", "SELECT grade, special_auth_code FROM t_content_setting WHERE content_id = 'digihor2' ORDER BY grade"));
        }

        [Fact]
        public void TrialOfTheShippedDataIsOver()
        {
            var pf = new PfRootCopy();
            // 2020年度の認証スキップ期間中にインストールされたもの
            pf.Execute("kbnCore.db", "UPDATE t_content_setting SET install_flg = 1, install_date = '20200415' WHERE content_id = 'digitoku'");

            // r[0..3]: skip-period check, trial row, flag update, expiry check.
            string[] r = pf.Bridge("IsAuthSkipPeriod", "digitoku", "--", "GetTrial", "digitoku", "--", "UpdateUseTrialFlg", "digitoku", "1",
                "--", "IsTrialExpired", "digitoku", "1").Split('\n');

            // Skip period over, no trial data, update refused, trial expired. use_trial_flg
            // staying 0 matches the False from the update.
            Assert.Equal(new[] { "False", "", "False", "True" }, r);
            Assert.Equal("[{\"use_trial_flg\":\"0\"}]", pf.Query("kbnCore.db", "SELECT use_trial_flg FROM t_trial WHERE content_id = 'digitoku'"));
        }

        [Fact]
        public void TrialInItsSkipPeriodRunsForTrialPeriodDays()
        {
            var pf = new PfRootCopy();
            // 配布元が今年度の認証スキップ期間を入れ、今日インストールした状態
            pf.Execute("kbnCore.db", "UPDATE t_trial SET auth_skip_period_from = '" + DateTime.Now.AddDays(-10).ToString("yyyyMMdd") + "', auth_skip_period_to = '"
                + DateTime.Now.AddDays(10).ToString("yyyyMMdd") + "' WHERE content_id = 'digitoku'; UPDATE t_content_setting SET install_flg = 1, install_date = '"
                + DateTime.Now.ToString("yyyyMMdd") + "' WHERE content_id = 'digitoku'");

            string[] r = pf.Bridge("IsAuthSkipPeriod", "digitoku", "--", "IsAuthSkipPeriod", "digikan", "--", "UpdateUseTrialFlg", "digitoku", "1",
                "--", "GetTrial", "digitoku", "--", "IsTrialExpired", "digitoku", "1").Split('\n');

            // digikan got no window, so only digitoku is in a skip period, and the flag update
            // succeeds.
            Assert.Equal(new[] { "True", "False", "True" }, new[] { r[0], r[1], r[2] });
            // trial_period is 30 days. Installed today, the trial is at day 0 of 30 and not
            // expired.
            Assert.Contains("\"use_trial_flg\":\"1\",\"trial_period\":\"30\"", r[3]);
            Assert.Equal("False", r[4]);
        }

        [Fact]
        public void AppSettingCodeIsRegisteredOnceThenCheckedAndAWrongSuperPasswordKeepsIt()
        {
            var pf = new PfRootCopy();

            // An empty code gives False. The first non-empty code, "1234", is registered and gives
            // True. Later calls must match it, so "9999" fails and "1234" passes.
            string[] r = pf.Bridge("CheckAppSettingAuthCode", "", "--", "CheckAppSettingAuthCode", "1234", "--", "CheckAppSettingAuthCode", "9999",
                "--", "CheckAppSettingAuthCode", "1234", "--", "CheckSuperPassword", "12", "--", "CheckSuperPassword", "0000").Split('\n');

            // Neither "12" nor "0000" passes as the super password, and the failed checks leave
            // "1234" stored.
            Assert.Equal(new[] { "False", "True", "False", "True", "False", "False" }, r);
            Assert.Equal("[{\"app_setting_auth_code\":\"1234\"}]", pf.Query("kbnCore.db", "SELECT app_setting_auth_code FROM t_common_setting"));
        }

        [Fact]
        public void TeacherModeCodeIsOneOfTheSetCodes()
        {
            var pf = new PfRootCopy();
            // teacher_mode_auth_code holds a comma-separated list of codes.
            pf.Execute("kbnCore.db", "UPDATE t_common_setting SET teacher_mode_auth_code = 'T1,T2', app_setting_auth_code = 'A1'");

            string[] r = pf.Bridge("CheckTeacherModeAuthCode", "T2", "true", "--", "CheckTeacherModeAuthCode", "A1", "true",
                "--", "CheckTeacherModeAuthCode", "", "false").Split('\n');

            // T2 matches a list entry. A1 is refused even though it is the app-setting code. An
            // empty code is refused as well.
            Assert.Equal(new[] { "True", "False", "False" }, r);
        }
    }
}
