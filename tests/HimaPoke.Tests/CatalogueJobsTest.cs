/*
 * Checks the catalogue jobs against the shipped content data. One Bridge call chains the calls
 * with "--", and its output is split on newlines so r[i] is call i's result. The first test checks
 * counts and single fields. The second builds an installed digitoku folder with a sub-content
 * database and conf file taken from the content-server stub, then reads its sub-contents.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// コンテンツの一覧と状態(ページがBridgeContentで呼ぶもの)を出荷時のデータで確かめる。
    /// </summary>
    public class CatalogueJobsTest
    {
        [Fact]
        public void CatalogueListsTheShippedContents()
        {
            var pf = new PfRootCopy();
            // 更新案内: 通知日が来た未更新の行だけが出る
            pf.Execute("kbnCore.db", "INSERT INTO m_update_content VALUES ('digitoku', 1, '20200401', 0), ('dikyho', 3, '29991231', 0), ('digikan', 1, '20200401', 1)");

            // r[0..10]: all contents, one content, situation for grades 0 and 3, updates, detail,
            // install info, setting, type, short name, related contents.
            string[] r = pf.Bridge("GetAllContentInfo", "", "--", "GetAllContentInfo", "digitoku",
                "--", "GetContentInstallationSituation", "digihor2", "0", "--", "GetContentInstallationSituation", "digihor2", "3",
                "--", "GetUpdateContent", "--", "GetContentDetailInfo", "digitoku", "--", "GetContentInstallInfo", "digihor2",
                "--", "GetContentSetting", "digitoku", "1", "--", "GetContentType", "digitoku", "--", "GetContentShortName", "digitoku",
                "--", "GetRelationContentInfo", "digikan").Split('\n');

            // 全件は表示順(rank)で、rank 100番台はindex_type 1
            Assert.Equal(8, Regex.Matches(r[0], "\"content_id\"").Count);
            // digikan has the lowest rank, so it comes first.
            Assert.StartsWith("[{\"content_id\":\"digikan\",\"grade\":\"1\"", r[0]);
            Assert.Contains("\"index_type\":\"1\"", r[0]);
            Assert.Equal(1, Regex.Matches(r[1], "\"content_id\"").Count);
            Assert.Contains("\"content_id\":\"digitoku\"", r[1]);
            Assert.Contains("\"index_type\":\"0\"", r[1]);
            // 学年0は全学年
            Assert.Equal(2, Regex.Matches(r[2], "\"install_flg\":\"0\"").Count);
            // Asking for grade 3 alone leaves one uninstalled digihor2 row, against two for grade
            // 0.
            Assert.Equal(1, Regex.Matches(r[3], "\"install_flg\":\"0\"").Count);
            // Only digitoku passes both the date and the update-flag filter.
            Assert.Equal("[{\"content_id\":\"digitoku\",\"grade\":\"1\"}]", r[4]);
            Assert.Contains("\"content_image_path\":\"img\\/content\\/digitoku.png\"", r[5]);
            Assert.Equal(2, Regex.Matches(r[6], "\"standard_setting_flg\":\"1\"").Count);
            // The install info carries the disc id and an empty auth code in the shipped data.
            Assert.Contains("\"disc_id\":\"301digitoku\"", r[7]);
            Assert.Contains("\"auth_code\":\"\"", r[7]);
            Assert.Equal("[{\"content_type\":\"1\"}]", r[8]);
            Assert.StartsWith("[{\"content_short_name\":\"", r[9]);
            Assert.Contains("\"content_id\":\"digitoku\"", r[10]);
            Assert.Contains("\"grade\":\"1\"", r[10]);
        }

        [Fact]
        public void InstalledContentAndItsSubContentsAreRead()
        {
            var pf = new PfRootCopy();
            // インストールと同じく、コンテンツフォルダ(サブコンテンツ情報DBとサブコンテンツ)を置きDBに記録する
            string root = pf.PathOf("ContentList", "301digitoku");
            // The conf file and SQL script come from the repository's content-server stub.
            string sub = Path.Combine(TestPaths.RepoRoot, "stubs", "content-server", "src", "subcontents");
            Directory.CreateDirectory(Path.Combine(root, "Contents", "SubContents", "sub01", "conf"));
            File.Copy(Path.Combine(sub, "sub01", "conf", "subContents.xml"), Path.Combine(root, "Contents", "SubContents", "sub01", "conf", "subContents.xml"));
            // info.db is built from info.sql inside the installed content's SubContents folder;
            // the path is relative, via "..", to where Execute places databases.
            pf.Execute(Path.Combine("..", "ContentList", "301digitoku", "Contents", "SubContents", "info.db"), File.ReadAllText(Path.Combine(sub, "info.sql")));
            // Marks digitoku grade 1 installed, with the folder just built as its root.
            pf.Execute("kbnCore.db", "UPDATE t_content_setting SET install_flg = 1, install_date = '20200415', content_root_path = '" + root + "' WHERE content_id = 'digitoku'");

            string[] r = pf.Bridge("CheckInstalledContentCount", "digikan", "--", "CheckInstalledContentCount", "digitoku",
                "--", "GetSubContentInfo", "digitoku", "1", "M02", "01", "--", "GetSubContentInfo", "digitoku", "1", "M01", "01",
                "--", "GetInstalledSubContent", "", "digikan", "1", "--", "GetInstalledSubContent", "", "digitoku", "1").Split('\n');

            // digikan is not installed, so there is no grade.
            Assert.Equal("", r[0]);
            Assert.Equal("[{\"grade\":\"1\"}]", r[1]);
            // 教材IDで絞る
            Assert.Equal("", r[2]);
            // With material M01, sub01 and its zip file name are returned.
            Assert.Contains("\"sub_content_id\":\"sub01\"", r[3]);
            Assert.Contains("\"zip_file_name\":\"digitoku_sub01.zip\"", r[3]);
            // 未インストール(フォルダなし)は空の一覧
            Assert.Equal("[]", r[4]);
            // For installed digitoku, sub01 is listed for grade 1.
            Assert.Equal("[{\"sub_content_id\":\"sub01\",\"grade\":\"1\"}]", r[5]);
        }
    }
}
