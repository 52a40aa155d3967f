/*
 * Covers the viewer's handling of camera recordings. Record places a movie and its thumbnail under
 * Contents/<id>/CameraMovie/<yyyyMMdd> and inserts the matching kbnCamera.db row, so files and
 * rows agree. The tests then run listing, tagging, copying, moving and deleting jobs through
 * BridgeAll and check both files and rows. The tag-file tests and startCameraRec go through the
 * folder in Tmp2.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// ビューアー側のカメラ録画の管理(ビデオ一覧、タグ、動画ファイルとフォルダ、タグのJSONファイル)。
    /// 録画の行は録画アプリ(MediaCapture.exe)のINSERTと同じ列で入れる。
    /// </summary>
    public class CameraRecordingJobsTest
    {
        /// <summary>
        /// {0} and {7} are filled together (create_datetime column and its quoted value) or both
        /// left empty. {1} to {5} are quoted text, and {6} is favorite_flg as a bare number.
        /// </summary>
        private const string Insert = "INSERT INTO t_saved_file_info (content_id, file_name, period_tag_name, category_name, free_tag_name, favorite_flg{0}) VALUES ('{1}', '{2}', '{3}', '{4}', '{5}', {6}{7})";

        /// <summary>録画アプリが保存したのと同じく動画とサムネイルを置き、その行を入れる(日付なしは作成日時の既定値)。</summary>
        private static string Record(PfRootCopy pf, string contentId, string date, string name, string period, string category, string freeTag, int favorite)
        {
            // Without a date the folder is today's, matching the default create_datetime the row
            // receives.
            string folder = pf.PathOf("Contents", contentId, "CameraMovie", date ?? DateTime.Now.ToString("yyyyMMdd"));
            Directory.CreateDirectory(Path.Combine(folder, "thumbnail"));
            string movie = Path.Combine(folder, name + ".mp4");
            File.WriteAllText(movie, "mp4");
            File.WriteAllText(Path.Combine(folder, "thumbnail", name + ".png"), "png");
            // For "20250301", Insert(6) gives "202503-01" and then Insert(4) gives "2025-03-01",
            // stored as "2025-03-01 10:00:00". Inserting at 6 first keeps index 4 valid.
            pf.Execute("kbnCamera.db", string.Format(Insert, date == null ? "" : ", create_datetime", contentId, movie, period, category, freeTag, favorite,
                date == null ? "" : ", '" + date.Insert(6, "-").Insert(4, "-") + " 10:00:00'"));
            // The full movie path is returned because file_name stores it and the jobs identify a
            // recording by it.
            return movie;
        }

        [Fact]
        public void MovieListIsReadAndTaggedInTheCameraDb()
        {
            var pf = new PfRootCopy();
            string a = Record(pf, "digikan", "20250301", "a", "1時間目", "算数", "たし算", 1);
            Record(pf, "digikan", "20250301", "b", "2時間目", "国語", "", 0);
            Record(pf, "digikan", null, "c", "1時間目", "算数", "", 0);
            Record(pf, "digikei", "20250301", "d", "1時間目", "算数", "", 1);

            // 日付ごとの件数(古い順)と、条件をすべて指定した動画一覧
            Assert.Equal("[{\"file_num\":\"2\",\"date\":\"20250301\"},{\"file_num\":\"1\",\"date\":\"" + DateTime.Now.ToString("yyyyMMdd") + "\"}]",
                pf.Bridge("getMovieFolderFromDB", "digikan", "", "", "", "", "", "true"));
            // Slashes come back escaped as \/ in the JSON, hence the Replace; display_name is
            // empty until updateFreeTitle sets it.
            Assert.Equal("[{\"file_name\":\"" + a.Replace("/", "\\/") + "\",\"display_name\":\"\",\"period_tag_name\":\"1時間目\",\"category_name\":\"算数\",\"free_tag_name\":\"たし算\",\"favorite_flg\":\"1\",\"date\":\"20250301\"}]",
                pf.Bridge("getMovieFileListFromDB", "digikan", "20250301", "1時間目", "算数", "たし算", "True", "false"));

            // お気に入り、時限タグ、カテゴリと自由タグ(時限なし)、フリータイトル
            pf.BridgeAll("updateMovieFileFavoriteFlg", "0", "digikan", a, "--", "updateTagSettingInfo", "digikan", a, "3時間目", "", "",
                "--", "updateTagSettingInfo", "digikan", a, "", "ひき算", "理科", "--", "updateFreeTitle", "digikan", a, "かんさつ");
            // The second tag update passes an empty period and "3時間目" stays. Its other two
            // arguments become free_tag_name and category_name.
            Assert.Equal("[{\"favorite_flg\":\"0\",\"period_tag_name\":\"3時間目\",\"category_name\":\"理科\",\"free_tag_name\":\"ひき算\",\"display_name\":\"かんさつ\"}]",
                pf.Query("kbnCamera.db", "SELECT favorite_flg, period_tag_name, category_name, free_tag_name, display_name FROM t_saved_file_info WHERE file_name = '" + a + "'"));
        }

        [Fact]
        public void MovieFilesAndFoldersAreCopiedAndDeleted()
        {
            var pf = new PfRootCopy();
            // Points digikan's stored root at the folder Record writes into, so the database and
            // the files agree.
            pf.Execute("kbnCore.db", "UPDATE t_content_setting SET content_root_path = '" + pf.PathOf("Contents", "digikan") + "' WHERE content_id = 'digikan'");
            string a = Record(pf, "digikan", "20250301", "a", "1時間目", "算数", "", 0);
            string b = Record(pf, "digikan", "20250302", "b", "1時間目", "算数", "", 0);
            Record(pf, "digikan", "20250302", "c", "2時間目", "算数", "", 0);
            Record(pf, "digikei", "20250302", "d", "1時間目", "算数", "", 0);

            // a.mp4 goes to usb/one, a's date folder to usb/copy, and digikan's 20250302 files to
            // usb/move.
            pf.BridgeAll("copyMovieFile", a, pf.PathOf("usb", "one"), "--", "copyFolder", Path.GetDirectoryName(a), pf.PathOf("usb", "copy"),
                "--", "moveFolderAllFile", "digikan", "20250302", pf.PathOf("usb", "move"));
            Assert.True(File.Exists(pf.PathOf("usb", "one", "a.mp4")));
            // Only a.mp4 appears in usb/copy; the thumbnail subfolder is not there.
            Assert.Equal(new[] { "a.mp4" }, Directory.GetFileSystemEntries(pf.PathOf("usb", "copy")).Select(Path.GetFileName));
            // digikei's d.mp4 from the same date is not moved. Sorting is needed because GetFiles
            // has no fixed order.
            Assert.Equal(new[] { "b.mp4", "c.mp4" }, Directory.GetFiles(pf.PathOf("usb", "move")).Select(Path.GetFileName).OrderBy(n => n));

            // 動画1件の削除(動画・サムネイル・行)と、日付フォルダごとの削除(そのコンテンツの行だけ)
            pf.BridgeAll("deleteMovieFile", a, Path.Combine(Path.GetDirectoryName(a), "thumbnail", "a.png"), "--", "deleteFolder", "digikan", "20250302");
            Assert.False(File.Exists(a) || File.Exists(Path.Combine(Path.GetDirectoryName(a), "thumbnail", "a.png")));
            // deleteFolder removes digikan's 20250302 folder itself.
            Assert.False(Directory.Exists(Path.GetDirectoryName(b)));
            // Only digikei's row survives: a's went with deleteMovieFile, and b's and c's went
            // with deleteFolder.
            Assert.Equal("[{\"file_name\":\"" + pf.PathOf("Contents", "digikei", "CameraMovie", "20250302", "d.mp4").Replace("/", "\\/") + "\"}]",
                pf.Query("kbnCamera.db", "SELECT file_name FROM t_saved_file_info"));
        }

        /// <summary>録画アプリと共有する一時フォルダ: システムドライブの Users\Public\AppData\Roaming\HimaPoke\tmp2</summary>
        private static readonly string Tmp2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3), "Users", "Public", "AppData", "Roaming", "HimaPoke", "tmp2");

        [Fact]
        public void TagFilesAreWrittenReadAndClearedByTheNextStart()
        {
            var pf = new PfRootCopy();
            // Result indexes: 0 written path, 1 read JSON, 3 read flag, 6 return path after two
            // writes, 9 return path after delete and rewrite.
            string[] results = pf.BridgeAll("writeJsonData", "{\"category\":[\"算数\"]}", "--", "readJsonData", "category_tag.json",
                "--", "writeOpenVideoListParameter", "true", "--", "readOpenVideoListParameter",
                "--", "writeReturnHomePath", "top", "--", "writeReturnHomePath", "list", "--", "readReturnHomePath",
                "--", "deleteCameraParameterFile", "returnHomePath.txt", "--", "writeReturnHomePath", "list", "--", "readReturnHomePath");

            // writeJsonData stores the data as category_tag.json and returns the file's path.
            Assert.EndsWith("category_tag.json", results[0]);
            Assert.Equal("{\"category\":[\"算数\"]}", results[1]);
            Assert.Equal("true", results[3]);
            // 戻り先は最初に書いた値が残り、削除した後は新しく書ける
            Assert.Equal("top", results[6]);
            Assert.Equal("list", results[9]);

            // AppDataがPFROOTにある起動では旧AppData(このフォルダ)が消されるので、前の起動で書いた値は残らない
            Assert.Equal("", pf.Bridge("readOpenVideoListParameter"));
            Assert.False(Directory.Exists(Tmp2));
        }

        [Fact]
        public void CameraStartWritesTheTagsForTheOpenContent()
        {
            var pf = new PfRootCopy();
            // A root containing a space checks that the folder reaches the app as a single
            // argument.
            pf.Execute("kbnCore.db", "UPDATE t_content_setting SET content_root_path = '" + pf.PathOf("Contents", "digi kan") + "' WHERE content_id = 'digikan'");

            // MediaCapture.exe(Windowsのプログラム)はこの複製に無いので、起動の準備までを行い0を返す
            Assert.Equal(new[] { "(void)", "0" }, pf.BridgeAll("StubSetContentInfo", "digikan", "1", "--", "startCameraRec", "{\"category\":[\"理科\"]}", "1"));
            // The tag JSON is written to tmp2/tag.json before the app would start.
            Assert.Equal("{\"category\":[\"理科\"]}", File.ReadAllText(Path.Combine(Tmp2, "tag.json")));

            // 録画アプリの代わりに引数を書き出すスクリプト: 空白を含むパスも1つの引数で渡る
            // (終了時のアイコン削除はページを呼ぶため、ここではページの無い例外で終了コードは0になる)
            Directory.CreateDirectory(pf.PathOf("ExExe", "Camera"));
            File.WriteAllText(pf.PathOf("ExExe", "Camera", "MediaCapture.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
            // The script needs the executable bit, or starting it fails.
            Process.Start("chmod", "+x \"" + pf.PathOf("ExExe", "Camera", "MediaCapture.exe") + "\"").WaitForExit();
            pf.BridgeAll("StubSetContentInfo", "digikan", "1", "--", "startCameraRec", "{}", "1");
            string[] args = File.ReadAllLines(pf.PathOf("ExExe", "Camera", "args.txt"));
            // Content id, the CameraMovie folder under the spaced root, and the camera database
            // path come first; five arguments in all.
            Assert.Equal(new[] { "digikan", pf.PathOf("Contents", "digi kan", "CameraMovie"), pf.PathOf("Database", "kbnCamera.db") }, args.Take(3));
            Assert.Equal(5, args.Length);
        }
    }
}
