/*
 * Drives bridge methods on a new PfRootCopy in each test and reads the effects back from
 * kbnCore.db as JSON text. "(void)" is the result a bridge call reports when the method returns
 * nothing.
 */
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// 基本設定とコンテンツ設定(標準教科書・教材)の更新。
    /// </summary>
    public class SettingJobsTest
    {
        [Fact]
        public void CommonSettingIsWrittenFromGradeInputAndStartSet()
        {
            var pf = new PfRootCopy();

            // Arguments are grade, class and number in that order, as the following query shows.
            Assert.Equal("(void)", pf.Bridge("UpdateCommonSettingsByGradeInput", "3", "1", "5"));
            Assert.Contains("\"grade\":\"3\",\"class\":\"1\",\"number\":\"5\"", pf.Query("kbnCore.db", "SELECT grade, class, number FROM t_common_setting"));

            // 初回起動: ユーザ変更タイプがあるときだけ認証コードも書く
            Assert.Equal("(void)", pf.Bridge("UpdateStartSetCommonSetting", "2", "2", "ABC"));
            Assert.Contains("\"user_change_type\":\"2\",\"use_place_type\":\"2\",\"app_setting_auth_code\":\"ABC\"", pf.Query("kbnCore.db", "SELECT user_change_type, use_place_type, app_setting_auth_code FROM t_common_setting"));
            // With an empty user change type, the stored type stays 2 and the code stays ABC, so
            // XYZ is never written; only use_place_type changes to 1.
            pf.Bridge("UpdateStartSetCommonSetting", "", "1", "XYZ");
            Assert.Contains("\"user_change_type\":\"2\",\"use_place_type\":\"1\",\"app_setting_auth_code\":\"ABC\"", pf.Query("kbnCore.db", "SELECT user_change_type, use_place_type, app_setting_auth_code FROM t_common_setting"));
        }

        [Fact]
        public void StandardAndMaterialSettingsAreUpdated()
        {
            var pf = new PfRootCopy();
            // Clears dikyho's standard and material first so the later update starts from empty
            // values.
            pf.Execute("kbnCore.db", "UPDATE t_content_setting SET standard_id = NULL, material_id = NULL WHERE content_id = 'dikyho'");

            // 通常起動ではDBを直接更新する
            Assert.Equal("True", pf.Bridge("UpdateStandardMaterialSetting", "dikytoku", "1", "02", "M01"));
            // 未設定教材: コンテンツの全学年に、標準教科書が指定する教材を設定する
            Assert.Equal("True", pf.Bridge("UpdateUnSettingMaterial", "digihor2", "02", ""));
            // 全学年共通の教材: 指定学年だけに設定する
            Assert.Equal("True", pf.Bridge("UpdateUnSettingStandardMaterial", "dikyho", "3", ""));
            // Rows are ordered by rank, then grade. digihor2 gets M01 in grades 3 and 4, while
            // dikyho gets it only in grade 3. dikyho's grade 4 stays NULL, which reads as "".
            Assert.Equal("[{\"content_id\":\"dikytoku\",\"grade\":\"1\",\"standard_id\":\"02\",\"material_id\":\"M01\"},"
                + "{\"content_id\":\"digihor2\",\"grade\":\"3\",\"standard_id\":\"02\",\"material_id\":\"M01\"},"
                + "{\"content_id\":\"digihor2\",\"grade\":\"4\",\"standard_id\":\"02\",\"material_id\":\"M01\"},"
                + "{\"content_id\":\"dikyho\",\"grade\":\"3\",\"standard_id\":\"01\",\"material_id\":\"M01\"},"
                + "{\"content_id\":\"dikyho\",\"grade\":\"4\",\"standard_id\":\"\",\"material_id\":\"\"}]",
                pf.Query("kbnCore.db", "SELECT content_id, grade, standard_id, material_id FROM t_content_setting WHERE content_id IN ('dikytoku', 'digihor2', 'dikyho') ORDER BY rank, grade"));

            // ROMの確認はディスクが無ければ設定しない
            Assert.Equal("False", pf.Bridge("UpdateUnSettingStandardMaterial", "dikyho", "4", "rom"));
        }

        [Fact]
        public void GradeInputFlagIsReadFromTheContentMaster()
        {
            var pf = new PfRootCopy();
            // A known content id returns a one-row JSON array; an unknown id returns an empty
            // string, not "[]".
            Assert.Equal("[{\"grade_input_flg\":\"1\"}]", pf.Bridge("GetGradeInputFlg", "digikan"));
            Assert.Equal("", pf.Bridge("GetGradeInputFlg", "nosuch"));
        }
    }
}
