/*
 * Links a script-facing bridge to the local machine for a camera and video-list feature. It
 * patches uninstall and installer registry entries, runs an external capture program, passes small
 * text and JSON files through a shared tmp2 folder, and reads and edits saved-video rows in a
 * local camera database. getMovieSaveFolder looks up a content's root path in the system database,
 * and startCameraRec, moveFolderAllFile and deleteFolder build their CameraMovie folder from that
 * value. Every tmp2 helper rebuilds the same folder path from the user profile's drive, so writers
 * and readers agree on where files live. The database helpers fill positional ? placeholders from
 * parameter lists appended in placeholder order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PF.Util
{
   public partial class BridgeContent
   {      
      /// <summary>
      /// ひまわりポケットのバージョンをレジストリに書き込む
      /// </summary>
      /// <param name="version"></param>
      /// <returns></returns>
      public bool WriteRegistryHimapokeVersion(String version)
      {
         // Any failure while opening or writing a key, including a subkey that cannot be opened,
         // ends in the catch and returns false. The keys are opened read-only because the write
         // goes through the static Registry.SetValue, which takes the subkey's full name starting
         // at HKEY_LOCAL_MACHINE.
         try
         {
            logger.Start();

            // Each subkey under Uninstall is one installed program; the loop looks for the first
            // whose DisplayName equals this label exactly.
            string registRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            string himapokeLabel = "ひまわりポケット";

            // 必要なら、RegistryKey.OpenSubKeyメソッドの第2引数をtureにして、書き込み可能で開く
            using Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registRoot, false);

            // HKEY_LOCAL_MACHINEキーが見つかったか調べる
            if (rk != null)
            {
               // サブキー名をすべて取得する
               foreach (string subKeyName in rk.GetSubKeyNames())
               {
                  // サブキーを開く
                  using Microsoft.Win32.RegistryKey rkSub = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registRoot + "\\" + subKeyName, false);

                  // 値が取得できるか調べる
                  if (rkSub.GetValue("DisplayName") != null && rkSub.GetValue("DisplayName").ToString().Equals(himapokeLabel))
                  {
                     // 「DisplayVersion」にバージョンを書き込む
                     Microsoft.Win32.Registry.SetValue(rkSub.Name, "DisplayVersion", version);
                     // Only the first matching entry is updated; any later entry with the same
                     // DisplayName is left alone.
                     break;
                  }
               }
            }
            // True means no exception was raised, not that a value was written: a missing
            // Uninstall key or no matching entry also returns true.
            return true;
         }
         catch (Exception ex)
         {
            // An exception of any kind maps to false; the finally still closes the log scope.
            return false;
         }
         finally
         {
            logger.End();
         }
      }

      /// <summary>
      /// ひまわりポケットのアイコンをレジストリに書き込む
      /// </summary>
      /// <returns></returns>
      public bool WriteRegistryHimapokeIcon()
      {
         // Scans the Windows Installer product entries for the one whose ProductName equals the
         // label, and points its ProductIcon at the icon file under the app data save path.
         // Entries whose icon file is already himapoke.ico or appicon.ico are left alone. The
         // method returns true when nothing needs changing, and returns false only when an
         // exception occurs.
         try
         {
            // The icon path built below becomes the new ProductIcon value; only its file name
            // part, himapoke.ico, matters for the skip check on later runs.
            logger.Start();

            #region OSによるレジストリの書き換え先分岐

            // appdataのpath取得
            String upperDirectory = CommonUtil.GetPlatformSetting(false).AppDataSavePath + "Img\\" + "\\" + "himapoke.ico";

            // 検索のレジストリサブキー
            string registRoot = @"SOFTWARE\Classes\Installer\Products";

            // 検索できないときに使用するkey名
            string himapokeLabel = "ひまわりポケット";

            // 必要なら、RegistryKey.OpenSubKeyメソッドの第2引数をtureにして、書き込み可能で開く
            using Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registRoot, false);

            // HKEY_LOCAL_MACHINEキーが見つかったか調べる
            if (rk == null) { return true; }
            // サブキー名をすべて取得する
            foreach (string subKeyName in rk.GetSubKeyNames())
            {
               // サブキーを開く
               using Microsoft.Win32.RegistryKey rkSub = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registRoot + "\\" + subKeyName, false);

               // 値の定義チェック              
               string productName = string.Empty;
               string productIcon = string.Empty;
               // GetValue returns null for a missing value, so ToString throws; the catch then
               // skips any entry lacking ProductName or ProductIcon instead of failing the whole
               // scan.
               try
               {
                  // 値を取得する
                  productName = rkSub.GetValue("ProductName").ToString();
                  productIcon = rkSub.GetValue("ProductIcon").ToString();
               }
               catch (Exception)
               {
                  // 取得ができないならCONTINUE  
                  continue;
               }

               // Plain string equality is ordinal and case-sensitive, so only an exact match of
               // the label is handled.
               if (productName == himapokeLabel)
               {
                  // パスからファイル名まで取得
                  String iconName = Path.GetFileName(productIcon);
                  // ファイル名がTempフォルダの1度だけ起動した
                  // himapoke.icoになっていないなら
                  if (! iconName.Equals("himapoke.ico") && ! iconName.Equals("appicon.ico"))
                  {
                     // Reached only when the current icon's file name is neither accepted name.
                     // For example, a ProductIcon ending in setup.ico is rewritten, while one
                     // ending in appicon.ico is kept and the scan moves on.
                     try
                     {
                        // 上書きレジストリ
                        Microsoft.Win32.Registry.SetValue(rkSub.Name, "ProductIcon", upperDirectory);
                        rkSub.Close();
                        // Returns right after the first rewrite, so at most one product entry is
                        // changed per call.
                        return true;
                     }
                     catch (Exception ex)
                     {
                        // A failed write returns false at once, without trying other entries; the
                        // outer finally still ends the log scope.
                        return false;
                     }
                  }
               }


            }
            #endregion

            // Reached when no entry matched, or when every matching entry already used one of the
            // accepted icon names.
            return true;
         }
         catch (Exception ex)
         {
            return false;
         }
         finally
         {
            logger.End();
         }
      }

      /// <summary>
      /// カメラ機能
      /// </summary>
      /// <param name="jsonStrings"></param>
      /// <param name="returnFlg"></param>
      public int startCameraRec(string jsonStrings, object returnFlg)
      {
        // Stays 0 when the capture program is missing or when any step below throws, so 0 is also
        // the result of a failed setup.
        int returnCode = 0;
        try
        {
          // getMovieSaveFolder returns rows as a string that is parsed here, and the first row's
          // root path is used. If the content has no row, the indexing throws and the method
          // returns 0. The save folder becomes <root>\CameraMovie, resolved through
          // GetFullPathForPF.
          string movieSaveFolder = CommonUtil.ConvertJson2EntityList<PF.Model.ContentSetting>(getMovieSaveFolder(openContentId))[0].ContentRootPath;
          movieSaveFolder = CommonUtil.GetFullPathForPF(Path.Combine(movieSaveFolder, "CameraMovie"));

          // カメラ機能のDbファイルがなかったらコピーする
          string dbPath = CommonUtil.GetFullPathForPF(Path.Combine(CommonUtil.GetAppDataDefaultUser(), @"Database\kbnCamera.db"));
          // The seed database is copied from two levels above the current directory only when no
          // database exists yet, so recorded data already in the user's copy is kept.
          if (!File.Exists(dbPath))
          {
            File.Copy(CommonUtil.GetFullPathForPF(@"..\..\Database\kbnCamera.db"), dbPath);
            //dbファイルが読み取り専用ならオフにする
            System.IO.FileInfo fi = new System.IO.FileInfo(dbPath);
            // A copied file keeps the source's read-only attribute, and a read-only database file
            // cannot be written to. Setting Normal also clears every other attribute the file had.
            if ((fi.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
            {
              fi.Attributes = System.IO.FileAttributes.Normal;
            }
          }
          
          // userのC/Dはバグるので、システムドライブを基準にする
          string driveName = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3);
          string jsonPath = Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2", "tag.json");          

          string jsonTmpFolder = Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2");
          // StreamWriter throws DirectoryNotFoundException when the folder is missing, so the
          // folder is created first.
          if (!Directory.Exists(jsonTmpFolder))
          {
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(jsonTmpFolder);
            di.Create();
          }

          // Writes with append set to false, so each call replaces the previous tag.json content
          // completely.
          using (StreamWriter writer = new StreamWriter(jsonPath, false, Encoding.GetEncoding("UTF-8")))
          {
             writer.Write(jsonStrings);
          }
          // Any value that is not a boxed int, such as a string "5" or a long, and any int other
          // than the two accepted codes, is replaced by REGIST_END. An int REGIST_END_BY_EXPLORER
          // passes through unchanged. A null returnFlg throws on GetType, and the method then
          // returns 0.
          if (!(typeof(int).Equals(returnFlg.GetType())) || ((int)returnFlg != (int)BridgeManager.BridgeToJS.REGIST_END &&
               (int)returnFlg != (int)BridgeManager.BridgeToJS.REGIST_END_BY_EXPLORER)) returnFlg = (int)BridgeManager.BridgeToJS.REGIST_END;

          // The capture program receives five positional arguments in this order: content id, save
          // folder, database path, tag.json path, and the flag as integer text.
          string[] cameraArgs = { openContentId, movieSaveFolder, dbPath, jsonPath, returnFlg.ToString() };

          // Each argument is wrapped in double quotes so that paths with spaces stay single
          // arguments. For example, id1 and C:\My Data\CameraMovie become "id1" "C:\My
          // Data\CameraMovie".
          string args = String.Join(" ", cameraArgs.Select(arg => "\"" + arg + "\""));
          //FullPathやDir変更に引きずられるのでカレントにしてます。
          //カレントも絶対パスにしないとRELEASE版でのコールがうまく動作しないため。
          string exeFile = Path.GetFullPath(@"..\..\ExExe\Camera\MediaCapture.exe");
          // The executable path is resolved against the current directory. If the file is absent,
          // nothing is launched and the method returns 0.
          if (File.Exists(exeFile))
          {
            // WaitForExit blocks the calling thread until recording ends, and the program's exit
            // code becomes the return value.
            Process p = ExecuteExternalFile(exeFile, args);
            p.WaitForExit();
            returnCode = p.ExitCode;
          }
        }
        catch (Exception e)
        {
          // Errors are logged and not rethrown; the method then returns 0, the same value as when
          // the executable is absent.
          logger.Error(e);
        }
        finally
        {
          logger.End();
        }
        return returnCode;
      }

    /// <summary>
    /// Jsonの書き込み
    /// </summary>
    /// <param name="jsonString"></param>
    /// <returns></returns>
    public string writeJsonData(string jsonString)
    {
      // userのC/Dはバグるので、システムドライブを基準にする
      string driveName = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3);
      // Saves the category JSON as category_tag.json in the shared tmp2 folder and returns that
      // full path, so the caller can hand the location on.
      string categoryJsonPath = Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2", "category_tag.json");

      //保存先tmpフォルダがなければ作る
      string jsonTmpFolder = Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2");
      // The folder is created here because the writer below cannot create missing directories.
      if (!Directory.Exists(jsonTmpFolder))
      {
        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(jsonTmpFolder);
        di.Create();
      }

      // The file is overwritten on each call, so only the latest category JSON is kept.
      using (StreamWriter writer = new StreamWriter(categoryJsonPath, false, Encoding.GetEncoding("UTF-8")))
      {
        writer.Write(jsonString);
      }

      return categoryJsonPath;
    }

    // 読み取り
    public string readJsonData(string jsonFileName)
    {
      // userのC/Dはバグるので、システムドライブを基準にする
      string driveName = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3);
      // Any file name under tmp2 can be read here, such as tag.json or category_tag.json. Unlike
      // the other readers, this one does not check that the folder exists first.
      string categoryJsonPath = Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2", jsonFileName);
      return CommonUtil.ReadTextFile(categoryJsonPath);
    }

    /// <summary>
    /// カメラの戻るに必要なパラメータの書き込み
    /// 形式はbool型ですが、テキストファイルなので、文字列で読み取りしてください。
    /// trueで戻る可能。falseで戻れない
    /// </summary>
    /// <param name="returnCameraFlg"></param>
    public void writeOpenVideoListParameter(string returnCameraFlg)
    {
      // userのC/Dはバグるので、システムドライブを基準にする
      string driveName = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3);
      // The flag is stored as plain text, and readOpenVideoListParameter returns it as the same
      // string, such as "true" or "false".
      string jsonTmpFolder = Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2");
      string path = Path.Combine(jsonTmpFolder,  "returnCameraFlg.txt");

      if (!Directory.Exists(jsonTmpFolder))
      {
        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(jsonTmpFolder);
        di.Create();
      }
      
      // Each write overwrites the file, so the most recent flag wins.
      using (StreamWriter writer = new StreamWriter(path, false, Encoding.GetEncoding("UTF-8")))
      {
        writer.Write(returnCameraFlg);
      }

      return;
    }

    // 読み取り
    public string readOpenVideoListParameter()
    {
      // userのC/Dはバグるので、システムドライブを基準にする
      string driveName = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3);
      string jsonTmpFolder = Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2");
      string path = Path.Combine(jsonTmpFolder, "returnCameraFlg.txt");

      // Returns an empty string when tmp2 has never been created; a missing file in an existing
      // folder is left to ReadTextFile.
      if (!Directory.Exists(jsonTmpFolder))
      {
        return "";
      }

      return CommonUtil.ReadTextFile(path);
    }

       #region カメラ機能戻れるボタン制御用
    /// <summary>
    /// 各ページへ戻るためのパスの書き込み
    /// </summary>
    /// <param name="returnPath"></param>
    public void writeReturnHomePath(string returnPath)
    {
      // userのC/Dはバグるので、システムドライブを基準にする
      string driveName = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3);
      // Path of the return target file, shared with readReturnHomePath and cleared through
      // deleteCameraParameterFile.
      string jsonTmpFolder = Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2");
      string path = Path.Combine(jsonTmpFolder, "returnHomePath.txt");

      if (!Directory.Exists(jsonTmpFolder))
      {
        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(jsonTmpFolder);
        di.Create();
      }

      // Write-once: if the file already exists, the new path is ignored. The first path stored
      // stays in place until deleteCameraParameterFile removes returnHomePath.txt, unlike
      // returnCameraFlg.txt, which is overwritten.
      if (File.Exists(path))
      {
        return;
      }
            
      using (StreamWriter writer = new StreamWriter(path, false, Encoding.GetEncoding("UTF-8")))
      {
        writer.Write(returnPath);
      }
      
      return;
    }

    // 読み取り
    public string readReturnHomePath()
    {
      // userのC/Dはバグるので、システムドライブを基準にする
      string driveName = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3);
      string jsonTmpFolder = Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2");
      string path = Path.Combine(jsonTmpFolder, "returnHomePath.txt");

      // Same rule as the flag reader: an empty string when the folder does not exist yet.
      if (!Directory.Exists(jsonTmpFolder))
      {
        return "";
      }

      return CommonUtil.ReadTextFile(path);
    }
    /// <summary>
    /// 一時保存ファイルの削除
    /// </summary>
    /// <param name="fileName"></param>
    public void deleteCameraParameterFile(string fileName)
    {
      try
      {
        logger.Start();
        // userのC/Dはバグるので、システムドライブを基準にする
        string driveName = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Substring(0, 3);

        // The name is combined under tmp2, so this removes only files in that folder. Deleting
        // returnHomePath.txt lets writeReturnHomePath store a new path.
        string filePath = Path.Combine(Path.Combine(driveName, "Users\\Public\\AppData\\Roaming\\", "HimaPoke", "tmp2"), fileName);

        // A missing file is not an error; the call simply does nothing.
        if (File.Exists(filePath))
          File.Delete(filePath);

        return;
      }
      catch (Exception e)
      {
        // The exception is logged and then passed on to the caller.
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    #endregion

    #region ビデオ一覧操作用

    /// <summary>
    /// ビデオ一覧操作用場所移動用フォルダ一覧
    /// </summary>
    /// <returns></returns>
    public string getMovieFolderFromDB(
      string contentId,
      string date,
      string period,
      string category,
      string freeTag,
      string favoriteFlg,
      bool ascendingOrder
      )
    {
      try
      {
        logger.Start();

        // Returns one row per calendar day: the number of saved files and the day as eight digits.
        // The digits come from the date part of create_datetime with its hyphens removed, in
        // yyyyMMdd form.
        StringBuilder query = new StringBuilder();
        query.AppendLine("SELECT ");
        query.AppendLine(" count(*) as file_num ");
        query.AppendLine(" ,replace(date(create_datetime), '-', '') as date ");
        query.AppendLine("FROM ");
        query.AppendLine(" t_saved_file_info ");
        query.AppendLine("WHERE ");
        query.AppendLine(" content_id = ? ");
        
        List<DbParameter> dbParameter = new List<DbParameter>();
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = contentId });
        // Each optional filter is added, together with its parameter, only when its argument is
        // non-empty. Null or empty means no filter on that column.
        if (!string.IsNullOrEmpty(date))
        {
          query.AppendLine("AND replace(date(create_datetime), '-', '') = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "date", DbType = System.Data.DbType.String, Value = date });
        }
        if (!string.IsNullOrEmpty(period))
        {
          query.AppendLine("AND period_tag_name = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "period_tag_name", DbType = System.Data.DbType.String, Value = period });
        }
        if (!string.IsNullOrEmpty(category))
        {
          query.AppendLine("AND category_name = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "category_name", DbType = System.Data.DbType.String, Value = category });
        }
        if (!string.IsNullOrEmpty(freeTag))
        {
          query.AppendLine("AND free_tag_name = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "free_tag_name", DbType = System.Data.DbType.String, Value = freeTag });
        }
        // Favorites are filtered only when the text is exactly "True". Values such as "true" or
        // "False" add no condition, so every file is listed.
        if (!string.IsNullOrEmpty(favoriteFlg) && favoriteFlg == "True")
        {
          query.AppendLine("AND favorite_flg = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "favorite_flg", DbType = System.Data.DbType.Boolean, Value = favoriteFlg });
        }
        // Rows are grouped per day so count(*) gives each day's file total; ascendingOrder picks
        // the sort direction.
        query.AppendLine("GROUP BY ");
        query.AppendLine(" date(create_datetime) ");
        query.AppendLine("ORDER BY create_datetime ");
        if (ascendingOrder)
        {
          query.AppendLine("ASC ");
        }
        else 
        {
          query.AppendLine("DESC ");
        }

        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = contentId });

        // The finally closes the connection whether or not the query throws.
        System.Data.Common.DbConnection conn = CommonUtil.GetLocalCameraDbConnection();
        try
        {
          // Returns the rows in DBUtil's string form, the same kind of result that callers of
          // getMovieSaveFolder parse as JSON.
          return DBUtil.ExecuteQuery(conn, query.ToString(), dbParameter);
        }
        finally
        {
          DBUtil.CloseDb(conn);
        }
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// ビデオ一覧操作用動画ファイル一覧
    /// </summary>
    /// <returns></returns>
    public string getMovieFileListFromDB(
      string contentId,
      string date,
      string period,
      string category,
      string freeTag,
      string favoriteFlg,
      bool ascendingOrder
      )
    {
      try
      {
        logger.Start();

        // Same filters as the per-day query, but returns one row per file with its tags, favorite
        // flag and yyyyMMdd day.
        StringBuilder query = new StringBuilder();
        query.AppendLine("SELECT ");
        query.AppendLine(" file_name ");
        query.AppendLine(" ,display_name ");
        query.AppendLine(" ,period_tag_name ");
        query.AppendLine(" ,category_name ");
        query.AppendLine(" ,free_tag_name ");
        query.AppendLine(" ,favorite_flg ");
        query.AppendLine(" ,replace(date(create_datetime), '-', '') as date ");
        query.AppendLine("FROM ");
        query.AppendLine(" t_saved_file_info ");
        query.AppendLine("WHERE ");
        query.AppendLine(" content_id = ? ");

        List<DbParameter> dbParameter = new List<DbParameter>();
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = contentId });
        if (!string.IsNullOrEmpty(date))
        {
          query.AppendLine("AND replace(date(create_datetime), '-', '') = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "date", DbType = System.Data.DbType.String, Value = date });
        }
        if (!string.IsNullOrEmpty(period))
        {
          query.AppendLine("AND period_tag_name = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "period_tag_name", DbType = System.Data.DbType.String, Value = period });
        }
        if (!string.IsNullOrEmpty(category))
        {
          query.AppendLine("AND category_name = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "category_name", DbType = System.Data.DbType.String, Value = category });
        }
        if (!string.IsNullOrEmpty(freeTag))
        {
          query.AppendLine("AND free_tag_name = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "free_tag_name", DbType = System.Data.DbType.String, Value = freeTag });
        }
        if (!string.IsNullOrEmpty(favoriteFlg) && favoriteFlg == "True")
        {
          query.AppendLine("AND favorite_flg = ? ");
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "favorite_flg", DbType = System.Data.DbType.Boolean, Value = favoriteFlg });
        }
        query.AppendLine("ORDER BY create_datetime ");
        if (ascendingOrder)
        {
          query.AppendLine("ASC ");
        }
        else
        {
          query.AppendLine("DESC ");
        }

        // The connection is closed in the finally even when the query fails.
        System.Data.Common.DbConnection conn = CommonUtil.GetLocalCameraDbConnection();
        try
        {
          return DBUtil.ExecuteQuery(conn, query.ToString(), dbParameter);
        }
        finally
        {
          DBUtil.CloseDb(conn);
        }
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// ビデオ一覧操作用動画お気に入りフラグ変更
    /// </summary>
    /// <returns></returns>
    public void updateMovieFileFavoriteFlg(
      int favoriteFlg,
      string contentId,
      string fileName
      )
    {
      try
      {
        logger.Start();

        // The connection is opened before the statement is built and is closed after
        // ExecuteNonQuery returns.
        System.Data.Common.DbConnection conn = CommonUtil.GetLocalCameraDbConnection();

        StringBuilder query = new StringBuilder();
        query.AppendLine("UPDATE ");
        query.AppendLine(" t_saved_file_info ");
        query.AppendLine("SET ");
        query.AppendLine(" favorite_flg = ? ");
        query.AppendLine(" ,update_datetime = ?");
        query.AppendLine("WHERE ");
        query.AppendLine(" content_id = ? ");
        query.AppendLine("AND ");
        query.AppendLine(" file_name = ? ");

        // The update time is stored as text in yyyy-MM-dd HH:mm:ss form.
        string sysDate = CommonUtil.GetSysDateString("yyyy-MM-dd HH:mm:ss");
        List<DbParameter> dbParameter = new List<DbParameter>();
        // Parameters follow the placeholder order: flag, time, content id, file name. The row is
        // chosen by content id together with file name, and the flag int, such as 1 or 0, is
        // stored as given.
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "favorite_flg", DbType = System.Data.DbType.Int32, Value = favoriteFlg });
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "update_datetime", DbType = System.Data.DbType.String, Value = sysDate });
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = contentId });
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "file_name", DbType = System.Data.DbType.String, Value = fileName });

        DBUtil.ExecuteNonQuery(conn, query.ToString(), dbParameter);

        DBUtil.CloseDb(conn);

        return;
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// DBのタグ設定情報を更新する
    /// </summary>
    /// <returns></returns>
    public void updateTagSettingInfo (
      string contentId,
      string fileName,
      string period,
      string freeTag,
      string category
      )
    {
      try
      {
        logger.Start();

        System.Data.Common.DbConnection conn = CommonUtil.GetLocalCameraDbConnection();
      
        StringBuilder query = new StringBuilder();
        query.AppendLine("UPDATE ");
        query.AppendLine(" t_saved_file_info ");
        query.AppendLine("SET ");
        // A non-empty period updates only period_tag_name. Otherwise category_name and
        // free_tag_name are both set, even to empty or null, so one call never changes the period
        // and the category together.
        if (!string.IsNullOrEmpty(period))
        {
        query.AppendLine(" period_tag_name = ? ");
      }
        else 
        {
          query.AppendLine(" category_name = ? ");
          query.AppendLine(" ,free_tag_name = ? ");
        }
        query.AppendLine(" ,update_datetime = ?");
        query.AppendLine("WHERE ");
        query.AppendLine(" content_id = ? ");
        query.AppendLine("AND ");
        query.AppendLine(" file_name = ? ");

        List<DbParameter> dbParameter = new List<DbParameter>();
        string sysDate = CommonUtil.GetSysDateString("yyyy-MM-dd HH:mm:ss");
        // The same condition is tested again so that the parameters line up with the placeholders
        // chosen above. For example, period "", category "A" and freeTag "" set category_name to A
        // and free_tag_name to an empty string.
        if (!string.IsNullOrEmpty(period))
        {
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "period_tag_name", DbType = System.Data.DbType.String, Value = period });
        }
        else
        {
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "category_name", DbType = System.Data.DbType.String, Value = category });
          dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "free_tag_name", DbType = System.Data.DbType.String, Value = freeTag });
        }
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "update_datetime", DbType = System.Data.DbType.String, Value = sysDate });
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = contentId });
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "file_name", DbType = System.Data.DbType.String, Value = fileName });

        DBUtil.ExecuteNonQuery(conn, query.ToString(), dbParameter);

        DBUtil.CloseDb(conn);

      return;
    }
      catch (Exception e)
    {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// DBのフリータイトルを更新する
    /// </summary>
    /// <returns></returns>
    public void updateFreeTitle(
        string contentId,
        string fileName,
        string freeTitle
        )
    {
      try
      {
        logger.Start();

        System.Data.Common.DbConnection conn = CommonUtil.GetLocalCameraDbConnection();

        StringBuilder query = new StringBuilder();
        query.AppendLine("UPDATE ");
        query.AppendLine(" t_saved_file_info ");
        query.AppendLine("SET ");
        // Only display_name changes; file_name still identifies the row and the file on disk.
        query.AppendLine(" display_name = ? ");
        query.AppendLine(" ,update_datetime = ?");
        query.AppendLine("WHERE ");
        query.AppendLine(" content_id = ? ");
        query.AppendLine("AND ");
        query.AppendLine(" file_name = ? ");

        List<DbParameter> dbParameter = new List<DbParameter>();
        string sysDate = CommonUtil.GetSysDateString("yyyy-MM-dd HH:mm:ss");
        // Parameter order matches the placeholders: title, time, content id, file name.
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "display_name", DbType = System.Data.DbType.String, Value = freeTitle });
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "update_datetime", DbType = System.Data.DbType.String, Value = sysDate });
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = contentId });
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "file_name", DbType = System.Data.DbType.String, Value = fileName });

        DBUtil.ExecuteNonQuery(conn, query.ToString(), dbParameter);

        DBUtil.CloseDb(conn);

        return;
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// コンテンツ基本情報取得
    /// </summary>
    /// <returns></returns>
    public string getMovieSaveFolder(string contentId)
    {
      try
      {
        logger.Start();

        StringBuilder query = new StringBuilder();
        query.AppendLine("SELECT ");
        query.AppendLine(" content_root_path ");
        query.AppendLine("FROM ");
        query.AppendLine(" t_content_setting ");
        query.AppendLine("WHERE ");
        query.AppendLine(" content_id = ? ");

        List<DbParameter> dbParameter = new List<DbParameter>();
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = contentId });

        // Reads from the system database, not the camera database. Callers take element
        // [0].ContentRootPath from the parsed result, so a content id with no row makes those
        // callers throw.
        return DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), query.ToString(), dbParameter);
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// コンテンツ略称を取得
    /// </summary>
    /// <returns></returns>
    public string getContentShortName(string contentId)
    {
      try
      {
        logger.Start();
        // Passes the work to ContentDetailLogic, adding only logging around the call and logging
        // any exception before rethrowing it.
        return ContentDetailLogic.GetContentShortName(contentId);
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// 移動先フォルダを取得
    /// </summary>
    /// <returns></returns>
    public string moveFolderSelect(string contentName)
    {
      try
      {
        logger.Start();

        // Shows a modal folder picker. The returned path is not created here; copyFolder or
        // copyMovieFile creates it when they copy into it.
        var dialog1 = new FolderBrowserDialog();
        dialog1.Description = "動画を保存するフォルダを指定してください。";
        dialog1.RootFolder = System.Environment.SpecialFolder.Desktop;
        dialog1.SelectedPath = @"C:\Windows";
        dialog1.ShowNewFolderButton = true;

        if (dialog1.ShowDialog() == DialogResult.OK)
        {
          string getPath = dialog1.SelectedPath;
          // The chosen folder gets a new child name: the content name, an underscore, and the
          // local time as 14 digits. For example, D:\Backup and Math give D:\Backup\Math_ followed
          // by those digits.
          string folderName = contentName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");

          return Path.Combine(getPath, folderName);
        }

        // An empty string means the dialog was not confirmed, so callers must treat it as no
        // folder chosen.
        return "";
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// フォルダ全体を移動
    /// </summary>
    /// <returns></returns>
    public void moveFolderAllFile(string contentId, string movieDate, string destFolder)
    {
      try
      {
        logger.Start();

        // movieDate names the day folder under <root>\CameraMovie. Files are copied, not moved:
        // the source folder and its database rows stay as they are.
        string movieSaveFolder = CommonUtil.ConvertJson2EntityList<PF.Model.ContentSetting>(getMovieSaveFolder(contentId))[0].ContentRootPath;
        string currentFolder = Path.Combine(movieSaveFolder, "CameraMovie", movieDate);
        copyFolder(currentFolder, destFolder);

        return;
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// フォルダ全体をコピー
    /// </summary>
    public void copyFolder(string originalDirectory, string destDirectory)
    {
      try
      {
        logger.Start();

        //コピー先のディレクトリがなければ作成する
        if (System.IO.Directory.Exists(destDirectory) == false)
        {
          // The destination is created if it is missing, so a fresh path from moveFolderSelect can
          // be passed directly.
          System.IO.Directory.CreateDirectory(destDirectory);
        }

        // A trailing separator is added so the concatenation below forms a valid path. For
        // example, D:\out becomes D:\out\, and a.mp4 lands at D:\out\a.mp4.
        if (destDirectory[destDirectory.Length - 1] !=
            System.IO.Path.DirectorySeparatorChar)
          destDirectory += System.IO.Path.DirectorySeparatorChar;

        //コピー先のディレクトリにファイルをコピー
        string[] files = System.IO.Directory.GetFiles(originalDirectory);
        // Only the files directly in the source folder are copied; subfolders are not. Files with
        // the same name in the destination are overwritten.
        foreach (string file in files)
        {
          System.IO.File.Copy(file,
            destDirectory + System.IO.Path.GetFileName(file), true);
        }

        return;
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// フォルダ全体を削除
    /// </summary>
    /// <returns></returns>
    public void deleteFolder(string contentId, string movieDate)
    {
      try
      {
        logger.Start();

        // Builds the same CameraMovie day folder that startCameraRec records into, then adds
        // movieDate.
        string movieSaveFolder = CommonUtil.ConvertJson2EntityList<PF.Model.ContentSetting>(getMovieSaveFolder(contentId))[0].ContentRootPath;
        movieSaveFolder = CommonUtil.GetFullPathForPF(Path.Combine(movieSaveFolder, "CameraMovie"));

        string currentFolder = Path.Combine(movieSaveFolder, movieDate);
        DirectoryInfo di = new System.IO.DirectoryInfo(currentFolder);

        // A day folder that does not exist ends the call early, and the database rows are left
        // unchanged.
        if (!System.IO.Directory.Exists(currentFolder)) return;

        // Removes the folder and everything in it. The rows are deleted in a later step, so a
        // database exception there leaves the rows in place after the files are already gone.
        di.Delete(true);

        System.Data.Common.DbConnection conn = CommonUtil.GetLocalCameraDbConnection();

        StringBuilder query = new StringBuilder();
        query.AppendLine("DELETE FROM ");
        query.AppendLine(" t_saved_file_info ");
        query.AppendLine("WHERE ");
        query.AppendLine(" content_id = ? ");
        query.AppendLine("AND ");
        // Deletes every row for this content whose creation day, in yyyyMMdd form, equals
        // movieDate; this is the same day format that getMovieFolderFromDB returns.
        query.AppendLine(" replace(date(create_datetime), '-', '') = ? ");

        List<DbParameter> dbParameter = new List<DbParameter>();
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = contentId });
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "date", DbType = System.Data.DbType.String, Value = movieDate });

        DBUtil.ExecuteNonQuery(conn, query.ToString(), dbParameter);

        DBUtil.CloseDb(conn);

        return;
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// 動画ファイルをコピー
    /// </summary>
    /// <returns></returns>
    public void copyMovieFile(string originalFilePath, string destFolder)
    {
      try
      {
        logger.Start();

        //コピー先のディレクトリがなければ作成する
        if (System.IO.Directory.Exists(destFolder) == false)
        {
          System.IO.Directory.CreateDirectory(destFolder);
        }

        // The copy keeps the original file name and overwrites an existing file of that name in
        // the destination.
        System.IO.File.Copy(originalFilePath, Path.Combine(destFolder, Path.GetFileName(originalFilePath)), true);

        return;
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }

    /// <summary>
    /// 動画を削除
    /// </summary>
    /// <returns></returns>
    public void deleteMovieFile(string moviePath, string thumbnailPath)
    {
      try
      {
        logger.Start();

        // Each file is deleted only if it exists, so a missing movie or thumbnail does not stop
        // the row deletion.
        if (File.Exists(moviePath))
        {
          File.Delete(moviePath);
        }

        if (File.Exists(thumbnailPath))
        {
          File.Delete(thumbnailPath);
        }

        System.Data.Common.DbConnection conn = CommonUtil.GetLocalCameraDbConnection();

        StringBuilder query = new StringBuilder();
        query.AppendLine("DELETE FROM ");
        query.AppendLine(" t_saved_file_info ");
        query.AppendLine("WHERE ");
        query.AppendLine(" file_name = ? ");

        List<DbParameter> dbParameter = new List<DbParameter>();
        // Rows are matched on file_name equal to moviePath exactly as passed, with no content id
        // condition.
        dbParameter.Add(new System.Data.SqlClient.SqlParameter() { ParameterName = "file_name", DbType = System.Data.DbType.String, Value = moviePath });

        DBUtil.ExecuteNonQuery(conn, query.ToString(), dbParameter);

        DBUtil.CloseDb(conn);

        return;
      }
      catch (Exception e)
      {
        logger.Error(e);
        throw e;
      }
      finally
      {
        logger.End();
      }
    }
    #endregion
  }
}
