/*
 * Collects the static helpers the updater calls: XML and JSON conversion, path building under the
 * executable and the public AppData folder, folder sizing, counting and copying, a write-access
 * check with elevated restart, timestamp strings, and reads and inserts on the version table. The
 * database helpers chain together. GetVersionInfoFromUpdater opens the version database and hands
 * it to GetVersionInfoFromDB. That method first calls GetCommonInfo to read the year from the core
 * settings database, then queries t_version for that year. DBUtil returns rows as a JSON array
 * string, and ConvertJson2EntityList turns it into model objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.Data.Common;
using System.Diagnostics;
using System.Security.Principal;
using System.ComponentModel;
using System.Reflection;
using PF.Model;
using PF.Util;

namespace PF.Util
{

    /// <summary>
    /// Has only static members and keeps no state; GetVersionInfoFromDB and InsertVersionUpInfo20
    /// work on a connection that the caller opens and closes.
    /// </summary>
    public class CommonUtil
    {

        /**
         * XMLファイルを読み込んで指定された型のインスタンスを返却するメソッドです。
         * @param path XMLファイルのパス
         * @return T XMLファイルを読み込んだ結果のクラス
         */
        public static T ReadXmlFile<T>(string path)
        {
            // The file is opened read-only, and the using block closes it even if deserialization
            // throws; a missing file raises FileNotFoundException before any parsing.
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // The serializer takes the root element and member names from the XmlRoot and
                // XmlElement attributes on T, as PlatformSetting declares them.
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                // Elements absent from the file leave their properties at default values;
                // malformed XML surfaces as InvalidOperationException.
                return (T)serializer.Deserialize(fileStream);
            }
        }


        /**
         * 指定した階層数の呼び出し元のクラス名とメソッド名を返却するメソッドです。
        * @param prevCount 指定した階層数
         * @return 取得したクラス名とメソッド名
         */
        [DynamicSecurityMethod]
        public static String GetCallerMethod(int prevCount)
        {
            // Frame 0 is this method itself, so prevCount counts the frames above it. Logger
            // passes 3 to skip GetCallerMethod, FormatMessage and the public log method, and 4 for
            // Start and End, which add FormatMessageFromParameter as one more frame.
            System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(prevCount);
            MethodBase method = frame.GetMethod();

            // Gives the declaring type's full name and the method name joined by a dot, for
            // example PF.Util.SQLiteAccessor.ExecuteQuery.
            return System.String.Format("{0}.{1}", method.DeclaringType.FullName, method.Name);
        }

        /**
         * AppDataへのファイルのパスを先頭に付与して返却するメソッドです。
         * @param path AppDataへのファイルのパス
         * @return AppDataへのファイルのパス
         */
        public static String GetFullPathForPF(String path)
        {
            // A relative path resolves against the executable file's URI, so the exe name is
            // dropped: with the exe at C:\app\run.exe, Database\x.db becomes C:\app\Database\x.db.
            // An absolute path comes back as it is.
            System.Uri uri = new System.Uri(new Uri(Application.ExecutablePath), path);

            // LocalPath turns the file URI back into a Windows path and decodes escapes such as
            // %20.
            return uri.LocalPath;
        }

        /**
         * 引数のjsonをディクショナリクラスに変換し返却するメソッドです。
         * @param jsonStr json文字列
         * @return Dictionary<String,String>型 項目名とデータのディクショナリ
         */
        public static Dictionary<String, String> ConvertJson2Dic(String jsonStr)
        {
            // The JSON is mapped to an XML node stream: the top-level object is the root element
            // at depth 0, and each member becomes a child element whose text is the value.
            XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonStr),
                                                                                                    XmlDictionaryReaderQuotas.Max);
            Dictionary<String, String> dic = new Dictionary<String, String>();
            String key = "";

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Depth 0 is the root wrapper, which has no member name of its own, so it
                        // never sets the key.
                        if (reader.Depth != 0)
                        {
                            key = reader.Name;
                            // A member name that is not a valid XML name arrives on an element
                            // that carries the real name in an item attribute, and that name
                            // replaces the element name as the key.
                            if (reader.MoveToAttribute("item"))
                            {
                                key = reader.Value;
                            }
                        }
                        break;
                    case XmlNodeType.Text:
                        // Each text node is stored under the most recent element name, so nested
                        // members are flattened and a repeated name keeps its last value;
                        // {"mode":1,"grade":"3"} gives mode→1 and grade→3, both as strings.
                        dic[key] = reader.Value;
                        break;
                }
            }
            return dic;
        }

        /**
         * 引数のjsonをリストクラスに変換し返却するメソッドです。
         * @param jsonStr json文字列
         * @return json文字列から変換されたlistクラス
         */
        public static List<T> ConvertJson2EntityList<T>(String jsonStr)
        {
            // Json.NET honors the DataContract and DataMember names on the model classes, so a
            // column such as history_type fills HistoryType. Json.NET turns the empty string that
            // ExecuteQuery returns for no rows into null, which is why callers check for it first.
            return JsonConvert.DeserializeObject<List<T>>(jsonStr);
        }

        /**
         * jsonをエンティティクラスに変換し返却するメソッドです。
         * @param jsonStr json文字列
         * @return json文字列から変換されたエンティティクラス
         */
        public static T ConvertJson2Entity<T>(String jsonStr)
        {
            return JsonConvert.DeserializeObject<T>(jsonStr);
        }

        /**
         * リストクラスをjsonに変換し返却するメソッドです。
         * @param list リストクラス
         * @return list対象リストクラスから変換されたjson文字列
         */
        public static String ConvertEntityList2Json<T>(List<T> list)
        {
            return JsonConvert.SerializeObject(list);
        }

        /**
         * listをjsonに変換し返却するメソッドです。
         * @param list list
         * @return list対象listから変換されたjson文字列
         */
        public static String ConvertEntity2Json<T>(T list)
        {
            return JsonConvert.SerializeObject(list);
        }

        /**
         * 指定したフォルダのサイズを取得するメソッドです。
         * @param dirInfo 対象フォルダのディレクトリ情報
         * @return workFolderSize 対象フォルダのサイズ（単位：Byte）
         */
        public static long GetDirectorySize(DirectoryInfo dirInfo)
        {
            long workFolderSize = 0;
            foreach (FileInfo fi in dirInfo.GetFiles())
            {
                workFolderSize += fi.Length;
            }
            // The recursion adds each subfolder's total. Only file lengths count; folder entries
            // add nothing, and an unreadable subfolder throws out of the whole walk.
            foreach (DirectoryInfo di in dirInfo.GetDirectories())
            {
                workFolderSize += GetDirectorySize(di);
            }

            return workFolderSize;
        }

        /// <summary>
        /// テキスト形式ファイルを読み込むメソッドです。
        /// </summary>
        /// <param name="path">ファイルのパス</param>
        /// <returns>ファイルの文字列</returns>
        public static string ReadTextFile(string path)
        {
            string readText = string.Empty;
            // path must be absolute, or the Uri constructor throws UriFormatException.
            System.Uri uri = new System.Uri(path);

            // A '#' in a file path is parsed as the start of a URI fragment and cut from
            // LocalPath, so the unescaped fragment is appended back: C:\a\b#1.txt gives LocalPath
            // C:\a\b and fragment #1.txt, which rejoin as C:\a\b#1.txt.
            using (StreamReader sr = new StreamReader(uri.LocalPath + System.Uri.UnescapeDataString(uri.Fragment), System.Text.Encoding.UTF8))
            {
                readText = sr.ReadToEnd();
                sr.Close();
            }

            return readText;
        }

        /**
        * コンテンツキャッシュDBのファイルパスを取得するメソッドです。
        * @param appDataPath AppDataパス
        * @return コンテンツキャッシュDBのファイルパス
        */
        public static string GetDBPath(string appDataPath)
        {
            // kbnCore.db, kbnHistory.db and kbnLocalVersion.db all sit in a Database folder under
            // appDataPath, and the result goes through GetFullPathForPF, so a relative appDataPath
            // is taken from the executable's folder.
            return CommonUtil.GetFullPathForPF(Path.Combine(appDataPath, @"Database\kbnCore.db"));
        }
        public static string GetHistoryDBPath(string appDataPath)
        {
            return CommonUtil.GetFullPathForPF(Path.Combine(appDataPath, @"Database\kbnHistory.db"));
        }
        public static string GetLocalVersionDBPath(string appDataPath)
        {
            return CommonUtil.GetFullPathForPF(Path.Combine(appDataPath, @"Database\kbnLocalVersion.db"));
        }

        /// <summary>
        /// AppDataのパスを取得するメソッドです。
        /// 情報教育支援ボードのUpdaterが初回起動した時にデフォルトユーザーのパス作ると。
        /// 以下のロジックでパスを作る
        ///  DriveInfo.GetDrives()でドライブ一覧を取得し、順番に判定する。
        ///  下記の条件にすべて当てはまった場合のみデフォルトユーザ配下にフォルダが作成される。
        ///  ① ドライブが固定ディスク(ネットワークパス、USB接続は除外する)
        ///  ② ドライブが有効(CD-ROMドライブなどはIsReadyが無効になるので除外する)
        ///  ③ ドライブ＋Users\Public\AppData\Roaming\のパスにディレクトリが存在する
        /// </summary>
        /// <returns>AppDataのパス</returns>
        public static string GetAppDataDefaultUser()
        {
            string appDataPath = "";
            DriveInfo[] drives = DriveInfo.GetDrives();
            // ドライブ情報を下記の順に判定し、AppDataのパスを作る。
            // ① ドライブが固定ディスク
            // ② ドライブが有効である
            // ③ ドライブ＋Users\Public\AppData\Roaming\にディレクトリが存在する
            foreach (DriveInfo drive in drives)
            {
                // Drives are tried in the order GetDrives returns them; removable, network and
                // optical drives, and drives that are not ready, are skipped.
                if (drive.DriveType == DriveType.Fixed && drive.IsReady)
                {
                    // The candidate is assigned before the existence check. If no drive has the
                    // folder, the path built for the last fixed, ready drive is returned anyway,
                    // and an empty string comes back only when no drive qualifies.
                    appDataPath = drive.Name + @"Users\Public\AppData\Roaming\";
                    if (System.IO.Directory.Exists(appDataPath))
                    {
                        // The first drive whose folder exists wins, for example
                        // C:\Users\Public\AppData\Roaming\ when that folder is present on C:.
                        break;
                    }
                }
            }
            return appDataPath;
        }

        /// <summary>
        /// フォルダコピーメソッドです。
        /// </summary>
        /// <param name="srcPath">コピー元パス</param>
        /// <param name="destPath">コピー先パス</param>
        /// <returns>True：成功 False：失敗</returns>
        public static bool CopyDirectoryWithCancel(string srcPath, string destPath)
        {
            // Overwrite is true, so files already at destPath are replaced and missing destination
            // folders are created; any IO failure throws rather than returning false.
            FileSystem.CopyDirectory(srcPath, destPath, true);
            return true;
        }

        /// <summary>
        /// 全階層下のファイル数＋ディレクトリ数を返却するメソッドです。
        /// </summary>
        /// <param name="dir">フォルダパス</param>
        /// <returns>ファイル数＋ディレクトリ数</returns>
        public static int GetFileCount(string dir)
        {
            int fileCount = 0; // ファイル＋ディレクトリ数（戻り値用）
            // The walk is breadth-first with a queue instead of recursion, and the starting folder
            // itself is not counted.
            Queue queue = new Queue();
            queue.Enqueue(dir);
            while (queue.Count > 0)
            {
                string d = (string)queue.Dequeue();
                foreach (string file in Directory.GetFiles(d))
                {
                    fileCount++;
                }
                foreach (string subDir in Directory.GetDirectories(d))
                {
                    queue.Enqueue(subDir);
                    // Each subfolder counts once here and is queued so its contents are counted
                    // later: a folder with 2 files and 1 subfolder holding 3 files gives 2 + 1 + 3
                    // = 6.
                    fileCount++;
                }
            }
            return fileCount;
        }

        /// <summary>
        /// コンテンツ展開対象パス下のアクセス権チェックメソッドです。
        /// </summary>
        /// <param name="targetPath">コンテンツ展開対象フォルダのパス</param>
        /// <returns>True：管理者権限が必要  False：管理者権限は不要</returns>
        public static bool IsNeedAdminForUpdate(string targetPath)
        {
            //現ユーザー所属グループが管理者の場合チェック不要
            WindowsIdentity myIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal myPrincipal = new WindowsPrincipal(myIdentity);
            // A process running in the Administrators role already has enough rights, so the write
            // probe is skipped.
            if (myPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return false;
            }

            //ユーザーグループが一般の場合、ファイル作成チェック実施
            try
            {
                //ダミーファイル作成
                string file = Path.Combine(targetPath, "dummy.dat");
                // Creating and then deleting a probe file tests write access directly; a dummy.dat
                // already present is overwritten and removed.
                File.Create(file).Close();
                File.Delete(file);
                return false;
            }
            catch (Exception)
            {
                // Any failure, including a targetPath that does not exist, is read as needing
                // administrator rights.
                return true;
            }
        }

        /// <summary>
        /// Updaterを管理者権限で再起動するメソッドです。
        /// </summary>
        /// <returns>True：起動成功</returns>
        public static bool RestartAsAdmin()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();

            // Relaunches the entry assembly's own executable without passing the current
            // command-line arguments.
            startInfo.FileName = Assembly.GetEntryAssembly().Location;
            startInfo.UseShellExecute = true;
            // With UseShellExecute set, the runas verb asks Windows to start the process elevated,
            // which shows a UAC prompt.
            startInfo.Verb = "runas";

            try
            {
                Process.Start(startInfo);
            }
            catch (Win32Exception e)
            {
                // Declining the prompt raises Win32Exception, which is reported as false; the
                // current process is not ended here in either case.
                System.Console.WriteLine(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// システム日時をフォーマットに一致した文字列に変換して返却します。
        /// フォーマットが不正の場合ArgumentExceptionを発行します。
        /// @param format  yyyy/MM/dd HH:mm:ss | yyyyMMdd
        /// @return システム日時を引数のフォーマットに沿った文字列
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string GetSysDateString(string format)
        {
            string fomatDate = String.Empty;
            DateTime now = DateTime.Now;

            // Only these two exact format strings are accepted. Each field is built by hand with
            // D2 padding, so month 3 renders as 03 whatever the culture settings are.
            switch (format)
            {
                case "yyyy/MM/dd HH:mm:ss":
                    fomatDate = String.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                    break;

                case "yyyyMMdd":
                    fomatDate = String.Format("{0}{1:D2}{2:D2}", now.Year, now.Month, now.Day);
                    break;

                default:
                    throw new ArgumentException(string.Format("対応していないフォーマットです。> {0}", format));
            }
            return fomatDate;
        }

        /// <summary>
        /// バージョン情報マスタ情報を取得して返す（20年度対応）
        /// </summary>
        /// <param name="pfPath"></param>
        /// <returns></returns>
        public static List<VersionInfo> GetVersionInfoFromUpdater(string pfPath)
        {
            // The version database is found two folders above the executable's folder and opened
            // without a password; pfPath is passed on only so GetCommonInfo can read the year.
            DbConnection connVersion = DBUtil.OpenDb(CommonUtil.GetFullPathForPF("..\\..\\Database\\kbnVersion.db"));
            try
            {
                List<VersionInfo> versionInfoLst = GetVersionInfoFromDB(connVersion, pfPath);
                return versionInfoLst;
            }
            finally
            {
                // The connection is closed even when the query or the JSON conversion throws.
                DBUtil.CloseDb(connVersion);
            }
        }

        /// <summary>
        /// 教科書タイプ情報の取得（20年度）
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static List<VersionInfo> GetVersionInfoFromDB(DbConnection conn, string pfPath)
        {

            // The settings row is read first, which opens the core database under pfPath as a
            // second connection.
            CommonInfo com = GetCommonInfo(pfPath);

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT * ");
            sql.AppendLine(" FROM t_version ");
            sql.AppendLine(" WHERE nendo = ? ");
            // Only rows for these four content ids come back, in ascending id order.
            sql.AppendLine(" AND  content_id IN  ('digitoku', 'dikytoku', 'digihor2', 'dikyho') ");
            sql.AppendLine("ORDER BY id ");

            List<DbParameter> paramList = new List<DbParameter>();
            // The SqlClient parameter only carries DbType and Value, and SQLiteAccessor rebinds
            // them by position, so the list order must match the ? placeholders. int.Parse throws
            // if the stored year is empty or not numeric.
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "nendo", DbType = System.Data.DbType.Int32, Value = int.Parse(com.Nendo) });

            string dbRes = DBUtil.ExecuteQuery(conn, sql.ToString(), paramList);
            // ExecuteQuery returns an empty string when no row matches, and Json.NET would turn
            // that into null, so an empty list is returned instead.
            if (String.IsNullOrEmpty(dbRes))
            {
                return new List<VersionInfo>();
            }
            return CommonUtil.ConvertJson2EntityList<VersionInfo>(dbRes);
        }

        /// <summary>
        /// 共通設定情報の取得
        /// </summary>
        /// <param name="pfPath"></param>
        /// <returns></returns>
        public static CommonInfo GetCommonInfo(string pfPath)
        {
            // Columns not selected here, such as install_key or the notification version strings,
            // stay null or zero in the returned CommonInfo, and isOnline is never set.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT ");
            sql.AppendLine("  mode");                     //アプリ起動モード
            sql.AppendLine(" ,grade");                    //配置年度学年
            sql.AppendLine(" ,class");                    //配置クラス
            sql.AppendLine(" ,number");                   //配置番号
            sql.AppendLine(" ,history_type");             //学習履歴取得モード（学習履歴うまくとれなくなったから取る時はローカルだけの設定に・・・・）
            sql.AppendLine(" ,history_save_type");        //学習履歴保存先モード
            sql.AppendLine(" ,history_save_path");        //学習履歴の保存場所
            sql.AppendLine(" ,terminal_type");            //端末モード
            sql.AppendLine(" ,teacher_terminal_type");    //教師端末モード
            sql.AppendLine(" ,user_change_type");         //学習者情報切り替えモード
            sql.AppendLine(" ,use_place_type");           //利用場所モード
            sql.AppendLine(" ,nendo");                    // 年度
            sql.AppendLine(" FROM t_common_setting");
            // The core database is opened through the accessor directly, with its decryption
            // password.
            DbConnection conn = SQLiteAccessor.GetInstance().OpenDb(GetDBPath(pfPath), "<DB_PASSWORD>");//スキーマバージョンアップ時にconn.scema.versionがなくなる対策
            string dbRes = DBUtil.ExecuteQuery(conn, sql.ToString());
            // Only the first row is used; with an empty table, ExecuteQuery returns an empty
            // string and this line throws instead of returning a default.
            return CommonUtil.ConvertJson2EntityList<CommonInfo>(dbRes)[0];
        }

        /// <summary>
        /// 情報教育支援ボードのUpdaterで管理しているDBに変更通知ファイル更新の情報をInsertする処理（20年度用）
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="versionInfo"></param>
        /// <returns></returns>
        public static int InsertVersionUpInfo20(DbConnection conn, VersionInfo versionInfo)
        {
            // The version column is always written as this constant, and versionInfo.Version is
            // not read.
            string version = "20.0.0";
            // One timestamp is taken up front, so create_datetime and update_datetime are
            // identical.
            string sysDate = GetSysDateString("yyyy/MM/dd HH:mm:ss");
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("INSERT INTO t_version ( ");
            sql.AppendLine("  id");                         // ID
            sql.AppendLine(" ,content_id");                 // コンテンツID
            sql.AppendLine(" ,sub_content_id");             // 派生コンテンツID
            sql.AppendLine(" ,grade");                      // 学年
            sql.AppendLine(" ,type");                       // 種別
            sql.AppendLine(" ,version");                    // バージョン(変更)
            sql.AppendLine(" ,prev_update_version");        // 前回バージョンアップ時のバージョン
            sql.AppendLine(" ,notification_type");          // 通知ファイルタイプ
            sql.AppendLine(" ,nendo");                      // 配置年度
            sql.AppendLine(" ,del_flg");                    // 削除フラグ
            sql.AppendLine(" ,create_datetime");            // 作成日時
            sql.AppendLine(" ,update_datetime");            // 修正日時
            sql.AppendLine(" ) VALUES (");
            sql.AppendLine("  ?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" ,?");
            sql.AppendLine(" )");

            // Twelve parameters are added in the same order as the twelve placeholders, because
            // SQLiteAccessor binds them by position and uses ParameterName only in its log.
            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "id", DbType = System.Data.DbType.Int32, Value = versionInfo.Id });
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = versionInfo.ContentId });
            // A null or empty sub content id is stored as SQL NULL rather than an empty string;
            // PrevUpdateVersion below is handled the same way.
            if (String.IsNullOrEmpty(versionInfo.SubContentId))
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "sub_content_id", DbType = System.Data.DbType.String, Value = DBNull.Value });
            }
            else
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "sub_content_id", DbType = System.Data.DbType.String, Value = versionInfo.SubContentId });
            }
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "grade", DbType = System.Data.DbType.String, Value = versionInfo.Grade });
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "type", DbType = System.Data.DbType.Int32, Value = versionInfo.Type });
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "version", DbType = System.Data.DbType.String, Value = version });
            if (String.IsNullOrEmpty(versionInfo.PrevUpdateVersion))
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "prev_update_version", DbType = System.Data.DbType.String, Value = DBNull.Value });
            }
            else
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "prev_update_version", DbType = System.Data.DbType.String, Value = versionInfo.PrevUpdateVersion });
            }
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "notification_type", DbType = System.Data.DbType.Int32, Value = versionInfo.NotificationType });
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "nendo", DbType = System.Data.DbType.Int32, Value = versionInfo.Nendo });
            // New rows are always inserted with del_flg 0.
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "del_flg", DbType = System.Data.DbType.Int32, Value = 0 });
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "create_datetime", DbType = System.Data.DbType.String, Value = sysDate });
            paramList.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "update_datetime", DbType = System.Data.DbType.String, Value = sysDate });

            try
            {
                return DBUtil.ExecuteNonQuery(conn, sql.ToString(), paramList);
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                // A constraint violation, such as a row that already exists, returns 0 rows
                // affected, so repeating the same insert just yields 0; any other SQLite error is
                // rethrown.
                if (ex.ResultCode == System.Data.SQLite.SQLiteErrorCode.Constraint)
                {
                    return 0;
                }
                throw ex;
            }
        }
    }
}
