/*
 * Provides the general-purpose operations of the partial BridgeContent class to the screens and
 * JavaScript that call into it. These cover privilege checks, writes of common settings to the
 * system database, sound and window control, startup-parameter handling, file and folder dialogs,
 * and the listing, install and removal of sub-contents. Most methods wrap their work in
 * logger.Start and logger.End, logging and rethrowing any error, while a few return a fallback
 * such as false, "[]" or an empty string. Shared instance state links the calls:
 * CheckAndStartContentFromStartupParameters reads startupParameters and sets openContentId and
 * openGrade, which GetInstalledSubContent later uses as defaults, and GetPelbeniaSenseiParam
 * empties startupParameters. Database writes use positional ? placeholders, so parameters are
 * always added in the same order as their columns appear in the SQL.
 */
using log4net.Appender;
using Microsoft.Win32;
using Newtonsoft.Json;
using PdfSharp.Pdf.IO;
using PF.Logic;
using PF.Logic.Interface;
using PF.Model;
using PF.Util;
using StrokeOrderCheck;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;

namespace PF.Util
{
    /// <summary>
    /// Postalitブリッジ処理
    /// </summary>
    /// <remarks>各画面で呼び出されるメソッドはカバレッジの対象外</remarks>
    public partial class BridgeContent
    {
        #region 汎用処理

        /// <summary>
        /// 管理者権限確認
        /// </summary>
        /// <returns>true:管理者権限あり、false:なし</returns>
        public bool checkIsAdmin()
        {
            // Either of two tests grants admin status. The first is membership in the
            // Administrators role of the current Windows token. If that fails, the second is
            // whether a file can be created and deleted in the folder two levels above the PF
            // path. An exception outside the inner probe is logged and rethrown, and logger.End
            // runs on every path.
            try
            {
                logger.Start();

                // 権限チェック
                if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    logger.Info("管理者権限で起動中"); //bv201d Win7/Win10環境非依存のメッセージに変更
                    return true;
                }

                // 権限なし
                logger.Info("管理者権限ではない"); //bv201d Win7/Win10環境非依存のメッセージに変更

                //書込みができれば管理者扱いとする。読み取りに弱いので対策本部より要望あった(2020/02/07時点では認証機では未対応)
                try
                {
                    // The probe file is dummy.dat under the ..\..\ folder resolved from the PF
                    // path. If creating or deleting it throws, the inner catch swallows the error
                    // and control falls through to false, so a file that was created but could not
                    // be deleted still gives false.
                    var TestFile = System.IO.Path.Combine(CommonUtil.GetFullPathForPF(@"..\..\"), "dummy.dat");
                    // Close releases the handle from File.Create right away so that the following
                    // Delete is not blocked by the file still being open.
                    System.IO.File.Create(TestFile).Close();
                    System.IO.File.Delete(TestFile);
                    logger.Info("PFフォルダへ書き込み可能な為、管理者扱いとする");
                    return true;
                } catch (Exception)
                {
                    //更新できない ⇒ 管理者相当の権限が無い
                }
                // Reached only when the role check failed and the write probe threw.
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ひまわり先生 管理者用 管理者権限確認
        /// </summary>
        /// <returns>true:管理者権限あり、false:なし</returns>
        public bool checkIsAdminForSensei(string path)
        {
            // Uses the same two-step test as checkIsAdmin, except that the write probe targets the
            // caller-supplied path instead of the PF folder. A null or invalid path makes
            // Path.Combine or File.Create throw inside the inner try, which produces false rather
            // than an exception.
            try
            {
                logger.Start();

                // 権限チェック
                if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    logger.Info("管理者権限で起動中"); //bv201d Win7/Win10環境非依存のメッセージに変更
                    return true;
                }
                else
                {
                    // 権限なし
                    logger.Info("管理者権限ではない"); //bv201d Win7/Win10環境非依存のメッセージに変更

                    //書込みができれば管理者扱いとする。読み取りに弱いので対策本部より要望あった(2020/02/07時点では認証機では未対応)
                    try
                    {
                        var TestFile = System.IO.Path.Combine(path, "dummy.dat");
                        System.IO.File.Create(TestFile).Close();
                        System.IO.File.Delete(TestFile);
                        logger.Info("PFフォルダへ書き込み可能な為、管理者扱いとする");
                        return true;
                    }
                    catch (Exception)
                    {
                        //更新できない ⇒ 管理者相当の権限が無い
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }


        /// <summary>
        /// 管理者権限付与による再起動
        /// </summary>
        /// <returns>起動結果</returns>
        public bool RestartAsAdmin()
        {
            // Delegates to RunSelfAsAdmin and returns its result unchanged; this wrapper only adds
            // the logging and the rethrow on error.
            try
            {
                logger.Start();

                return RunSelfAsAdmin();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// Administrators権限所持判定
        /// </summary>
        /// <returns>true:所持、false:非所持</returns>
        public bool IsAdministratorsMember()
        {
            // Looks up the current user's authorization groups once and caches the answer in the
            // nullable field isAdministrators, so later calls return the cached value without
            // querying the machine again.
            try
            {
                logger.Start();
                if (isAdministrators != null)
                {
                    return isAdministrators.Value;
                }

                bool ret;
                using (var pc = new PrincipalContext(ContextType.Machine))
                {
                    UserPrincipal group = UserPrincipal.Current;
                    // Only a group whose Name equals the string Administrators exactly counts; the
                    // result is true when at least one such group is found among the user's
                    // authorization groups.
                    ret = group.GetAuthorizationGroups().Where(principal => principal.Name == "Administrators").ToArray().Length > 0;

                    logger.Info(ret ? "管理者ユーザーです。" : "標準ユーザーです。");
                }

                // The cache is written only after a successful lookup.
                isAdministrators = ret;

                return ret;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // On any failure false is returned without caching, so the next call performs the
                // lookup again.
                return false;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// RELEASEモード判定
        /// </summary>
        /// <returns>true:RELEASE、false:DEBUG</returns>
        public bool IsDebugMode()
        {
            // Returns false unconditionally; no build-configuration check takes place here.
            bool isDebug = false;
            return isDebug;
        }

        /// <summary>
        /// 共通設定学年情報更新処理
        /// </summary>
        /// <param name="grade">学年</param>
        /// <param name="clazz">組</param>
        /// <param name="number">出席番号</param>
        public void UpdateCommonSettingsByGradeInput(string grade, string clazz, string number)
        {
            // Writes grade, class, number and an update timestamp into t_common_setting. The
            // statement has no WHERE clause, so it applies to every row of that table.
            try
            {
                logger.Start();

                // ランチャー起動時は何もしない
                if ((int)CommonConst.PF_Mode.PF_MODE_PC == CommonUtil.GetStartupMode())
                {
                    // In the PC launcher startup mode the method returns without touching the
                    // database.
                    return;
                }

                // DB更新用の値
                object updateGrade = grade;
                object updateClazz = clazz;
                object updateNumber = number;

                // 値が未入力のとき
                if (string.IsNullOrEmpty(grade))
                {
                    // A null or empty input is stored as DBNull, so the column becomes NULL rather
                    // than an empty string. For example, grade "3", class "" and number null write
                    // 3, NULL and NULL.
                    updateGrade = DBNull.Value;
                }

                if (string.IsNullOrEmpty(clazz))
                {
                    updateClazz = DBNull.Value;
                }

                if (string.IsNullOrEmpty(number))
                {
                    updateNumber = DBNull.Value;
                }

                //-----------------------
                // データベース接続
                //-----------------------
                var dbConn = CommonUtil.GetSystemDbConnection();

                //-----------------------
                // SQL生成
                //-----------------------
                StringBuilder sql = new StringBuilder();
                // The four ? placeholders are matched by position, so the parameters below are
                // added in exactly this column order: grade, class, number, update_datetime.
                sql.AppendLine("update t_common_setting");
                sql.AppendLine(" set grade = ?");
                sql.AppendLine(" ,class = ?");
                sql.AppendLine(" ,number = ?");
                sql.AppendLine(" ,update_datetime = ?");

                // 更新日時
                string sysdate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                //-----------------------
                // パラメータ設定
                //-----------------------
                List<DbParameter> param = new List<DbParameter>();

                param.Add(new System.Data.SqlClient.SqlParameter()
                {
                    ParameterName = "grade",
                    DbType = System.Data.DbType.String,
                    Value = updateGrade
                });

                param.Add(new System.Data.SqlClient.SqlParameter()
                {
                    ParameterName = "class",
                    DbType = System.Data.DbType.String,
                    Value = updateClazz
                });

                param.Add(new System.Data.SqlClient.SqlParameter()
                {
                    ParameterName = "number",
                    DbType = System.Data.DbType.String,
                    Value = updateNumber
                });

                // The timestamp is passed as text in yyyy/MM/dd HH:mm:ss form, taken from
                // CommonUtil.GetSysDateString.
                param.Add(new System.Data.SqlClient.SqlParameter()
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = sysdate
                });

                //-----------------------
                // 共通設定情報更新処理
                //-----------------------
                DBUtil.ExecuteNonQuery(dbConn, sql.ToString(), param);
            }
            catch (Exception ex)
            {
                // Errors from obtaining the connection or running the statement are logged and
                // rethrown to the caller.
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// SE再生
        /// </summary>
        /// <param name="seContent">再生するSEのファイル名（拡張子なし）</param>
        public void PlaySE(string seContent)
        {
            // Builds the path to an mp3 in the Audio folder two levels above the PF path; for
            // example, seContent "click" becomes ...\Audio\click.mp3.
            string sePath = CommonUtil.GetFullPathForPF(@"..\..\Audio\") + seContent + ".mp3";

            WindowUtil wUtil = new WindowUtil();
            // Playback runs on a thread-pool task that is not awaited, so the caller returns at
            // once and any exception inside PlayAudio is not observed here.
            Task.Factory.StartNew(() => wUtil.PlayAudio(sePath));
        }

        /// <summary>
        /// 画面表示モード変更処理
        /// </summary>
        /// <param name="mode">画面モード</param>
        public void ChangeFullScreenMode(int mode)
        {
            // Mode 0 gives a bordered window with a control box, placed at the top-left corner and
            // sized to the primary screen's bounds. Mode 1 removes the border and maximizes. Any
            // other value leaves the window as it is.
            switch (mode)
            {
                case 0:
                    // WindowState is set back to Normal first so that the explicit position and
                    // size assigned below apply to a restored window.
                    viewer.WindowState = FormWindowState.Normal;
                    viewer.FormBorderStyle = FormBorderStyle.FixedSingle;
                    viewer.ControlBox = true;
                    viewer.Left = 0;
                    viewer.Top = 0;

                    // bv201d KB134 2021/3/22 画面解像度に合わせてViewer画面のサイズ変更（SSCVer.11.0で機能復活)
                    viewer.Width = Screen.PrimaryScreen.Bounds.Width;
                    viewer.Height = Screen.PrimaryScreen.Bounds.Height;
                    break;

                case 1:
                    // The border is removed before maximizing, so the maximized form shows no
                    // caption or frame.
                    viewer.FormBorderStyle = FormBorderStyle.None;
                    viewer.WindowState = FormWindowState.Maximized;
                    break;
            }
        }

        /// <summary>
        /// ひまわり先生起動
        /// </summary>
        /// <returns>true:起動の試行ができた、false:起動の試行ができない</returns>
        public bool StartPelbeniaSensei()
        {
            // Returns false only when no install path is recorded in the common info. Otherwise
            // the path is handed to ExecuteExternalFile with an empty argument string, and true
            // means the launch was attempted without throwing, not that the program started
            // successfully.
            try
            {
                logger.Start();

                var commonInfo = CommonUtil.GetCommonInfo();
                // パスが空の時は起動できない
                if (string.IsNullOrEmpty(commonInfo.PelbeniaSenseiInstallPath))
                {
                    return false;
                }
                ExecuteExternalFile(commonInfo.PelbeniaSenseiInstallPath, string.Empty, null);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ひまわり先生起動パラメータ取得
        /// </summary>
        /// <returns>起動パラメータ(JSON形式(カンマ区切り)</returns>
        public string GetPelbeniaSenseiParam()
        {
            try
            {
                logger.Start();

                // Serializes startupParameters before replacing it with an empty dictionary, so
                // the parameters can be read only once. A second call returns the serialization of
                // an empty dictionary; swapping the two steps would always return the empty form.
                string param = CommonUtil.ConvertDic2Json(startupParameters);
                // 呼び出し後はパラメータはクリア
                startupParameters = new Dictionary<string, string>();
                return param;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 起動パラメータからコンテンツ起動チェック
        /// </summary>
        /// <returns>0:パラメータエラー(大項目へ戻る) 1:起動処理に進む 2:Webの時に実行モードがPCの時は起動できない</returns>
        public int CheckAndStartContentFromStartupParameters()
        {
            // Returns one of four codes. It returns 0 when startupParameters has no contentId, and
            // 2 when mode is "2" while the common info Mode is 1. It returns 1 when the content
            // has a StartupPath and the splash was opened. It returns 9 both when StartupPath is
            // empty and when any exception occurs, since the catch does not rethrow.
            try
            {
                logger.Start();

                // An empty or absent contentId stops here with 0, before any setting or instance
                // field is changed.
                string contentId = CommonUtil.GetDictionaryValue(startupParameters, "contentId");
                if (string.IsNullOrEmpty(contentId))
                {
                    return 0;
                }
                string mode = CommonUtil.GetDictionaryValue(startupParameters, "mode");
                if (!string.IsNullOrEmpty(mode))
                {
                    // The mode check applies only when a mode was passed. For example, mode "2"
                    // with commonInfo.Mode 1 returns 2, while mode "2" with Mode 2, or mode "1"
                    // with any Mode, continues.
                    var commonInfo = CommonUtil.GetCommonInfo();
                    // Web起動指定でWeb起動モードになっていない場合＝PCで起動できない
                    if (mode == 2.ToString() &&
                        commonInfo.Mode == 1)
                    {
                        return 2;
                    }
                }
                // The grade, class and number from the parameters are applied twice: first in
                // memory through SetCommonSetting, then in the database through
                // UpdateCommonSettingsByGradeInput, which itself writes nothing in the PC launcher
                // mode.
                string grade = CommonUtil.GetDictionaryValue(startupParameters, "grade");
                string clazz = CommonUtil.GetDictionaryValue(startupParameters, "class");
                string number = CommonUtil.GetDictionaryValue(startupParameters, "number");

                // 基本情報設定
                SetCommonSetting(grade, clazz, number);
                UpdateCommonSettingsByGradeInput(grade, clazz, number);

                // openContentId and openGrade are kept on the instance so that
                // GetInstalledSubContent can fall back to them when it is called without
                // arguments.
                openContentId = contentId;
                openGrade = grade;

                // Only the first matching ContentSetting is used. An empty list throws on [0], and
                // the catch turns that into 9.
                List<ContentSetting> contentList = CommonUtil.ConvertJson2EntityList<ContentSetting>(GetContentInfoByContentId(contentId, grade));
                string startupPath = contentList[0].StartupPath;

                if (!string.IsNullOrEmpty(startupPath))
                {
                    // The viewer is put into bordered mode 0 before the splash is opened for the
                    // startup path.
                    ChangeFullScreenMode(0);
                    // コンテンツ起動
                    OpenSplash(string.Empty, startupPath, false);

                    return 1;
                }

                // gradeがセットされてないとスプラッシュを起動しない。gradeが空＝ひまわり先生が管理者モードで起動したため、 500113 を返却する
                return 9;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return 9;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// インストールキーの整合性確認
        /// </summary>
        /// <returns>整合性ありの場合true、なしの場合false</returns>
        public bool IsValidInstallKey()
        {
            // Startup mode 2 bypasses the check entirely. In any other mode, the stored InstallKey
            // must equal the machine serial number exactly for true.
            try
            {
                logger.Start();

                // 学習履歴DBサルベージランチャー起動時はOKにする
                if (CommonUtil.GetStartupMode() == 2)
                {
                    return true;
                }

                var commonInfo = CommonUtil.GetCommonInfo();
                // The serial number is fetched twice, once for this log line and once for the
                // comparison below.
                logger.Info(string.Format("InstallKey:{0}, SerialNumber:{1}", commonInfo.InstallKey, CommonUtil.GetMachineSerialNumber()));
                return commonInfo.InstallKey == CommonUtil.GetMachineSerialNumber();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// スタートセット初回起動時の情報をDBに保存する。共通設定用
        /// </summary>
        /// <param name="userChangeType">ユーザ変更タイプ</param>
        /// <param name="usePlaceType">利用先タイプ</param>
        /// <param name="authCode">認証コード</param>
        public void UpdateStartSetCommonSetting(string userChangeType, string usePlaceType, string authCode)
        {
            // Builds the SET list step by step, appending each column's ? together with its
            // parameter so that the positional order always matches. As in
            // UpdateCommonSettingsByGradeInput, the statement has no WHERE clause.
            try
            {
                logger.Start();

                //-----------------------
                // データベース接続
                //-----------------------
                var dbConn = CommonUtil.GetSystemDbConnection();

                //-----------------------
                // SQL生成
                //-----------------------
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("update t_common_setting");
                sql.AppendLine(" set use_place_type = ?");

                //-----------------------
                // パラメータ設定
                //-----------------------
                var param = new List<DbParameter>();
                // int.Parse throws on a null or non-numeric usePlaceType before any SQL runs; the
                // exception is logged and rethrown.
                param.Add(new System.Data.SqlClient.SqlParameter()
                {
                    ParameterName = "use_place_type",
                    DbType = System.Data.DbType.Int32,
                    Value = int.Parse(usePlaceType)
                });

                // The auth code is written only when a user change type is also given; an auth
                // code passed with an empty userChangeType is ignored.
                if (!string.IsNullOrEmpty(userChangeType))
                {
                    // ユーザ変更タイプ
                    sql.AppendLine(" ,user_change_type = ?");
                    param.Add(new System.Data.SqlClient.SqlParameter()
                    {
                        ParameterName = "user_change_type",
                        DbType = System.Data.DbType.Int32,
                        Value = userChangeType
                    });

                    if (!string.IsNullOrEmpty(authCode))
                    {
                        // 認証コード
                        sql.AppendLine(" ,app_setting_auth_code = ?");
                        param.Add(new System.Data.SqlClient.SqlParameter()
                        {
                            ParameterName = "app_setting_auth_code ",
                            DbType = System.Data.DbType.String,
                            Value = authCode
                        });
                    }
                }

                // 実行モード
                if (usePlaceType == "2")
                {
                    // When usePlaceType is "2", the mode column is also set to 1. For example,
                    // usePlaceType "2", userChangeType "1" and authCode "A" set use_place_type,
                    // user_change_type, app_setting_auth_code, mode and update_datetime with five
                    // parameters. usePlaceType "1" with both other values empty sets only
                    // use_place_type and update_datetime.
                    sql.AppendLine(" ,mode = ?");
                    param.Add(new System.Data.SqlClient.SqlParameter()
                    {
                        ParameterName = "mode ",
                        DbType = System.Data.DbType.String,
                        Value = 1
                    });
                }

                // 更新日時
                sql.AppendLine(" ,update_datetime = ?");
                // The timestamp clause is appended last, so its parameter is also added last.
                string sysdate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                //-----------------------
                // パラメータ設定
                //-----------------------

                param.Add(new System.Data.SqlClient.SqlParameter()
                {
                    ParameterName = "update_datetime",
                    DbType = System.Data.DbType.String,
                    Value = sysdate
                });

                //-----------------------
                // 共通設定情報更新処理
                //-----------------------
                DBUtil.ExecuteNonQuery(dbConn, sql.ToString(), param);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }


        /// <summary>
        /// ディレクトリ選択ダイアログを開く
        /// </summary>
        /// <returns>選択したフォルダのフルパス</returns>
        public string OpenDirectrySelectDialog()
        {
            // folderPath starts empty, so a cancelled or closed dialog returns an empty string.
            string folderPath = "";

            try
            {
                logger.Start();

                FolderBrowserDialog  fbd = new FolderBrowserDialog() ;
                fbd.Description = "フォルダを指定してください。";

                // The folder tree is rooted at the desktop with C:\Windows preselected, and the
                // user may create a new folder from the dialog.
                fbd.RootFolder = Environment.SpecialFolder.Desktop;

                fbd.SelectedPath = @"C:\Windows";

                fbd.ShowNewFolderButton = true;
                // Only an OK result replaces the empty default with the selected path.
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    folderPath = fbd.SelectedPath;
                }

                return folderPath;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }


        /// <summary>
        /// ファイル選択ダイアログを開く
        /// コピー元フォルダを検索
        /// </summary>
        /// <returns>選択したフォルダのフルパス</returns>
        public string OpenFileSelectDialogByLeaningHistory()
        {
            try
            {
                logger.Start();

                // Passes kbnHistory.db to the shared OpenFileSelectDialog and returns its result
                // unchanged.
                return OpenFileSelectDialog("kbnHistory.db");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ファイル選択ダイアログを開く
        /// ひまわり先生関数で使用
        /// </summary>
        /// <returns>選択したフォルダのフルパス、選択時OK、キャンセル押下時CANCEL、エラー時ERROR</returns>
        public string OpenFileSelectDialogByPelbeniaSenseiByFunc()
        {
            // Maps the dialog result to three outcomes. It returns CANCEL when nothing was chosen,
            // and ERROR when the chosen file does not exist or its file name differs from the
            // expected executable name. Otherwise it returns the chosen full path itself.
            try
            {
                logger.Start();
                string res = OpenFileSelectDialog("ひまわり先生2021.exe");
                if (string.IsNullOrEmpty(res))
                {
                    res = "CANCEL";
                }
                else
                {
                    if (!File.Exists(res))
                    {
                        res = "ERROR";
                    }
                    else if (Path.GetFileName(res) != "ひまわり先生2021.exe")
                    {
                        // The name check uses ordinal, case-sensitive string inequality, so a file
                        // name that differs only in letter case also gives ERROR.
                        res = "ERROR";
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        #endregion

        #region "選択ガイダンス"

        /// <summary>
        /// サブコンテンツ基本情報取得処理
        /// 起動画面開いたときのみJSで呼び出し
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="materialId">教材ID</param>
        /// <param name="standardId">規格ID</param>
        /// <param name="isRom">ROM起動のときtrue</param>
        /// <param name="isReloadDb">DBを強制で取得してくる場合、true</param>
        /// <returns></returns>
        public string GetSubContentInfo(string contentId, string grade = null, string materialId = null,
            string standardId = null, bool isRom = false, bool isReloadDb = false)
        {
            // Resolves where the sub-content info.db lives, opens it, and returns the
            // t_sub_content_info rows filtered by standard and material, as formatted by
            // DBUtil.ExecuteQuery. dbConn, infoDbPath and isTempDb are declared outside the try so
            // that the finally block can close the connection and remove a downloaded copy.
            DbConnection dbConn = null;
            string infoDbPath = string.Empty;
            bool isTempDb = false;
            try
            {
                logger.Start();
                //-----------------------
                // CD-ROMﾙｰﾄﾊﾟｽの取得
                //-----------------------
                var contentInfo = CommonUtil.ConvertJson2Entity<List<ContentSetting>>(GetContentInfoByContentId(contentId, grade))[0];
                //-----------------------
                // インストール済みコンテンツ
                //-----------------------
                if (contentInfo.InstallFlg == (int)Common.InstallStatus.Installed && !isReloadDb)
                {
                    // An installed content reads info.db from its own Contents\SubContents folder
                    // unless isReloadDb forces the download branch. isRom is consulted only when
                    // this first branch is not taken.
                    infoDbPath = Path.Combine(contentInfo.ContentRootPath, @"Contents\SubContents", "info.db");
                }
                //-----------------------
                // ROMからコンテンツ起動
                //-----------------------
                else if (isRom)
                {
                    // A ROM start resolves info.db under Contents\SubContents on the disc
                    // identified by the content's DiscId.
                    string fileName = "info.db";
                    string romPath = "Contents\\SubContents";

                    // ファイルパス設定
                    infoDbPath = GetTargetPathForROM(fileName, contentId, contentInfo.DiscId, romPath);
                }
                else
                {
                    // In the download branch, the file is a temporary copy that the finally block
                    // deletes after the query.
                    isTempDb = true;
                    // SpecialAuthCode takes priority over AuthCode whenever it is non-empty.
                    string authCode = string.IsNullOrEmpty(contentInfo.SpecialAuthCode) ? contentInfo.AuthCode : contentInfo.SpecialAuthCode;
                    string dbPath;
                    if (string.IsNullOrEmpty(authCode))
                    {
                        //オンライン起動で認証がない場合
                        dbPath = contentInfo.SubContentInfoDbPath;
                    }
                    else
                    {
                        string authInfoJson = new ContentCommonLogic().GetAuthCodeInfo(authCode);
                        var authInfo = CommonUtil.ConvertJson2Dic(authInfoJson);
                        // authentication_type "5" selects SubContentInfoDbPath2, and any other
                        // value selects SubContentInfoDbPath. A missing key throws
                        // KeyNotFoundException, which is logged and rethrown.
                        dbPath = authInfo["authentication_type"] == 5.ToString()
                            ? contentInfo.SubContentInfoDbPath2
                            : contentInfo.SubContentInfoDbPath;
                    }
                    string dbName = Path.GetFileName(dbPath);
                    // Only the file name of the remote path is kept. For example, a dbPath ending
                    // in /x/info.db is saved as tmp2\info.db under the default-user app data
                    // folder.
                    infoDbPath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp2", dbName);

                    //ファイルがあったら削除。ファイルを常時取得するように
                    if (File.Exists(infoDbPath))
                    {
                        // Any earlier copy is removed first, so the data always comes from a fresh
                        // download.
                        File.Delete(infoDbPath);
                    }

                    // DBファイルもWeb・全部同じパスで取得してくる
                    ContentsManager contentsManager = new ContentsManager();
                    if (!contentsManager.DownloadFile(dbPath, infoDbPath, true))
                    {
                        // A failed download returns an empty string rather than throwing; the
                        // finally block still runs its cleanup.
                        return string.Empty;
                    }
                }

                //-----------------------
                //DB接続
                //-----------------------
                dbConn = DBUtil.OpenDb(infoDbPath, "");

                //-----------------------
                // SQL生成
                //-----------------------
                var sql = new StringBuilder();
                var param = new List<DbParameter>();

                sql.AppendLine("SELECT ");
                sql.AppendLine("  * ");
                sql.AppendLine(" FROM t_sub_content_info ");
                sql.AppendLine("WHERE ");
                // The always-true 1 = 1 lets each optional filter be appended in the same way with
                // AND.
                sql.AppendLine("      1 = 1");

                // 規格ID
                if (!string.IsNullOrEmpty(standardId))
                {
                    // Rows with a null or empty standard_id match every standardId, so shared rows
                    // are returned together with the rows for the requested standard.
                    sql.AppendLine(" AND (standard_id = ? OR standard_id is null OR standard_id = '')  ");
                    param.Add(new System.Data.SqlClient.SqlParameter()
                    {
                        ParameterName = "standard_id",
                        DbType = System.Data.DbType.String,
                        Value = standardId
                    });
                }

                // 教材ID
                if (!string.IsNullOrEmpty(materialId))
                {
                    // material_id follows the same rule. Because the standard clause is appended
                    // first, its parameter is also added first, which keeps the placeholder order.
                    sql.AppendLine(" AND (material_id = ? OR material_id is null OR material_id = '')  ");
                    param.Add(new System.Data.SqlClient.SqlParameter()
                    {
                        ParameterName = "material_id",
                        DbType = System.Data.DbType.String,
                        Value = materialId
                    });
                }

                //-----------------------
                // データベース検索
                //-----------------------
                return DBUtil.ExecuteQuery(dbConn, sql.ToString(), param);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                // The connection is closed before the temporary file is deleted, so the database
                // file is no longer held open when removal is attempted.
                if (dbConn != null)
                {
                    DBUtil.CloseDb(dbConn);
                }
                if (isTempDb && File.Exists(infoDbPath))
                {
                    File.Delete(infoDbPath);
                }
                logger.End();
            }
        }

        #endregion

        #region "フォルダ選択（サブコン）"

        /// <summary>
        /// インストール済みサブコンテンツ一覧の取得
        /// </summary>
        /// <param name="contentRootPath">コンテンツ管理情報マスタに登録されたコンテンツルートパス((コンテンツ名).exeの親)</param>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <returns>インストール済みサブコンテンツ一覧</returns>
        public string GetInstalledSubContent(string contentRootPath = null, string contentId = null, string grade = null)
        {
            // Returns either the string all, meaning every sub-content is to be shown, or a JSON
            // array. The array has one object for each sub-content folder that contains
            // conf\subContents.xml, built from the child elements of that XML's root. Any
            // exception yields "[]".
            try
            {
                logger.Start();
                var json = "[]";

                string installPath = string.Empty;

                // Webコンテンツはすべてのサブコンを表示させるので一つもサブコンが無いのはありえない
                if (isOnlineStartContent)
                {
                    // Content started online returns all at once, before any path lookup.
                    return "all";
                }

                //-----------------------
                // ROMからコンテンツ起動
                //-----------------------
                if (isContentRomStart)
                {
                    // Missing arguments fall back to openContentId and openGrade recorded at
                    // startup.
                    contentId = string.IsNullOrEmpty(contentId) ? openContentId : contentId;
                    grade = string.IsNullOrEmpty(grade) ? openGrade : grade;

                    // D.I.Dを取得
                    string discId = GetDiscId(contentId, grade);

                    string romPath = "Contents\\conf\\";
                    string targetPath = GetTargetPathForROM("contents.xml", contentId, discId, romPath);

                    // "Contents"までのパスを取得
                    installPath = Directory.GetParent(Directory.GetParent(targetPath).FullName).FullName;
                }
                else
                {
                    DbConnection dbConn = CommonUtil.GetSystemDbConnection();
                    var sql = new StringBuilder();
                    sql.AppendLine("SELECT");
                    sql.AppendLine(" content_root_path ");
                    sql.AppendLine("FROM");
                    sql.AppendLine(" t_content_setting ");
                    sql.AppendLine("WHERE");
                    sql.AppendLine(" content_id = ? ");

                    //-----------------------
                    // パラメータ設定
                    //-----------------------
                    List<DbParameter> param = new List<DbParameter>();

                    // A content_id parameter is always added, from the argument or else from
                    // openContentId, because the WHERE clause always contains its placeholder.
                    if (!string.IsNullOrEmpty(contentId))
                    {
                        param.Add(new System.Data.SqlClient.SqlParameter()
                        {
                            ParameterName = "content_id",
                            DbType = System.Data.DbType.String,
                            Value = contentId
                        });
                    }
                    else
                    {
                        param.Add(new System.Data.SqlClient.SqlParameter()
                        {
                            ParameterName = "content_id",
                            DbType = System.Data.DbType.String,
                            Value = openContentId
                        });
                    }

                    // 学年条件(学年が空の場合は、openGradeを使用)
                    if (!string.IsNullOrEmpty(grade) && grade != "0")
                    {
                        // A grade of "0" is treated like no grade. In that case openGrade filters
                        // instead, if set; with neither, the query filters by content id alone and
                        // the first returned row is used.
                        sql.AppendLine("AND ");
                        sql.AppendLine(" grade = ?");
                        param.Add(new System.Data.SqlClient.SqlParameter()
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = grade
                        });
                    }
                    else if (!string.IsNullOrEmpty(openGrade))
                    {
                        sql.AppendLine("AND ");
                        sql.AppendLine(" grade = ?");
                        param.Add(new System.Data.SqlClient.SqlParameter()
                        {
                            ParameterName = "grade",
                            DbType = System.Data.DbType.Int32,
                            Value = openGrade
                        });
                    }

                    List<ContentSetting> contentList = CommonUtil.ConvertJson2EntityList<ContentSetting>(DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(), sql.ToString(), param));
                    if (contentList.Count > 0)
                    {
                        // Only the first returned row supplies ContentRootPath. With no rows,
                        // installPath stays empty and Path.Combine below yields the relative path
                        // Contents.
                        installPath = contentList[0].ContentRootPath;
                    }

                    installPath = Path.Combine(installPath, @"Contents");
                }


                //-----------------------
                //処理分岐
                //-----------------------
                if (!string.IsNullOrEmpty(contentRootPath))
                {
                    // A non-empty contentRootPath argument overrides whatever the branches above
                    // resolved, although those lookups still run first.
                    installPath = contentRootPath;
                }

                if (!string.IsNullOrEmpty(installPath))
                {
                    int count = 0;
                    StringBuilder subContentList = new StringBuilder();

                    // webの場合はすべてのサブコンを表示予定
                    if (CommonUtil.IsWebApp(installPath))
                    {
                        // When CommonUtil.IsWebApp reports a web install, the result is all
                        // instead of an array.
                        subContentList.Append("all");
                    }
                    else
                    {
                        // The JSON is assembled by hand: count decides the commas between objects,
                        // and i decides the commas between fields within one object.
                        subContentList.Append("[");

                        // 「SubContents」以下のフォルダからSubcontentIDを検索
                        foreach (string subDir in Directory.GetDirectories(Path.Combine(installPath, "SubContents")))
                        {
                            // Folders without a conf subfolder, or whose conf lacks
                            // subContents.xml, are skipped without any output.
                            var confPath = Path.Combine(subDir, "conf");
                            //bv201d サブコン配下のconfフォルダ検出
                            if (Directory.Exists(confPath))
                            {
                                var xmlfile = Path.Combine(confPath, "subContents.xml");
                                //bv201d conf内のsubcontent.xmlfile検出
                                if (File.Exists(xmlfile)) //bv201d subcontent.xmlファイル存在することが条件
                                {
                                    if (count > 0)
                                    {
                                        subContentList.Append(",");
                                    }

                                    subContentList.Append("{");

                                    // Each child element of the XML root becomes one key and
                                    // value. Duplicate element names make ToDictionary throw,
                                    // which ends the whole method with "[]".
                                    Dictionary<string, string> subContentCheck = XDocument.Load(xmlfile).Root.Elements()
                                        .Select(pair => new { Key = pair.Name.ToString(), pair.Value })
                                        .ToDictionary(x => x.Key, x => x.Value);

                                    //bv201d 各行読込
                                    int i = 0;
                                    foreach (var item in subContentCheck)
                                    {
                                        if (i > 0)
                                        {
                                            subContentList.Append(",");
                                        }

                                        // JsonConvert.ToString quotes and escapes both key and
                                        // value; for example, <id>S01</id><name>A</name> becomes
                                        // {"id":"S01","name":"A"}.
                                        subContentList.AppendFormat("{0}:{1}", JsonConvert.ToString(item.Key), JsonConvert.ToString(item.Value));
                                        i++;
                                    }

                                    subContentList.Append("}");

                                    count++;
                                }
                            }
                        }

                        subContentList.Append("]");
                    }

                    json = subContentList.ToString();
                }

                logger.Info("インストール済みサブコンテンツ：" + json);
                return json;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return "[]";
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// サブコンテンツのインストールタイプを取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>インストールタイプ</returns>
        public string GetSplitInstallType(string contentId)
        {
            try
            {
                logger.Start();

                ContentCommonLogic contentLogic = new ContentCommonLogic();
                // Passes straight through to ContentCommonLogic.GetSplitInstallType; errors are
                // logged and rethrown.
                return contentLogic.GetSplitInstallType(contentId);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 認証猶予期間内かを判定
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>認証猶予期間内:true/それ以外:false</returns>
        public bool IsAuthSkipPeriod(string contentId)
        {
            try
            {
                logger.Start();

                ContentCommonLogic contentLogic = new ContentCommonLogic();

                // Returns ContentCommonLogic's judgement for the content id unchanged; errors are
                // logged and rethrown.
                return contentLogic.IsAuthSkipPeriod(contentId);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツマスタ情報を取得する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>コンテンツマスタ情報</returns>
        public string GetContentMst(string contentId)
        {
            try
            {
                logger.Start();

                ContentCommonLogic contentLogic = new ContentCommonLogic();
                // Returns the master record JSON produced by ContentCommonLogic.GetContentMst
                // without further processing.
                return contentLogic.GetContentMst(contentId);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツ情報を返す。認証用
        /// contentIdだけで、grade・有効開始日等がないもの
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>コンテンツマスタ情報</returns>
        public string GetTrial(string contentId)
        {
            try
            {
                logger.Start();

                var logic = new ContentCommonLogic();
                // Returns whatever ContentCommonLogic.GetTrial produces for the content id, with
                // the same log-and-rethrow handling as its neighbours.
                return logic.GetTrial(contentId);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツの登録処理
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="infoDbJson">インストールするコンテンツ情報</param>
        public void InstallSubContent(string contentId, string grade, string infoDbJson)
        {
            try
            {
                logger.Start();

                // Deserializes the JSON into SubContentInfoForDB entries, then hands them together
                // with the wbb field to ContentDetailLogic.InstallSubContent, passing false as the
                // final argument.
                List<SubContentInfoForDB> infoForDbList = CommonUtil.ConvertJson2EntityList<SubContentInfoForDB>(infoDbJson);

                ContentDetailLogic.InstallSubContent(contentId, grade, infoForDbList, wbb, false);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ROMコンテンツの登録処理
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="subContentIds">選択したサブコンテンツ</param>
        public void InstallRomSubContent(string contentId, string grade, string subContentIds)
        {
            try
            {
                logger.Start();

                List<string> idList = new List<string>();
                // subContentIds is a |-separated list: "A|B" gives A and B, an empty string gives
                // one empty id, and null throws, which is logged and rethrown.
                foreach (string id in subContentIds.Split('|'))
                {
                    idList.Add(id);
                }

                ContentDetailLogic.InstallRomSubContent(wbb, contentId, grade, idList);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// [他サブ使い回し用]他サブ用のテキストを出力する
        /// </summary>
        /// <param name="subContentList">サブコンテンツ情報のJSON</param>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="isCrossUse">サブコン起動の場合はfalse、使い回し用のファイル作成はtrue</param>
        /// <returns>処理結果(true:正常 false:異常)</returns>
        public bool RomOutTextBySubContent(string subContentList, string contentId = "", bool isCrossUse = false)
        {
            // ret becomes false only just before the exception is rethrown, so callers see either
            // true or the exception.
            bool ret = true;
            try
            {
                logger.Start();

                // 使い回し対象のサブコンに過去の起動情報を展開する
                CommonUtil.WriteTempFolderSubContentInstall(subContentList, contentId, isCrossUse);

            }
            catch (Exception ex)
            {
                ret = false;
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }

            return ret;
        }

        /// <summary>
        /// [他サブ使い回し用]ROMインストールファイル・他サブ使い回し用を出力
        /// </summary>
        /// <returns>処理結果(true:正常 false:異常)</returns>
        public bool OutTextByCrossUse()
        {
            // As in RomOutTextBySubContent, the method either returns true or propagates the
            // exception from CommonUtil.OutTextByCrossUse.
            bool ret = true;
            try
            {
                logger.Start();

                // 使いまわしサブコンの指定がある場合はその内容を取得し、該当するサブコンのrom_checkfile_***.dbを使い回し元のrom_indtall_***.dbで上書きする
                CommonUtil.OutTextByCrossUse();

            }
            catch (Exception ex)
            {
                ret = false;
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }

            return ret;
        }


        /// <summary>
        /// サブコンテンツの削除処理
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="subContentId">サブコンテンツID</param>
        public void DeleteSubContent(string contentId, string grade, string subContentId)
        {
            // Has no logging wrapper, so exceptions reach the caller directly, including one from
            // [0] when no content matches. The steps run in order: remove the extracted files,
            // recompute the content's folder size, reset the delivery version record for the
            // sub-content, then clear the material id when needed.
            ContentSetting contentInfo = CommonUtil.ConvertJson2EntityList<ContentSetting>(GetContentInfoByContentId(contentId, grade))[0];

            // 対象サブコンテンツの展開済コンテンツを削除する
            ContentsManager managr = new ContentsManager();
            managr.DeleteSubContent(contentInfo.ContentRootPath, subContentId);

            // コンテンツのサイズ情報を更新
            ContentDetailLogic.UpdateContentFolderSize(contentId, grade, contentInfo.ContentRootPath, true);

            // 配信用情報から、初期化
            managr.DeleteVersionUpInfo((int)VersionType.Directory, contentId, grade, subContentId);

            //学年が絞り込まれている場合、教材IDのクリア処理を行う
            if (!string.IsNullOrEmpty(grade))
            {
                // Runs only when a grade is given. The sub-content rows are reread, and the
                // material id is cleared when a row matches this sub-content and grade with
                // CommonInstallType 1; several such rows clear it more than once.
                string contentInfoJson = GetSubContentInfo(contentId, grade);
                List<SubContentInfoForDB> subInfoList = CommonUtil.ConvertJson2EntityList<SubContentInfoForDB>(contentInfoJson);
                foreach (SubContentInfoForDB subContent in subInfoList)
                {
                    //配信の場合は上書きしない。2020/08/20 newsには文言は無い
                    if (subContent.SubContentId == subContentId && subContent.Grade == grade && subContent.CommonInstallType == 1)
                    {
                        ContentCommonLogic contentCommonLogic = new ContentCommonLogic();
                        contentCommonLogic.ClearMaterialId(contentId, grade);
                    }
                }
            }
        }

        /// <summary>
        /// アップデート案内の最新版DBバージョン情報の更新
        /// </summary>
        /// <param name="version">バージョン情報</param>
        public void UpdateNotificationVersion(string version)
        {
            try
            {
                logger.Start();
                ContentCommonLogic logic = new ContentCommonLogic();
                // Stores the version under the update_notification_version key;
                // UpdateYearlyNotificationVersion differs only in using
                // yearly_update_notification_version.
                logic.UpdateNotificationVersion(version, "update_notification_version");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw (ex);
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 年度更新案内の最新版DBバージョン情報の更新
        /// </summary>
        /// <param name="version">バージョン情報</param>
        public void UpdateYearlyNotificationVersion(string version)
        {
            try
            {
                logger.Start();
                ContentCommonLogic logic = new ContentCommonLogic();
                // Same call as UpdateNotificationVersion, with the yearly column name as the key.
                logic.UpdateNotificationVersion(version, "yearly_update_notification_version");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw (ex);
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// アップデート案内の最新版DBバージョン情報チェック
        /// </summary>
        /// <returns>最新のDBバージョン情報</returns>
        public string CheckNotificationDBVersion()
        {
            try
            {
                logger.Start();
                ContentCommonLogic logic = new ContentCommonLogic();
                // Reads the update_notification_version record and returns
                // UpdateNotificationVersion from the first entry. An empty list throws on [0], and
                // the exception is logged and rethrown.
                var commonInfoList = CommonUtil.ConvertJson2Entity<List<CommonInfo>>(logic.GetNotificationDBVersion("update_notification_version"));
                var commonInfo = commonInfoList[0];

                return commonInfo.UpdateNotificationVersion;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 年度更新案内の最新版DBバージョン情報チェック
        /// </summary>
        /// <returns>最新のDBバージョン情報</returns>
        public string GetYearlyUpdasteNotificationDBVersion()
        {
            try
            {
                logger.Start();
                ContentCommonLogic logic = new ContentCommonLogic();
                // The yearly counterpart of CheckNotificationDBVersion, returning
                // YearlyUpdateNotificationVersion from the first entry.
                var commonInfoList = CommonUtil.ConvertJson2Entity<List<CommonInfo>>(logic.GetNotificationDBVersion("yearly_update_notification_version"));
                var commonInfo = commonInfoList[0];

                return commonInfo.YearlyUpdateNotificationVersion;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// アップデート案内の新バージョン通知ファイル存在チェック
        /// </summary>
        /// <returns>通知ファイルがある場合該当ファイルパス、ない場合は空白で返す</returns>
        public string GetNotificationVersionFilePath()
        {
            try
            {
                logger.Start();
                // Reads NotificationFilePath from the platform settings and lets
                // ContentCommonLogic decide whether a notification file exists. Any error returns
                // an empty string, which reads the same as no file.
                var platformSetting = CommonUtil.GetPlatformSetting(false);
                var notificationFilePath = platformSetting.NotificationFilePath;

                ContentCommonLogic logic = new ContentCommonLogic();
                return logic.GetNotificationVersionFilePath(notificationFilePath);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return string.Empty;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 年度更新案内の新バージョン通知ファイル存在チェック
        /// </summary>
        /// <returns>通知ファイルがある場合該当ファイルパス、ない場合は空白で返す</returns>
        public string GetYearlyUpdateNotificationVersionFilePath()
        {
            try
            {
                logger.Start();
                // Same flow as GetNotificationVersionFilePath, using
                // YearlyUpdateNotificationFilePath; errors also yield an empty string.
                var platformSetting = CommonUtil.GetPlatformSetting(false);
                var yearlyUpdateNotificationFilePath = platformSetting.YearlyUpdateNotificationFilePath;

                ContentCommonLogic logic = new ContentCommonLogic();
                return logic.GetNotificationVersionFilePath(yearlyUpdateNotificationFilePath);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return string.Empty;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 起動モード取得処理
        /// </summary>
        /// <returns>起動モード</returns>
        public int GetStartUpMode()
        {
            // Returns CommonUtil.GetStartupMode unchanged, so callers see the same mode values
            // that the checks above compare against.
            return CommonUtil.GetStartupMode();
        }

        /// <summary>
        /// Viewer画面を閉じる
        /// </summary>
        public void CloseViewer()
        {
            // Closes the viewer form held by this instance.
            viewer.Close();
        }

        /// <summary>
        /// JSのログ出力
        /// </summary>
        public void WriteLogFromJS(string log)
        {
            // Messages from JavaScript are written to the logger unchanged at Info level.
            logger.Info(log);
        }

        /// <summary>
        /// バイタルテストVC_Runtime必要判定
        /// </summary>
        /// <returns>trueの場合、VC_Runtimeのインストールが必要</returns>
        public bool IsNeedInstallVCRuntime()
        {
            try
            {
                logger.Start();

                List<string> notInstalledList;
                // Inverts CommonUtil.IsInstalledVCRuntime, then logs each runtime named in the out
                // list as absent. Any error returns false, which reports the runtime as not
                // needed.
                bool bRet = !CommonUtil.IsInstalledVCRuntime(out notInstalledList);
                foreach (string notInstalled in notInstalledList)
                {
                    logger.Info(string.Format("{0}が存在しません。", notInstalled));
                }

                return bRet;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 認証コードから認証タイプを取得
        /// </summary>
        /// <returns>認証情報 0:学校用・1:企業用・2:企業内総合用</returns>
        public string CheckAuthenticationType(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // Delegates to ContentCommonLogic.CheckAuthenticationType for the content and
                // grade; errors are logged and rethrown.
                var logic = new ContentCommonLogic();
                return logic.CheckAuthenticationType(contentId, grade);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion
    }
}
