using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// 画像・テキスト・zip・暗号化ファイルのジョブ。ファイル選択ダイアログは利用者の代わりに xdotool で答える。
    /// </summary>
    public class FileJobsTest
    {
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

        private static string SaveZip(PfRootCopy pf, string zip, string json)
        {
            return pf.CallAnsweringDialogs("保存先のファイルを選択してください", new[] { zip }, "SaveTextData", json).Output;
        }

        private static string ReadZip(PfRootCopy pf, string zip, string json)
        {
            return pf.CallAnsweringDialogs("読み込むファイルを選択してください", new[] { zip }, "ReadTextFromZipFile", json).Output;
        }

        /// <summary>zipの最初のエントリが暗号化されているか(ローカルヘッダの汎用フラグのビット0)。</summary>
        private static bool IsEncrypted(string zip)
        {
            return (File.ReadAllBytes(zip)[6] & 1) == 1;
        }

        [Fact]
        public void TextIsSavedToZipAndReadBackForEachEncryptType()
        {
            var pf = new PfRootCopy();
            string[] zips = { pf.PathOf("default.zip"), pf.PathOf("original.zip"), pf.PathOf("user.zip") };

            // DEFAULT(0):暗号化なし、ORIGINAL(1):製品のパスワード、USER_DEFINED(2):指定のパスワード
            Assert.Equal("0", SaveZip(pf, zips[0], "{\"FileName\":\"memo.txt\",\"Data\":\"あいう\",\"EncryptType\":\"0\"}"));
            Assert.Equal("0", SaveZip(pf, zips[1], "{\"FileName\":\"memo.txt\",\"Data\":\"かきく\",\"EncryptType\":\"1\"}"));
            Assert.Equal("0", SaveZip(pf, zips[2], "{\"FileName\":\"memo.txt\",\"Data\":\"さしす\",\"EncryptType\":\"2\",\"Password\":\"pass1\"}"));
            Assert.Equal(new[] { false, true, true }, Array.ConvertAll(zips, IsEncrypted));

            Assert.Equal("あいう", ReadZip(pf, zips[0], "{\"FileName\":\"memo.txt\",\"EncryptType\":\"0\"}"));
            Assert.Equal("かきく", ReadZip(pf, zips[1], "{\"FileName\":\"memo.txt\",\"EncryptType\":\"1\"}"));
            Assert.Equal("さしす", ReadZip(pf, zips[2], "{\"FileName\":\"memo.txt\",\"EncryptType\":\"2\",\"Password\":\"pass1\"}"));
        }

        [Fact]
        public void WrongZipPasswordReadsNothingAndCancelledSaveFails()
        {
            var pf = new PfRootCopy();
            Assert.Equal("0", SaveZip(pf, pf.PathOf("user.zip"), "{\"FileName\":\"memo.txt\",\"Data\":\"さしす\",\"EncryptType\":\"2\",\"Password\":\"pass1\"}"));

            Assert.Equal("", ReadZip(pf, pf.PathOf("user.zip"), "{\"FileName\":\"memo.txt\",\"EncryptType\":\"2\",\"Password\":\"pass2\"}"));
            // 保存ダイアログのキャンセルは失敗(1)を返し、何も書かない
            Assert.Equal("1", SaveZip(pf, "", "{\"FileName\":\"other.txt\",\"Data\":\"x\"}"));
        }

        [Fact]
        public void ImageFromBase64IsWrittenAndOnlyHistoryImagesAreDeleted()
        {
            var pf = new PfRootCopy();
            Assert.Equal(pf.PathOf("tmp2", "10.png"), pf.Bridge("CreateImageFromBase64", Png, "10"));
            Assert.Equal(Convert.FromBase64String(Png), File.ReadAllBytes(pf.PathOf("tmp2", "10.png")));

            // 学習履歴フォルダ(HistoryData)の下の画像だけを消す
            string history = pf.PathOf("HistoryData", "010105", "Image_2025030110000000.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(history));
            File.WriteAllText(history, "jpg");
            pf.Bridge("DeleteImageFile", history);
            pf.Bridge("DeleteImageFile", pf.PathOf("tmp2", "10.png"));
            pf.Bridge("DeleteImageFile", pf.PathOf("HistoryData", "..", "tmp2", "10.png"));
            Assert.False(File.Exists(history));
            Assert.True(File.Exists(pf.PathOf("tmp2", "10.png")));
        }

        [Fact]
        public void ChosenImageIsSavedAsJpegInTheOpenContentsHistoryFolder()
        {
            var pf = new PfRootCopy();
            File.WriteAllBytes(pf.PathOf("photo.png"), Convert.FromBase64String(Png));

            // 開いているコンテンツの学習履歴フォルダに、指定幅へ縮尺したJPEGで保存する
            var result = pf.CallAnsweringDialogs("Open", new[] { pf.PathOf("photo.png") }, "StubSetContentInfo", "digikan", "1", "--", "ReadImageFile", "0301", "4", "");
            Assert.True(result.ExitCode == 0, result.Error);
            string saved = result.Output.Split('\n')[1];
            Assert.Equal(pf.PathOf("HistoryData", "digikan", "0301"), Path.GetDirectoryName(saved));
            using (var image = new Bitmap(saved))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                Assert.Equal(new Size(4, 4), image.Size);
            }
        }

        [Fact]
        public void TextFileIsReadAndAMissingOneReadsEmpty()
        {
            var pf = new PfRootCopy();
            File.WriteAllText(pf.PathOf("web", "note.txt"), "ひまわり\nポケット");

            Assert.Equal("ひまわり\nポケット", pf.Bridge("ReadTextFile", new Uri(pf.PathOf("web", "note.txt")).AbsoluteUri));
            Assert.Equal("", pf.Bridge("ReadTextFile", pf.PathOf("web", "none.txt")));
        }

        [Fact]
        public void EncryptedFileIsDecryptedIntoTmp2()
        {
            var pf = new PfRootCopy();
            // 製品の暗号化(AES-128-CBC、鍵はパスフレーズの先頭16バイト、先頭16バイトがIV)で作ったファイル
            string src = pf.PathOf("web", "page.html");
            using (var aes = new AesManaged { Key = Encoding.UTF8.GetBytes("<FILE_PASSPHRASE>".Substring(0, 16)) })
            using (var dst = new FileStream(src, FileMode.Create))
            {
                dst.Write(aes.IV, 0, 16);
                byte[] plain = Encoding.UTF8.GetBytes("<p>教材</p>");
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                dst.Write(cipher, 0, cipher.Length);
            }

            string output = pf.Bridge("DecryptFile", src);
            Assert.Equal(pf.PathOf("tmp2"), Path.GetDirectoryName(output));
            Assert.EndsWith(".html", output);
            Assert.Equal("<p>教材</p>", File.ReadAllText(output));
            Assert.Equal(1, pf.Call("DecryptFile", pf.PathOf("web", "none.html")).ExitCode);
        }

        [Fact]
        public void EncryptedFolderIsDecryptedFileByFile()
        {
            string dir = TestPaths.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "src", "sub"));
            File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "あいう");
            File.WriteAllText(Path.Combine(dir, "src", "sub", "b.txt"), "かきく");

            // フォルダの暗号化と複合化は下のフォルダ構成とファイル名を保つ
            Assert.True(PF.Util.CommonUtil.FileEncryptByFolder(Path.Combine(dir, "src"), Path.Combine(dir, "enc"), "pass1"));
            Assert.True(PF.Util.CommonUtil.FileDecryptByFolder(Path.Combine(dir, "enc"), Path.Combine(dir, "dec"), "pass1"));
            Assert.Equal("あいう", File.ReadAllText(Path.Combine(dir, "dec", "a.txt")));
            Assert.Equal("かきく", File.ReadAllText(Path.Combine(dir, "dec", "sub", "b.txt")));
        }
    }
}
