/*
 * Starts the viewer through a GetAppSetting bridge call on a copy whose learner fields were
 * filled. Then checks that the copy's root was written as appDataSavePath, that grade, class and
 * number came back empty, and that the update date is today.
 */
using System;
using System.IO;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// ビューアーの起動(Program.Main と Viewer.Initialize)。
    /// </summary>
    public class ViewerStartTest
    {
        [Fact]
        public void StartUsesPfRootAsAppDataAndClearsTheLearner()
        {
            var pf = new PfRootCopy();
            // Non-empty values first, so the empty ones afterwards show that startup cleared them.
            pf.Execute("kbnCore.db", "UPDATE t_common_setting SET grade = '3', class = '1', number = '5'");

            string setting = pf.Bridge("GetAppSetting");

            // インストール完了マーカーがあるのでAppDataはPFROOT: 設定ファイルに書かれ、そこのDBが使われる
            Assert.Contains("<appDataSavePath>" + pf.Root + Path.DirectorySeparatorChar + "</appDataSavePath>", File.ReadAllText(pf.PathOf("Xml", "platform-setting.xml")));
            // Viewer.Initialize が学年・クラス・番号をクリアし更新日時を書く
            Assert.Contains("\"grade\":\"\",\"class\":\"\",\"number\":\"\"", setting);
            // Slashes appear as \/ in the JSON, so the expected prefix escapes them too; only the
            // date part is checked, not the time.
            Assert.Contains("\"update_datetime\":\"" + DateTime.Now.ToString("yyyy\\/MM\\/dd").Replace("/", "\\/"), setting);
        }
    }
}
