using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Security.Principal;

using Microsoft.Win32;
using System.Data;
using PF.Model;
using PF.Logic;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using log4net;
using System.Data.Common;
using System.Data.SqlClient;
using Ionic.Zip;
using PF.Model.WebStorage;

namespace PF.Util
{
    /// <summary>
    /// JavaScript => C# 変換クラス（コンテンツ用）
    /// </summary>
    public partial class BridgeContent
    {
        /// <summary>
        /// 未設定の教材の件数を返す
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>未設定の教材の件数</returns>
        public int GetInstallNotStandardMaterial(string contentId)
        {
            // The try/catch/finally shape used here repeats in nearly every method below: log
            // start, do the work, log and rethrow any exception, and log end on every exit path.
            try
            {
                logger.Start();
                // The startup mode is passed to the logic layer as the user type so the query can
                // select the unset materials for the current mode; the confirm type is passed as
                // null here, while UpdateUnSettingMaterial passes its caller's value.
                int userType = CommonUtil.GetStartupMode();
                List<ContentSetting> installNotStandardMetarials = ContentDetailLogic.GetInstallNotStandardMaterial(contentId, userType, null);
                // A null list is reported as zero, so the caller cannot tell a null result apart
                // from an empty one; both mean nothing needs setting.
                return installNotStandardMetarials == null ? 0 : installNotStandardMetarials.Count;
            }
            catch (Exception ex)
            {
                // The exception is logged here before it leaves the method, so the log records it
                // even if the caller swallows it.
                logger.Error(ex);
                // Rethrowing sends the failure back to the caller instead of returning a count, so
                // a zero result always means the query succeeded.
                throw ex;
            }
            finally
            {
                // Placed in finally so the end marker is logged on the normal return and on the
                // rethrow alike.
                logger.End();
            }
        }

        /// <summary>
        /// 設定モードから抜けるとき、未設定教材に新しい教材を設定する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="standardId">標準ID</param>
        /// <returns>true/false</returns>
        public bool UpdateUnSettingMaterial(string contentId, string standardId, string confirmType)
        {
            try
            {
                logger.Start();
                // The user type selects which unset materials the logic layer returns; together
                // with confirmType it narrows the list walked below.
                int userType = CommonUtil.GetStartupMode();
                // 未設定の教材の情報取得
                List<ContentSetting> installNotStandardMetarials = ContentDetailLogic.GetInstallNotStandardMaterial(contentId, userType, confirmType);
                // Despite its comment, this variable is used as the loop index over the
                // unset-material list. Every branch below increments it exactly once before moving
                // on, so each entry is visited once, whether it is skipped, set or updated.
                int noMaterialCount = 0;//更新しなかった教材
                // Becomes true only on the PC-mode path after SetContentSetting has run. It
                // decides whether the single temp SQL write after the loop happens, so skipped or
                // non-PC entries never trigger that write.
                bool writeFlg = false;

                // A null list skips the loop entirely; the method still returns true and writes no
                // SQL.
                if (installNotStandardMetarials != null)
                {
                    // Loops until the index has passed every entry; because each path advances the
                    // index, the loop always ends after Count iterations.
                    while (noMaterialCount < installNotStandardMetarials.Count)
                    {
                        // コンテンツが指定している教材情報（JSON）を取得
                        string jsonMaterialInfo = ContentDetailLogic.GetSettingMaterialInfo(contentId, installNotStandardMetarials[noMaterialCount].Grade, standardId);
                        // In PC mode an entry is either skipped or stored through
                        // SetContentSetting, and every path in this branch ends with continue.
                        // PC-mode entries therefore never reach
                        // ContentDetailLogic.UpdateUnSettingMaterial after the if/else.
                        if (CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)
                        {
                            // Looks up the grade that the content's contents.xml declares for this
                            // entry's grade, passing the entry grade as a string.
                            string gradeFromXMLString = GetContentsXmlGrade(contentId, Convert.ToString(installNotStandardMetarials[noMaterialCount].Grade));

                            // No grade in the XML means this entry is left unchanged and is not
                            // counted as written.
                            if (string.IsNullOrEmpty(gradeFromXMLString))
                            {
                                noMaterialCount++;
                                continue;
                            }

                            // int.Parse throws on non-numeric text; the exception reaches the
                            // outer catch, which logs and rethrows it, so one bad XML grade stops
                            // the remaining entries.
                            int gradeFromXML = int.Parse(gradeFromXMLString);
                            // An XML grade of 0 accepts any entry grade; otherwise it must equal
                            // the entry grade. For example, XML "0" with entry grade 3 is set,
                            // while XML "5" with entry grade 3 is skipped.
                            if (gradeFromXML != 0 && gradeFromXML != installNotStandardMetarials[noMaterialCount].Grade)
                            {
                                noMaterialCount++;
                                continue;
                            }
                            // The JSON returned by GetSettingMaterialInfo for this grade and
                            // standard is turned into a list, and only its first element is used.
                            // An empty list makes the [0] index throw, which ends in the outer
                            // catch.
                            List<ContentSetting> settingMaterialList = CommonUtil.ConvertJson2EntityList<ContentSetting>(jsonMaterialInfo);
                            // Records the chosen material for this content and grade with the
                            // requested standard ID; the collected settings are written out after
                            // the loop.
                            SetContentSetting(contentId, Convert.ToString(installNotStandardMetarials[noMaterialCount].Grade), settingMaterialList[0].MaterialId, standardId);
                            // Marks that at least one setting was recorded, so the temp SQL file
                            // is written once after the loop.
                            writeFlg = true;
                            noMaterialCount++;
                            continue;
                        }
                        //ROM
                        else
                        {
                            // Outside PC mode the XML grade filter applies only when confirmType
                            // is "rom"; entries that pass it, and all entries under any other
                            // confirm type, fall through to
                            // ContentDetailLogic.UpdateUnSettingMaterial with the JSON fetched
                            // above.
                            if (confirmType == "rom")
                            {
                                // Same grade lookup as in the PC branch, using the entry grade as
                                // a string.
                                string gradeFromXMLString = GetContentsXmlGrade(contentId, Convert.ToString(installNotStandardMetarials[noMaterialCount].Grade));

                                // An entry with no XML grade is skipped, so the logic-layer update
                                // below is not called for it.
                                if (string.IsNullOrEmpty(gradeFromXMLString))
                                {
                                    noMaterialCount++;
                                    continue;
                                }

                                // As in the PC branch, a non-numeric XML grade throws here and the
                                // outer catch rethrows it.
                                int gradeFromXML = int.Parse(gradeFromXMLString);
                                // Same rule as the PC branch: 0 matches every grade, any other
                                // value must equal the entry grade exactly.
                                if (gradeFromXML != 0 && gradeFromXML != installNotStandardMetarials[noMaterialCount].Grade)
                                {
                                    noMaterialCount++;
                                    continue;
                                }
                            }
                        }
                        // 教材の更新
                        ContentDetailLogic.UpdateUnSettingMaterial(contentId, standardId, installNotStandardMetarials[noMaterialCount].Grade, jsonMaterialInfo);
                        // Advances past an entry that has just been updated through the logic
                        // layer.
                        noMaterialCount++;
                    }
                }

                // Only the PC-mode path sets writeFlg, so non-PC runs rely solely on the
                // logic-layer updates and produce no temp SQL file here.
                if (writeFlg)
                {
                    // Writes the shared contentSettingStatus list, which SetContentSetting calls
                    // above fed, to the temp folder as SQL.
                    CommonUtil.WriteTempFolderSql(contentSettingStatus);
                }

                // Returns true whenever no exception occurred, including when every entry was
                // skipped or the list was null.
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
        /// 全学年で使用する教材で未設定の学年の教材に設定を行う
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>ture/false</returns>
        public bool UpdateUnSettingStandardMaterial(string contentId, string grade, string confirmType)
        {
            try
            {
                logger.Start();

                // The XML grade check only runs for the "rom" confirm type; any other value goes
                // straight to reading and applying the standard material.
                if (confirmType == "rom")
                {
                    // Reads the grade declared in the content's contents.xml for the requested
                    // grade string.
                    string xmlGrade = GetContentsXmlGrade(contentId, grade);
                    // A missing XML grade rejects the request before any update is made.
                    if (string.IsNullOrEmpty(xmlGrade))
                    { return false; }

                    // A mismatch needs both a different string and a non-zero numeric value, so
                    // XML "0" accepts every grade. The comparison is on strings, so "03" and "3"
                    // count as different. Convert.ToInt32 throws on non-numeric text, and the
                    // catch rethrows that.
                    if (xmlGrade != grade && Convert.ToInt32(xmlGrade) != 0)
                    {
                        // For the two listed content IDs, a mismatch is still accepted in two
                        // fixed pairings: XML "3" with grade "4", and XML "5" with grade "6". For
                        // example, XML "3" with grade "5" returns false.
                        if (contentId == "dikyho" || contentId == "digihor2")
                        {
                            if (!(xmlGrade == "3" && grade == "4") &&
                                   !(xmlGrade == "5" && grade == "6"))
                            {
                                // Any other pairing for these two contents is rejected without
                                // updating.
                                return false;
                            }
                        }
                        else
                        {
                            // Every other content rejects any mismatch with a non-zero XML grade.
                            return false;
                        }
                    }
                }

                // 全学年で同じ教材を使用する場合に使用する教材情報取得
                List<ContentSetting> settingMaterialList = CommonUtil.ConvertJson2EntityList<ContentSetting>(ContentDetailLogic.GetSettingStandardMaterialInfo(contentId, grade));

                // The result comes straight from the logic layer. Unlike UpdateUnSettingMaterial,
                // this method writes no temp SQL itself.
                return ContentDetailLogic.UpdateUnSettingStandardMaterial(contentId, grade, settingMaterialList);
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
        /// Reads the grade from contents.xml on the disc that belongs to the content and grade,
        /// then records the standard material for that grade through SetContentSetting, or for
        /// grades 1 to 6 when the XML grade is 0. The shared settings are always written to the
        /// temp SQL file afterwards, and true is returned unless something throws.
        /// </summary>
        public bool UpdateRomUnSettingStandardMaterial(string contentId, string gradeString)
        {
            try
            {
                logger.Start();
                // Logs the raw inputs so a failed lookup can be matched to the content and grade
                // that caused it.
                logger.Info(string.Format("contentId:{0},grade:{1}", contentId, gradeString));

                // The disc ID chooses which disc's contents.xml is read by GetTargetPathForROM
                // below.
                string discId = GetDiscId(contentId, gradeString);
                string directoryPath = @"Contents\conf\";
                // The target path goes through Uri so that its LocalPath gives a plain file-system
                // path for ReadXmlFile.
                Uri uri = new Uri(GetTargetPathForROM("contents.xml", contentId, discId, directoryPath));
                // The XML grade is converted to an int; a non-numeric value throws and the catch
                // rethrows it.
                int gradeCode = Convert.ToInt32(CommonUtil.ReadXmlFile<ContentInfo>(uri.LocalPath).Grade);

                // Grade 0 means the content covers all grades, so one setting is recorded for each
                // grade.
                if (gradeCode == 0)
                {
                    // The increment happens before use, so starting from 0 the body runs with
                    // grades 1, 2, 3, 4, 5 and 6, and the loop stops once 6 has been handled.
                    while (gradeCode < 6)
                    {
                        gradeCode = gradeCode + 1;
                        // For each grade the standard material JSON is fetched and parsed; an
                        // empty result makes the [0] index below throw.
                        List<ContentSetting> settingMaterialList = CommonUtil.ConvertJson2EntityList<ContentSetting>(ContentDetailLogic.GetSettingStandardMaterialInfo(contentId, gradeCode.ToString()));
                        // Unlike UpdateUnSettingMaterial, the standard ID comes from the fetched
                        // material itself, not from a parameter.
                        SetContentSetting(contentId, Convert.ToString(gradeCode), settingMaterialList[0].MaterialId, settingMaterialList[0].StandardId);
                    }
                }
                else
                {
                    // A non-zero XML grade records only that one grade, using the XML value and
                    // not the gradeString argument.
                    List<ContentSetting> settingMaterialList = CommonUtil.ConvertJson2EntityList<ContentSetting>(ContentDetailLogic.GetSettingStandardMaterialInfo(contentId, gradeCode.ToString()));
                    SetContentSetting(contentId, gradeCode.ToString(), settingMaterialList[0].MaterialId, settingMaterialList[0].StandardId);
                }

                // Written unconditionally, because every path above calls SetContentSetting at
                // least once before reaching here.
                CommonUtil.WriteTempFolderSql(contentSettingStatus);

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
        /// 対象コンテンツの 料金システムチェック有無
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns></returns>
        public bool UpdateContentOpenFlg(string contentId)
        {
            try
            {
                logger.Start();
                // Returns the logic layer's result unchanged; this wrapper only adds logging.
                return IndexLogic.UpdateContentOpenFlg(contentId);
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
        /// 学年入力画面表示フラグ
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>学年入力画面表示フラグ</returns>
        public string GetGradeInputFlg(string contentId)
        {
            try
            {
                logger.Start();

                // The flag string is passed to the caller exactly as IndexLogic returns it.
                return IndexLogic.GetGradeInputFlg(contentId);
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
        /// コンテンツ導入確認フラグ
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>コンテンツ導入確認フラグ</returns>
        public string GetContentIdInstallFlg(string contentId)
        {
            try
            {
                logger.Start();

                // The install-check flag comes straight from IndexLogic, with no conversion.
                return IndexLogic.GetContentIdInstallFlg(contentId);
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
        /// コンテンツタイプを取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>コンテンツタイプ</returns>
        public string GetContentType(string contentId)
        {
            try
            {
                logger.Start();

                // Returns the content type string unchanged from IndexLogic.
                return IndexLogic.GetContentType(contentId);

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
        /// コンテンツフォルダサイズ更新
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="downloadPath">ダウンロードパス</param>
        /// <returns>true/false</returns>
        public bool UpdateContentFolderSize(string contentId, string grade, string downloadPath)
        {
            try
            {
                logger.Start();
                // The size update runs on a pool task that is not awaited, so the call returns
                // before the size is recorded. Exceptions thrown inside the task are not caught by
                // this method's catch.
                Task.Factory.StartNew(() =>
                {
                    // The five-second wait runs on the pool thread, so the caller is not held up
                    // by it.
                    Thread.Sleep(5 * 1000);
                    // The final false argument is passed the same way by
                    // UpdateContentFolderSizeForPelbeniaSensei.
                    ContentDetailLogic.UpdateContentFolderSize(contentId, grade, downloadPath, false);
                });
                // True only means the task was queued; it says nothing about whether the size
                // update succeeded.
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
        /// ひまわりセンセフォルダサイズ更新
        /// </summary>
        /// <returns>true/false</returns>
        public bool UpdateContentFolderSizeForPelbeniaSensei()
        {
            try
            {
                logger.Start();
                // The install path setting is treated as a file path, so its directory is the
                // folder that gets measured.
                string installFolder = Path.GetDirectoryName(CommonUtil.GetCommonInfo().PelbeniaSenseiInstallPath);
                ContentsManager cm = new ContentsManager { DstContentPathForPelbeniaSensei = installFolder };
                // Runs synchronously with a fixed content ID and grade "0", unlike
                // UpdateContentFolderSize, which defers the work to a task.
                ContentDetailLogic.UpdateContentFolderSize("pelbeniasensei", "0", installFolder, false);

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
        /// ひまわりポケットがインストールされているかチェック
        /// </summary>
        /// <returns>true:インストールされてない</returns>
        public bool PfInstallStatus()
        {
            try
            {
                logger.Start();

                // Searches the machine-wide uninstall entries for one whose DisplayName equals
                // name.
                const string CURRENT_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                string name = "ひまわりポケット";
                using RegistryKey regkey = Registry.LocalMachine.OpenSubKey(CURRENT_KEY, false);
                // If the uninstall key cannot be opened, the method reports "not installed"
                // (true).
                if (regkey != null)
                {
                    // キー一覧を取得
                    foreach (string keyname in regkey.GetSubKeyNames())
                    {
                        // 各キーをオープン
                        using RegistryKey key = Registry.LocalMachine.OpenSubKey(CURRENT_KEY + @"\" + keyname, false);
                        // DisplayName値を取得
                        if (key.GetValue("DisplayName") != null && key.GetValue("DisplayName").ToString().Equals(name))
                        {
                            //レジストリがある
                            return false;
                        }
                    }
                }
                //レジストリがない
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                // The result is inverted relative to the method name: true means no matching
                // uninstall entry was found, false means one exists.
                logger.End();
            }
        }


        /// <summary>
        /// デモムービーインストール
        /// </summary>
        /// <param name="isTogetherDemoMovie">デモムービーと一緒にインストールを行うかどうか</param>
        /// <returns>true/false</returns>
        public bool StartupPfInstaller(bool isTogetherDemoMovie)
        {
            try
            {

                logger.Start();
                // デモムービーをインストールする時の為に、フラグをかけておく
                CommonUtil.WriteTempFolderDemoMovieNotInstall(isTogetherDemoMovie);
                // インストーラー起動用スクリプトを別プロセスで起動して終了させる
                string batPath = CommonUtil.GetFullPathForPF(@"..\..\tmp\Installer_Start.vbs");
                // The script is opened through its file association and is not waited on.
                Process batStartProcess = new Process
                {
                    StartInfo = new ProcessStartInfo(batPath),
                    EnableRaisingEvents = true
                };
                // Started before the viewer is closed, so the script keeps running independently
                // of this window.
                batStartProcess.Start();
                // Closes the viewer right after the launch; the true returned below reaches the
                // caller only if it is still able to receive it.
                viewer.Close();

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

        ///<summary>
        /// ROMに導入されているコンテンツか判定
        ///</summary>
        ///<param name="contentId">カリキュラムコンテンツのStrID</param>
        /// <returns>判定結果(true:ROMにインストールされている、false:ROMにインストールされていない)</returns>
        public bool CheckRomInstallContent(string contentId)
        {
            try
            {
                logger.Start();

                string targetFile = "contents.xml";
                string directoryPath = @"Contents\conf\";
                // No disc ID is passed here, unlike UpdateRomUnSettingStandardMaterial.
                string ramContentsPath = GetTargetPathForROM(targetFile, contentId, null, directoryPath);
                // 一時ファイルを出力するパスを取得
                String appDataPath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), @"tmp\");
                // The presence of this marker file in the per-user tmp folder records that the
                // last check found the content not installed from ROM.
                string deleteFilePath = appDataPath + "noContentInstall.txt";

                // The logic layer decides the result from the content ID and the located
                // contents.xml path.
                bool isResult = ContentDetailLogic.CheckRomInstallContent(contentId, ramContentsPath);
                // 判定の結果により、一時ファイル出力処理を行う
                if (isResult)
                {
                    // A positive result removes any leftover marker so that a later reader does
                    // not see a stale "not installed".
                    if (File.Exists(deleteFilePath))
                    {
                        File.Delete(deleteFilePath);
                    }
                }
                else
                {
                    // Creates the tmp folder on first use so that the StreamWriter below does not
                    // fail on a missing directory.
                    if (!Directory.Exists(appDataPath))
                    {
                        Directory.CreateDirectory(appDataPath);
                    }
                    // Overwrites (append false) any existing marker with the single line "1".
                    StreamWriter sw = new StreamWriter(deleteFilePath, false);
                    sw.WriteLine("1");
                    // Closing flushes the line to disk before the result is returned.
                    sw.Close();
                }
                // The marker file has already been updated to agree with this result.
                return isResult;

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
        /// コンテンツ短縮名取得
        /// </summary>
        /// <param name="contentId">コンテンツId</param>
        /// <returns>コンテンツ短縮名</returns>
        public string GetContentShortName(string contentId)
        {
            try
            {
                logger.Start();

                // Returns the short name unchanged from ContentDetailLogic.
                return ContentDetailLogic.GetContentShortName(contentId);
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
        /// ダウンロードが必要なコンテンツ適用の確認
        /// </summary>
        /// <param name="contentId">コンテンツId</param>
        /// <param name="grade">学年</param>
        /// <returns></returns>
        public bool CheckInstalledContent(string contentId, string grade)
        {
            try
            {
                logger.Start();

                // The check result comes from ContentDetailLogic, using the content ID and grade
                // as given.
                return ContentDetailLogic.CheckInstalledContent(contentId, grade);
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
        /// プラットフォームコピー
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="path">パス</param>
        /// <returns>true/false</returns>
        public bool CopyPlatformFolder(string contentId, string grade, string path)
        {
            try
            {
                logger.Start();
                // The copy runs on a pool task and its outcome is delivered through the
                // pfCopyFolderCallback script call, not through the return value.
                Task.Factory.StartNew(() =>
                {
                    // Starts as false and becomes true only after the last step succeeds, so any
                    // exception leaves the callback argument false.
                    bool isSuccess = false;
                    try
                    {
                        logger.Info(string.Format("コピー処理開始。コンテンツID:{0}、学年:{1}、パス:{2}", contentId, grade, path));
                        // The destination is a fixed subfolder under the path chosen by the
                        // caller.
                        string fullInstallFolderPath = Path.Combine(path, "tornetec");
                        // The disc ID selects the source disc for the copy and is later written
                        // into the setting path file.
                        string discId = GetDiscId(contentId, grade);
                        logger.Info(string.Format("コピー先：{0}、ディスクID:{1}", fullInstallFolderPath, discId));
                        // A false result, whether from failure or cancellation, is turned into an
                        // exception so that it takes the same failure path as any other error.
                        if (!ContentDetailLogic.CopyPlatformFolder(fullInstallFolderPath, discId))
                        {
                            throw new Exception("フォルダのコピーに失敗したか、キャンセルされました。");
                        }
                        logger.Info("コピー終了");
                        logger.Info("DB更新開始");
                        // コピーフォルダからトップページのパスを取得するので、先ず設定ファイルを探す。
                        logger.Info("設定ファイル検索");
                        // The copied tree is searched for contents.xml to find the content's start
                        // page.
                        string settingName = "contents.xml";
                        // Starts as a single empty string so that the empty check below catches
                        // the case where the destination has no subdirectories.
                        string[] filePath = { "" };
                        // Each top-level directory is searched recursively; the loop stops at the
                        // first directory that holds exactly one contents.xml. If none does,
                        // filePath keeps the last directory's result: with several matches the
                        // first one is used, and with none the array is empty and filePath[0]
                        // throws, which also ends in the failure callback.
                        foreach (string dir in Directory.GetDirectories(fullInstallFolderPath))
                        {
                            filePath = Directory.GetFiles(dir, settingName, SearchOption.AllDirectories);
                            if (filePath.Length == 1)
                            {
                                break;
                            }
                        }
                        // Catches the no-subdirectory case, where filePath still holds its initial
                        // empty string.
                        if (string.IsNullOrEmpty(filePath[0]))
                        {
                            throw new Exception("コピーしたコンテンツのトップページが見つかりません。");
                        }
                        logger.Info(string.Format("設定ファイル読み込み。パス:{0}", filePath[0]));
                        // 設定ファイルの「起動パス」を読み込んで、絶対パスに変換。
                        Uri uri = new Uri(filePath[0]);
                        // LocalPath turns the found path into a plain file-system path for
                        // ReadXmlFile and WriteSettingPathFile.
                        string settingFilePath = uri.LocalPath;
                        // StartPage in the XML is read as relative to the parent of the folder
                        // that holds contents.xml.
                        var contentsSetting = CommonUtil.ReadXmlFile<ContentInfo>(settingFilePath);
                        // The file name is removed and "..\" is added before StartPage, and Uri
                        // resolves the ".." segment. For example, D:\dst\sub\abc\conf\contents.xml
                        // with StartPage web\index.html becomes D:\dst\sub\abc\web\index.html.
                        uri = new Uri(filePath[0].Replace(settingName, "") + @"..\" + contentsSetting.StartPage);
                        var createNewFilePath = uri.LocalPath;
                        logger.Info(string.Format("コンテンツの起動パス取得。LocalPath:{0}、AbsolutePath:{1}", createNewFilePath, uri.AbsolutePath));
                        // ルートパス作成（「起動パス」から末尾の2階層を除いた物）
                        string contentRootPath = string.Empty;
                        string[] splitStrings = uri.AbsolutePath.Split('/');
                        //「起動パス」を/で分解して、末尾の2要素を除いて文字列結合
                        for (int i = 0; i < splitStrings.Length - 2; i++)
                        {
                            // Joins all parts except the last two, putting '/' between them but
                            // not after the last one. For the seven-part example this gives
                            // /D:/dst/sub/abc.
                            contentRootPath += splitStrings[i];
                            if (i != splitStrings.Length - 3)
                            {
                                contentRootPath += "/";
                            }
                        }
                        uri = new Uri(contentRootPath);
                        contentRootPath = uri.LocalPath;

                        // SQL作成
                        foreach (ContentSetting data in contentSettingStatus)
                        {
                            // Clears both paths in every entry of the shared contentSettingStatus
                            // list, which changes the list for later writers as well as for the
                            // SQL written next.
                            data.StartupPath = string.Empty;
                            data.ContentRootPath = string.Empty;
                        }
                        // The moves below expect update.sql in the per-user tmp folder, which this
                        // write is meant to supply.
                        CommonUtil.WriteTempFolderSql(contentSettingStatus);

                        //カレントフォルダに起動位置ファイル作成
                        CommonUtil.WriteSettingPathFile(contentsSetting.StartPage, settingFilePath, discId);

                        // 処理完了ファイル生成
                        string outputFileName = Path.Combine(fullInstallFolderPath, "PF", @"tmp\CopyComplete.txt");
                        // Source folder for update.sql and PelbeniaSettingPath.txt.
                        string tempPath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), @"tmp\");
                        // Destination tmp folder inside the copied platform; the completion marker
                        // is written there too.
                        string tempPlatformfolderPath = Path.Combine(fullInstallFolderPath, "PF", @"tmp\");
                        //ファイルの移動
                        File.Move(Path.Combine(tempPath, "update.sql"), Path.Combine(tempPlatformfolderPath, "update.sql"));
                        // File.Move throws if the source is missing or the destination already
                        // exists, so a repeated copy into the same folder ends in the failure
                        // callback.
                        File.Move(Path.Combine(tempPath, "PelbeniaSettingPath.txt"), Path.Combine(tempPlatformfolderPath, "PelbeniaSettingPath.txt"));
                        logger.Info(string.Format("コピー完了ファイル出力パス:{0}", outputFileName));
                        // The completion file is created only after both moves succeed, so its
                        // presence shows that the setting files are in place. It is created empty
                        // and closed at once.
                        File.Create(outputFileName).Close();

                        //起動用バッチファイルをコピー
                        File.Copy(CommonUtil.GetFullPathForPF(@"..\..\tmp\forCopy\Start.bat"), Path.Combine(fullInstallFolderPath, @"Start.bat"));

                        logger.Info("コピー処理正常終了");
                        // Reached only after the batch file copy, the last step that can throw.
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        // Logging here keeps the error; the exception is not rethrown because the
                        // task has no awaiting caller, and the callback carries the failure
                        // instead.
                        logger.Error(ex);
                        logger.Info("コピー処理失敗(またはキャンセル)");
                        //コピーを失敗した場合、処理終了
                        isSuccess = false;
                    }
                    finally
                    {
                        //コールバック
                        object[] param = new object[1] { isSuccess };
                        // The script receives the success flag as its single argument. It runs
                        // from finally, so it fires after both success and failure.
                        MethodInvoker methodInvokerDelegate = delegate
                        {
                            wbb.Document.InvokeScript("pfCopyFolderCallback", param);
                        };
                        // The browser control must be accessed on the thread that owns it, so from
                        // the pool thread the call is marshalled with Invoke, which blocks until
                        // the script returns.
                        if (wbb.InvokeRequired)
                        {
                            wbb.Invoke(methodInvokerDelegate);
                        }
                        else
                        {
                            methodInvokerDelegate();
                        }
                    }
                });
                // Returned as soon as the task is queued; the page has to wait for
                // pfCopyFolderCallback to learn the outcome.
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
        /// 認証コード設定済かどうか取得する。
        /// </summary>
        /// <returns>認証コード設定済みの場合、true</returns>
        public bool CheckAuthenticated()
        {
            try
            {
                logger.Start();
                // システム DB 接続
                CommonUtil.GetSystemDbConnection();
                // 共通設定を取得
                var commonInfo = CommonUtil.GetCommonInfo();
                // システム DB 閉じる
                CommonUtil.CloseSystemDbConnection();
                // Only an empty string counts as "not set"; any other value, including whatever
                // GetCommonInfo returns when no code is stored, is reported as authenticated.
                if (commonInfo.AppSettingAuthCode == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }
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
        /// アプリ設定画面の認証コードをチェックする。
        /// 認証コードが未設定の場合は、入力値を認証コードとして登録する。
        /// 認証に成功した場合、アプリ設定画面へ遷移する。
        /// </summary>
        /// <param name="authPassWord">入力された認証コード</param>
        /// <returns>認証成功の場合、true</returns>
        public bool CheckAppSettingAuthCode(string authPassWord)
        {
            try
            {
                logger.Start();
                // A local copy of the input, used in every comparison and parameter below.
                string paramAuthPassWord = authPassWord;

                // システム DB 接続
                DbConnection connection = CommonUtil.GetSystemDbConnection();
                // 保存済みの認証コードを取得
                string savePassward = CommonUtil.GetCommonInfo().AppSettingAuthCode;

                // An empty stored code means no code has been registered yet, so the input is
                // saved as the new code instead of being checked.
                if (savePassward == "")
                {
                    // 入力が無い場合、失敗で返す
                    if (string.IsNullOrEmpty(paramAuthPassWord))
                    {
                        // Refuses to register an empty or null code, so the stored code stays
                        // unset.
                        return false;
                    }

                    // The statement has no WHERE clause, so it updates every row of
                    // t_common_setting.
                    var sql = new StringBuilder();
                    sql.AppendLine("update t_common_setting");
                    sql.AppendLine(" set app_setting_auth_code = ?");
                    sql.AppendLine(" ,update_datetime = ?");
                    // The timestamp is stored as a formatted string, matching the String DbType of
                    // its parameter.
                    string sDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                    var param = new List<DbParameter>();
                    // The statement uses positional ? placeholders, so the parameters must be
                    // added in the same order as the columns in the SET clause: auth code first,
                    // then the datetime.
                    param.Add(new SqlParameter
                    {
                        ParameterName = "app_setting_auth_code",
                        DbType = System.Data.DbType.String,
                        Value = paramAuthPassWord
                    });
                    param.Add(new SqlParameter
                    {
                        ParameterName = "update_datetime",
                        DbType = System.Data.DbType.String,
                        Value = sDate
                    });

                    // Zero affected rows means nothing was saved, so the method fails without
                    // navigating.
                    if (DBUtil.ExecuteNonQuery(connection, sql.ToString(), param) == 0)
                    {
                        return false;
                    }
                    // Navigates before returning true, so a successful first registration opens
                    // the settings page directly.
                    PageTransition(@"..\..\web\html\app-setting.html");
                    return true;
                }

                // An exact, case-sensitive match with the stored code; unlike
                // CheckTeacherModeAuthCode, no comma-separated list is accepted here.
                if (paramAuthPassWord == savePassward)
                {
                    PageTransition(@"..\..\web\html\app-setting.html");
                    return true;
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
        /// スーパーパスワードが正しいかをチェックする。
        /// (パスワードは現在の月日に指定の演算を行なって生成した物と照合して正しいかどうか)
        /// スーパーパスワードが正しければ、データベースの認証コードを削除する。
        /// </summary>
        /// <param name="password">チェックするパスワード</param>
        /// <returns>正しければ、true、そうでなければ、false</returns>
        public bool CheckSuperPassword(string password)
        {
            try
            {
                logger.Start();
                
                // コードがnullまたは桁数が足りていない場合、失敗で返す
                bool result = false;
                // At least four characters are required because only the first four are compared;
                // any characters after them are ignored.
                if (string.IsNullOrEmpty(password) || password.Length < 4)
                {
                    return result;
                }

                // 現在の月日を「/」区切りで配列に分離する
                string[] timeMonthDate = DateTime.Now.ToString("MM/dd").Split('/');
                // The first two characters are compared with the month-derived part and the next
                // two with the day-derived part.
                string pwdLeftTwoDigits = password.Substring(0, 2);
                string pwdRightTwoDigits = password.Substring(2, 2);
                // The expected value is month times 3 and day times 2, each padded to at least two
                // digits and joined by '/'. For example, on March 15 this gives 09/30, so a
                // password starting with 0930 matches; on December 31 it gives 36/62.
                string twoDigit = string.Format("{0:D2}", (Convert.ToInt32(timeMonthDate[0])*3)) + "/" + string.Format("{0:D2}", (Convert.ToInt32(timeMonthDate[1])*2));

                // 数字以外を含む場合にスーパーパスワード計算方法を変更
                double tmp;
                // If the whole password cannot be parsed as a number, the expected value is
                // transformed by ConvertionSuperPassword before comparison; a purely numeric
                // password is compared with the plain value.
                if (!double.TryParse(password, out tmp))
                {
                    twoDigit = CommonUtil.ConvertionSuperPassword(twoDigit);
                }

                // Both halves must match; the result stays false otherwise, and the database is
                // left untouched.
                if (twoDigit.Split('/')[0] == pwdLeftTwoDigits && twoDigit.Split('/')[1] == pwdRightTwoDigits)
                {
                    var sql = new StringBuilder();
                    sql.AppendLine("update t_common_setting");
                    // Same update as in CheckAppSettingAuthCode: no WHERE clause, so every row is
                    // changed, and the auth code is set to null, which clears the registered code.
                    sql.AppendLine(" set app_setting_auth_code = ?");
                    sql.AppendLine(" ,update_datetime = ?");
                    string sDate = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss");

                    var param = new List<DbParameter>();
                    // Parameter order again follows the ? placeholders: auth code, then
                    // update_datetime.
                    param.Add(new SqlParameter
                    {
                        ParameterName = "app_setting_auth_code",
                        DbType = System.Data.DbType.String,
                        Value = null
                    });
                    param.Add(new SqlParameter
                    {
                        ParameterName = "update_datetime",
                        DbType = System.Data.DbType.String,
                        Value = sDate
                    });

                    // A fresh GetSystemDbConnection call supplies the connection; zero affected
                    // rows keeps the result false.
                    if (DBUtil.ExecuteNonQuery(CommonUtil.GetSystemDbConnection(), sql.ToString(), param) == 0)
                    {
                        return result;
                    }
                    // Set only after the update has affected at least one row.
                    result = true;
                }
                // False for short input, a mismatch, or an update that changed no rows.
                return result;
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
        /// アプリ設定画面へ遷移を行う
        /// </summary>
        public void PageTransitionAppSetting()
        {
            try
            {
                logger.Start();
                // Uses the same relative page path as CheckAppSettingAuthCode, but without any
                // authentication check.
                PageTransition(@"..\..\web\html\app-setting.html");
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
        /// 認証コードをチェックする
        /// </summary>
        /// <param name="authPassWord"></param>
        /// <param name="isUsePlaceChange"></param>
        /// <returns></returns>
        public bool CheckTeacherModeAuthCode(string authPassWord, bool isUsePlaceChange)
        {
            try
            {
                // Stays false unless some stored entry equals the input exactly.
                bool result = false;

                logger.Start();
                string paramAuthPassWord = authPassWord;

                // システム DB 接続
                CommonUtil.GetSystemDbConnection();
                // 共通設定を取得
                var commonInfo = CommonUtil.GetCommonInfo();

                string savePassward;
                // When isUsePlaceChange is true, the teacher mode code is always used, whatever
                // the user change type.
                if (isUsePlaceChange)
                {
                    savePassward = commonInfo.TeacherModeAuthCode;
                }
                else
                {
                    // Otherwise the UserChangeType setting chooses: "1" selects the teacher mode
                    // code, and any other value falls back to the app setting code.
                    savePassward = commonInfo.UserChangeType == 1.ToString() ? commonInfo.TeacherModeAuthCode : commonInfo.AppSettingAuthCode;
                }

                // The stored value can hold several codes separated by commas, and a match with
                // any one succeeds. For example, a stored "abc,def" with input "def" returns true.
                // The input is not trimmed or split.
                foreach (string savePasswards in savePassward.Split(','))
                {
                    if (paramAuthPassWord == savePasswards)
                    {
                        result = true;
                        break;
                    }
                }

                return result;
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
        /// ライセンスコード認証
        /// </summary>
        /// <param name="contentId">コンテンツＩＤ</param>
        /// <param name="authCode">認証コード（暗号化前）</param>
        /// <returns>認証結果(0.正常、1.認証コードエラー、9.故障)</returns>
        public string CheckContentAuthCode(string contentId, string authCode)
        {
            try
            {
                logger.Start();
                string paramContentId = contentId;
                string paramLicense = authCode;

                // Returns the logic layer's status string unchanged; the documented codes
                // distinguish success, a wrong code and a failure.
                return ContentDetailLogic.CheckContentAuthCode(paramContentId, paramLicense);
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
        /// アプリケーション設定取得
        /// </summary>
        /// <returns>アプリケーション設定情報</returns>
        public string GetAppSetting()
        {
            try
            {
                logger.Start();
                // The settings are returned as the string produced by AppSettingLogic.
                return AppSettingLogic.GetAppSetting();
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
        /// コンテンツID一覧取得
        /// </summary>
        /// <returns>コンテンツ一覧</returns>
        public string GetAllContentId()
        {
            try
            {
                logger.Start();
                // The content ID list comes straight from AppSettingLogic.
                return AppSettingLogic.GetAllContentId();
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
        /// 最新情報のお知らせフラグ取得
        /// </summary>
        /// <returns>最新情報のお知らせ・有無</returns>
        public bool GetServerPushNotification()
        {
            try
            {
                logger.Start();
                // The flag is fetched from the web through WebUtil, not read from local settings.
                return WebUtil.GetServerPushNotificationFromWeb();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Unlike most methods here, a failure is logged and reported as false instead of
                // being rethrown, so the page treats an unreachable server as having no
                // notification.
                return false;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// PushNotification通知状態を取得
        /// </summary>
        /// <returns>PushNotification通知状態</returns>
        public string GetPushNotification()
        {
            try
            {
                logger.Start();
                return AppSettingLogic.GetPushNotification();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Failures return an empty string instead of throwing, so the page always gets a
                // string back.
                return string.Empty;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツID名リスト取得
        /// </summary>
        /// <returns>コンテンツID名リスト</returns>
        public string GetContentIdName(int displayFlg)
        {
            try
            {
                logger.Start();
                // displayFlg is passed through unchanged to select which names are listed.
                return AppSettingLogic.GetContentIdName(displayFlg);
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
        /// コンテンツごとのユーザ設定取得
        /// </summary>
        /// <param name="content_id">コンテンツID</param>
        /// <returns>ユーザ設定情報</returns>
        public string GetContentUserSetting(string content_id)
        {
            try
            {
                logger.Start();

                // Returns the per-content user setting string exactly as the logic layer builds
                // it.
                return AppSettingLogic.GetContentUserSetting(content_id);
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
        /// 教科情報取得
        /// </summary>
        /// <param name="content_id"></param>
        /// <returns>教科情報</returns>
        public string GetStandardInfo(string content_id)
        {
            try
            {
                logger.Start();
                string paramContentId = content_id;

                // Returns the logic layer's string for the given content ID.
                return AppSettingLogic.GetStandardInfo(paramContentId);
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
        /// 教材情報取得
        /// </summary>
        /// <param name="content_id">コンテンツID</param>
        /// <param name="standard_id">標準ID</param>
        /// <param name="isCrossUse">横断教材を含む</param>
        /// <returns>教材情報</returns>
        public string GetTeachingMaterial(string content_id, string standard_id, bool isCrossUse)
        {
            try
            {
                logger.Start();
                // isCrossUse is passed straight through to decide whether cross-use materials are
                // included.
                return AppSettingLogic.GetTeachingMaterial(content_id, standard_id, isCrossUse);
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
        /// 標準プレビュー情報変更
        /// </summary>
        /// <param name="content_id"></param>
        /// <param name="standard_id"></param>
        /// <returns></returns>
        public bool UpdateSettingStandard(string content_id, string standard_id)
        {
            try
            {
                logger.Start();
                string paramContentId = content_id;
                string paramStandardId = standard_id;

                // Returns whether the logic layer reported the standard change as applied.
                return AppSettingLogic.UpdateSettingStandard(paramContentId, paramStandardId);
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
        /// 教材プレビュー情報変更
        /// </summary>
        /// <param name="material_id">教材ID</param>
        /// <param name="grade">学年</param>
        /// <param name="content_id">コンテンツID</param>
        /// <returns>true/false</returns>
        public bool UpdateSettingMaterial(string material_id, string grade, string content_id)
        {
            try
            {
                logger.Start();
                string paramMaterialId = material_id;
                string paramGrade = grade;
                string paramContentId = content_id;

                // Note the argument order expected by the logic layer: material ID, then grade,
                // then content ID.
                return AppSettingLogic.UpdateSettingMaterial(paramMaterialId, paramGrade, paramContentId);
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
        /// アプリケーション設定情報を更新する。
        /// </summary>
        /// <param name="updateColumnName">更新対象のカラム名</param>
        /// <param name="updateValue">更新する値</param>
        /// <returns>更新結果(true:更新成功時、false:更新失敗時)</returns>
        public bool UpdateAppSetting(string updateColumnName, string updateValue)
        {
            try
            {
                logger.Start();
                string paramUpdateColumnName = updateColumnName;
                string paramUpdateValue = updateValue;

                // Both the column name and the value come from the caller and are passed through
                // unchecked.
                return AppSettingLogic.UpdateAppSetting(paramUpdateColumnName, paramUpdateValue);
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
        /// アプリケーション設定画面のデータエクスポート(学習履歴データ)
        /// </summary>
        /// <param name="historySavePath">ファイルを作成するパス(ファイル名なし)</param>
        /// <returns></returns>
        public int ExportLearningHistory(string historySavePath)
        {
            try
            {
                logger.Start();
                // The integer result comes straight from the export logic and is not mapped here.
                return AppSettingLogic.ExportLearningHistory(historySavePath);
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
        /// アプリケーション設定画面のデータエクスポート(設定情報データ)
        /// </summary>
        /// <param name="settingSavePath">ファイルを作成するパス(ファイル名なし)</param>
        /// <returns></returns>
        public int ExportSettingInfo(string settingSavePath)
        {
            try
            {
                logger.Start();
                // As with the history export, the result code is returned unchanged.
                return AppSettingLogic.ExportSettingInfo(settingSavePath);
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
        /// アプリケーション設定画面のデータインポート(学習履歴データ)
        /// </summary>
        /// <returns>処理結果(0:インポート成功、1:ファイルが取得できなかった時、2:バージョンが一致しないとき）</returns>
        public int ImportLearningHistory()
        {
            try
            {
                logger.Start();

                //データベースの学習履歴をすべて削除
                if (!learningHistoryLogic.DeleteAllLearningHistory())
                {
                    // If deleting the existing history fails, 1 is returned and no import is
                    // attempted. Because the deletion runs first, a later failure inside
                    // ImportLearningHistory leaves the previous history already removed.
                    return 1;
                }

                //CSVから学習履歴を登録
                return AppSettingLogic.ImportLearningHistory();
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
        /// アプリケーション設定画面のデータインポート(設定情報データ)
        /// </summary>
        /// <returns>処理結果(0:インポート成功、1:ファイルが取得できなかった時、2:バージョンが一致しないとき）</returns>
        public int ImportSettingInfo()
        {
            try
            {
                logger.Start();

                // The result code is returned unchanged from the logic layer.
                return AppSettingLogic.ImportSettingInfo();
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
        /// アプリケーション設定画面の認証情報を取得
        /// </summary>
        /// <returns>認証済みのコンテンツ</returns>
        public string GetAuthenticatedContent(string contentId)
        {
            try
            {
                logger.Start();
                
                // The contentId argument is passed through to filter the authenticated contents.
                return AppSettingLogic.GetAuthenticatedContent(contentId);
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
        /// 対象コンテンツに対して、インストールされている学年数を検索
        /// </summary>
        /// <param name="contentId">学年数を検索するコンテンツのコンテンツID</param>
        /// <returns>インストールされている学年をMapで返却</returns>
        public string GetGradeCountByContent(string contentId)
        {
            try
            {
                logger.Start();
                // Returns the logic layer's string describing the installed grades.
                return AppSettingLogic.GetGradeCountByContent(contentId);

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
        /// コンテンツとインストールされている学年によって、CMND_コンテンツフォルダーサイズ_学年分取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年(全学年は0)</param>
        /// <returns>コンテンツに対してインストールされた学年(複数の場合はコンマ区切りの文字列)</returns>
        public string GetContentSize(string contentId, string grade)
        {
            try
            {
                logger.Start();

                // A grade of 0 stands for all grades, as the parameter documentation states; the
                // value is passed through unchanged.
                return AppSettingLogic.GetContentSize(contentId, grade);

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
        /// アプリ設定画面（コンテンツ削除）
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <returns>削除実行結果</returns>
        public bool DeleteContent(string contentId, string grade, string deleteType)
        {
            try
            {
                logger.Start();

                // deleteType is passed through unchanged to choose what the logic layer deletes.
                return AppSettingLogic.DeleteContent(contentId, grade, deleteType);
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
        /// 学習履歴データ削除 
        /// </summary>
        /// <returns>true/false</returns>
        public bool DeleteAllLearningHistory()
        {
            try
            {
                logger.Start();
                // Same deletion that ImportLearningHistory performs before importing, exposed on
                // its own.
                return this.learningHistoryLogic.DeleteAllLearningHistory();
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
        /// 学習履歴データ削除（対象のコンテンツの指定学年）
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <returns>true:成功/false:失敗</returns>
        public bool DeleteLearningHistory(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // Deletes only the given content and grade, unlike DeleteAllLearningHistory.
                return this.learningHistoryLogic.DeleteLearningHistory(contentId, grade);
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
        /// 利用者情報保存
        /// </summary>
        /// <param name="param">利用者情報</param>
        public void SetUseInfo(string param)
        {
            try
            {
                logger.Start();
                // Replaces the stored user info with the parsed JSON; GetUseInfo later serializes
                // this same object.
                this.useInfo = CommonUtil.ConvertJson2Entity<UseInfo>(param);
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
        /// 利用者情報取得
        /// </summary>
        /// <returns>利用者情報</returns>
        public string GetUseInfo()
        {
            try
            {
                logger.Start();
                string CurrentUseInfo = null;

                // Returns null until SetUseInfo has stored a value, so the page must handle a null
                // result.
                if (this.useInfo != null)
                {
                    CurrentUseInfo = CommonUtil.ConvertEntity2Json<UseInfo>(useInfo);
                }
                return CurrentUseInfo;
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
        /// Flashのバージョンをチェックし、アンインストールするかどうか判定
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsNeedUpdateFlashPlayer()
        {
            try
            {
                logger.Start();

                // レジストリから操作対象のActiveX系dllのパスを取得する
                var path = CommonUtil.GetRegistryKey(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Classes\CLSID\{D27CDB6E-AE6D-11cf-96B8-444553540000}\InprocServer32", "");

                // 指定した dll ファイルからバージョンを取得
                if (string.IsNullOrEmpty(path))
                {
                    // レジストリから取得できない
                    return true;
                }
                else
                {
                    // The DLL path is passed as the tool's argument, and standard output is
                    // redirected so it can be read below. The using declaration disposes the
                    // process when the method exits.
                    using var proc = new Process
                    {
                        // path は引数扱いとして渡すので””で囲む必要はない
                        StartInfo = new ProcessStartInfo(CommonUtil.GetFullPathForPF(@"..\..\ExExe\GetVers.exe"), path)
                        {
                            // 画面表示しないよう抑止
                            CreateNoWindow = true,
                            // 必須
                            UseShellExecute = false,
                            // 標準出力をバインド
                            RedirectStandardOutput = true,
                        }
                    };
                    // No WaitForExit call is made; ReadToEnd below blocks until the tool closes
                    // its output stream.
                    proc.Start();

                    // The whole output is read at once and then parsed for the version text.
                    var output = proc.StandardOutput.ReadToEnd();

                    // No output is treated as a failed lookup and reported as needing an update.
                    if (string.IsNullOrEmpty(output))
                    {
                        // 標準出力が取得出来ない場合、取得失敗とする
                        return true;
                    }
                    else
                    {
                        // Removing line breaks joins the lines. The version is then taken from
                        // after the last "Version:" plus one extra character; for example, "File:
                        // x" followed by a line "Version: 1.2.3" becomes "1.2.3". If the marker is
                        // missing, LastIndexOf gives -1 and the substring starts at index 8.
                        var dllVersion = output.Replace(System.Environment.NewLine, "");
                        // GetVers.exeの実行結果が表示されるが２行目にver情報有る。
                        dllVersion = dllVersion.Substring(dllVersion.LastIndexOf("Version:") + 9);

                        // チェックNGの場合はtrue、OKの場合はfalseに反転
                        return !(this.CheckFlashVersion(dllVersion)) ? true : false;
                    }
                }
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
        /// .netのバージョンをチェックし、アップデートするかどうか判定
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsNeedUpdateDotNetForPelbeniaSensei()
        {
            try
            {
                logger.Start();
                // The 32-bit registry view is opened explicitly, so the same key is read whatever
                // the bitness of this process.
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {

                    // A missing key or missing Release value is treated as needing an update.
                    if (ndpKey != null && ndpKey.GetValue("Release") != null)
                    {
                        // Dot.Net FrameWork 4.5.2未満 　／　Dot.Net FrameWork 4.5.2以上
                        if ((int)ndpKey.GetValue("Release") < 379893)
                        {
                            // Any Release value below the threshold means an update is needed. The
                            // unboxing cast to int throws if the value is not stored as a DWORD,
                            // and that exception is rethrown.
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // 検出できない場合、環境が整っていないと判断し、アップデート処理を行う
                        return true;
                    }
                }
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
        /// テキストファイルを読み込む
        /// </summary>
        /// <param name="path">対象テキストファイルのパス</param>
        /// <returns>読み込みテキスト</returns>
        public string ReadTextFile(string path)
        {
            try
            {
                logger.Start();

                // Any read failure is logged and turned into an empty string by the catch below,
                // so an empty result may mean either an empty file or an error.
                return CommonUtil.ReadTextFile(path);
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
        /// Zipファイル内のテキストファイルを読み込む
        /// </summary>
        /// <param name="jsonParam">読み込み対象の情報</param>
        /// <returns>読み込んだテキスト</returns>
        public string ReadTextFromZipFile(string jsonParam)
        {
            try
            {
                logger.Start();

                // Like ReadTextFile, errors become an empty string instead of an exception.
                return CommonUtil.ReadTextFromZipFile(jsonParam);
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
        /// テキストファイルに保存
        /// </summary>
        /// <param name="jsonParam">ファイルパスと保存テキスト</param>
        /// <retrun>保存結果 0：成功 1：失敗</retrun>
        public int SaveTextData(string jsonParam)
        {
            try
            {
                logger.Start();

                // The boolean result is mapped to 0 for success and 1 for failure, but an
                // exception is rethrown and not mapped to 1.
                return CommonUtil.SaveTextData(jsonParam) ? 0 : 1;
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
        /// コンテンツ起動パスがすでに存在しているかチェックする
        /// </summary>
        /// <param name="contentPath">起動チェックをするパス</param>
        /// <returns>true:ファイルが存在する、Web系をドキュメントパスを受け取った場合 / false:ファイルが存在しない</returns>
        public bool CheckContentStartupPage(string contentPath)
        {
            try
            {
                logger.Start();

                string checkFilePath = contentPath;

                // Paths recognised as web apps are not checked on disk and always count as
                // present.
                if (CommonUtil.IsWebApp(checkFilePath))
                {
                    return true;
                }

                if (!File.Exists(checkFilePath))
                {
                    // Tells the page through its contentFileExist script that the file is missing,
                    // before returning false.
                    this.wbb.Document.InvokeScript("contentFileExist");
                    return false;
                }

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
        /// モードによって起動パスの情報を変更し、HOME画面へ遷移する
        /// </summary>
        public void MoveHomePage()
        {
            try
            {
                logger.Start();
                
                // Only in PC mode with no stored start path is the path computed with all-empty
                // arguments and cached in startupPath; later calls reuse the cached value.
                if (CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC && string.IsNullOrEmpty(this.startupPath))
                {
                    this.startupPath = GetContentStartupPath(string.Empty, string.Empty, string.Empty, string.Empty);
                }

                // In other modes the stored startupPath is used as it is, even if it was never
                // set.
                PageTransition(this.startupPath);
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
    }
}
