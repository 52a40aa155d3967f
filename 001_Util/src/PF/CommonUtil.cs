/*
 * Static helpers shared by the platform: lazily opened connections to the system and history
 * database files, path resolution relative to the running executable, JSON and XML conversion, AES
 * file encryption, zip text import and export, marker and lock files, and assorted image, registry
 * and system queries. Most paths depend on two cached values. GetStartupMode decides between the
 * per-user AppData copies and the files beside the executable, and GetPlatformSetting supplies the
 * AppData root used by GetAppDataDefaultUser. The system connection, the local history connection,
 * the platform setting and the startup mode are all kept in static fields after first use.
 * WriteAppDataPath rewrites the setting file and then reloads the cached setting so later path
 * lookups see the new root.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zip;
using log4net;
using log4net.Appender;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using PF.Model;
using PF.Constant;
using PF.Logic;
using PF.Logic.Setting;
using PF.Util.Security;
using PF.Util.Print;
using PF.Util.Print.Model;

using System.Drawing.Printing;
using PF.Util.CustomException;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Data.SQLite;
using Microsoft.VisualBasic.Devices;
using System.Threading.Tasks;
using System.Management;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

/// <summary>
/// 各機能で汎用的に使用する処理をまとめる
/// </summary>
namespace PF.Util
{
    /// <summary>
    /// 各機能で汎用的に使用する処理をまとめる
    /// </summary>
    public class CommonUtil
    {
        /// <summary>画面解像度の種類</summary>
        public enum ScreenResolution
        {
            /// <summary>画面解像度「Low」</summary>
            Low = 0,
            /// <summary>画面解像度「Middle」</summary>
            Middle = 1,
            /// <summary>画面解像度「High」</summary>
            High = 2
        }

        /// <summary>
        /// システムDBコネクション
        /// </summary>
        private static DbConnection systemConn;

        /// <summary>
        /// システム履歴DBコネクション
        /// </summary>
        private static DbConnection systemHistoryConn;

        /// <summary>
        /// プラットフォーム設定情報
        /// </summary>
        private static PlatformSetting platformSetting;

        /// <summary>
        /// 基本設定
        /// </summary>
        private static CommonInfo commonInfo;

        /// <summary>
        /// 起動モード 1:通常起動 2:ROM起動
        /// </summary>
        private static int startupMode;

        #region システムDBの取得
        /// <summary>
        /// システムDBコネクションを返す
        /// </summary>
        /// <returns>システムDBコネクション</returns>
        public static DbConnection GetSystemDbConnection()
        {
            // Opens the system database once and keeps it in systemConn. Every later call returns
            // that same connection until CloseSystemDbConnection sets the field back to null.
            if (systemConn == null)
            {
                // GetStartupMode also fills the startupMode field that is passed to OpenDb below,
                // so it has to run before that field is read. Mode 1 opens the per-user copy under
                // the AppData root, which CopyPFUseFile places there. Any other mode opens the
                // copy two folders above the executable.
                if (GetStartupMode() == 1)
                {
                    systemConn = DBUtil.OpenDb(GetFullPathForPF(Path.Combine(GetAppDataDefaultUser(), "Database\\kbnCore.db")), startupMode, "<DB_PASSWORD>");
                }
                else
                {
                    // Example: with the executable at D:\App\bin\Release\PF.exe, this resolves to
                    // D:\App\Database\kbnCore.db.
                    systemConn = DBUtil.OpenDb(GetFullPathForPF("..\\..\\Database\\kbnCore.db"), startupMode, "<DB_PASSWORD>");
                }
            }

            return systemConn;
        }
        #endregion

        #region 履歴DBの取得
        /// <summary>
        /// 履歴DBコネクションを返す
        /// </summary>
        /// <param name="isPrioritizeLocalForServerMode">サーバモード時、端末内履歴優先で取得</param>
        /// <returns>履歴DBコネクション</returns>
        public static DbConnection GetSystemHistoryDbConnection(bool isPrioritizeLocalForServerMode = false)
        {
            // Returns null when history is switched off or when opening the server file fails, and
            // a connection otherwise, so callers must test the result for null before using it.
            CommonInfo comInfo = GetCommonInfo();

            if (comInfo.HistoryType == (int)PFConstants.HistoryTypes.No)
            {
                return null;
            }

            // Server storage applies only in startup mode 1. In this branch a new connection is
            // opened on every call and none is cached, whereas the else branch reuses
            // systemHistoryConn.
            if (comInfo.HistorySaveType == (int)PFConstants.HistorySaveTypes.Server && GetStartupMode() == 1)
            {
                try
                {
                    DbConnection dbCon = null;
                    if (isPrioritizeLocalForServerMode)
                    { 
                        // With the flag set, the per-user local history file is used even though
                        // server storage is configured.
                        dbCon = GetLocalHistoryDbConnection();
                    }
                    else
                    { 

                        string serverPath = comInfo.HistorySavePath;
                        // The first time a server path with no file behind it is used, it is
                        // seeded with the template history database found two folders above the
                        // executable.
                        if (!File.Exists(serverPath))
                        {
                            string localPath = GetFullPathForPF("..\\..\\Database\\kbnHistory.db");
                            File.Copy(localPath, serverPath);

                            // ファイル属性を読み取り専用から通常のファイルに戻す
                            FileInfo f = new FileInfo(serverPath);
                            // A copied file keeps the template's read-only attribute, which would
                            // stop the database from being written, so the attribute is reset to
                            // Normal.
                            if ((f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                f.Attributes = FileAttributes.Normal;
                            }
                        }
                        // Every pair of backslashes becomes four. The UNC path \\srv\share\h.db
                        // turns into \\\\srv\share\h.db before OpenDb, and single separators
                        // inside the path are left as they are.
                        serverPath = serverPath.Replace("\\\\", "\\\\\\\\");
                        dbCon = DBUtil.OpenDb(serverPath, "");
                    }
                    // Any exception from the copy, the attribute change or OpenDb is caught below,
                    // and the method returns null instead.
                    return dbCon;
                }
                catch (Exception)
                {
                    // エラー発生時はnullを返却し、呼び出し元でエラー検知させる形をとる
                    return null;
                }
            }
            else
            {
                // This branch covers local storage, or server storage outside mode 1. The
                // connection is opened once and cached for the process, and
                // CloseSystemDbConnection does not reset it.
                if (systemHistoryConn == null)
                {
                    if (GetStartupMode() == 1)
                    {
                        systemHistoryConn = DBUtil.OpenDb(GetFullPathForPF(Path.Combine(GetAppDataDefaultUser(), "Database\\kbnHistory.db")), "");
                    }
                    else
                    {
                        // In the other startup mode, the history file is resolved in a Database
                        // folder under the executable's own folder, not two levels up like the
                        // system database.
                        systemHistoryConn = DBUtil.OpenDb(GetFullPathForPF("Database\\kbnHistory.db"), "");
                    }
                }

                return systemHistoryConn;
            }
        }
        #endregion

        #region CloseDBConnection
        /// <summary>
        /// SystemDBコネクションをクローズ
        /// </summary>
        public static void CloseSystemDbConnection()
        {
            // A second close does nothing, because the field is checked and then set to null.
            // Clearing the field also makes the next GetSystemDbConnection call reopen the file.
            if (systemConn != null)
            {
                DBUtil.CloseDb(systemConn);
                systemConn = null;
            }
        }
        #endregion

        #region JSON文字列 → Dictionary型
        /// <summary>
        /// JSON文字列 → Dictionary型
        /// 
        /// {"mode":"3","grade":"1","class":"2","number":"5","history_type":"0","history_save_type":"0",
        ///  "history_save_path":"","terminal_type":"2","user_change_type":"3"}
        /// 上記のような、JSON文字列をId=>ValueのDictionaryに変換する。
        /// このメソッドで変換可能なフォーマットは、フラットな構造のJSONのみとなる。
        /// </summary>
        /// <param name="jsonStr">JSON文字列</param>
        /// <returns>JSON文字列をId=>ValueのDictionaryに変換したインスタンス</returns>
        public static Dictionary<string, String> ConvertJson2Dic(string jsonStr)
        {
            // The JSON is read through the framework's JSON-to-XML mapping. The object becomes a
            // root element, each member becomes a child element named after its key, and each
            // string value becomes a text node inside that element.
            var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonStr), XmlDictionaryReaderQuotas.Max);
            var dictionary = new Dictionary<string, string>();
            var key = "";
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // Depth 0 is the root element, which carries no key, so it is passed over.
                    case XmlNodeType.Element:
                        // 配列の場合（rootは記載されないので除外）
                        if (reader.Depth != 0)
                        {
                            // jsonのkey値取得
                            key = reader.Name;
                            // itemがあるときはvalueを格納
                            if (reader.MoveToAttribute("item"))
                            {
                                // A key that is not a valid XML name is mapped to an element
                                // called item whose item attribute holds the real key, so the
                                // attribute value replaces the element name here.
                                key = reader.Value;
                            }
                        }
                        break;
                    // Example: {"mode":"3"} yields the element mode at depth 1, then the text 3,
                    // which stores dictionary["mode"] = "3". A nested object overwrites key with
                    // the inner name, and an element without a text node adds no entry. A repeated
                    // key keeps the value read last.
                    case XmlNodeType.Text:
                        // jsonのvalue値取得
                        dictionary[key] = reader.Value;
                        break;
                }
            }
            // Values are always strings, because only text nodes are stored; numbers and booleans
            // arrive as their JSON text.
            return dictionary;
        }
        #endregion

        #region JSON文字列 → 汎用クラスのList型
        /// <summary>
        /// JSON文字列 → 汎用クラスのList型
        /// </summary>
        /// <typeparam name="T">変換先のクラス（List型のとき）</typeparam>
        /// <param name="jsonStr">JSON文字列</param>
        /// <returns>JSON文字列を変換したインスタンス</returns>
        public static List<T> ConvertJson2EntityList<T>(string jsonStr)
        {
            // The query helpers in this class pass database results through here and then take
            // element [0]. An empty array therefore raises an out-of-range exception in those
            // callers, not here.
            return JsonConvert.DeserializeObject<List<T>>(jsonStr);
        }
        #endregion

        #region JSON文字列 → 汎用クラスの単体型
        /// <summary>
        /// JSON文字列 → 汎用クラスの単体型
        /// </summary>
        /// <typeparam name="T">変換先のクラス（単体型のとき）</typeparam>
        /// <param name="jsonStr">JSON文字列</param>
        /// <returns>JSON文字列を変換したインスタンス</returns>
        public static T ConvertJson2Entity<T>(string jsonStr)
        {
            // Deserialisation follows Newtonsoft.Json's default settings, so JSON members that do
            // not match a property are ignored.
            return JsonConvert.DeserializeObject<T>(jsonStr);
        }
        #endregion

        #region 汎用クラスのList型 →  JSON文字列
        /// <summary>
        /// 汎用クラスのList型 → JSON文字列
        /// </summary>
        /// <typeparam name="T">Listの中身の型</typeparam>
        /// <param name="list">Jsonに変換するList</param>
        /// <returns>JSON文字列</returns>
        public static string ConvertEntityList2Json<T>(List<T> list)
        {
            // The serialised output uses Newtonsoft.Json defaults, with property names as declared
            // on the entity type.
            return JsonConvert.SerializeObject(list);
        }
        #endregion

        #region 単体クラスの型 →  JSON文字列
        /// <summary>
        /// 単体クラスの型 → JSON文字列
        /// </summary>
        /// <typeparam name="T">Entity</typeparam>
        /// <param name="list">Jsonに変換するEntity</param>
        /// <returns>JSON文字列</returns>
        public static string ConvertEntity2Json<T>(T list)
        {
            return JsonConvert.SerializeObject(list);
        }
        #endregion

        #region Dictionary → JSON文字列
        /// <summary>
        /// Dictionary → JSON文字列
        /// </summary>
        /// <param name="dic">Dictionaryクラス</param>
        /// <returns>JSON文字列</returns>
        public static string ConvertDic2Json(Dictionary<string, string> dic)
        {
            // An empty dictionary gives an empty string, not {}, so callers checking for "no data"
            // can test with string.IsNullOrEmpty.
            if (dic.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder jsonStr = new StringBuilder();

            jsonStr.Append("{");

            foreach (KeyValuePair<string, string> item in dic)
            {
                // Keys are inserted as they are, while each value goes through
                // JsonConvert.ToString, which adds the quotes and escapes. Example: key a with
                // value x"y is written as "a": "x\"y",.
                jsonStr.AppendFormat("\"{0}\": {1},", item.Key, JsonConvert.ToString(item.Value));
            }

            // 末尾にある余分な「,」を除去する
            jsonStr.Remove(jsonStr.Length - 1, 1);

            // The closing brace is added only after the trailing comma has been removed. One entry
            // therefore ends as {"a": "x"}, not {"a": "x",}.
            jsonStr.Append("}");

            return jsonStr.ToString();
        }
        #endregion

        #region ファイルフォルダを暗号化
        /// <summary>
        /// ファイルフォルダを暗号化
        /// </summary>
        /// <param name="srcFolder">暗号化対象のファイルフォルダのパス</param>
        /// <param name="dstFolder">保存先フォルダのパス</param>
        /// <param name="password">パスワード</param>
        /// <returns>True:成功 False:失敗</returns>
        public static bool FileEncryptByFolder(string srcFolder, string dstFolder, string password)
        {
            // The destination tree mirrors the source. Each file's full path, with the srcFolder
            // text removed, is appended to dstFolder.
            if (!Directory.Exists(dstFolder))
            {
                Directory.CreateDirectory(dstFolder);
            }

            // Files are encrypted in parallel. An exception in any file surfaces from
            // Parallel.ForEach as an AggregateException, so reaching the return means no file
            // failed.
            Parallel.ForEach(Directory.GetFiles(srcFolder, "*", SearchOption.AllDirectories),
                (filePath) =>
                {
                    // Example: srcFolder C:\src, file C:\src\x\y.txt and dstFolder C:\dst give
                    // C:\dst\x\y.txt. Its Parent, C:\dst\x, is created if missing, and FileEncrypt
                    // writes y.txt into that folder.
                    DirectoryInfo d = new DirectoryInfo(dstFolder + filePath.Replace(srcFolder, ""));
                    string dir = d.Parent.FullName;
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    // FileEncrypt takes a folder and keeps the source file name, which is why the
                    // parent folder is passed here and not d.FullName.
                    FileEncrypt(filePath, dir, password);
                });
            return true;
        }
        #endregion

        #region 暗号化したファイルフォルダを複合化
        /// <summary>
        /// 暗号化したファイルを複合化
        /// </summary>
        /// <param name="srcFolder">複合化対象のファイルフォルダのパス</param>
        /// <param name="dstFolder">保存先フォルダのパス</param>
        /// <param name="password">パスワード</param>
        /// <returns>True:成功 False:失敗</returns>
        public static bool FileDecryptByFolder(string srcFolder, string dstFolder, string password)
        {
            if (!Directory.Exists(dstFolder))
            {
                Directory.CreateDirectory(dstFolder);
            }

            Parallel.ForEach(Directory.GetFiles(srcFolder, "*", SearchOption.AllDirectories),
                (filePath) =>
                {
                    // The target path is built the same way as in FileEncryptByFolder, so an
                    // encrypted tree decrypts back into an identical layout under dstFolder.
                    DirectoryInfo d = new DirectoryInfo(dstFolder + filePath.Replace(srcFolder, ""));
                    string dir = d.Parent.FullName;
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    // FileDecrypt expects a full destination file path, unlike FileEncrypt, so
                    // d.FullName is passed here.
                    FileDecrypt(filePath, d.FullName, password);
                });
            return true;
        }
        #endregion  

        #region ファイルを暗号化
        /// <summary>
        /// ファイルを暗号化
        /// </summary>
        /// <param name="srcFilePath">暗号化対象のファイルのパス</param>
        /// <param name="dstFolderPath">保存先フォルダのパス</param>
        /// <param name="password">パスワード</param>
        /// <returns>True:成功 False:失敗</returns>
        public static bool FileEncrypt(string srcFilePath, string dstFolderPath, string password)
        {
            // The output layout is a 16-byte IV followed by AES-128-CBC ciphertext with PKCS7
            // padding. FileDecrypt reads back exactly this layout.
            byte[] data = new byte[4096];
            using (var dst = new FileStream(Path.Combine(dstFolderPath, Path.GetFileName(srcFilePath)), FileMode.Create, FileAccess.Write))
            using (var aes = new AesManaged())
            {
                aes.BlockSize = 128;
                aes.KeySize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // The key is the first 16 UTF-8 bytes of the password, filled with zeros when the
                // password is shorter and cut off when it is longer. Two passwords that share
                // their first 16 bytes therefore give the same key.
                var rawKey = new byte[16];
                var rawPass = Encoding.UTF8.GetBytes(password);
                for (int i = 0; i < rawKey.Length; i++)
                {
                    if (i < rawPass.Length)
                    {
                        rawKey[i] = rawPass[i];
                    }
                    else
                    {
                        rawKey[i] = 0x00;
                    }
                }
                aes.Key = rawKey;
                var iv = new byte[16];
                // A new random IV for each file means encrypting the same file twice gives
                // different output.
                new RNGCryptoServiceProvider().GetNonZeroBytes(iv);
                aes.IV = iv;
                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using (var cs = new CryptoStream(dst, encryptor, CryptoStreamMode.Write))
                {
                    // The IV is written directly to the file stream before any data passes through
                    // the CryptoStream, so it sits unencrypted at offset 0.
                    dst.Write(iv, 0, 16);
                    using (var src = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read))
                    {
                        int read;
                        // Disposing the CryptoStream writes the final padded block and closes dst.
                        // Example: a 20-byte file becomes 16 bytes of IV plus 32 bytes of
                        // ciphertext, 48 in total. An empty file still yields one 16-byte padding
                        // block.
                        while ((read = src.Read(data, 0, 4096)) > 0)
                        {
                            cs.Write(data, 0, read);
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region ファイルを複合化
        /// <summary>
        /// ファイルを複合化
        /// </summary>
        /// <param name="srcFilePath">複合化対象のファイルのパス</param>
        /// <param name="dstFilePath">保存先ファイルのパス</param>
        /// <param name="password">パスワード</param>
        /// <returns>True:成功 False:失敗</returns>
        public static bool FileDecrypt(string srcFilePath, string dstFilePath, string password)
        {
            byte[] data = new byte[4096];
            // The destination is created or truncated before anything is checked, so a failure
            // later on leaves a partial or empty file behind.
            using (var dst = new FileStream(dstFilePath, FileMode.Create, FileAccess.Write))
            using (var src = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read))
            using (var aes = new AesManaged())
            {
                aes.BlockSize = 128;
                aes.KeySize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                var rawKey = new byte[16];
                var rawPass = Encoding.UTF8.GetBytes(password);
                for (int i = 0; i < rawKey.Length; i++)
                {
                    if (i < rawPass.Length)
                    {
                        rawKey[i] = rawPass[i];
                    }
                    else
                    {
                        rawKey[i] = 0x00;
                    }
                }
                aes.Key = rawKey;
                var iv = new byte[16];
                // The first 16 bytes are taken as the IV, and everything after them is treated as
                // ciphertext.
                src.Read(iv, 0, 16);
                aes.IV = iv;
                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using (var cs = new CryptoStream(src, decryptor, CryptoStreamMode.Read))
                {
                    int read;
                    // Padding is checked when the last block is read. A wrong password normally
                    // fails there with a CryptographicException, after the earlier blocks have
                    // already been written to dst.
                    while ((read = cs.Read(data, 0, 4096)) > 0)
                    {
                        dst.Write(data, 0, read);
                        // Flushing each chunk pushes decrypted data to disk as it is produced, not
                        // only when dst is disposed.
                        dst.Flush();
                    }
                }
            }
            return true;
        }
        #endregion

        #region 基本設定を取得
        /// <summary>
        /// 基本設定を取得
        /// </summary>
        /// <returns>基本設定インスタンス</returns>
        public static CommonInfo GetCommonInfo()
        {
            CommonInfo ret;

            // In PF_MODE_PC a fixed setting built in memory is returned and the database is never
            // read. History is off, mode is 2, terminal type is 1 and unapproved content is shown.
            if (GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)
            {
                ret = new CommonInfo();
                ret.Mode = 2;
                ret.HistoryType = (int)PFConstants.HistoryTypes.No;
                ret.TerminalType = 1;
                ret.DisplayUnapprovedContent = 1;
            }
            else
            {
                // Otherwise the full column set is queried and its first row is used. An empty
                // t_common_setting table makes the indexer throw.
                ret = ConvertJson2EntityList<CommonInfo>(GetCommonInfo(true))[0];
            }

            return ret;
        }
        /// <summary>
        /// 基本設定取得
        /// </summary>
        /// <param name="isFull">全件取得フラグ true:t_common_setting全件取得 false:共通部分のみ</param>
        /// <returns></returns>
        public static string GetCommonInfo(bool isFull)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT ");
            sbSql.AppendLine("  mode");
            sbSql.AppendLine(" ,grade");
            sbSql.AppendLine(" ,class");
            sbSql.AppendLine(" ,number");
            sbSql.AppendLine(" ,history_type");
            sbSql.AppendLine(" ,history_save_type");
            sbSql.AppendLine(" ,history_save_path");
            sbSql.AppendLine(" ,terminal_type");
            sbSql.AppendLine(" ,teacher_terminal_type");
            sbSql.AppendLine(" ,user_change_type");
            sbSql.AppendLine(" ,use_place_type");
            sbSql.AppendLine(" ,nendo");
            // The full form adds the columns that the CommonInfo overload above deserialises;
            // callers that need only the shared fields pass false.
            if (isFull)
            {
                sbSql.AppendLine(" ,display_unapproved_content");
                sbSql.AppendLine(" ,app_setting_auth_code");
                sbSql.AppendLine(" ,teacher_mode_auth_code");
                sbSql.AppendLine(" ,learning_history_local_capacity");
                sbSql.AppendLine(" ,pelbenia_sensei_install_path");
                sbSql.AppendLine(" ,install_key");
                sbSql.AppendLine(" ,yearly_update_notification_flg");
                sbSql.AppendLine(" ,del_flg");
                sbSql.AppendLine(" ,create_datetime");
                sbSql.AppendLine(" ,update_datetime");
            }
            sbSql.AppendLine(" FROM t_common_setting");

            // The SQL has no WHERE clause, so every row of t_common_setting comes back. Callers
            // rely on the table holding a single row.
            return DBUtil.ExecuteQuery(GetSystemDbConnection(), sbSql.ToString(), null);
        }
        #endregion

        #region コンテンツIDからディスクIDを取得する
        /// <summary>
        /// コンテンツIDからディスクIDを取得する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <returns></returns>
        public static string GetDiscId(string contentId, string grade)
        {
            List<DbParameter> paramList = new List<DbParameter>();

            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT ");
            // DISTINCT collapses rows that share a disc_id, so several rows for one disc count as
            // a single match below.
            sbSql.AppendLine("  DISTINCT t1.disc_id ");
            sbSql.AppendLine("FROM");
            sbSql.AppendLine(" t_content_setting t1");
            sbSql.AppendLine("WHERE");
            sbSql.AppendLine(" t1.content_id = ?");

            paramList.Add(new SqlParameter { ParameterName = "content_id", DbType = DbType.String, Value = contentId });

            // An empty grade, or "0", means all grades, so no grade filter is added. The
            // parameters are added in the same order as the ? placeholders.
            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                sbSql.AppendLine(" AND t1.grade = ?");

                paramList.Add(new SqlParameter { ParameterName = "grade", DbType = DbType.String, Value = grade });
            }

            var jsonStr = DBUtil.ExecuteQuery(GetSystemDbConnection(), sbSql.ToString(), paramList);
            string ret = string.Empty;

            if (!string.IsNullOrEmpty(jsonStr))
            {
                var list = CommonUtil.ConvertJson2EntityList<ContentSetting>(jsonStr);

                // A disc ID is returned only when exactly one distinct disc matches. No match and
                // several matches both give an empty string.
                if (list.Count == 1)
                {
                    ret = list[0].DiscId;
                }
            }

            return ret;
        }
        #endregion

        #region XMLファイルをクラスに変換する
        /// <summary>
        /// XMLファイルをクラスに変換する
        /// </summary>
        /// <typeparam name="T">クラス</typeparam>
        /// <param name="path">読み込むxmlのパス</param>
        /// <returns></returns>
        public static T ReadXmlFile<T>(string path)
        {
            T ret;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // XmlSerializer maps the XML elements onto the public members of T. A file whose
                // root element does not match T throws InvalidOperationException.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                ret = (T)serializer.Deserialize(stream);
            }
            return ret;
        }
        #endregion

        #region プラットフォーム設定ファイルを取得
        /// <summary>
        /// プラットフォーム設定ファイルを取得
        /// </summary>
        /// <param name="isRefresh">キャッシュを無視するかどうか</param>
        /// <returns>プラットフォーム設定ファイルのインスタンス</returns>
        public static PlatformSetting GetPlatformSetting(bool isRefresh = false)
        {
            // プラットフォーム設定を取得する
            if (isRefresh || (platformSetting == null))
            {
                // The file is read once and then cached. After the XML has been rewritten,
                // WriteAppDataPath calls this with isRefresh true so that the new AppData path is
                // picked up.
                platformSetting = ReadXmlFile<PlatformSetting>(GetFullPathForPF("..\\..\\Xml\\platform-setting.xml"));
            }

            return platformSetting;
        }
        #endregion

        #region 呼び出し元メソッドの取得
        /// <summary>
        /// 呼び出し元メソッドの取得
        /// </summary>
        /// <returns>クラスフルネーム＋呼び出し元メソッド名</returns>
        [DynamicSecurityMethod]
        public static string GetCallerMethod(int prevCount)
        {
            // Frame 0 is this method, 1 is its direct caller, and so on. For example, prevCount 2
            // names the caller's caller in the form Namespace.Class.Method.
            var sf = new StackFrame(prevCount);
            var mb = sf.GetMethod();
            return string.Format("{0}.{1}", mb.DeclaringType.FullName, mb.Name);
        }
        #endregion

        #region 相対パスを絶対パスに変換する
        /// <summary>
        /// PFが配置しているフォルダからの相対パスを絶対パスに変換する
        /// </summary>
        /// <param name="path">相対パス</param>
        /// <returns>絶対パス</returns>
        public static string GetFullPathForPF(string path)
        {
            // Resolution is relative to the executable's folder. With PF.exe in
            // D:\App\bin\Release, ..\..\Xml\a.xml becomes D:\App\Xml\a.xml. An absolute argument
            // comes back as that same path.
            Uri currentFilePath = new Uri(new Uri(Application.ExecutablePath), path);
            return currentFilePath.LocalPath;
        }
        #endregion

        #region 起動モードの取得
        /// <summary>
        /// 起動モードの取得
        /// </summary>
        /// <returns>起動モードの値。1:通常,2:ROM起動</returns>
        public static int GetStartupMode()
        {
            // 0 means the mode has not been worked out yet. The result is then cached, so drives
            // attached or removed later do not change the mode.
            if (startupMode == 0)
            {
                // 通常起動
                startupMode = 1;

                // ROM起動かどうか
                // 実行ファイルがCD-ROMドライブ上にある場合はROM起動とする。

                string drive = Directory.GetDirectoryRoot(Application.ExecutablePath);
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo di in drives)
                {
                    if (di.DriveType == DriveType.CDRom && di.IsReady)
                    {
                        // Directory roots and drive names have the same form. An executable at
                        // D:\PF\PF.exe has the root D:\, so a ready CD-ROM drive named D:\ sets
                        // the mode to 2.
                        if (di.Name == drive)
                        {
                            startupMode = 2;
                        }
                    }
                }
            }

            return startupMode;
        }
        #endregion

        #region Flash設定ファイル作成
        /// <summary>
        /// Flash設定ファイル作成
        /// </summary>
        /// <returns></returns>
        public static bool CreateFlashTrustFile()
        {
            // The trust file goes into the player's trust folder under the roaming application
            // data of the current user, and the folder is created when missing.
            string flashFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Macromedia\Flash Player\#Security\FlashPlayerTrust");
            string flashFilePath = Path.Combine(flashFolderPath, "PF.cfg");

            if (!Directory.Exists(flashFolderPath))
            {
                Directory.CreateDirectory(flashFolderPath);
            }

            // The file is rewritten each time, with one line per drive root, such as C:\ and D:\,
            // for every drive present at that moment.
            using (StreamWriter writeCfg = new StreamWriter(flashFilePath, false, Encoding.UTF8))
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    writeCfg.WriteLine(drive.RootDirectory);
                }
            }

            return true;
        }
        #endregion

        #region Flash設定ファイル削除
        /// <summary>
        /// Flash設定ファイル削除
        /// </summary>
        /// <returns></returns>
        public static bool DeleteFlashTrustFile()
        {
            string flashFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Macromedia\Flash Player\#Security\FlashPlayerTrust");
            string flashFilePath = Path.Combine(flashFolderPath, "PF.cfg");

            // File.Delete ignores a missing file but throws when the folder itself is absent.
            // SetBrowserFinishMode catches that exception.
            File.Delete(flashFilePath);

            return true;
        }
        #endregion

        #region コンテンツマスタを取得する
        /// <summary>
        /// コンテンツマスタを取得する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <returns></returns>
        public static ContentSetting GetContentSetting(string contentId, string grade)
        {
            List<DbParameter> paramList = new List<DbParameter>();

            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT ");
            sbSql.AppendLine(" * ");
            sbSql.AppendLine("FROM");
            sbSql.AppendLine(" t_content_setting ");
            sbSql.AppendLine("WHERE");
            sbSql.AppendLine(" content_id = ?");

            paramList.Add(new SqlParameter { ParameterName = "content_id", DbType = DbType.String, Value = contentId });

            // The grade filter is added only for a grade other than empty or "0", following the
            // same rule as GetDiscId.
            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                sbSql.AppendLine(" AND");
                sbSql.AppendLine(" grade = ?");

                paramList.Add(new SqlParameter { ParameterName = "grade", DbType = DbType.Int32, Value = grade });
            }

            var jsonStr = DBUtil.ExecuteQuery(GetSystemDbConnection(), sbSql.ToString(), paramList);

            // The first matching row is returned. No matching row makes the indexer throw.
            return CommonUtil.ConvertJson2EntityList<ContentSetting>(jsonStr)[0];  //JSON文字列→t_content_settingに変換
        }
        #endregion
    
        #region 試用期間取得
        /// <summary>
        /// 試用期間取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <returns></returns>
        public static ContentSetting GetUseTrialFlg(string contentId, string grade)
        {
            List<DbParameter> paramList = new List<DbParameter>();

            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT ");
            sbSql.AppendLine(" use_trial_flg ");
            sbSql.AppendLine("FROM ");
            sbSql.AppendLine(" t_trial ");
            sbSql.AppendLine("WHERE ");
            sbSql.AppendLine(" content_id = ? ");

            paramList.Add(new SqlParameter { ParameterName = "content_id", DbType = DbType.String, Value = contentId });

            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                sbSql.AppendLine("AND ");
                sbSql.AppendLine(" grade = ? ");

                paramList.Add(new SqlParameter { ParameterName = "grade", DbType = DbType.Int32, Value = grade });
            }

            // Sorting descending puts the row with the highest use_trial_flg first, so a content
            // that has any trial row set to a higher flag reports that value.
            sbSql.AppendLine("ORDER BY use_trial_flg DESC ");

            var jsonStr = DBUtil.ExecuteQuery(GetSystemDbConnection(), sbSql.ToString(), paramList);
            ContentSetting ret;

            // Only use_trial_flg is selected, so the returned ContentSetting carries just that one
            // field. No matching row makes the indexer throw.
            ret = CommonUtil.ConvertJson2EntityList<ContentSetting>(jsonStr)[0];
            return ret;
        }
        #endregion

        #region ひまわりポケットコンテンツ格納先ディレクトリのベースパスを取得する
        /// <summary>
        /// ひまわりポケットコンテンツ格納先ディレクトリのベースパスを取得する
        /// </summary>
        /// <returns></returns>
        public static string GetPfContentInstallPath()
        {
            // Resolves to the ContentList folder three levels above the executable's folder. The
            // trailing separator is then removed, so ...\ContentList\ becomes ...\ContentList.
            string result = GetFullPathForPF(@"..\..\..\ContentList\");
            return result.Remove(result.Length - 1, 1);
        }
        #endregion

        #region サブコンテンツフォルダのベースパスを取得する
        /// <summary>
        /// サブコンテンツフォルダのベースパスを取得する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns></returns>
        public static string GetPfSubContentInstallPath(string contentId)
        {
            // The resolved path still contains {0}, which string.Format replaces with the content
            // ID. Content A1 gives ...\ContentList\A1\Contents\SubContents, without the trailing
            // separator.
            string result = string.Format(GetFullPathForPF(@"..\..\..\ContentList\{0}\Contents\SubContents\"), contentId);
            return result.Remove(result.Length - 1, 1);
        }
        #endregion

        #region レジストリ取得
        /// <summary>
        /// レジストリ取得
        /// </summary>
        /// <param name="key">HKEY_LOCAL_MACHINE等</param>
        /// <param name="subKey">レジストリ相対パス</param>
        /// <param name="name">レジストリ名</param>
        /// <returns>レジストリ値</returns>
        public static string GetRegistryKey(RegistryKey key, string subKey, string name)
        {
            using RegistryKey openedKey = key.OpenSubKey(subKey);
            // A missing subkey and a missing value both give an empty string, so callers cannot
            // tell those two cases apart.
            if (openedKey == null)
            {
                return string.Empty;
            }

            // A value that is present is converted with ToString, so DWORD or multi-string values
            // come back as their .NET string form.
            return openedKey.GetValue(name, string.Empty).ToString();
        }
        #endregion

        #region update.sqlファイルを生成する
        /// <summary>
        /// update.sqlファイルを生成する。
        /// </summary>
        /// <param name="contentSettingStatus">インストール済み情報</param>
        public static void WriteTempFolderSql(List<ContentSetting> contentSettingStatus)
        {
            //正式版-応急対応 保存フォルダはユーザーのローカルデータフォルダを使う
            string tmppath = System.IO.Path.Combine(GetAppDataDefaultUser(), "tmp\\");

            if (!System.IO.Directory.Exists(tmppath))
            {
                System.IO.Directory.CreateDirectory(tmppath);
            }

            // The whole script is built in memory and written at the end as one Shift_JIS line,
            // replacing any earlier update.sql.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(tmppath + "update.sql", false, System.Text.Encoding.GetEncoding("Shift_JIS"));
            double sizeValue = 0;
            string sqlString = "";

            foreach (ContentSetting contentSettingRow in contentSettingStatus)
            {
                // Looks up the authentication code for this content and grade. Rows whose type is
                // 2 are excluded by CheckAuthenticationType.
                string authJson = CheckAuthenticationType(contentSettingRow.ContentId, contentSettingRow.Grade.ToString());

                //教科別教材にて学年限定になっていた場合は全学年のインストール情報を参照
                if (string.IsNullOrEmpty(authJson))
                {
                    // Grade "0" drops the grade filter in CheckAuthenticationType, so a row
                    // registered for another grade of the same content is found.
                    authJson = CheckAuthenticationType(contentSettingRow.ContentId, "0");
                }
                // The first returned row supplies auth_code. If neither lookup returned a row, the
                // indexing fails here and the update.sql file created above stays empty.
                MrelContentAuthCode authentification = CommonUtil.ConvertJson2EntityList<MrelContentAuthCode>(authJson)[0];
                // Text values pass through EscapeSqlValue, which doubles single quotes. Numeric
                // values such as content_size and the flags are written as they are.
                sqlString += "Update t_content_setting SET "
                    + "material_id = '" + EscapeSqlValue(contentSettingRow.MaterialId) + "' "
                    + ",standard_id = '" + EscapeSqlValue(contentSettingRow.StandardId) + "'"
                    + ",authentication_flg = 1"
                    + ", install_flg = 1"
                    + ",content_size =" + sizeValue.ToString() + " "
                    + ",auth_code = '" + EscapeSqlValue(authentification.AuthenticationCode) + "'";

                // A null StartupPath also passes this check, and EscapeSqlValue turns it into '',
                // so startup_path is then set to an empty string. Only a value that is exactly
                // string.Empty skips the column.
                if (contentSettingRow.StartupPath != string.Empty)
                {
                    sqlString += ", startup_path = '" + EscapeSqlValue(contentSettingRow.StartupPath) + "' ";
                }
                if (contentSettingRow.ContentRootPath != string.Empty)
                {
                    sqlString += ", content_root_path = '" + EscapeSqlValue(contentSettingRow.ContentRootPath) + "' ";
                }

                // Rows with multi-grade install are matched on content ID and disc ID, and all
                // other rows on content ID and grade.
                if (contentSettingRow.MultiGradeInstallFlg == 1)
                {
                    //複数学年インストールの場合wherecontent_id & disc_idを使用する。
                    sqlString += ":WHERE content_id = '" + EscapeSqlValue(contentSettingRow.ContentId) + "' AND disc_id = '" + EscapeSqlValue(contentSettingRow.DiscId) + "';";
                }
                else
                {
                    sqlString += ":WHERE content_id = '" + EscapeSqlValue(contentSettingRow.ContentId) + "' AND grade = " + contentSettingRow.Grade + ";";
                }

            }
            sw.WriteLine(sqlString.ToString());
            sw.Close();
        }

        /// <summary>
        /// SQLの文字列リテラルに埋め込む値の単一引用符をエスケープする
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>エスケープした文字列</returns>
        private static string EscapeSqlValue(object value)
        {
            // null becomes an empty string, and every ' is doubled. Example: it's becomes it''s,
            // which ends the SQL literal only at the closing quote.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }
        #endregion

        #region ロム起動（オンライン）のフォルダ情報を取得する
        /// <summary>
        /// ロム起動（オンライン）のフォルダ情報を取得する。
        /// </summary>
        public static void WriteTempFolderOnline()
        {
            // ディスクIDリストを保存するtxtファイル
            string tmppath = System.IO.Path.Combine(GetAppDataDefaultUser(), "tmp\\");
            // Tmpフォルダがあるかどうかをチェック
            if (!System.IO.Directory.Exists(tmppath))
            {
                System.IO.Directory.CreateDirectory(tmppath);
            }

            string diskFilePath = tmppath + "installContent.txt";
            //ファイルが無い(ゼロバイト)時は、続行はしませんメッセージがでて終了になるため対策
            string diskChars = string.Empty;
            // Lines are joined without any separator. A file holding A| on one line and B on the
            // next reads as A|B.
            if (File.Exists(diskFilePath))
            {
                StreamReader diskReader = new StreamReader(diskFilePath, Encoding.GetEncoding("Shift_JIS"));
                while (diskReader.Peek() >= 0)
                {
                    diskChars = diskChars + diskReader.ReadLine();
                }
                diskReader.Dispose();
            }

            // When the file is missing or empty, the array keeps two null slots, so both lookups
            // below run with a null disc ID.
            string[] diskArray = new string[2];

            //[0]=432VH34A　[1]=432VH34A,3VHBC67b
            if (diskChars.Length > 0)
            {
                // Example: A|B gives [A, B] and writes both output files. A single ID without '|'
                // gives a one-element array, so only the first file is written.
                diskArray = diskChars.Split('|');
            }

            // ロム起動（オンライン）の場合は、WebStartupPathを取得して、romOnlineInstall.txtに出力する。
            string diskId = diskArray[0];
            using StreamWriter m_sw2 = new StreamWriter(tmppath + "romOnlineInstall.txt", false, Encoding.GetEncoding("shift_jis"));
            // The result of IndexLogic is parsed as a JSON list, and the WebStartupPath of its
            // first entry is written. No matching content makes the indexer throw.
            List<ContentSetting> contentArray = CommonUtil.ConvertJson2Entity<List<ContentSetting>>(IndexLogic.GetContentInfoForDiscId(diskId));
            m_sw2.WriteLine(String.Format(contentArray[0].WebStartupPath));
            m_sw2.Close();

            //ディスクを2枚持っているかどうか
            if (diskArray.Length > 1)
            {
                // The second disc is handled the same way, but its path goes to a separate
                // romOnlineInstall2.txt.
                string diskId2 = diskArray[1];

                using StreamWriter m_sw3 = new StreamWriter(tmppath + "romOnlineInstall2.txt", false, Encoding.GetEncoding("shift_jis"));
                List<ContentSetting> contentArray2 = CommonUtil.ConvertJson2Entity<List<ContentSetting>>(IndexLogic.GetContentInfoForDiscId(diskId2));
                m_sw3.WriteLine(String.Format(contentArray2[0].WebStartupPath));
                m_sw3.Close();
            }
        }
        #endregion

        #region ロム起動（設定）のフォルダ情報を取得する
        /// <summary>
        /// ロム起動（設定）のフォルダ情報を書き込む。
        /// </summary>
        public static void WriteSettingPathFile(string startPath, string xmlPath, string discId)
        {
            // ディスクIDリストを保存するtxtファイル
            string tmppath = System.IO.Path.Combine(GetAppDataDefaultUser(), "tmp\\");
            // Tmpフォルダがあるかどうかをチェック
            if (!System.IO.Directory.Exists(tmppath))
            {
                System.IO.Directory.CreateDirectory(tmppath);
            }
            // Writes a single Shift_JIS line of the form startPath,xmlPath,discId, for example
            // a,b,c, replacing any earlier contents of the file.
            StreamWriter m_sw = new StreamWriter(tmppath + "PelbeniaSettingPath.txt", false, Encoding.GetEncoding("shift_jis"));

            m_sw.WriteLine(string.Format("{0},{1},{2}", startPath, xmlPath, discId));
            m_sw.Close();
        }
        #endregion

        #region ひまわりポケットのインストールチェック。
        /// <summary>
        /// ひまわりポケットのインストールチェック。
        /// </summary>
        /// <returns></returns>
        public static bool CheckPFRegistry()
        {
            // This check runs only in PF_MODE_PC. Each uninstall entry under HKEY_LOCAL_MACHINE is
            // examined for a DisplayName equal to appname.
            if(CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)
            {
                // アンインストール一覧を出力
                String regpath_u = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                String appname = "ひまわりポケット";
                using RegistryKey regkey = Registry.LocalMachine.OpenSubKey(regpath_u, false);
                if(regkey != null)
                {
                    foreach (String name in regkey.GetSubKeyNames())
                    {
                        using RegistryKey subKey = Registry.LocalMachine.OpenSubKey(regpath_u+"\\"+name, false);
                        if (subKey.GetValue("DisplayName") != null && subKey.GetValue("DisplayName").ToString() == appname)
                        {
                            // Application.Exit only asks the message loops to close and then
                            // returns. false is returned afterwards, so the caller has to stop its
                            // own work.
                            MessageBox.Show("前年度版のひまわりポケットがインストールされている場合は、オンラインで年度更新していただくか，前年度版のひまわりポケットを削除してから，再度ROMからの起動をお試しください。" + Environment.NewLine + "当年度のひまわりポケットをインストールしている場合は、インストール済みの「ひまわりポケット」を起動して、コンテンツを追加してください。", "確認");
                            Application.Exit();
                            return false;

                        }
                    }
                }
            }
            // When no entry matches, or the startup mode is any other, startup may continue.
            return true;
        }
        #endregion

        #region フォルダ内に保存されているファイルの合計サイズを取得する
        /// <summary>
        /// フォルダ内に保存されているファイルの合計サイズを取得する
        /// </summary>
        /// <param name="dirInfo">フォルダ情報</param>
        /// <returns>合計サイズ(byte)</returns>
        public static long GetDirectorySize(System.IO.DirectoryInfo dirInfo)
        {
            // Sums file lengths recursively. A folder holding 100 bytes plus a subfolder holding
            // 50 bytes returns 150. Unreadable folders throw, and nothing is caught here.
            long size = 0;

            foreach (System.IO.FileInfo fi in dirInfo.GetFiles())
            {
                size += fi.Length;
            }

            foreach (System.IO.DirectoryInfo di in dirInfo.GetDirectories())
            {
                size += GetDirectorySize(di);
            }

            return size;
        }
        #endregion

        #region 指定したパスのテキストを読み込み、戻り値として返す
        /// <summary>
        /// 指定したパスのテキストを読み込み、戻り値として返す
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <returns>ファイルの内容</returns>
        public static string ReadTextFile(string path)
        {
            string hogeFile = string.Empty;

            // new Uri needs an absolute path or a URL, so a relative path throws
            // UriFormatException.
            Uri uri = new Uri(path);
            string filepath = string.Empty;

            // Paths starting with http are downloaded into the tmp2 folder under the AppData root,
            // keeping their file name, and that copy is read.
            if (IsWebApp(path))
            {
                string saveFolder = System.IO.Path.Combine(GetAppDataDefaultUser(), "tmp2");
                if (!Directory.Exists(saveFolder))
                {
                    Directory.CreateDirectory(saveFolder);
                }
                filepath = System.IO.Path.Combine(saveFolder, System.IO.Path.GetFileName(path) );
                (new ContentsManager()).DownloadFile(path, filepath, false);
            }
            else
            {
                filepath = uri.LocalPath + Uri.UnescapeDataString(uri.Fragment);
            }

            // The file is always decoded as UTF-8, whatever its actual encoding.
            using (StreamReader sr = new StreamReader(filepath, Encoding.UTF8))
            {
                hogeFile = sr.ReadToEnd();
                sr.Close();
            }

            return hogeFile;
        }

        #endregion

        #region zipファイルを読み込む
        /// <summary>
        /// zipファイルを読み込む
        /// </summary>
        /// <param name="jsonParam">jsonで送信されたパラメータ</param>
        /// <returns>読み込んだファイルの中身</returns>
        public static string ReadTextFromZipFile(string jsonParam)
        {
            string ret = string.Empty;

            // Json文字列 → ReadZipTextParam型へ変換
            ReadZipTextParam param = ConvertJson2Entity<ReadZipTextParam>(jsonParam);

            // 各指定値が存在しない場合、初期値を挿入
            if (String.IsNullOrEmpty(param.EncryptType)) { param.EncryptType = ((int)PFConstants.ENCRYPT_TYPE.DEFAULT).ToString(); }
            // Missing values fall back to no encryption, UTF-8 and data.txt, so a bare {} is
            // accepted as the parameter.
            if (String.IsNullOrEmpty(param.EncodeType)) { param.EncodeType = ((int)PFConstants.ENCODING_TYPE.UTF8).ToString(); }
            if (String.IsNullOrEmpty(param.FileName)) { param.FileName = "data.txt"; }

            //ファイルを開くダイアログを指定して読み込むファイルを選択する。
            using OpenFileDialog of = new OpenFileDialog();
            //初期ファイル名を指定する
            of.FileName = "";
            //ダイアログのフィルタを設定する
            of.Filter = "圧縮ファイル(*.zip;)|*.zip";
            //ダイアログのタイトルを指定する
            of.Title = "読み込むファイルを選択してください";
            //ダイアログを表示する前に現在のディレクトリを復元する
            of.RestoreDirectory = true;
            //存在しないファイルの名前が指定されたとき警告を表示しない
            of.CheckFileExists = false;

            // Cancelling leaves ret empty. CheckFileExists is off, so a typed name that does not
            // exist goes on to ZipFile.Read.
            if (of.ShowDialog() == DialogResult.OK)
            {
                // Every entry is extracted into the tmp2 folder under the AppData root, and files
                // already there with the same name are overwritten without a prompt.
                string extractPath = System.IO.Path.Combine(GetAppDataDefaultUser(), "tmp2");

                using (ZipFile zip = ZipFile.Read(of.FileName))
                {
                    string password = string.Empty;
                    // EncryptType must parse as an integer. A value outside the three cases leaves
                    // password empty, so the entries are read without a password.
                    switch (int.Parse(param.EncryptType))
                    {
                        case (int)PFConstants.ENCRYPT_TYPE.DEFAULT:
                            // No Operation
                            break;
                        case (int)PFConstants.ENCRYPT_TYPE.ORIGINAL:
                            password = "<ZIP_PASSWORD>";
                            break;
                        case (int)PFConstants.ENCRYPT_TYPE.USER_DEFINED:
                            password = param.Password;
                            break;
                    }

                    // The password is set on the archive before extraction, so it is applied to
                    // every encrypted entry.
                    if (!String.IsNullOrEmpty(password))
                    {
                        zip.Password = password;
                        zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                    }

                    foreach (ZipEntry entry in zip)
                    {
                        // 展開先フォルダの外を指すエントリは展開しない
                        if (!IsPathInFolder(System.IO.Path.Combine(extractPath, entry.FileName), extractPath))
                        {
                            // An entry such as ..\x.txt resolves outside tmp2, so it is skipped
                            // and not extracted.
                            continue;
                        }
                        entry.Extract(extractPath, ExtractExistingFileAction.OverwriteSilently);
                    }
                }

                // param.FileName is taken relative to the extraction folder. A name that leaves
                // it, like ..\a.txt, fails the check below and ret stays empty.
                string readFilePath = System.IO.Path.Combine(extractPath, param.FileName);

                of.Dispose();

                if (IsPathInFolder(readFilePath, extractPath))
                {
                    ret = ReadTextFile(readFilePath);
                }
            }

            return ret;
        }

        /// <summary>
        /// 指定したパスが指定フォルダ配下にあるかどうかを判定する
        /// </summary>
        /// <param name="path">判定するパス</param>
        /// <param name="folder">基準フォルダ</param>
        /// <returns>true:フォルダ配下 false:フォルダ外</returns>
        internal static bool IsPathInFolder(string path, string folder)
        {
            // Both paths are normalised with GetFullPath, so .. segments are resolved before they
            // are compared.
            string baseFolder = Path.GetFullPath(folder);
            // The trailing separator stops a sibling folder from matching by prefix. C:\tmp2x\a is
            // not inside C:\tmp2, because C:\tmp2\ is the prefix that is tested.
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case, so C:\TMP2\a and c:\tmp2\a are both counted as inside.
            return Path.GetFullPath(path).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region プラットフォーム設定ファイルのAppDataの場所を取得
        /// <summary>
        /// プラットフォーム設定ファイルのAppDataの場所を取得
        /// </summary>
        /// <returns>プラットフォーム設定ファイルに記載のAppDataの場所を返す</returns>
        public static string GetAppDataDefaultUser()
        {
            // The value comes from the cached platform setting. It changes only after
            // GetPlatformSetting(true) has reloaded the file.
            string appDataPath = GetPlatformSetting(false).AppDataSavePath;

            if (string.IsNullOrEmpty(appDataPath))
            {
                // Falls back to the public roaming folder on the drive of the user profile.
                // Substring(0, 3) keeps D:\ from D:\Users\x, giving
                // D:\Users\Public\AppData\Roaming\ followed by a fixed folder name.
                appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3), @"Users\Public\AppData\Roaming\", "HimaPoke");
            }

            return appDataPath;
        }
        #endregion

        #region インストール先に事前に作るファイルの配置
        /// <summary>
        /// インストール先に事前に作るファイルの配置
        /// </summary>
        public static void CopyPFUseFile()
        {
            //ROM起動中は行わない
            if (CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)
            {
                // In PF_MODE_PC nothing is copied, and the databases are opened from beside the
                // executable instead.
                return;
            }
            // The Database folder is created first, because File.Copy needs its destination folder
            // to exist already.
            string dbPath = Path.Combine(GetAppDataDefaultUser(), @"Database\");
            if (!Directory.Exists(dbPath))
            {
                Directory.CreateDirectory(dbPath);
            }
            string corePath = Path.Combine(GetAppDataDefaultUser(), "Database\\kbnCore.db");
            // Each template is copied only when it is missing, so databases already in the
            // per-user folder are never overwritten.
            if (!File.Exists(corePath))
            {
                File.Copy(GetFullPathForPF("..\\..\\Database\\kbnCore.db"), corePath);
            }
            string historyPath = Path.Combine(GetAppDataDefaultUser(), "Database\\kbnHistory.db");
            if (!File.Exists(historyPath))
            {
                File.Copy(GetFullPathForPF("..\\..\\Database\\kbnHistory.db"), historyPath);
            }
            string versionPath = Path.Combine(GetAppDataDefaultUser(), "Database\\kbnLocalVersion.db");
            if (!File.Exists(versionPath))
            {
                File.Copy(GetFullPathForPF("..\\..\\Database\\kbnLocalVersion.db"), versionPath);
            }
        }
        #endregion

        #region プラットフォーム設定ファイルにAppDataの場所をフルパスで記載
        /// <summary>
        /// プラットフォーム設定ファイルにAppDataの場所をフルパスで記載
        /// </summary>
        public static void WriteAppDataPath()
        {
            //ROM起動中は行わない
            if (CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)
            {
                return;
            }
            string filePath = GetFullPathForPF("..\\..\\Xml\\platform-setting.xml");
            string text = CommonUtil.ReadTextFile(filePath);
            // The XML is edited as plain text. start points just past the opening tag, so
            // <appDataSavePath>D:\old</appDataSavePath> gives oldpath D:\old. A file without that
            // element makes IndexOf return -1, and Substring then throws.
            int start = text.IndexOf("<appDataSavePath>") + "<appDataSavePath>".Length;
            int end = text.IndexOf("</appDataSavePath>");
            string oldpath = text.Substring(start,  end - start);
            // The new value comes from the marker-file detection in GetAppDataPath, not from the
            // current setting.
            string newPath = GetAppDataPath();


            //システム内パスが正しかったら何もしない
            if (oldpath == newPath)
            {
                return;
            }
            // Only the text between the two tags is replaced, so the rest of the file keeps its
            // exact formatting.
            string str =text.Substring(0, start) + newPath + text.Substring(text.IndexOf("</appDataSavePath>"));
            

            //ファイルの属性を取得
            System.IO.FileAttributes attributes = System.IO.File.GetAttributes(filePath);
            //読み取り専用属性を外す
                System.IO.File.SetAttributes(filePath, attributes & ~System.IO.FileAttributes.ReadOnly);

            //Xmlファイルにフルパスで書き込み


            SaveTextFile(filePath, str); GetPlatformSetting(true);

            
        }
        #endregion

        #region 最新のAppDataフォルダの場所を取得
        /// <summary>
        /// 最新のAppDataフォルダの場所を取得
        /// </summary>
        /// <returns>最新のAppDataフォルダの場所を返す</returns>
        public static string GetAppDataPath()
        {
            string ret = string.Empty;
            //コピーが1回でもされていたらUsersフォルダのAppDataのはず
            //ROM起動でも考慮して、一つ上の階層を見に行く
            if (File.Exists(Path.Combine(GetFullPathForPF("..\\..\\"), "tmp\\CopyComplete.txt")))
            {
                // Both marker files live in tmp under the folder two levels above the executable.
                // Finding either one makes that folder, with its trailing separator, the data
                // root.
                ret = GetFullPathForPF("..\\..\\");
            }
            //最初期のインストールの時はCompleteファイルはtmp下になる
            else if (File.Exists(Path.Combine(GetFullPathForPF("..\\..\\"), "tmp\\InstallComplete.txt")))
            {
                // This second check finds the marker written by the initial install;
                // CheckInstallCompleted later replaces it with CopyComplete.txt.
                ret = GetFullPathForPF("..\\..\\");
            }
            else
            {
                // The same public fallback as in GetAppDataDefaultUser is used when neither marker
                // file is present.
                ret = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3), @"Users\Public\AppData\Roaming\", "HimaPoke");
            }

            return ret;
        }

        #endregion

        #region log出力先フォルダを設定する
        /// <summary>
        /// log出力先を設定する
        /// </summary>
        public static void SetLogOutputFolder()
        {
            // The log root comes from the marker-file detection, not from the configured setting.
            var appDataPath = GetAppDataPath();
            var logger = LogManager.GetLogger("logger");
            var hier = (log4net.Repository.Hierarchy.Hierarchy)logger.Logger.Repository;
            // The root logger must have an appender named DayRollingLogToFile that is a
            // FileAppender. Otherwise appender is null and the assignment below throws.
            var appender = hier.Root.GetAppender("DayRollingLogToFile") as FileAppender;
            string form_name = "platform";
            appender.File = Path.Combine(appDataPath, "logs", form_name);
            // log4net applies a changed File value only after ActivateOptions, which reopens the
            // output under the new path, for example <root>\logs\platform.
            appender.ActivateOptions();
        }
        #endregion

        #region ひまわりポケットがインストール済みかどうかをチェック
        /// <summary>
        /// ひまわりポケットがインストール済みかどうかをチェック
        /// </summary>
        /// <param name="startupParam"></param>
        /// <returns></returns>
        public static bool CheckInstallCompleted(string startupParam)
        {
            try
            {
                //ROM起動時はチェックしない
                if (GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)
                {
                    // In PF_MODE_PC no install is expected, so the check always passes.
                    return true;
                }
                //セットアップ時はチェックしない
                if (startupParam == "setup")
                {
                    return true;
                }


                // CopyComplete.txt is the current marker. Once it exists, every later start passes
                // at this point.
                string completePath = Path.Combine(GetAppDataDefaultUser(), "tmp\\CopyComplete.txt");
                //コピー済みなのかチェック
                if (File.Exists(completePath))
                {
                    return true;
                }
                //初回はまだコピー済みではない時があるため、新旧ファイルの置き場で確認
                string oldPfDataPath = Path.Combine(GetAppDataDefaultUser(), "tmp\\InstallComplete.txt");
                // The older InstallComplete.txt marker is converted into the current one. The next
                // start then passes on the first check, and the old file is removed.
                if (File.Exists(oldPfDataPath))
                {
                    //初回はここを通る
                    //コピー完了と同じファイルを作ることで次回からスムーズにチェックできる
                    using (StreamWriter sw = new StreamWriter(completePath, false))
                    {
                        // Only the file's existence matters, so it holds nothing but an empty
                        // line.
                        sw.WriteLine(string.Empty);
                        sw.Close();
                    }
                    //古いファイルは削除
                    File.Delete(oldPfDataPath);
                    return true;
                }
                //新旧どちらも無い場合は異常動作
                MessageBox.Show("ひまわりポケットのインストールが正しく完了していません。", "エラー");
                // Neither marker is present, so the caller gets false after the error message has
                // been shown.
                return false;

            }
            catch (Exception)
            {
                // Any exception while checking, such as a missing tmp folder when the marker is
                // written, is treated as an incomplete install.
                MessageBox.Show("ひまわりポケットのインストールが正しく完了していません。", "エラー");
                return false;
            }

        }
        #endregion

        #region ブラウザ終了情報を登録する

        /// <summary>
        /// ブラウザ終了情報を登録する
        /// </summary>
        public static void SetBrowserFinishMode()
        {
            // The cleanup steps run in order and every exception is swallowed, so a failure in an
            // earlier step silently skips the later ones.
            try
            {
                // CreateSubKey opens the browser Zoom key under the current user, creating it if
                // needed. DeleteValue with false does not throw when ZoomDisabled is absent.
                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Zoom", RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    rKey.DeleteValue("ZoomDisabled", false);
                }
                //Flash設定ファイル削除
                DeleteFlashTrustFile();
                //古いログファイルを削除
                DeleteLogfile();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 古いログファイルを削除する
        /// </summary>
        public static void DeleteLogfile()
        {
            // Files in logs are sorted by name in descending order, and all but the first ten are
            // deleted. With 12 files, the two whose names sort lowest are removed. The order comes
            // from file names, not timestamps.
            try
            {
                //最新10件のログ以外を削除
                Directory.GetFiles(GetFullPathForPF(Path.Combine(GetAppDataDefaultUser(), "logs"))).OrderByDescending(f => f).Skip(10).ToList().ForEach(f => File.Delete(f));
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Tmpフォルダに演示動画をインストールしないことを書き込む
        /// <summary>
        /// Tmpフォルダに演示動画をインストールしないことを書き込む
        /// </summary>
        public static void WriteTempFolderDemoMovieNotInstall(bool isTogetherDemoMovie)
        {
            // ファイルを作成しない場合はファイルの存在有無だけで判断
            string tmppath = System.IO.Path.Combine(GetAppDataDefaultUser(), "tmp\\");
            // Tmpフォルダにファイルが存在していれば削除(前回の設定が残るため)
            string filePath = tmppath + "noDemoMovieInstall.txt";
            // The file's presence is the whole signal. Any earlier copy is removed first, so a
            // true argument leaves no file at all.
            if (File.Exists(filePath)) File.Delete(filePath);

            // 演示動画同時インストールがtrueの場合はファイルを保存しない
            if (!isTogetherDemoMovie)
            {
                // Tmpフォルダがあるかどうかをチェック
                if (!System.IO.Directory.Exists(tmppath))
                {
                    System.IO.Directory.CreateDirectory(tmppath);
                }
                using (StreamWriter m_sw_nando = new StreamWriter(filePath, false))
                {
                    // The text is fixed; readers only test whether the file exists.
                    m_sw_nando.WriteLine("Demo Movie Not Install");
                    m_sw_nando.Close();
                }
            }
        }
        #endregion

        #region サブコンテンツインストール時にTmpフォルダに一時保存ファイルを作成する
        /// <summary>
        /// サブコンテンツインストール時にTmpフォルダに一時保存ファイルを作成する。
        /// </summary>
        /// <param name="subContentList">インストール先情報</param>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="isCrossUse">クロスインストール</param>
        public static void WriteTempFolderSubContentInstall(string subContentList, string contentId, bool isCrossUse)
        {
            // Sub-content install data goes to the tmp folder under the AppData root.
            string tmppath = System.IO.Path.Combine(GetAppDataDefaultUser(), "tmp\\");
            // ファイル作成先
            string filePath = tmppath + "installSubContent.txt";
            // 前回作成した時のサブコンテンツ情報のファイルが残らないためここで衝突を防ぐ
            if (File.Exists(filePath) && !isCrossUse) File.Delete(filePath);

            // Tmpフォルダがあるかどうかをチェック
            if (!System.IO.Directory.Exists(tmppath))
            {
                System.IO.Directory.CreateDirectory(tmppath);
            }
            // Append mode, together with the delete above, decides the result. Outside cross use
            // the file starts fresh, while in cross use each call adds to what is already there.
            using (StreamWriter m_sw_nando = new StreamWriter(filePath, true))
            {
                // An empty subContentList writes nothing, but the file is still created or kept.
                if (subContentList.Length > 0)
                {
                    // With no content ID, or the literal text undefined, the list is written alone
                    // and followed by a line break.
                    if (String.IsNullOrEmpty(contentId) || contentId == "undefined")
                    {
                        m_sw_nando.WriteLine(subContentList);
                    }
                    else
                    {
                        //クロスインストールの場合は一行扱いとする
                        if (isCrossUse)
                        {
                            // Write adds no line break, so cross-use entries stay on one line. An
                            // earlier C1:a,b followed by this call for C2 with c gives
                            // C1:a,b;C2:c.
                            m_sw_nando.Write(";" + contentId + ":" + subContentList);
                        }
                        else
                        {
                            // Without cross use, the file was just cleared, so this is the only
                            // entry and has no leading semicolon.
                            m_sw_nando.Write(contentId + ":" + subContentList);
                        }
                    }
                }
                m_sw_nando.Close();
            }
        }
        #endregion

        #region インストールやアンインストールがクロスインストールで実施したのか把握するflag
        /// <summary>
        /// クロスインストールflag
        /// </summary>
        public static void OutTextByCrossUse()
        {
            //保存先をユーザーのローカルフォルダとする
            string tmppath = System.IO.Path.Combine(GetAppDataDefaultUser(), "tmp\\");
            // ファイル作成先
            string filePath = tmppath + "crossInstall.txt";
            //前回作成した時のファイルが残らないためここで衝突を防ぐ
            if (File.Exists(filePath)) File.Delete(filePath);

            // Tmpフォルダがあるかどうかをチェック
            if (!System.IO.Directory.Exists(tmppath))
            {
                System.IO.Directory.CreateDirectory(tmppath);
            }
            using (StreamWriter m_sw_nando = new StreamWriter(filePath, true))
            {
                // The file holds only 1. Its presence marks the current install or uninstall as
                // done in cross use, and the delete above clears any earlier flag.
                m_sw_nando.WriteLine("1");
                m_sw_nando.Close();
            }
        }

        #endregion

        #region 拡大縮小のため座標を取得する
        /// <summary>
        ///  拡大縮小のため座標を取得する。
        /// </summary>
        /// <param name="jsonData">描画時の座標情報</param>
        /// <returns></returns>
        public static List<List<Point>> ConvertJsonToPoint(string jsonData)
        {

            List<List<Point>> list_strokePoints = new List<List<Point>>();
            Point point;
            List<Point> eachPoints = new List<Point>();
            List<HandsStroke> eachStrokes;

            string controlStr = string.Empty;

            //行間 ] 問題  2回目以降 [ が先頭に付くか問題あり
            foreach (string str in jsonData.Split(']'))
            {
                // Splitting on ']' leaves an empty piece after the final bracket, which ends the
                // loop. An empty piece earlier on, as in ]], also stops it.
                if (string.IsNullOrEmpty(str))
                {
                    break;
                }

                // Adding the ']' back rebuilds each array. [{..},{..}],[{..}] splits into
                // [{..},{..} and ,[{..}, and the leading comma of the second piece is removed
                // below.
                controlStr = str + "]";

                if (controlStr.IndexOf(",") == 0)
                {
                    controlStr = controlStr.Substring(1);
                }
                    
                // Each rebuilt piece must be a complete JSON array of objects with X and Y, or
                // deserialisation throws.
                eachStrokes = CommonUtil.ConvertJson2EntityList<HandsStroke>(controlStr);

                //一行ずつリスト追加
                eachPoints = new List<Point>();
                foreach (var eachStoke in eachStrokes )
                {
                    point = new Point();
                    point.X = eachStoke.X;
                    point.Y = eachStoke.Y;

                    eachPoints.Add(point);
                        
                }

                // Each bracketed array becomes one inner list, so the outer list keeps one entry
                // per stroke in input order.
                list_strokePoints.Add(eachPoints);
            }

            return list_strokePoints;
        }
        #endregion

        #region 裏用総合パスワードを変換する
        /// <summary>
        /// 総合パスワードを変換する。
        /// </summary>
        /// <param name="superPassword">ポップアップで入力されたスーパーパスワード</param>
        /// <returns>変換された総合パスワード</returns>
        public static string ConvertionSuperPassword(string superPassword)
        {
            string newSuperPass = "";

            //数字を英字に変換して返す。ただし、3文字目に「/」を挿入する。
            string oldSuperPass = superPassword;
            // Example: 1234 gives AB/CD, while 12 gives AB with no slash, because index 2 is never
            // reached. Characters that are not digits are dropped, but the slash is still inserted
            // when such a character is third.
            for (int i = 0; i < oldSuperPass.Length; i++)
            {
                if (i == 2)
                {
                    newSuperPass += "/";
                }
                // Digits 1 to 9 map to A to I, and 0 maps to J.
                switch (oldSuperPass[i])
                {
                    case '1':
                        newSuperPass += "A";
                        break;
                    case '2':
                        newSuperPass += "B";
                        break;
                    case '3':
                        newSuperPass += "C";
                        break;
                    case '4':
                        newSuperPass += "D";
                        break;
                    case '5':
                        newSuperPass += "E";
                        break;
                    case '6':
                        newSuperPass += "F";
                        break;
                    case '7':
                        newSuperPass += "G";
                        break;
                    case '8':
                        newSuperPass += "H";
                        break;
                    case '9':
                        newSuperPass += "I";
                        break;
                    case '0':
                        newSuperPass += "J";
                        break;
                }
            }
            return newSuperPass;
        }
        #endregion         

        #region ロックファイルの存在チェック
        /// <summary>
        /// SQLite書込時ロックファイルの存在チェック 作成済みの場合sqliteファイル編集を一定時間できないようにする
        /// </summary>
        /// <param name="dbPath">db保存path</param>
        /// <param name="historySaveType">kbnHistory.dbの保存場所</param>
        /// <param name="lockFileDeleteTime">lockファイルを削除するまでの時間</param>
        /// <returns>true:処理を進めてよい false:処理を進めてはならない</returns>
        public static bool checkLockFile(string dbPath, int historySaveType, int lockFileDeleteTime)
        {
            try
            {
                // 履歴保存場所がローカルの場合は処理を行わない
                if (historySaveType == (int)PFConstants.HistorySaveTypes.Local)
                {
                    // Local history needs no lock, so processing may always continue.
                    return true;
                }
                // dbPath is used as a folder prefix. \\srv\hist\ gives \\srv\hist\kbnHistory.db,
                // and removing that file name from dbPath, which normally does not contain it,
                // leaves \\srv\hist\dblock.txt as the lock path.
                string saveHistoryDb = dbPath + "kbnHistory.db";
                //dblock.txtの場所
                string dbLockPath = dbPath.Replace(Path.GetFileName(saveHistoryDb), "") + "dblock.txt";

                //ロックファイルが存在している場合
                if (File.Exists(dbLockPath))
                {
                    //作業時間経っていた場合はロックファイルを削除する
                    DateTime dt = File.GetCreationTime(dbLockPath).AddSeconds(lockFileDeleteTime);
                    DateTime now = DateTime.Now;
                    // A lock created more than lockFileDeleteTime seconds ago counts as expired
                    // and is removed, but this call still returns false. Example: with 60 seconds,
                    // a lock created 90 seconds ago is deleted, and only the next call can take
                    // the lock.
                    if (dt < now)
                    {
                        deleteLockFile(dbPath, historySaveType);
                    }

                    //ロックファイルが存在している場合はSQLiteの書き込みを行わない
                    return false;
                }
                else
                {
                    //ロックファイルを任意の場所に作成し、一定時間後に削除して良いか判断するために保存している現在時刻を記録するファイル
                    try
                    {
                        // If the lock cannot be created, for example because the share cannot be
                        // reached, the catch below returns true and the caller proceeds without a
                        // lock.
                        using (System.IO.FileStream fs = System.IO.File.Create(dbLockPath))
                        {
                            if (fs != null)
                            {
                                fs.Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // 失敗したらタイムアウトのため、処理を行わない。
                        return true;
                    }
                    // ファイル属性を読み取り専用にする
                    System.IO.FileAttributes attributes = System.IO.File.GetAttributes(dbLockPath);
                    // The read-only attribute is added on top of the existing attributes.
                    // deleteLockFile clears it again before deleting.
                    attributes = attributes | FileAttributes.ReadOnly;
                    System.IO.File.SetAttributes(dbLockPath, attributes);

                    // true means this caller now holds the lock and must release it with
                    // deleteLockFile.
                    return true;
                }
            }
            catch (Exception)
            {
                // Any other error, such as reading the attributes of the existing file, makes the
                // caller wait.
                return false;
            }
        }
        /// <summary>
        /// ロックファイルを記録及び削除する
        /// </summary>
        /// <param name="dbPath">db保存path</param>
        /// <param name="number">ロックファイルの番号</param>
        /// <param name="createFlg">記録or削除のフラグ true:記録 false:削除</param>
        /// <returns>true:書き込み可能 false:時間が経過するまで書き込み不可</returns>
        public static bool EditLockFile(string dbPath, int number, bool createFlg)
        {
            try
            {
                // The expiry time comes from the cached platform setting, in seconds.
                int deleteLockFileTime = CommonUtil.GetPlatformSetting(false).DeleteLockFileTime;
                // Each number has its own lock file. dbPath C:\db with number 3 gives
                // C:\db\dblock3.txt.
                string lockPath = dbPath + @"\dblock" + number + @".txt";
                if (createFlg)
                {
                    //ロックファイルが存在している場合
                    if (File.Exists(lockPath))
                    {
                        //作成時間から指定時間経っていた場合はロックファイルを削除する
                        DateTime filecreate = File.GetCreationTime(lockPath);
                        DateTime dt = filecreate.AddSeconds(deleteLockFileTime);
                        DateTime now = DateTime.Now;
                        if (dt < now)
                        {
                            // The expired lock is released through the delete branch of this same
                            // method, but this call still reports false.
                            EditLockFile(dbPath, number, false);
                        }
                        // A lock that exists, expired or not, means the caller must not write yet.
                        return false;
                    }
                    else
                    {
                        //ロックファイルを任意の場所に作成し、一定時間後に削除して良いか判断するために保存している現在時刻を記録するファイル
                        try
                        {
                            // If creation fails, the catch below returns true and the write
                            // proceeds without a lock.
                            using (System.IO.FileStream fs = System.IO.File.Create(lockPath))
                            {
                                if (fs != null)
                                {
                                    fs.Close();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // 失敗したらタイムアウトのため、処理を行わない。
                            return true;
                        }
                        // ファイル属性を読み取り専用にする
                        FileAttributes attributes = File.GetAttributes(lockPath);
                        // The read-only mark is cleared again by the release branch before the
                        // file is deleted.
                        attributes = attributes | FileAttributes.ReadOnly;
                        File.SetAttributes(lockPath, attributes);

                        return true;
                    }
                }
                else
                {
                    FileInfo f = new FileInfo(lockPath);
                    if (f.Exists)
                    {
                        // FileInfo.Delete refuses read-only files, so the attribute set when the
                        // lock was created is cleared first.
                        if ((f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            f.Attributes = FileAttributes.Normal;
                        }
                        f.Delete();
                    }
                    // Releasing a lock that does not exist still reports success.
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception, in either branch, is reported as false.
                return false;
            }
        }
        /// <summary>
        /// ロックファイルを削除する
        /// </summary>
        /// <param name="dbPath">db保存path</param>
        /// <param name="historySaveType">kbnHistory.dbの保存場所</param>
        public static void deleteLockFile(string dbPath, int historySaveType)
        {
            try
            {
                // 履歴保存場所がローカルの場合は処理を行わない
                if (historySaveType == (int)PFConstants.HistorySaveTypes.Local)
                {
                    return;
                }

                //削除フラグを記録したファイルを任意の場所から削除する
                string splitPath = dbPath + "kbnHistory.db";
                // The lock path is derived exactly as in checkLockFile, so both methods address
                // the same dblock.txt.
                FileInfo f = new FileInfo(dbPath.Replace(Path.GetFileName(splitPath), "") + "dblock.txt");
                if (f.Exists)
                {
                    if ((f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        f.Attributes = FileAttributes.Normal;
                    }
                    // Failures, including a share that cannot be reached, are swallowed by the
                    // catch below, so the lock may survive until it expires.
                    f.Delete();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// ファイルを削除する
        /// </summary>
        /// <param name="stFilePath">削除したいファイルパス</param>
        public static void DeleteFile(string stFilePath)
        {
            // A missing file is ignored. Unlike the lock helpers, this method catches nothing, so
            // other failures reach the caller.
            System.IO.FileInfo f = new FileInfo(stFilePath);
            if (f.Exists)
            {
                if ((f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    f.Attributes = FileAttributes.Normal;
                }
                f.Delete();
            }
        }



        #endregion

        #region ターミナルスペックをテキストに書き込む
        /// <summary>
        /// ターミナルスペックをテキストに書き込む
        /// </summary>
        public static void WriteTextTerminalSpec()
        {
            // ログ出力先を取得し、存在しない場合は新規作成を行う
            string mLogPath = CommonUtil.GetFullPathForPF(Path.Combine(GetAppDataDefaultUser(), "logs"));
            // ログフォルダがあるかどうかをチェック
            if (!System.IO.Directory.Exists(mLogPath))
            {
                // The logs folder is created on demand, because the writer below cannot create
                // folders.
                System.IO.Directory.CreateDirectory(mLogPath);
            }

            // ファイル作成先
            mLogPath = mLogPath + @"\spec.txt";

            StreamWriter stWriter = null;
            
            // ComputerInfo comes from Microsoft.VisualBasic and supplies the OS name and memory
            // figures written below.
            ComputerInfo PCinfo = new ComputerInfo();

            try
            {
                // append false replaces spec.txt on each call, so only the latest snapshot is
                // kept.
                stWriter = new StreamWriter(mLogPath, false);

                
                stWriter.WriteLine((("OS情報 : ") + Environment.OSVersion));
                stWriter.WriteLine(("OSバージョン : ") + PCinfo.OSFullName);
                stWriter.WriteLine(("システムの種類 : ") + (Environment.Is64BitOperatingSystem == true ? "64bit" : "32bit"));
                stWriter.WriteLine(("PC名 : ") + Environment.MachineName);
                stWriter.WriteLine(("ユーザ名 : ") + Environment.UserName);
                stWriter.WriteLine(("ユーザドメイン名 : ") + Environment.UserDomainName);
                // Integer division gives whole megabytes. 8589934592 bytes divided by 1024 twice
                // is 8192, and any remainder is dropped.
                stWriter.WriteLine(("合計物理メモリ : ") + PCinfo.TotalPhysicalMemory / 1024 / 1024 + "MB");
                stWriter.WriteLine(("利用可能物理メモリ : ") + PCinfo.AvailablePhysicalMemory / 1024 / 1024 + "MB");
                stWriter.WriteLine(("合計仮想メモリ : ") + PCinfo.TotalVirtualMemory / 1024 / 1024 + "MB");
                stWriter.WriteLine(("利用可能仮想メモリ : ") + PCinfo.AvailableVirtualMemory / 1024 / 1024 + "MB");

                //ドライブ情報・・・
                DriveInfo[] drives = DriveInfo.GetDrives();

                //全ドライブの情報を取得する
                foreach (DriveInfo driveinfo in drives)
                {
                    //ドライブがAccessible状態であると確認
                    if (driveinfo.IsReady)
                    {
                        //ドライブのタイトル
                        stWriter.WriteLine( driveinfo.Name.Replace(@":\", "") + ("ドライブ容量 : ") + (((driveinfo.TotalSize) / (1024) / (1024))) + "MB");

                        //ドライブ中の空き容量の取得
                        stWriter.WriteLine(driveinfo.Name.Replace(@":\", "") + ("ドライブ空き容量 : ") + ((driveinfo.TotalFreeSpace) / (1024) / (1024)) + "MB");

                    }
                }

                // Registry and screen reads sit in their own try block. A failure there keeps the
                // lines already written and drops only the rest of this section.
                try
                {
                // ###【レジストリ】プロセッサ情報

                stWriter.WriteLine(("プロセッサ : ") + CommonUtil.GetRegistryKey(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString"));
                stWriter.WriteLine(string.Format("画面解像度 : {0}×{1}", Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height));
                
                //IEバージョン(svcVersionが取れない場合はVersion)
                string svcVersion = CommonUtil.GetRegistryKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Internet Explorer", "svcVersion");
                //Version が空の場合があった
                if (!String.IsNullOrEmpty(svcVersion))
                {
                    stWriter.WriteLine(("IEバージョン : ") + svcVersion);
                }
                else
                { 
                // When svcVersion is empty, Version is written instead, and an empty result prints
                // just the label.
                stWriter.WriteLine(("IEバージョン : ") + CommonUtil.GetRegistryKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Internet Explorer", "Version"));
                }


                // ###【レジストリ】.NET Framework情報
                string dotNetFramewoek45 = CommonUtil.GetRegistryKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version");
                string dotNetFramewoek40 = CommonUtil.GetRegistryKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0", "Version");
                string dotNetFramewoek30 = CommonUtil.GetRegistryKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.0", "Version");
                string dotNetFramewoek20 = CommonUtil.GetRegistryKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v2.0.50727", "Version");
                // The newest key is checked first. The first non-empty one of v4 Full, v4.0, v3.0
                // and v2.0.50727 is written, and the fixed not-installed text is used when all are
                // empty.
                if (!String.IsNullOrEmpty(dotNetFramewoek45))
                {
                    stWriter.WriteLine((".NET Framework : ") + dotNetFramewoek45);
                }
                else if (!String.IsNullOrEmpty(dotNetFramewoek40))
                {
                    stWriter.WriteLine((".NET Framework : ") + dotNetFramewoek40);
                }
                else if (!String.IsNullOrEmpty(dotNetFramewoek30))
                {
                    stWriter.WriteLine((".NET Framework : ") + dotNetFramewoek30);
                }
                else if (!String.IsNullOrEmpty(dotNetFramewoek20))
                {
                    stWriter.WriteLine((".NET Framework : ") + dotNetFramewoek20);
                }
                else
                {
                    stWriter.WriteLine((".NET Framework : ") + "未インストール");
                }


                // ###【レジストリ】Flash情報

                stWriter.WriteLine((("Flash Player : ") + CommonUtil.GetRegistryKey(Registry.LocalMachine, @"SOFTWARE\Macromedia\FlashPlayer", "CurrentVersion")));
                stWriter.WriteLine("------------------------------------------------------");

                // The install folder is taken to be three levels above the executable's folder.
                stWriter.WriteLine(("インストール先 : ") + GetFullPathForPF(@"..\..\..\"));
                stWriter.WriteLine(("インストール日 : ") + GetInstallDate());

                }
                catch (Exception)
                {
                    //管理者実行権限が無くレジストリ情報が取得できない場合はスルー。
                }
            }
            catch (Exception)
            {
                // An earlier failure, such as in opening the file, ends the method; finally still
                // closes whatever writer was opened.
                return;
            }
            finally
            {
                // stWriter stays null when opening the file failed, so the check avoids a null
                // call.
                if (stWriter != null)
                {
                    stWriter.Close();
                }
            }
        }
        /// <summary>
        /// インストール日を取得する
        /// </summary>
        /// <returns>インストール日</returns>
        private static string GetInstallDate()
        {
            string retSt = string.Empty;
            string completePath = Path.Combine(GetAppDataDefaultUser(), "tmp\\CopyComplete.txt");
            //コピー済みなのかチェック
            if (File.Exists(completePath))
            {
                // The date is the creation time of the marker file, formatted in the current
                // culture. A marker converted by CheckInstallCompleted carries the time of that
                // conversion.
                retSt = File.GetCreationTime(completePath).ToString();

            }
            else
            {
                retSt = "取得できません。";
            }

            return retSt;
            
        }
        #endregion

        #region 日付を書式を指定して返す
        /// <summary>
        /// 日付を書式を指定して返す
        /// </summary>
        /// <param name="format">書式</param>
        /// <returns></returns>
        public static string GetSysDateString(string format)
        {
            // DateTime.Now is read once, so every field of the result comes from the same instant.
            DateTime sysDate = DateTime.Now;
            string ret = string.Empty;

            // Only these three format strings are accepted. The year is written in full, and the
            // other fields are zero-padded to two digits, so month 3 appears as 03.
            switch (format)
            {
                case "yyyy/MM/dd HH:mm:ss":
                    ret = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                        sysDate.Year, sysDate.Month, sysDate.Day,
                        sysDate.Hour, sysDate.Minute, sysDate.Second);
                    break;
                case "yyyyMMdd":
                    ret = string.Format("{0}{1:D2}{2:D2}", sysDate.Year, sysDate.Month, sysDate.Day);
                    break;
                case "yyyy-MM-dd HH:mm:ss":
                    ret = string.Format("{0}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}",
                        sysDate.Year, sysDate.Month, sysDate.Day,
                        sysDate.Hour, sysDate.Minute, sysDate.Second);
                    break;
                default:
                    // Any other format, including null, throws, so callers must pass one of the
                    // literal strings above.
                    throw new ArgumentException(string.Format("対応していないフォーマットです。> {0}", format));
            }
            return ret;
        }
        #endregion

        #region Visual C++ 再頒布可能ランタイムが存在しているか判定する
        /// <summary>
        /// Visual C++ 再頒布可能ランタイムが存在しているか判定する
        /// </summary>
        public static bool IsInstalledVCRuntime(out List<string> notExistsFileList)
        {
            var isIntalled = true;
            notExistsFileList = new List<string>();

            // The runtime DLLs are looked up in the 32-bit system folder.
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
            foreach (var targetDllName in PFConstants.VC_RUNTIME)
            {
                // Each name is used as a GetFiles search pattern, so it may contain wildcards.
                // Every missing name is collected, not just the first one.
                if (Directory.GetFiles(folderPath, targetDllName).Length == 0)
                {
                    isIntalled = false;
                    notExistsFileList.Add(targetDllName);
                }
            }


            return isIntalled;
        }
        #endregion

        #region 画像リサイズ
        /// <summary>
        /// ファイル指定して、リサイズ
        /// </summary>
        /// <param name="image">image</param>
        /// <param name="width">image</param>
        /// <param name="height">image</param>
        /// <returns>画像</returns>
        public static System.Drawing.Bitmap ResizeImage(System.Drawing.Bitmap image, double width, double height)
        {
            double maxRatio;

            double newImgWidth = image.Width;
            double newImgHeight = image.Height;

            // Compares the aspect ratios of the target box and the image, so the side that
            // constrains the fit sets the scale and the other side fits inside the box.
            if ((height / width) <= (newImgHeight / newImgWidth))
            {
                if (height == 0)
                {
                    // A zero height means only width limits the result. Example: an 800x600 image
                    // with width 400 and height 0 gives 0/400 <= 0.75, so the ratio is 0.5 and the
                    // result is 400x300.
                    maxRatio = width / newImgWidth;
                }
                else
                {
                    maxRatio = height / newImgHeight;
                }
            }
            else
            {
                if (width == 0)
                {
                    // A zero width makes height/width infinite, which lands here. With height 300,
                    // the ratio is 300/600 = 0.5 and the result is 400x300.
                    maxRatio = height / newImgHeight;
                }
                else
                {
                    // Example: an 800x600 image into a 400x400 box gives 1 > 0.75, so width rules
                    // and the ratio is 400/800 = 0.5, giving 400x300. The ratio may exceed 1,
                    // which enlarges the image.
                    maxRatio = width / newImgWidth;
                }
            }

            // The cast truncates. With both targets 0, the ratio is 0 and the new Bitmap is 0x0,
            // which the Bitmap constructor rejects.
            int newWidth = (int)(newImgWidth * maxRatio);
            int newHeight = (int)(newImgHeight * maxRatio);

            System.Drawing.Bitmap newImg = new System.Drawing.Bitmap(newWidth, newHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newImg);
            // High-quality bicubic interpolation smooths the result when the image is scaled.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(image, 0, 0, newImg.Width, newImg.Height);
            g.Dispose();

            return newImg;
        }
        #endregion

        #region Base64String to Bitmap
        /// <summary>
        /// Base64String to Bitmap
        /// </summary>
        /// <param name="base64String">Base64String</param>
        /// <returns>Bitmap</returns>
        public static System.Drawing.Bitmap Base64StringToBitmap(string base64String)
        {
            System.Drawing.Bitmap bmpReturn = null;
            // An invalid Base64 string throws FormatException in Convert.FromBase64String before
            // any stream is used.
            MemoryStream ms = new MemoryStream(ConvertFromBase64String(base64String));
            ms.Position = 0;
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
            {
                // An image read from a stream needs that stream to stay open, so a new Bitmap copy
                // is made and the stream can then be closed.
                bmpReturn = new Bitmap(image);
            }
            ms.Close();
            return bmpReturn;

        }
        #endregion

        #region 選択した画像を履歴用フォルダに保存し、保存先のファイルパスを返す
        /// <summary>
        /// 選択した画像を履歴用フォルダに保存し、保存先のファイルパスを返す
        /// </summary>
        /// <param name="folderName">保存先のフォルダ名</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <returns></returns>
        public static string ReadImageFile(string folderName, string width, string height)
        {
            string ret = string.Empty;
            string strFileName = string.Empty;
            string strSaveFolder = string.Empty;
            string strSaveFileName = string.Empty;
            string strSaveFilePath = string.Empty;
            string strSaveDateTime = string.Empty;

            using (OpenFileDialog of = new OpenFileDialog())
            {
                of.Multiselect = false;
                of.RestoreDirectory = true;
                of.CheckFileExists = true;
                of.Filter = "すべてのピクチャファイル|*.jpg;*.jpeg;*.png;*.gif;*.bmp";

                // The caller gets an empty string when the dialog is cancelled.
                if (of.ShowDialog() == DialogResult.OK)
                {
                    strFileName = of.FileName;
                }
                else
                {
                    return ret;
                }
            }

            //受け取ったフォルダー名にファイル名を付けて保存先のパスを作成。

            strSaveFolder = Path.Combine(Path.Combine(GetAppDataDefaultUser(), "HistoryData", folderName));

            //ディレクトリの存在判定　ない場合は作成
            if (!Directory.Exists(strSaveFolder))
            {
                Directory.CreateDirectory(strSaveFolder);
            }

            // The file name is Image_ followed by a 16-digit stamp with hundredths of a second,
            // such as Image_yyyyMMddHHmmssff.jpg, so saves in quick succession get distinct names.
            strSaveDateTime = System.DateTime.Now.ToString("yyyyMMddHHmmssff");

            //こちらはjpgで上書き
            strSaveFileName = String.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension("Image.jpg"), strSaveDateTime, Path.GetExtension("Image.jpg"));

            strSaveFilePath = Path.Combine(strSaveFolder, strSaveFileName);

            // Bitmap keeps the source file locked until it is disposed, which happens after
            // resizing or saving.
            Bitmap bmpInsertKoushi = new Bitmap(strFileName);

            // The image is resized when at least one dimension is given. Either dimension alone is
            // enough for ResizeImage.
            if (!String.IsNullOrEmpty(width) || !String.IsNullOrEmpty(height))
            {
                double imageWidth, imageHeight;
                // Text that does not parse leaves the dimension at 0, which ResizeImage treats as
                // unconstrained. Both failing gives a 0x0 bitmap, which throws.
                double.TryParse(width, out imageWidth);
                double.TryParse(height, out imageHeight);
                Bitmap resizedBitmap = CommonUtil.ResizeImage(bmpInsertKoushi, imageWidth, imageHeight);
                // The original image is released as soon as the resized copy exists, so only one
                // bitmap is held at a time.
                bmpInsertKoushi.Dispose();
                bmpInsertKoushi = resizedBitmap;
            }



            //保存
            bmpInsertKoushi.Save(strSaveFilePath, ImageFormat.Jpeg);
            // The image is always saved as JPEG, whatever the source format was.
            bmpInsertKoushi.Dispose();

            // The full saved path is returned, so callers can record where the image went.
            ret = strSaveFilePath;

            return ret;
        }
        #endregion

        #region 再帰的にフォルダ内をコピー
        /// <summary>
        /// 再帰的にフォルダ内をコピー
        /// </summary>
        /// <param name="sourceDirName">コピー元フォルダのフルパス</param>
        /// <param name="destDirName">コピー先フォルダのフルパス</param>
        /// <param name="newerOnly">新しいものだけコピーするかどうか</param>
        /// <param name="sync">コピー元になく、コピー先だけにあるファイルやフォルダを削除することで、２つのフォルダを同期させる</param>
        public static void CopyFolder(string sourceDirName, string destDirName, bool newerOnly, bool sync)
        {
            // A newly created destination folder copies the attributes of the source folder, such
            // as hidden.
            if (!System.IO.Directory.Exists(destDirName))
            {
                System.IO.Directory.CreateDirectory(destDirName);
                System.IO.File.SetAttributes(destDirName, System.IO.File.GetAttributes(sourceDirName));
            }

            // The separator is appended once here, so file and subfolder names can be concatenated
            // directly below.
            if (destDirName[destDirName.Length - 1] != System.IO.Path.DirectorySeparatorChar)
                destDirName = destDirName + System.IO.Path.DirectorySeparatorChar;

            // With newerOnly, a file is copied when it is missing at the destination or older
            // there. Without it, every file is overwritten.
            foreach (string file in System.IO.Directory.GetFiles(sourceDirName))
            {
                //コピー先のファイルのパス
                string destFile = destDirName + System.IO.Path.GetFileName(file);
                //コピー先のファイルがないか、元のファイルの方が新しい場合はコピーする
                if (!newerOnly || !System.IO.File.Exists(destFile) ||
                    System.IO.File.GetLastWriteTime(destFile) < System.IO.File.GetLastWriteTime(file))
                {
                    System.IO.File.Copy(file, destFile, true);
                }
            }

            //更新日時が、コピー元のフォルダとコピー先のフォルダが違うなどの理由で同期されない場合があるので
            //直接、コピー元にあるかどうかを調べる
            if (sync) { DeleteNotExistFiles(sourceDirName, destDirName); }//コピー元になく、コピー先だけにあるファイルやフォルダを削除する


            // Recursion walks the whole tree, and each level runs its own sync pass before
            // descending.
            foreach (string folder in System.IO.Directory.GetDirectories(sourceDirName))
            {
                CopyFolder(folder, destDirName + System.IO.Path.GetFileName(folder), newerOnly, sync);
            }
        }

        /// <summary>
        /// コピー元になく、コピー先だけにあるファイルやフォルダを削除する
        /// </summary>
        /// <param name="sourceDirName">コピー元フォルダのフルパス</param>
        /// <param name="destDirName">コピー先フォルダのフルパス</param>
        private static void DeleteNotExistFiles(string sourceDirName, string destDirName)
        {
            // A trailing separator is added so that source paths can be built by concatenating
            // names.
            if (sourceDirName[sourceDirName.Length - 1] != System.IO.Path.DirectorySeparatorChar)
                sourceDirName = sourceDirName + System.IO.Path.DirectorySeparatorChar;

            // Files are matched by name only, so a destination file is deleted when the source
            // folder has no file of that name.
            foreach (string file in System.IO.Directory.GetFiles(destDirName))
            {
                //コピー元にないファイルは削除する
                if (!System.IO.File.Exists(sourceDirName + System.IO.Path.GetFileName(file)))
                {
                    // Files deleted here are removed permanently; nothing is copied back.
                    System.IO.File.Delete(file);
                }
            }

            foreach (string folder in System.IO.Directory.GetDirectories(destDirName))
            {
                //コピー元にないフォルダは削除する
                if (!System.IO.Directory.Exists(sourceDirName + System.IO.Path.GetFileName(folder)))
                {
                    // Whole destination folders with no counterpart in the source are deleted
                    // recursively.
                    System.IO.Directory.Delete(folder, true);
                }
            }
        }
        #endregion

        #region 再帰的にフォルダ内を移動
        /// <summary>
        /// 再帰的にフォルダ内を移動
        /// </summary>
        /// <param name="sourceDirName">移動元フォルダのフルパス</param>
        /// <param name="destDirName">移動先フォルダのフルパス</param>
        public static void MoveFiles(string sourceDirName, string destDirName)
        {
            // A newly created destination folder copies the attributes of the source folder.
            if (!System.IO.Directory.Exists(destDirName))
            {
                System.IO.Directory.CreateDirectory(destDirName);
                System.IO.File.SetAttributes(destDirName, System.IO.File.GetAttributes(sourceDirName));
            }

            if (destDirName[destDirName.Length - 1] != System.IO.Path.DirectorySeparatorChar)
                destDirName = destDirName + System.IO.Path.DirectorySeparatorChar;

            foreach (string file in System.IO.Directory.GetFiles(sourceDirName))
            {
                //移動先のファイルのパス
                string destFile = destDirName + System.IO.Path.GetFileName(file);
                // File.Move throws when destFile already exists, which stops the move partway
                // through.
                System.IO.File.Move(file, destFile);

            }

            // Files are moved level by level. The source folders themselves stay in place, empty.
            foreach (string folder in System.IO.Directory.GetDirectories(sourceDirName))
            {
                MoveFiles(folder, destDirName + System.IO.Path.GetFileName(folder));
            }
        }
        #endregion

        #region 暗号化されたファイルを復号する。
        /// <summary>
        /// 暗号化されたファイルを復号し指定のファイルに保存する。
        /// </summary>
        /// <param name="path">ファイルのパス</param>
        /// <param name="dstPath">保存先フォルダ</param>
        /// <param name="dstFileName">保存先ファイル</param>
        /// <returns>復号されたファイル</returns>
        public static string DecryptFile(string path, string dstPath, string dstFileName)
        {
            // The destination folder is created first, because downloads and FileDecrypt both
            // write into it.
            if (!Directory.Exists(dstPath))
            {
                Directory.CreateDirectory(dstPath);
            }

            string tmpFile = string.Empty;
            // A web file is downloaded into dstPath first, and the decrypted output is then read
            // from that copy.
            if (IsWebApp(path))
            {
                tmpFile = System.IO.Path.Combine(dstPath, System.IO.Path.GetFileName(path));
                (new ContentsManager()).DownloadFile(path, tmpFile, false);
            }
            else
            {
                Uri uri = new Uri(path);
                // The fragment is rejoined just as in ReadTextFile, so local paths containing #
                // still work.
                tmpFile = uri.LocalPath + Uri.UnescapeDataString(uri.Fragment);
            }

            // The fixed passphrase is turned into a key just as in FileDecrypt, so the source must
            // have been written by FileEncrypt with the same passphrase.
            FileDecrypt(tmpFile, dstFileName, "<FILE_PASSPHRASE>");

            return dstFileName;
        }
        #endregion

        #region 端末内総合履歴・サーバ総合履歴・共有フォルダ総合履歴へ保存するデータ作成
        /// <summary>
        /// 端末内総合履歴・サーバ総合履歴・共有フォルダ総合履歴へ保存するデータ作成
        /// </summary>
        /// <param name="filePaths">履歴に保存したいファイルのパス</param>
        /// <returns></returns>
        public static string GetFilesInfoForHistory(string filePaths)
        {
            List<FileDetailInfo> clientFilePaths = CommonUtil.ConvertJson2EntityList<FileDetailInfo>(filePaths);
            foreach (FileDetailInfo info in clientFilePaths)
            {
                if (File.Exists(info.FilePath))
                {
                    FileInfo fileInfo = new FileInfo(info.FilePath);

                    // クライアントファイル情報取得データに上書きし、同名ファイルが異なる更新日付の場合、登録時間から何度もファイルのダウンロードが走ってしまう対策。
                    info.UpdateDateTime = fileInfo.LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss");
                    // Only files that exist are refreshed. Entries for missing files keep the
                    // values they arrived with.
                    info.FileSize = fileInfo.Length;
                }

            }
            // An empty list, such as [], gives an empty string, not [].
            if (clientFilePaths.Count > 0)
            {
                return CommonUtil.ConvertEntityList2Json<FileDetailInfo>(clientFilePaths);
            }
            return string.Empty;
        }
        #endregion

        #region ローカルの履歴DBコネクション取得
        /// <summary>
        /// ローカルの履歴DBコネクション取得。
        /// 
        /// </summary>
        /// <returns>履歴DBコネクション</returns>
        public static DbConnection GetLocalHistoryDbConnection()
        {
            // The per-user history file is seeded from the template beside the executable the
            // first time it is needed.
            string localPath = GetFullPathForPF(Path.Combine(GetAppDataDefaultUser(), "Database\\kbnHistory.db"));
            if (!File.Exists(localPath))
            {
                File.Copy(GetFullPathForPF("..\\..\\Database\\kbnHistory.db"), localPath);
                // ファイル属性を読み取り専用から通常のファイルに戻す
                FileInfo f = new FileInfo(localPath);
                if ((f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    f.Attributes = FileAttributes.Normal;
                }
            }
            // A new connection is opened on every call and nothing is cached, unlike
            // systemHistoryConn.
            return DBUtil.OpenDb(localPath, "");
        }
        #endregion

        #region ファイルを同期させる
        /// <summary>
        /// ファイルを同期させる
        /// </summary>
        /// <param name="fileInfoList">同期するファイル情報</param>
        public static bool SyncFileForHistory(List<FileDetailInfo> fileInfoList)
        {
            return true;
        }
        #endregion
 
        #region ファイルからBase64データを取得
        /// <summary>
        /// ファイルからBase64データを取得
        /// </summary>
        /// <param name="filePath">ファイルのパス</param>
        /// <returns></returns>
        public static string GetBase64StringFromFilePath(string filePath)
        {
            string base64 = string.Empty;

            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The whole file is read into memory at once.
                var bs = new byte[fs.Length];
                fs.Read(bs, 0, (int)fs.Length);
                // Base64 output is four characters for each three bytes, so a 3-byte file gives 4
                // characters.
                base64 = Convert.ToBase64String(bs);
            }

            return base64;
        }
        #endregion

        #region 拡張子→MimeTypeを文字列から取得
        /// <summary>
        /// 拡張子→MimeTypeを文字列から取得
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns></returns>
        public static string GetMimeTypeByExtension(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            string mimeType = "application/octet-stream";

            // The extension, such as .png, is looked up as a key under HKEY_CLASSES_ROOT.
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(extension);
            if (regKey == null)
            {
                return mimeType;
            }

            object contentTypeValue = regKey.GetValue("Content Type");
            if (contentTypeValue == null)
            {
                // A key without Content Type falls back to application/octet-stream, just as a
                // missing key does.
                return mimeType;
            }

            // The value is cast directly, so a Content Type that is not a string would throw here.
            return (string)contentTypeValue;
        }
        #endregion

        #region フォルダを削除する
        /// <summary>
        /// フォルダを削除する(フォルダ配下に制限付きのファイルを含む場合)
        /// </summary>
        /// <param name="path"></param>
        public static void DeleteFolder(string path)
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            // Resetting the folder's attributes clears read-only on the folder itself before its
            // contents are processed.
            directory.Attributes = FileAttributes.Directory;

            // Every descendant is reset first, because Directory.Delete fails on read-only files.
            RemoveReadOnlyAttribute(directory.GetFileSystemInfos("*", SearchOption.AllDirectories));

            directory.Delete(true);
        }
        #endregion

        #region 自身のローカルIPを取得する
        /// <summary>
        /// 自身のローカルIPを取得する
        /// </summary>
        /// <returns>IPアドレス</returns>
        public static string GetIpAddress()
        {
            var localIp = string.Empty;
            var host = Dns.GetHostName();

            IPAddress[] ips = Dns.GetHostAddresses(host);
            foreach (IPAddress ip in ips)
            {
                // Only IPv4 addresses are considered, and each match overwrites the previous one,
                // so the last IPv4 address in the list is returned. With none, an empty string
                // comes back.
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIp = ip.ToString();
                }
            }

            return localIp;
        }
        #endregion

        #region 画面解像度を取得
        /// <summary>
        /// 画面解像度を取得
        /// </summary>
        /// <returns>画面解像度</returns>
        public static ScreenResolution GetScreenResolution()
        {
            var ret = ScreenResolution.Low;

            var rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

            // The primary screen's width decides the class. Up to 1366 is Low, up to 1920 is
            // Middle, and anything wider is High, so 1600 gives Middle.
            if (rect.Width <= 1366)
            {
                ret = ScreenResolution.Low;
            }
            else if (rect.Width <= 1920)
            {
                ret = ScreenResolution.Middle;
            }
            else
            {
                ret = ScreenResolution.High;
            }

            return ret;
        }
        #endregion

        #region 解像度を印刷倍率に変換
        /// <summary>
        /// 解像度を印刷倍率に変換
        /// </summary>
        /// <returns>印刷倍率</returns>
        public static double GetScreenMagnificationFromBaseSize()
        {
            // Height relative to 768. A 1080-pixel screen gives 1080 / 768 = 1.40625.
            return (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 768.0);
        }
        #endregion

        #region 解像度を係数に変換

        /// <summary>
        /// Maps the resolution class from GetScreenResolution to a factor: Low gives 1.0, Middle
        /// 1.5 and High 2.0.
        /// </summary>
        public static double GetResolution()
        {
            double result = 0.0;


            switch (GetScreenResolution())
            {
                case ScreenResolution.Low:
                    result = 1.0;
                    break;
                case ScreenResolution.Middle:
                    result = 1.5;
                    break;
                case ScreenResolution.High:
                    result = 2.0;
                    break;
            }

            return result;
        }
            #endregion

        #region 履歴保存先がサーバで保存先が記載のない場合端末内に置くよう設定を変更する

        /// <summary>
        /// 履歴保存先がサーバで保存先が記載のない場合端末内に置くよう設定を変更する
        /// </summary>
        public static void ChangeHistorySaveTypeIfNeed()
        {
            CommonInfo comInfo = GetCommonInfo();
            //混同している場合があるので、状態によらずチェックし、変更しておく。
            if (comInfo.HistorySaveType == (int)PFConstants.HistorySaveTypes.Server && string.IsNullOrEmpty(comInfo.HistorySavePath))
            {
                // The change is written through the shared system connection.
                DbConnection conn = GetSystemDbConnection();
                StringBuilder sbSql = new StringBuilder();

                // The UPDATE has no WHERE clause, so every row of t_common_setting is switched to
                // local storage.
                sbSql.AppendLine("UPDATE t_common_setting");
                sbSql.AppendLine(" SET");
                sbSql.AppendLine("    history_save_type = ?");

                List<DbParameter> paramList = new List<DbParameter>();

                // The local enum value is passed as the only parameter, matching the single
                // placeholder.
                paramList.Add(new SqlParameter { ParameterName = "history_save_type", DbType = DbType.String, Value = (int)PFConstants.HistorySaveTypes.Local });

                DBUtil.ExecuteNonQuery(conn, sbSql.ToString(), paramList);
            }
        }
        #endregion

        #region BASE64の文字列を変換する。
        /// <summary>
        /// BASE64の文字列を変換する。
        /// </summary>
        /// <param name="s">"変換するBASE64文字列(バイナリデータ)"</param>
        /// <returns></returns>
        public static byte[] ConvertFromBase64String(string s)
        {
            // Input that is not valid Base64 throws FormatException.
            return Convert.FromBase64String(s);
        }
        #endregion

        #region Textデータを圧縮して保存する
        /// <summary>
        /// Textデータを圧縮して保存する。
        /// </summary>
        /// <param name="jsonParam">jsonで送信されたパラメータ</param>
        /// <returns>処理の可否</returns>
        public static bool SaveTextData(string jsonParam)
        {
            // Json文字列 → SaveTextParam型へ変換
            SaveTextParam param = ConvertJson2Entity<SaveTextParam>(jsonParam);

            // 各指定値が存在しない場合、初期値を挿入
            if (String.IsNullOrEmpty(param.Data)) { param.Data = string.Empty; }
            // The same defaults as ReadTextFromZipFile apply, so an archive saved with defaults
            // can be read back with defaults.
            if (String.IsNullOrEmpty(param.EncryptType)) { param.EncryptType = ((int)PFConstants.ENCRYPT_TYPE.DEFAULT).ToString(); }
            if (String.IsNullOrEmpty(param.EncodeType)) { param.EncodeType = ((int)PFConstants.ENCODING_TYPE.UTF8).ToString(); }
            if (String.IsNullOrEmpty(param.FileName)) { param.FileName = "data.txt"; }

            using (SaveFileDialog sf = new SaveFileDialog())
            {
                sf.RestoreDirectory = true;
                sf.Filter = "圧縮ファイル|*.zip";
                sf.Title = "保存先のファイルを選択してください";
                //既に存在するファイル名を指定したとき警告するか
                sf.OverwritePrompt = true;

                // The suggested name replaces the extension, so report.txt is offered as
                // report.zip.
                sf.FileName = Path.GetFileNameWithoutExtension(param.FileName) + ".zip";

                DialogResult result = sf.ShowDialog();

                if (result != DialogResult.OK)
                {
                    // A cancelled dialog gives false, and nothing is written.
                    return false;
                }

                //テキストエンコードの設定
                Encoding encode = null;
                // Only SHIFT_JIS and UTF8 select an encoding. Any other value leaves encode null,
                // and GetBytes below then fails.
                switch (int.Parse(param.EncodeType))
                {
                    case (int)PFConstants.ENCODING_TYPE.SHIFT_JIS:
                        encode = Encoding.GetEncoding("shift_jis");
                        break;
                    case (int)PFConstants.ENCODING_TYPE.UTF8:
                        encode = Encoding.UTF8;
                        break;
                }

                using ZipFile zip = new ZipFile();

                //日本語ファイル名が文字化けしないように

                zip.AlternateEncoding = Encoding.GetEncoding("shift_jis");
                // Entry names that cannot be stored in the default zip encoding are written in
                // Shift_JIS instead.
                zip.AlternateEncodingUsage = ZipOption.AsNecessary;

                string password = string.Empty;

                // The password choice mirrors ReadTextFromZipFile, so both sides derive the same
                // password for a given EncryptType.
                switch (int.Parse(param.EncryptType))
                {
                    case (int)PFConstants.ENCRYPT_TYPE.DEFAULT:
                        // No Operation
                        break;
                    case (int)PFConstants.ENCRYPT_TYPE.ORIGINAL:
                        password = "<ZIP_PASSWORD>";
                        break;
                    case (int)PFConstants.ENCRYPT_TYPE.USER_DEFINED:
                        password = param.Password;
                        break;
                }

                if (!String.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                    zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                }

                // The archive holds a single entry named param.FileName, which ReadTextFromZipFile
                // later reads by that same name.
                zip.AddEntry(param.FileName, encode.GetBytes(param.Data));
                // Saving writes to the file picked in the dialog, replacing it if it exists after
                // the overwrite prompt.
                zip.Save(sf.FileName);
            }

            return true;
        }
        #endregion
             

        #region 指定したパスのテキストを保存する。
        /// <summary>
        /// 指定したパスのテキストを保存する
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <returns>処理の可否</returns>
        public static bool SaveTextFile(string path, string text)
        {
            // Encoding.UTF8 writes a byte order mark, and any existing file is replaced.
            StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8);
            sw.Write(text);
            sw.Close();

            return true;
        }
        #endregion
        
        #region 指定したパスがWEBかどうか判別する
        /// <summary>
        /// 指定したパスがWEBかどうか判別する
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <returns>true:WEB上のファイルです。 false:WEB上のファイルではありません。</returns>
        public static bool IsWebApp(string path)
        {
            return !string.IsNullOrEmpty(path) && path.StartsWith("http");
        }
        #endregion

        #region フォルダ内に読み取り専用ファイルがあるときは、そのファイルの属性を解除
        /// <summary>
        /// フォルダ内に読み取り専用ファイルがあるときは、そのファイルの属性を解除
        /// </summary>
        public static void RemoveReadOnlyAttribute(FileSystemInfo[] fileInfos)
        {
            foreach (FileSystemInfo info in fileInfos)
            {
                if ((info.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    // Attributes are replaced outright, not just cleared of read-only, so hidden
                    // and system flags are removed as well.
                    info.Attributes = FileAttributes.Directory;
                }
                else
                {
                    info.Attributes = FileAttributes.Normal;
                }
            }
        }
        #endregion

        #region 全角英数を半角
        /// <summary>
        /// 全角英数(数字、アルファベット、記号のみ)を半角に変換
        /// 該当文字がなかったら、処理しない
        /// </summary>
        /// <param name="src">変換する文字列</param>
        /// <returns>変換した後の文字列</returns>
        public static string ConvertZenkakuToHankakuAlphaNumeric(string src)
        {
            // Matches runs of full-width digits, Latin letters and the full-width period. All
            // other characters, including full-width symbols not listed, stay as they are.
            Regex r = new Regex("[０-９ａ-ｚＡ-Ｚ．]+");
            return r.Replace(src, new MatchEvaluator(myReplacer));
        }

        /// <summary>
        /// 一致した文字列を半角に変換する
        /// </summary>
        /// <param name="m">一致した文字列</param>
        /// <returns>半角に変換した文字列</returns>
        private static string myReplacer(Match m)
        {
            // StrConv with Narrow converts the matched run to half-width, so ＡＢ１． becomes AB1.
            return Strings.StrConv(m.Value, VbStrConv.Narrow, 0);
        }
        #endregion

        #region 管理者権限で実行する
        /// <summary>
        /// 管理者権限で実行する
        /// </summary>
        public static bool RunSelfAsAdmin()
        {
            // A new instance of the entry executable is started with elevation, and the current
            // process keeps running.
            var selfProcInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location);
            selfProcInfo.UseShellExecute = true;
            selfProcInfo.Verb = "runas"; // ここで管理者権限 を設定 

            try
            {
                Process.Start(selfProcInfo);
            }
            catch (Win32Exception e)
            {
                // A Win32Exception, such as the user declining the elevation prompt, returns
                // false.
                Console.WriteLine(e.Message);
                // キャンセル
                return false;
            }

            return true;
        }
        #endregion

        #region ディクショナリからキーの値を取得する
        /// <summary>
        /// ディクショナリからキーの値を取得する
        /// </summary>
        /// <param name="dic">ディクショナリ</param>
        /// <param name="key">取得したいキー</param>
        /// <returns>キーの値</returns>
        public static string GetValueFromDictionary(Dictionary<string, string> dic, string key)
        {
            string ret = string.Empty;

            // A missing key gives an empty string, while a null key throws from ContainsKey.
            if (dic.ContainsKey(key))
            {
                ret = dic[key];
            }

            return ret;
        }
        #endregion

        #region 文字列配列をディクショナリに変換する
        /// <summary>
        /// 文字列配列をディクショナリに変換する
        /// </summary>
        /// <param name="args">文字列配列</param>
        /// <returns>ディクショナリ</returns>
        public static Dictionary<string, string> ConvertArgsToDic(string[] args)
        {
            //前後に付与されることがあるゼロ幅スペースを除去するための文字
            char[] ZWSP = new char[] { '\u200b' };
            Dictionary<string, string> dic = new Dictionary<string, string>();

            //セットアップ起動時はパラメータを解析しない
            if (args.Length > 0)
            {
                // Only args[0] is parsed. setup, compared in lower case, returns an empty
                // dictionary.
                if (args[0].ToLower() == "setup")
                {
                    return dic;
                }

                // The expected form is value(key) pairs separated by '/'. Example:
                // abc(id)/2(grade) gives id=abc and grade=2.
                foreach (string s in args[0].Split('/'))
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        // A piece without '(' makes IndexOf return -1, and Substring then throws.
                        string value = s.Substring(0, s.IndexOf("("));
                        string key = s.Substring(s.IndexOf("(") + 1, s.IndexOf(")") - s.IndexOf("(") - 1);
                        // Zero-width spaces are trimmed from both ends. A repeated key makes Add
                        // throw.
                        dic.Add(key.Trim(ZWSP), value.Trim(ZWSP));
                    }
                }
            }

            return dic;
        }

        /// <summary>
        /// ディクショナリから指定のキーの値を取得する
        /// </summary>
        /// <param name="dic">ディクショナリ</param>
        /// <param name="key">キー</param>
        /// <returns>値</returns>
        public static string GetDictionaryValue(Dictionary<string, string> dic, string key)
        {
            // Behaves the same as GetValueFromDictionary: a missing key gives an empty string.
            if (!dic.ContainsKey(key))
            {
                return string.Empty;
            }

            return dic[key];
        }
        #endregion

        #region 機械のシリアルナンバーを取得する
        /// <summary>
        /// 機械のシリアルナンバーを取得する
        /// </summary>
        /// <returns>機械のシリアルナンバー</returns>
        public static string GetMachineSerialNumber()
        {
            // Queries WMI for Win32_BIOS and returns the first SerialNumber property found, or
            // null when no such property exists.
            return new ManagementObjectSearcher("SELECT * FROM Win32_BIOS")
                .Get()
                .OfType<ManagementObject>()
                .SelectMany((m) => (m.Properties.OfType<PropertyData>().Select((p) => new { Name = p.Name, Value = p.Value })))
                .Where((p) => (p.Name == "SerialNumber"))
                .Select((p) => (string)p.Value).FirstOrDefault();
        }
        #endregion

        #region 使用しなかった格納フォルダを削除

        /// <summary>
        /// 使用しなかった格納フォルダを削除する。
        /// </summary>
        public static void DeleteUnnecessaryFolder()
        {
            //ROM起動中は行わない
            if (CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)
            {
                // In PF_MODE_PC nothing is deleted.
                return;
            }
            PlatformSetting settings = CommonUtil.GetPlatformSetting();
            //移動先と違うフォルダならば削除する。

            string oldPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3), @"Users\Public\AppData\Roaming\", "HimaPoke");
            // The default public folder is deleted only when the configured AppData root points
            // elsewhere.
            if (settings.AppDataSavePath != oldPath)
            {
                try
                {
                 
                    //古い格納フォルダ削除
                    DeleteFolder(oldPath);
                }
                catch (Exception)
                {
                    // A failure, including a missing folder, is only logged and does not stop the
                    // caller.
                    LoggerPool.GetLogger().Error("フォルダが削除できませんでした。path:" + oldPath);
                }
            }


        }
        #endregion

        #region デスクトップモードかどうかの判別
        /// <summary>
        /// デスクトップモードかどうかの判別
        /// </summary>
        public static bool IsDesktopMode()
        {

            bool isDesktopMode = false;
            // OSのビルド番号を取得
            var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            if (rk != null)
            {
                String ver1511str = (rk.GetValue("CurrentBuild", 0)).ToString();
                // The build number is compared with 14393. A build such as 19045 passes, and any
                // lower build returns false before the mode is read.
                bool isNot1511 = (Int32.Parse(ver1511str) >= 14393);
                rk.Close();

                if (!isNot1511)
                {          
                    return false;
                }
            }
            // モードを取得
            rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell");
            if (rk != null)
            {
                // TabletMode 0, or a missing value, means desktop mode. When the ImmersiveShell
                // key is absent, the result stays false.
                isDesktopMode = !Convert.ToBoolean(rk.GetValue("TabletMode", 0));
                rk.Close();
            }

            return isDesktopMode;
        }
        #endregion
        #region カメラ疑似スナップ用画像保存用SQLiteへのパスを返す
        /// <summary>
        /// カメラ用SQLiteのコネクションを返す。
        /// </summary>
        /// <returns>カメラDBコネクション</returns>
        public static DbConnection GetLocalCameraDbConnection()
        {
            // The per-user camera database is seeded from the template beside the executable the
            // first time it is needed.
            string localPath = GetFullPathForPF(Path.Combine(GetAppDataDefaultUser(), "Database\\kbnCamera.db"));
            if (!File.Exists(localPath))
            {
                File.Copy(GetFullPathForPF("..\\..\\Database\\kbnCamera.db"), localPath);
                // ファイル属性を読み取り専用から通常のファイルに戻す
                FileInfo f = new FileInfo(localPath);
                if ((f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    f.Attributes = FileAttributes.Normal;
                }
            }
            // A new connection is opened on each call, and none is cached.
            return DBUtil.OpenDb(localPath, "");
        }
        #endregion

        #region 認証情報を取得する
        /// <summary>
        /// コンテンツの認証情報を取得する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <returns>認証情報のJSON文字列</returns>
        private static string CheckAuthenticationType(string contentId, string grade)
        {
            DbConnection conn = GetSystemDbConnection();
            StringBuilder sbSql = new StringBuilder();
            List<DbParameter> paramList = new List<DbParameter>();

            sbSql.AppendLine("SELECT ");
            // A NULL authentication_type is treated as 1, both in the result and in the filter
            // below.
            sbSql.AppendLine("\tIFNULL(authentication_type, 1) as authentication_type");
            sbSql.AppendLine("   ,authentication_code");
            sbSql.AppendLine("   ,grade");
            sbSql.AppendLine(" FROM ");
            sbSql.AppendLine("    m_rel_content_authcode");
            sbSql.AppendLine(" WHERE ");
            sbSql.AppendLine("     content_id = ?");
            // Rows whose type is 2 are excluded, so only the remaining authentication types reach
            // WriteTempFolderSql.
            sbSql.AppendLine(" AND IFNULL(authentication_type, 1) <> ?");

            paramList.Add(new SqlParameter { ParameterName = "content_id", DbType = DbType.String, Value = contentId });
            paramList.Add(new SqlParameter { ParameterName = "authentication_type", DbType = DbType.String, Value = 2 });

            // Grade "0" or an empty grade drops the filter. WriteTempFolderSql uses this for its
            // all-grades fallback.
            if (!string.IsNullOrEmpty(grade) && grade != "0")
            {
                sbSql.AppendLine(" AND grade = ?");

                paramList.Add(new SqlParameter { ParameterName = "grade", DbType = DbType.String, Value = grade });
            }

            // The raw query result is returned. WriteTempFolderSql tests it for emptiness before
            // parsing it.
            return DBUtil.ExecuteQuery(conn, sbSql.ToString(), paramList);
        }
        #endregion
    }
}
